/*
 * Holds the editable Flickr fields of one file: title, description, tags, visibility flags, safety
 * level, content type, search visibility and a GPS location. The title, description, tags and
 * location are first read from the file's metadata. Each field has its own list of ActionVM
 * entries. ApplyActionInternal clears a field, passes the action to OnGlobalAction, expands the
 * grouped edition panel or requests GPS edit mode. ApplyGlobalActionInternal copies the chosen
 * field from an originating Flickr document. IsGeoLocationEnabled gates what GpsLocation returns,
 * and GeoMapPreviewData refreshes one shared map view model from both on every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Map;
using Ixviro.Cooltweak.Editor.Extensions;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Web.Social.Flickr;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
  public class FlickrUserDocumentVM
    : Editor.Controls.Publishing.UserDocumentVM,
      Editor.Controls.Publishing.IGeoLocalizableDocument
  {
    /// <summary>
    /// Chooses which text field HandleSelectedMetaChangedInternal appends metadata to; None falls
    /// into the default branch and goes to the title.
    /// </summary>
    public enum FocusTargets
    {
      None,
      Title,
      Description,
      Tags
    }


    /// <summary>
    /// Pairs one operation with the Flickr field it acts on; the pair builds both the label's
    /// translation key and the statistics string.
    /// </summary>
    public class ActionVM : UserDocumentVM.ActionBaseVM
    {
      public enum Targets
      {
        Title,
        Description,
        Tags,
        Visibility,
        SafetyLevel,
        ContentType,
        SearchVisibility,
        GpsLocation,
      }


      public enum Actions
      {
        Clear,
        ApplyValueToAll,
        AddPrefixSuffix,
        Edit
      }


      public ActionVM(Actions action, Targets target)
      {
        Action = action;
        Target = target;
      }


      public override OrganizeDocumentsVM.DocumentTypes DocumentType
      {
        get { return OrganizeDocumentsVM.DocumentTypes.Flickr; }
      }


      public override string Label
      {
        get
        {
          // Uses TryGetString rather than the GetString used for Facebook actions; the key follows
          // enum names, e.g. Edit on GpsLocation gives "FlickrAction_Edit_GpsLocation".
          var translation = Translator.TryGetString(
            String.Format("FlickrAction_{0}_{1}", Action, Target)
            );

          return translation;
        }
      }


      public Actions Action { get; set; }

      public Targets Target { get; set; }


      public override string GetStatData()
      {
        // Numeric enum values are written, so Edit (3) on GpsLocation (7) gives "3:7"; reordering
        // either enum changes the recorded data.
        return String.Format("{0}:{1}",
          Action.ToString("d"),
          Target.ToString("d")
          );
      }
    }

    #region Fields

    private FocusTargets selectedFocusTarget;

    /// <summary>
    /// A new document starts public, while the friends and family flags start false.
    /// </summary>
    private bool isVisibleForPublic = true;

    /// <summary>
    /// A single instance is reused; the GeoMapPreviewData getter overwrites its settings each time
    /// it is read.
    /// </summary>
    private readonly ReadOnlyMapVM geoMapPreviewData
      = new ReadOnlyMapVM();

    private readonly ObservableCollection<ActionVM> titleActions
      = new ObservableCollection<ActionVM>();

    private readonly ObservableCollection<ActionVM> descriptionActions
      = new ObservableCollection<ActionVM>();

    private readonly ObservableCollection<ActionVM> tagsActions
      = new ObservableCollection<ActionVM>();

    private readonly ObservableCollection<ActionVM> visibilityActions
      = new ObservableCollection<ActionVM>();

    private readonly ObservableCollection<ActionVM> safetyLevelActions
      = new ObservableCollection<ActionVM>();

    private readonly ObservableCollection<ActionVM> contentTypeActions
      = new ObservableCollection<ActionVM>();

    private readonly ObservableCollection<ActionVM> searchVisibilityActions
      = new ObservableCollection<ActionVM>();

    private readonly ObservableCollection<ActionVM> gpsLocationActions
      = new ObservableCollection<ActionVM>();

    #endregion
    #region Properties

    public FocusTargets SelectedFocusTarget
    {
      get
      {
        return selectedFocusTarget;
      }

      set
      {
        selectedFocusTarget = value;
        OnPropertyChanged("SelectedFocusTarget");
      }
    }


    private string title;

    public string Title
    {
      get
      {
        return title;
      }

      set
      {
        title = value;
        OnPropertyChanged("Title");

        ValidateDocument();
      }
    }


    private string titlePrefix;

    public string TitlePrefix
    {
      get
      {
        return titlePrefix;
      }

      set
      {
        titlePrefix = value;
        OnPropertyChanged("TitlePrefix");

        ValidateDocument();
      }
    }


    private string titleSuffix;

    public string TitleSuffix
    {
      get
      {
        return titleSuffix;
      }

      set
      {
        titleSuffix = value;
        OnPropertyChanged("TitleSuffix");

        ValidateDocument();
      }
    }


    private string description;

    public string Description
    {
      get
      {
        return description;
      }

      set
      {
        description = value;
        OnPropertyChanged("Description");

        ValidateDocument();
      }
    }


    private string tags;

    public string Tags
    {
      get
      {
        return tags;
      }

      set
      {
        tags = value;
        OnPropertyChanged("Tags");

        ValidateDocument();
      }
    }


    public bool IsVisibleForPublic
    {
      get
      {
        return isVisibleForPublic;
      }

      set
      {
        isVisibleForPublic = value;
        OnPropertyChanged("IsVisibleForPublic");

        // Turning public on clears friends and family, each of those setters revalidating too;
        // turning it off leaves them as they were.
        if (IsVisibleForPublic)
        {
          IsVisibleForFriends = false;
          IsVisibleForFamily = false;
        }

        ValidateDocument();
      }
    }


    private bool isVisibleForFriends;

    public bool IsVisibleForFriends
    {
      get
      {
        return isVisibleForFriends;
      }

      set
      {
        isVisibleForFriends = value;
        OnPropertyChanged("IsVisibleForFriends");

        ValidateDocument();
      }
    }


    private bool isVisibleForFamily;

    public bool IsVisibleForFamily
    {
      get
      {
        return isVisibleForFamily;
      }

      set
      {
        isVisibleForFamily = value;
        OnPropertyChanged("IsVisibleForFamily");

        ValidateDocument();
      }
    }


    private FlickrSafetyLevel docSafetyLevel;

    public FlickrSafetyLevel DocSafetyLevel
    {
      get
      {
        return docSafetyLevel;
      }

      set
      {
        docSafetyLevel = value;
        OnPropertyChanged("DocSafetyLevel");

        ValidateDocument();
      }
    }


    private FlickrContentType docContentType;

    public FlickrContentType DocContentType
    {
      get
      {
        return docContentType;
      }

      set
      {
        docContentType = value;
        OnPropertyChanged("DocContentType");

        ValidateDocument();
      }
    }


    private bool isVisibleInPublicSearch;

    public bool IsVisibleInPublicSearch
    {
      get
      {
        return isVisibleInPublicSearch;
      }

      set
      {
        isVisibleInPublicSearch = value;
        OnPropertyChanged("IsVisibleInPublicSearch");

        ValidateDocument();
      }
    }


    private bool isGeoLocationEnabled;

    public bool IsGeoLocationEnabled
    {
      get
      {
        return isGeoLocationEnabled;
      }

      // Both dependent properties are notified because their getters read this flag. Nothing is
      // revalidated here, and the stored location is kept, so a location hidden by disabling
      // reappears when the flag is turned back on.
      set
      {
        isGeoLocationEnabled = value;
        OnPropertyChanged("IsGeoLocationEnabled");
        OnPropertyChanged("GpsLocation");
        OnPropertyChanged("GeoMapPreviewData");
      }
    }


    private GeoLocation gpsLocation;

    public GeoLocation GpsLocation
    {
      get
      {
        // While disabled this returns null without dropping the stored value, so a broadcast of
        // GpsLocation from a disabled originating document writes null into the receiving
        // documents.
        if (!IsGeoLocationEnabled)
          return null;

        return gpsLocation;
      }

      set
      {
        gpsLocation = value;
        OnPropertyChanged("GpsLocation");
        OnPropertyChanged("GeoMapPreviewData");

        ValidateDocument();
      }
    }


    public ReadOnlyMapVM GeoMapPreviewData
    {
      get
      {
        // Every read resets the display settings: file name as label, zoom level 2, fixed position
        // and zoom, and visibility tied to the enable flag.
        geoMapPreviewData.DisplayName = File.File.Name;
        geoMapPreviewData.InitialZoomLevel = 2;
        geoMapPreviewData.IsMovable = false;
        geoMapPreviewData.IsZoomable = false;
        geoMapPreviewData.IsVisible = IsGeoLocationEnabled;
        geoMapPreviewData.IsMarkerVisible = (GpsLocation != null);

        // Coordinates change only when a location is present; with none, the previous latitude and
        // longitude stay in the instance but the marker is hidden.
        if (GpsLocation != null)
        {
          var latLon = GpsLocation.ToLongitudeLatitude();

          geoMapPreviewData.Latitude = latLon.Latitude;
          geoMapPreviewData.Longitude = latLon.Longitude;
        }

        return geoMapPreviewData;
      }
    }


    public ObservableCollection<ActionVM> TitleActions
    {
      get
      {
        return titleActions;
      }
    }


    public ObservableCollection<ActionVM> DescriptionActions
    {
      get
      {
        return descriptionActions;
      }
    }


    public ObservableCollection<ActionVM> TagsActions
    {
      get
      {
        return tagsActions;
      }
    }


    public ObservableCollection<ActionVM> VisibilityActions
    {
      get
      {
        return visibilityActions;
      }
    }


    public ObservableCollection<ActionVM> SafetyLevelActions
    {
      get
      {
        return safetyLevelActions;
      }
    }


    public ObservableCollection<ActionVM> ContentTypeActions
    {
      get
      {
        return contentTypeActions;
      }
    }


    public ObservableCollection<ActionVM> SearchVisibilityActions
    {
      get
      {
        return searchVisibilityActions;
      }
    }


    public ObservableCollection<ActionVM> GpsLocationActions
    {
      get
      {
        return gpsLocationActions;
      }
    }

    #endregion
    #region Constructors

    public FlickrUserDocumentVM(FileMetaInfo file)
      : base(file)
    {
      // Only the title gets AddPrefixSuffix. Visibility, safety level, content type and search
      // visibility offer just ApplyValueToAll, and only the GPS location offers Edit.
      TitleActions.Add(
        new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Title)
        );
      TitleActions.Add(
        new ActionVM(ActionVM.Actions.AddPrefixSuffix, ActionVM.Targets.Title)
        );
      TitleActions.Add(
        new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Title)
        );

      DescriptionActions.Add(
        new ActionVM(
          ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Description
          ));
      DescriptionActions.Add(
        new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Description)
        );

      TagsActions.Add(
        new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Tags)
        );
      TagsActions.Add(
        new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Tags)
        );

      VisibilityActions.Add(
        new ActionVM(
          ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Visibility
          ));

      SafetyLevelActions.Add(
        new ActionVM(
          ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.SafetyLevel
          ));

      ContentTypeActions.Add(
        new ActionVM(
          ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.ContentType
          ));

      SearchVisibilityActions.Add(
        new ActionVM(
          ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.SearchVisibility
          ));

      GpsLocationActions.Add(
        new ActionVM(ActionVM.Actions.Edit, ActionVM.Targets.GpsLocation)
        );
      GpsLocationActions.Add(
        new ActionVM(
          ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.GpsLocation
          ));
      GpsLocationActions.Add(
        new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.GpsLocation)
        );


      // The metadata mapping differs from Facebook: ImageDescription feeds Title, Comment feeds
      // Description, and Keywords feeds Tags. The loaded location reads as null until geolocation
      // is enabled, because the flag starts false.
      if (file.MetaData != null)
      {
        Title = file.MetaData.GetProperty(
          MetadataDefinitions.CommonProperties.ImageDescription
          );

        Description = file.MetaData.GetProperty(
          MetadataDefinitions.CommonProperties.Comment
          );

        Tags = file.MetaData.GetProperty(
          MetadataDefinitions.CommonProperties.Keywords
          );

        GpsLocation = file.MetaData.GetGpsLocation();
      }
    }

    #endregion
    #region Public methods

    public override OrganizeDocumentsVM.DocumentTypes DocumentType
    {
      get { return OrganizeDocumentsVM.DocumentTypes.Flickr; }
    }

    #endregion
    #region Protected methods

    protected override void ApplyActionInternal(
      UserDocumentVM.ActionBaseVM actionbase
      )
    {
      var action = actionbase as ActionVM;

      if (action == null)
        return;

      // Handles the action locally in one of four ways: clear a field, hand it on for broadcast,
      // expand the prefix/suffix panel, or request GPS editing.
      var actionType = action.Action;

      switch (actionType)
      {
        case ActionVM.Actions.ApplyValueToAll:
          OnGlobalAction(action);
          break;

        case ActionVM.Actions.AddPrefixSuffix:
          OnUpdateGroupedEditionPanelExpansion(true);
          break;

        // Only the text fields and the GPS location can be cleared; Clear on visibility, safety
        // level, content type or search visibility matches no case and does nothing.
        case ActionVM.Actions.Clear:
          switch (action.Target)
          {
            case ActionVM.Targets.Description:
              Description = null;
              break;

            case ActionVM.Targets.Title:
              Title = null;
              break;

            case ActionVM.Targets.Tags:
              Tags = null;
              break;

            case ActionVM.Targets.GpsLocation:
              GpsLocation = null;
              break;
          }
          break;

        case ActionVM.Actions.Edit:
          switch (action.Target)
          {
            case ActionVM.Targets.GpsLocation:
              // Edit is acted on only for the GPS location; any other target falls through without
              // effect.
              OnRequestGpsEditMode();
              break;
          }
          break;
      }
    }


    protected override void ApplyGlobalActionInternal(
      UserDocumentVM.ActionBaseVM actionbase,
      UserDocumentVM originatingDocument
      )
    {
      var action = actionbase as ActionVM;

      if (action == null)
        return;

      // Values can be copied only from another Flickr document; any other originating type is
      // ignored.
      var originatingFlickrDocument = originatingDocument
        as FlickrUserDocumentVM;

      if (originatingFlickrDocument == null)
        return;

      var actionType = action.Action;

      // Only ApplyValueToAll has a case; other actions arriving here change nothing.
      switch (actionType)
      {
        case ActionVM.Actions.ApplyValueToAll:
          switch (action.Target)
          {
            case ActionVM.Targets.Title:
              Title = originatingFlickrDocument.Title;
              break;

            case ActionVM.Targets.Description:
              Description = originatingFlickrDocument.Description;
              break;

            case ActionVM.Targets.Tags:
              Tags = originatingFlickrDocument.Tags;
              break;

            case ActionVM.Targets.ContentType:
              DocContentType = originatingFlickrDocument.DocContentType;
              break;

            case ActionVM.Targets.SafetyLevel:
              DocSafetyLevel = originatingFlickrDocument.DocSafetyLevel;
              break;

            case ActionVM.Targets.SearchVisibility:
              IsVisibleInPublicSearch
                = originatingFlickrDocument.IsVisibleInPublicSearch;
              break;

            // Reads the originator's getter, so the originator's enable flag decides whether a
            // location or null is copied.
            case ActionVM.Targets.GpsLocation:
              GpsLocation = originatingFlickrDocument.GpsLocation;
              break;

            // Public is assigned last, so its setter's clearing of friends and family runs after
            // those two are copied. An originator with public on therefore always yields friends
            // and family off here.
            case ActionVM.Targets.Visibility:
              IsVisibleForFamily
                = originatingFlickrDocument.IsVisibleForFamily;
              IsVisibleForFriends
                = originatingFlickrDocument.IsVisibleForFriends;
              IsVisibleForPublic
                = originatingFlickrDocument.IsVisibleForPublic;
              break;
          }
          break;
      }
    }


    public override void  ApplyGroupedEditionChange(
      OrganizeDocumentsVM.GroupedEditionData data
      )
    {
      // Templates resolve against this document's own file and Index, so a shared prefix can
      // differ per document; only the title gets a prefix and suffix.
      var fileContext = new RenameOutputRule.FileContextInfo(File, Index);

      TitlePrefix = RenameOutputRule.GetResolvedString(
        data.PrefixText,
        fileContext
        );

      TitleSuffix = RenameOutputRule.GetResolvedString(
        data.SuffixText,
        fileContext
        );
    }


    protected override void HandleSelectedMetaChangedInternal()
    {
      // Appends the selected metadata text to the focused field. C# concatenation treats null as
      // empty, so a null tags value plus "sunset" gives "sunset", with no separator added.
      switch (SelectedFocusTarget)
      {
        case FlickrUserDocumentVM.FocusTargets.Description:
          Description += SelectedMetadata.DisplayValue;
          break;

        case FlickrUserDocumentVM.FocusTargets.Tags:
          Tags += SelectedMetadata.DisplayValue;
          break;

        default:
          Title += SelectedMetadata.DisplayValue;
          break;
      }
    }


    /// <summary>
    /// The Flickr document adds no checks of its own, alone or against the other documents.
    /// </summary>
    protected override void ValidateInternal()
    {
    }


    protected override void ValidateInternal(
      IList<UserDocumentVM> documents
      )
    {
    }

    #endregion
   }
}
