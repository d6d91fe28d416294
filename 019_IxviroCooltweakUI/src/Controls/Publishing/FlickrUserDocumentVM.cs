/*
 * Holds the editable Flickr upload settings for one file: text fields, permissions, safety and
 * content type, licence, search visibility and an optional GPS location. Almost every setter
 * raises a change notice and then calls ValidateDocument, so edits from the UI, from actions and
 * from the constructor all follow one path. The constructor builds each field's ActionVM list and
 * then fills title, description, tags and location from the file's metadata. ApplyActionInternal
 * routes an action by kind: ApplyValueToAll goes to OnGlobalAction, and ApplyGlobalActionInternal
 * copies the matching field from another Flickr document. The geolocation flag hides the stored
 * location and drives a single, reused map preview.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Map;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Web.Social.Flickr;

#endregion

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public class FlickrUserDocumentVM : UserDocumentVM, IGeoLocalizableDocument
    {
        #region Enums
        /// <summary>
        /// Picks which text field HandleSelectedMetaChangedInternal appends a selected metadata
        /// value to; with None, a metadata selection changes nothing.
        /// </summary>
        public enum FocusTargets
        {
            None,
            Title,
            Description,
            Tags
        }
        #endregion

        #region Properties
        public override OrganizeDocumentsVM.DocumentTypes DocumentType
        {
            get { return OrganizeDocumentsVM.DocumentTypes.Flickr; }
        }

        /// <summary>
        /// This setter only notifies and skips ValidateDocument, because focus is UI state and not
        /// part of the upload data.
        /// </summary>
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

        /// <summary>
        /// Null is a valid value: Clear actions set it, and HandleSelectedMetaChangedInternal
        /// concatenates onto it. The notice is raised before ValidateDocument, so validation reads
        /// the new value.
        /// </summary>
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

        /// <summary>
        /// Prefix and suffix are stored apart from Title and set only through
        /// ApplyGroupedEditionChange here, so Title itself keeps the user's text.
        /// </summary>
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

        public FlickrPermissionView ViewPermission
        {
            get
            {
                return viewPermission;
            }
            set
            {
                viewPermission = value;
                OnPropertyChanged("ViewPermission");
                ValidateDocument();
            }
        }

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

        /// <summary>
        /// Raises notices for GpsLocation and GeoMapPreviewData because both getters read this
        /// flag; without them, bindings would keep showing the old location and map state. Unlike
        /// the other setters, it does not call ValidateDocument.
        /// </summary>
        public bool IsGeoLocationEnabled
        {
            get
            {
                return isGeoLocationEnabled;
            }
            set
            {
                isGeoLocationEnabled = value;
                OnPropertyChanged("IsGeoLocationEnabled");
                OnPropertyChanged("GpsLocation");
                OnPropertyChanged("GeoMapPreviewData");
            }
        }

        /// <summary>
        /// Returns null if <see cref="IsGeoLocationEnabled"/> is false
        /// </summary>
        public GeoLocation GpsLocation
        {
            get
            {
                // The stored gpsLocation survives while the flag is off, so turning it back on
                // shows the same location again.
                if (!IsGeoLocationEnabled)
                {
                    return (null);
                }
                return (gpsLocation);
            }
            set
            {
                // Writes the field directly, so a location can be stored while geolocation is
                // disabled and stays hidden until it is enabled.
                gpsLocation = value;
                OnPropertyChanged("GpsLocation");
                OnPropertyChanged("GpsLocationSystemString");
                ValidateDocument();
            }
        }

        /// <summary>
        /// The getter rebuilds the one shared ReadOnlyMapVM on every read and returns that same
        /// instance, so all bindings see one object.
        /// </summary>
        public ReadOnlyMapVM GeoMapPreviewData
        {
            get
            {
                geoMapPreviewData.DisplayName = File.Name;

                // With no location, the longitude and latitude keep whatever values were set
                // before; only the hidden marker shows that no point applies.
                if (GpsLocation != null)
                {
                    GeoLocation.LongitudeLatitude coordinates = GpsLocation.ToLongitudeLatitude();

                    geoMapPreviewData.Longitude = coordinates.Longitude;
                    geoMapPreviewData.Latitude = coordinates.Latitude;
                }
                // Fixed zoom 2 with moving and zooming turned off makes this a static preview, not
                // an editor; editing goes through the Edit action.
                geoMapPreviewData.InitialZoomLevel = 2;
                geoMapPreviewData.IsMovable = false;
                geoMapPreviewData.IsZoomable = false;
                geoMapPreviewData.IsMarkerVisible = (GpsLocation != null);
                // Enabled and visible both follow the flag, so a disabled document shows no map at
                // all.
                geoMapPreviewData.IsEnabled = IsGeoLocationEnabled;
                geoMapPreviewData.IsVisible = IsGeoLocationEnabled;

                return (geoMapPreviewData);
            }
        }

        public FlickrPermissionComment CommentPermission
        {
            get
            {
                return commentPermission;
            }
            set
            {
                commentPermission = value;
                OnPropertyChanged("CommentPermission");
                ValidateDocument();
            }
        }

        public FlickrPermissionAddMeta MetadataPermission
        {
            get
            {
                return metadataPermission;
            }
            set
            {
                metadataPermission = value;
                OnPropertyChanged("MetadataPermission");
                ValidateDocument();
            }
        }

        public FlickrLicenseType Licence
        {
            get
            {
                return licence;
            }
            set
            {
                licence = value;
                OnPropertyChanged("Licence");
                ValidateDocument();
            }
        }
        #endregion

        #region Collections
        /// <summary>
        /// Each list holds the actions shown for one field; the constructor fills them once and
        /// they are never replaced.
        /// </summary>
        public ObservableCollection<ActionVM> TitleActions { get { return (titleActions); } }
        public ObservableCollection<ActionVM> DescriptionActions { get { return (descriptionActions); } }
        public ObservableCollection<ActionVM> TagsActions { get { return (tagsActions); } }
        public ObservableCollection<ActionVM> VisibilityActions { get { return (visibilityActions); } }
        public ObservableCollection<ActionVM> SafetyLevelActions { get { return (safetyLevelActions); } }
        public ObservableCollection<ActionVM> ContentTypeActions { get { return (contentTypeActions); } }
        public ObservableCollection<ActionVM> SearchVisibilityActions { get { return (searchVisibilityActions); } }
        public ObservableCollection<ActionVM> GpsLocationActions { get { return (gpsLocationActions); } }
        public ObservableCollection<ActionVM> CommentPermissionActions { get { return (commentPermissionActions); } }
        public ObservableCollection<ActionVM> MetadataPermissionActions { get { return (metadataPermissionActions); } }
        public ObservableCollection<ActionVM> LicenceActions { get { return (licenceActions); } }
        #endregion

        #region Backing fields

        #region FocusTarget
        private FocusTargets selectedFocusTarget = FocusTargets.None;
        #endregion

        #region TextData
        private string title;
        private string titlePrefix;
        private string titleSuffix;
        private string description;
        private string tags;
        #endregion

        #region Permissions & Settings
        /// <summary>
        /// View, comment and metadata permissions start as public or everybody. Safety level,
        /// content type and licence start at their enum's zero value.
        /// </summary>
        private FlickrPermissionView viewPermission = FlickrPermissionView.Public;
        private FlickrSafetyLevel docSafetyLevel;
        private FlickrContentType docContentType;
        private bool isVisibleInPublicSearch = false;
        #endregion

        #region GeoLocation & Permissions
        private bool isGeoLocationEnabled = false;
        private GeoLocation gpsLocation = null;
        /// <summary>
        /// Readonly because GeoMapPreviewData mutates and returns this one instance instead of
        /// creating a new one.
        /// </summary>
        private readonly ReadOnlyMapVM geoMapPreviewData = new ReadOnlyMapVM();
        private FlickrLicenseType licence;
        private FlickrPermissionComment commentPermission = FlickrPermissionComment.AddPermissionEverybody;
        private FlickrPermissionAddMeta metadataPermission = FlickrPermissionAddMeta.AddPermissionEverybody;
        #endregion

        #region Actions
        private readonly ObservableCollection<ActionVM> titleActions = new ObservableCollection<ActionVM>();
        private readonly ObservableCollection<ActionVM> descriptionActions = new ObservableCollection<ActionVM>();
        private readonly ObservableCollection<ActionVM> tagsActions = new ObservableCollection<ActionVM>();
        private readonly ObservableCollection<ActionVM> visibilityActions = new ObservableCollection<ActionVM>();
        private readonly ObservableCollection<ActionVM> safetyLevelActions = new ObservableCollection<ActionVM>();
        private readonly ObservableCollection<ActionVM> contentTypeActions = new ObservableCollection<ActionVM>();
        private readonly ObservableCollection<ActionVM> searchVisibilityActions = new ObservableCollection<ActionVM>();
        private readonly ObservableCollection<ActionVM> gpsLocationActions = new ObservableCollection<ActionVM>();
        private readonly ObservableCollection<ActionVM> commentPermissionActions = new ObservableCollection<ActionVM>();
        private readonly ObservableCollection<ActionVM> metadataPermissionActions = new ObservableCollection<ActionVM>();
        private readonly ObservableCollection<ActionVM> licenceActions = new ObservableCollection<ActionVM>();
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// The action lists are filled first, then metadata is assigned through the public setters.
        /// As a result, each assignment raises its notice and runs ValidateDocument, so validation
        /// runs several times during construction.
        /// </summary>
        public FlickrUserDocumentVM(EngineFileMetaInfo file)
            : base(file)
        {
            // Add order sets list order; Title gets three actions (apply to all, prefix/suffix,
            // clear) while most settings get only ApplyValueToAll.
            TitleActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Title));
            TitleActions.Add(new ActionVM(ActionVM.Actions.AddPrefixSuffix, ActionVM.Targets.Title));
            TitleActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Title));

            DescriptionActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Description));
            DescriptionActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Description));

            TagsActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Tags));
            TagsActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Tags));

            VisibilityActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Visibility));

            SafetyLevelActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.SafetyLevel));

            ContentTypeActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.ContentType));

            SearchVisibilityActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.SearchVisibility));

            // GPS is the only field with an Edit action, which ApplyActionInternal turns into
            // OnRequestGpsEditMode.
            GpsLocationActions.Add(new ActionVM(ActionVM.Actions.Edit, ActionVM.Targets.GpsLocation));
            GpsLocationActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.GpsLocation));
            GpsLocationActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.GpsLocation));

            CommentPermissionActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.CommentPermissions));

            MetadataPermissionActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.MetadataPermissions));

            LicenceActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Licence));

            FileMetaData fileMetaData = file.MetaData;
            // Without metadata, title, description, tags and location all stay null.
            if (fileMetaData != null)
            {
                Title = fileMetaData.GetProperty(MetaCommonProperties.Title);
                // The file's Comment property becomes the Flickr description.
                Description = fileMetaData.GetProperty(MetaCommonProperties.Comment);
                Tags = fileMetaData.GetProperty(MetaCommonProperties.Tags);
                // Even when the file carries a location, IsGeoLocationEnabled starts false, so
                // GpsLocation reads null until the user enables it.
                GpsLocation = fileMetaData.GetGpsLocation();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Handles an action fired on this document; anything that is not this type's ActionVM is
        /// ignored.
        /// </summary>
        protected override void ApplyActionInternal(ActionBaseVM actionbase)
        {
            ActionVM action = actionbase as ActionVM;
            if (action == null)
            {
                return;
            }

            ActionVM.Actions actionType = action.Action;
            ActionVM.Targets target = action.Target;

            switch (actionType)
            {
                case ActionVM.Actions.AddPrefixSuffix:
                    // Does not touch the title; it only asks for the grouped edit panel to expand.
                    // The actual texts arrive later through ApplyGroupedEditionChange.
                    OnUpdateGroupedEditionPanelExpansion(true);
                    break;

                case ActionVM.Actions.ApplyValueToAll:
                    // The copy to other documents happens through ApplyGlobalActionInternal, with
                    // this document as the originating one.
                    OnGlobalAction(action);
                    break;

                // Only Title, Description, Tags and GpsLocation can be cleared; a Clear action for
                // any other target falls through and does nothing.
                case ActionVM.Actions.Clear:
                    switch (target)
                    {
                        case ActionVM.Targets.Title:
                            Title = null;
                            break;

                        case ActionVM.Targets.Description:
                            Description = null;
                            break;

                        case ActionVM.Targets.Tags:
                            Tags = null;
                            break;

                        case ActionVM.Targets.GpsLocation:
                            GpsLocation = null;
                            break;
                    }
                    break;

                // Edit is acted on only for GpsLocation; other targets are ignored.
                case ActionVM.Actions.Edit:
                    if (target == ActionVM.Targets.GpsLocation)
                    {
                        OnRequestGpsEditMode();
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on a receiving document and copies one field from the originating document. Nothing
        /// happens if the originating document is not a Flickr document or the action is not
        /// ApplyValueToAll. For example, an originating Title of "Beach" sets this Title to "Beach"
        /// through the setter, which validates, while this document's prefix and suffix stay as
        /// they were.
        /// </summary>
        protected override void ApplyGlobalActionInternal(ActionBaseVM actionbase, UserDocumentVM originatingDocument)
        {
            ActionVM action = actionbase as ActionVM;
            if (action == null)
            {
                return;
            }

            FlickrUserDocumentVM document = originatingDocument as FlickrUserDocumentVM;
            if (document == null)
            {
                return;
            }

            if (action.Action != ActionVM.Actions.ApplyValueToAll)
            {
                return;
            }

            switch (action.Target)
            {
                case ActionVM.Targets.Title:
                    Title = document.Title;
                    break;

                case ActionVM.Targets.Description:
                    Description = document.Description;
                    break;

                case ActionVM.Targets.Tags:
                    Tags = document.Tags;
                    break;

                case ActionVM.Targets.Visibility:
                    ViewPermission = document.ViewPermission;
                    break;

                case ActionVM.Targets.SafetyLevel:
                    DocSafetyLevel = document.DocSafetyLevel;
                    break;

                case ActionVM.Targets.ContentType:
                    DocContentType = document.DocContentType;
                    break;

                case ActionVM.Targets.SearchVisibility:
                    IsVisibleInPublicSearch = document.IsVisibleInPublicSearch;
                    break;

                case ActionVM.Targets.GpsLocation:
                    // Copies through the originating document's getter, so if geolocation is off
                    // there, this document receives null and loses its own location. The enabled
                    // flag itself is never copied.
                    GpsLocation = document.GpsLocation;
                    break;

                case ActionVM.Targets.CommentPermissions:
                    CommentPermission = document.CommentPermission;
                    break;

                case ActionVM.Targets.MetadataPermissions:
                    MetadataPermission = document.MetadataPermission;
                    break;

                case ActionVM.Targets.Licence:
                    Licence = document.Licence;
                    break;
            }
        }

        /// <summary>
        /// Resolves the prefix and suffix templates against this document's own File and Index, so
        /// one grouped edit can produce different text for each document. Title is left unchanged.
        /// </summary>
        public override void ApplyGroupedEditionChange(OrganizeDocumentsVM.GroupedEditionData data)
        {
            RenameOutputRule.FileContextInfo context = new RenameOutputRule.FileContextInfo(File, Index);
            TitlePrefix = RenameOutputRule.GetResolvedString(data.PrefixText, context);
            TitleSuffix = RenameOutputRule.GetResolvedString(data.SuffixText, context);
        }

        /// <summary>
        /// Appends the selected metadata's DisplayValue to the focused field with no separator.
        /// Since C# treats null as empty in string concatenation, a null Title plus "Paris" gives
        /// "Paris", and "Sunset" plus " f/2.8" gives "Sunset f/2.8".
        /// </summary>
        protected override void HandleSelectedMetaChangedInternal()
        {
            switch (SelectedFocusTarget)
            {
                case FocusTargets.Title:
                    Title = Title + SelectedMetadata.DisplayValue;
                    break;

                case FocusTargets.Description:
                    Description = Description + SelectedMetadata.DisplayValue;
                    break;

                case FocusTargets.Tags:
                    Tags = Tags + SelectedMetadata.DisplayValue;
                    break;
            }
        }

        /// <summary>
        /// Both validation overrides have empty bodies, so this type adds no checks of its own
        /// here.
        /// </summary>
        protected override void ValidateInternal()
        {
        }

        protected override void ValidateInternal(IList<UserDocumentVM> documents)
        {
        }
        #endregion

        /// <summary>
        /// Pairs an action kind with a target field. The same object fills the field's action list
        /// and drives dispatch in ApplyActionInternal and ApplyGlobalActionInternal.
        /// </summary>
        public class ActionVM : ActionBaseVM
        {
            #region Enums
            public enum Actions
            {
                Clear,
                ApplyValueToAll,
                AddPrefixSuffix,
                Edit
            }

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
                CommentPermissions,
                MetadataPermissions,
                Licence
            }
            #endregion

            #region Properties
            public override OrganizeDocumentsVM.DocumentTypes DocumentType
            {
                get { return OrganizeDocumentsVM.DocumentTypes.Flickr; }
            }

            public override string Label
            {
                get
                {
                    // Enum values format as their names, so ApplyValueToAll on Title produces the
                    // key "FlickrUserDocumentVM.ActionVM.Label.ApplyValueToAll.Title". That key is
                    // passed along with the action-only key
                    // "FlickrUserDocumentVM.ActionVM.Label.ApplyValueToAll", so one text can serve
                    // all targets of an action.
                    return (Translator.TryGetString(string.Format("FlickrUserDocumentVM.ActionVM.Label.{0}.{1}", Action, Target), string.Format("FlickrUserDocumentVM.ActionVM.Label.{0}", Action)));
                }
            }

            /// <summary>
            /// Both are settable, so changing either after construction changes the label, the
            /// stats string and how the action is dispatched.
            /// </summary>
            public Actions Action { get; set; }
            public Targets Target { get; set; }
            #endregion

            #region Constructor
            public ActionVM(Actions action, Targets target)
            {
                Action = action;
                Target = target;
            }
            #endregion

            #region Methods
            /// <summary>
            /// The "G" format gives the enum names, e.g. "Clear/GpsLocation" for clearing the
            /// location.
            /// </summary>
            public override string GetStatData()
            {
                return (string.Format("{0}/{1}", Action.ToString("G"), Target.ToString("G")));
            }
            #endregion
        }
    }
}
