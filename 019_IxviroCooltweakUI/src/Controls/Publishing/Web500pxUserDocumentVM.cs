/*
 * View model for one file being prepared for a 500px upload. It holds the editable fields: title,
 * description with a separate prefix and suffix, category, safety flag, tags, licence, GPS
 * location and privacy. Every content setter raises its change notification and then calls
 * ValidateDocument. The constructor fills per-field lists of ActionVM entries and pre-fills fields
 * from the file's metadata. Actions come back through ApplyActionInternal, which clears a field
 * locally, passes ApplyValueToAll on to OnGlobalAction, or raises UI requests.
 * ApplyGlobalActionInternal copies one field from another document of this type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Map;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Web.Social.Web500px;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    /// <summary>
    /// Besides the metadata fields, it exposes a read-only map preview of GpsLocation.
    /// </summary>
    public class Web500pxUserDocumentVM : UserDocumentVM, IGeoLocalizableDocument
    {
        /// <summary>
        /// Pairs a verb (Actions) with the field it acts on (Targets). Not every pairing is
        /// created; the document's constructor decides which pairs each field's list offers.
        /// </summary>
        public class ActionVM : ActionBaseVM
        {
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
                Category,
                IsSafe,
                Tags,
                Licence,
                GpsLocation,
                Privacy
            }


            public ActionVM(Actions action, Targets target)
            {
                this.Action = action;
                this.Target = target;
            }


            public override OrganizeDocumentsVM.DocumentTypes DocumentType
            {
                get { return OrganizeDocumentsVM.DocumentTypes.Web500px; }
            }

            public Actions Action { get; set; }
            public Targets Target { get; set; }

            /// <summary>
            /// Two translation keys are passed. For Clear on Title, the first is
            /// "Web500PxUserDocumentVM.Action.Clear.Title" and the second drops the target, giving
            /// "Web500PxUserDocumentVM.Action.Clear".
            /// </summary>
            public override string Label
            {
                get
                {
                    return Translator.TryGetString(
                        string.Format("Web500PxUserDocumentVM.Action.{0}.{1}", Action, Target),
                        string.Format("Web500PxUserDocumentVM.Action.{0}", Action));
                }
            }

            /// <summary>
            /// The "G" format yields the enum member name, so ApplyValueToAll on Tags gives
            /// "500Px_ApplyValueToAll_Tags".
            /// </summary>
            public override string GetStatData()
            {
                return string.Format("500Px_{0}_{1}", Action.ToString("G"), Target.ToString("G"));
            }
        }


        /// <summary>
        /// Selects which text field HandleSelectedMetaChangedInternal appends picked metadata to;
        /// None appends nothing.
        /// </summary>
        public enum FocusTargets
        {
            None,
            Title,
            Description,
            Tags
        }


        #region Members

        /// <summary>
        /// One instance is kept for the document's lifetime; the GeoMapPreviewData getter
        /// overwrites its properties on each read instead of creating a new map model.
        /// </summary>
        readonly ReadOnlyMapVM geoMapPreviewData = new ReadOnlyMapVM();


        private FocusTargets selectedFocusTarget;
        private string title;
        private string description;
        private string descriptionPrefix;
        private string descriptionSuffix;
        private Web500pxCategories category;
        private bool isSafe;
        private string tags;
        private Web500pxLicences licence;
        private GeoLocation gpsLocation;
        private Web500pxPrivacies privacy;

        #endregion


        public override OrganizeDocumentsVM.DocumentTypes DocumentType
        {
            get { return OrganizeDocumentsVM.DocumentTypes.Web500px; }
        }


        #region Properties

        /// <summary>
        /// Only notifies; focus is not content, so unlike the other setters it does not trigger
        /// validation.
        /// </summary>
        public FocusTargets SelectedFocusTarget
        {
            get { return selectedFocusTarget; }
            set
            {
                selectedFocusTarget = value;
                OnPropertyChanged("SelectedFocusTarget");
            }
        }


        /// <summary>
        /// The content setters below share one order: store, notify, then ValidateDocument.
        /// Validation therefore runs after every edit, including the assignments made while the
        /// constructor pre-fills from metadata.
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("Title");
                ValidateDocument();
            }
        }


        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnPropertyChanged("Description");
                ValidateDocument();
            }
        }


        /// <summary>
        /// Filled by ApplyGroupedEditionChange and stored apart from Description, which those
        /// changes never modify.
        /// </summary>
        public string DescriptionPrefix
        {
            get { return descriptionPrefix; }
            set
            {
                descriptionPrefix = value;
                OnPropertyChanged("DescriptionPrefix");
                ValidateDocument();
            }
        }


        public string DescriptionSuffix
        {
            get { return descriptionSuffix; }
            set
            {
                descriptionSuffix = value;
                OnPropertyChanged("DescriptionSuffix");
                ValidateDocument();
            }
        }


        public Web500pxCategories Category
        {
            get { return category; }
            set
            {
                category = value;
                OnPropertyChanged("Category");
                ValidateDocument();
            }
        }


        public bool IsSafe
        {
            get { return isSafe; }
            set
            {
                isSafe = value;
                OnPropertyChanged("IsSafe");
                ValidateDocument();
            }
        }


        public string Tags
        {
            get { return tags; }
            set
            {
                tags = value;
                OnPropertyChanged("Tags");
                ValidateDocument();
            }
        }


        public Web500pxLicences Licence
        {
            get { return licence; }
            set
            {
                licence = value;
                OnPropertyChanged("Licence");
                ValidateDocument();
            }
        }


        /// <summary>
        /// Also raises GeoMapPreviewData, so anything bound to the preview reads the getter again
        /// and picks up the recomputed coordinates.
        /// </summary>
        public GeoLocation GpsLocation
        {
            get { return gpsLocation; }
            set
            {
                gpsLocation = value;
                OnPropertyChanged("GpsLocation");
                OnPropertyChanged("GeoMapPreviewData");
                ValidateDocument();
            }
        }


        /// <summary>
        /// Recomputes the shared map model on every read and reads File.Name, so File must be set.
        /// With a location, the marker is shown and the map is centred on it at zoom 2. Without
        /// one, the marker is hidden and the map sits at latitude 0, longitude 0, zoom 1. In both
        /// cases it stays visible and enabled but cannot be zoomed or moved.
        /// </summary>
        public ReadOnlyMapVM GeoMapPreviewData
        {
            get
            {
                var currentFile = File;

                geoMapPreviewData.DisplayName = currentFile.Name;
                geoMapPreviewData.IsMarkerVisible = GpsLocation != null;

                if (GpsLocation != null)
                {
                    var longitudeLatitude = GpsLocation.ToLongitudeLatitude();

                    geoMapPreviewData.Latitude = longitudeLatitude.Latitude;
                    geoMapPreviewData.Longitude = longitudeLatitude.Longitude;
                    geoMapPreviewData.InitialZoomLevel = 2;
                }
                else
                {
                    geoMapPreviewData.Latitude = 0;
                    geoMapPreviewData.Longitude = 0;
                    geoMapPreviewData.InitialZoomLevel = 1;
                }

                geoMapPreviewData.IsVisible = true;
                geoMapPreviewData.IsEnabled = true;
                geoMapPreviewData.IsZoomable = false;
                geoMapPreviewData.IsMovable = false;

                return geoMapPreviewData;
            }
        }


        /// <summary>
        /// IsPrivate is derived from this value, so its change is raised here as well.
        /// </summary>
        public Web500pxPrivacies Privacy
        {
            get { return privacy; }
            set
            {
                privacy = value;
                OnPropertyChanged("Privacy");
                OnPropertyChanged("IsPrivate");
                ValidateDocument();
            }
        }


        /// <summary>
        /// The getter is true only for Private; any other privacy value reads as false. The setter
        /// goes through Privacy, so notifications and validation happen just as for a direct
        /// Privacy change.
        /// </summary>
        public bool IsPrivate
        {
            get { return Privacy == Web500pxPrivacies.Private; }
            set { Privacy = (value) ? Web500pxPrivacies.Private : Web500pxPrivacies.Public; }
        }


        /// <summary>
        /// A new list is built on every read, ordered alphabetically by member name rather than by
        /// numeric value.
        /// </summary>
        public IList<Web500pxCategories> AllSortedCategories
        {
            get
            {
                return
                    Enum.GetValues(typeof (Web500pxCategories)).Cast<Web500pxCategories>().OrderBy(
                        e => e.ToString()).ToList();
            }
        }


        /// <summary>
        /// Each list is filled once in the constructor; its entries keep the order in which they
        /// were added.
        /// </summary>
        public ObservableCollection<ActionVM> TitleActions
        {
            get { return titleActions; }
        }

        public ObservableCollection<ActionVM> DescriptionActions
        {
            get { return descriptionActions; }
        }

        public ObservableCollection<ActionVM> CategoryActions
        {
            get { return categoryActions; }
        }

        public ObservableCollection<ActionVM> IsSafeActions
        {
            get { return isSafeActions; }
        }

        public ObservableCollection<ActionVM> TagsActions
        {
            get { return tagsActions; }
        }

        public ObservableCollection<ActionVM> LicenceActions
        {
            get { return licenceActions; }
        }

        public ObservableCollection<ActionVM> GpsLocationActions
        {
            get { return gpsLocationActions; }
        }

        public ObservableCollection<ActionVM> PrivacyActions
        {
            get { return privacyActions; }
        }

        #endregion


        #region CTors

        /// <summary>
        /// The action lists are declared further down but initialised in their field declarations,
        /// which run before this body, so adding to them here is valid. Metadata pre-fill happens
        /// only when MetaData is non-null. Otherwise the strings stay null, the enums keep their
        /// default values and IsSafe stays false.
        /// </summary>
        public Web500pxUserDocumentVM(EngineFileMetaInfo file) : base(file)
        {
            titleActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Title));
            titleActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Title));

            descriptionActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Description));
            descriptionActions.Add(new ActionVM(ActionVM.Actions.AddPrefixSuffix, ActionVM.Targets.Description));
            descriptionActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Description));

            categoryActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Category));

            tagsActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Tags));
            tagsActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Tags));

            gpsLocationActions.Add(new ActionVM(ActionVM.Actions.Edit, ActionVM.Targets.GpsLocation));
            gpsLocationActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.GpsLocation));
            gpsLocationActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.GpsLocation));

            privacyActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Privacy));

            if (file.MetaData != null)
            {
                // Assigning through the properties rather than the fields raises notifications and
                // validation for each pre-filled value.
                Title = file.MetaData.GetProperty(MetaCommonProperties.Title);
                Description = file.MetaData.GetProperty(MetaCommonProperties.Comments);
                GpsLocation = file.MetaData.GetGpsLocation();
                // Missing keywords become an empty string. Only the first character of
                // ArrayDelimiters is turned into a comma: if it were ';', "sea;sun" would become
                // "sea,sun".
                Tags = (file.MetaData.GetProperty(MetaCommonProperties.Keywords) ?? "").Replace(
                    Ixviro.Media.Metadata.MetadataSerializer.ArrayDelimiters.First().ToString(), ",");
            }
        }

        #endregion


        #region ApplyAction & ApplyGlobalAction

        /// <summary>
        /// One collection per editable field, each exposed read-only through the matching *Actions
        /// property.
        /// </summary>
        readonly ObservableCollection<ActionVM> titleActions = new ObservableCollection<ActionVM>();
        readonly ObservableCollection<ActionVM> descriptionActions = new ObservableCollection<ActionVM>();
        readonly ObservableCollection<ActionVM> categoryActions = new ObservableCollection<ActionVM>();
        readonly ObservableCollection<ActionVM> isSafeActions = new ObservableCollection<ActionVM>();
        readonly ObservableCollection<ActionVM> tagsActions = new ObservableCollection<ActionVM>();
        readonly ObservableCollection<ActionVM> licenceActions = new ObservableCollection<ActionVM>();
        readonly ObservableCollection<ActionVM> gpsLocationActions = new ObservableCollection<ActionVM>();
        readonly ObservableCollection<ActionVM> privacyActions = new ObservableCollection<ActionVM>();

        /// <summary>
        /// Anything that is not an ActionVM is ignored. Clear handles Title, Description, Tags and
        /// GpsLocation; for any other target it does nothing. AddPrefixSuffix asks for the grouped
        /// edition panel to be expanded. Edit only acts on GpsLocation, where it requests GPS edit
        /// mode.
        /// </summary>
        protected override void ApplyActionInternal(ActionBaseVM actionbase)
        {
            var action = actionbase as ActionVM;

            if (action == null)
                return;

            switch (action.Action)
            {
                case ActionVM.Actions.Clear:

                    switch (action.Target)
                    {
                        case ActionVM.Targets.Title:
                            // Clearing goes through the setters, so bindings are notified and the
                            // document is revalidated.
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

                case ActionVM.Actions.ApplyValueToAll:

                    // The value is not copied here. The copy itself happens in
                    // ApplyGlobalActionInternal, which receives the document the action started
                    // from.
                    OnGlobalAction(action);
                    break;

                case ActionVM.Actions.AddPrefixSuffix:

                    OnUpdateGroupedEditionPanelExpansion(true);
                    break;

                case ActionVM.Actions.Edit:

                    switch (action.Target)
                    {
                        case ActionVM.Targets.GpsLocation:
                            OnRequestGpsEditMode();
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns without change unless the action is an ApplyValueToAll ActionVM and the source
        /// is a Web500pxUserDocumentVM. It then copies exactly the one targeted field through its
        /// setter, so each receiving document notifies and revalidates on its own. Targets with no
        /// case leave this document unchanged.
        /// </summary>
        protected override void ApplyGlobalActionInternal(ActionBaseVM actionbase, UserDocumentVM originatingDocument)
        {
            var action = actionbase as ActionVM;

            if (action == null)
                return;

            if (action.Action != ActionVM.Actions.ApplyValueToAll)
                return;

            var document = originatingDocument as Web500pxUserDocumentVM;

            if (document == null)
                return;

            switch (action.Target)
            {
                case ActionVM.Targets.Title:

                    Title = document.Title;
                    break;

                case ActionVM.Targets.Description:

                    Description = document.Description;
                    break;

                case ActionVM.Targets.Category:

                    Category = document.Category;
                    break;

                case ActionVM.Targets.IsSafe:

                    IsSafe = document.IsSafe;
                    break;

                case ActionVM.Targets.Tags:

                    Tags = document.Tags;
                    break;

                case ActionVM.Targets.Licence:

                    Licence = document.Licence;
                    break;

                case ActionVM.Targets.GpsLocation:

                    // The setter also refreshes this document's map preview.
                    GpsLocation = document.GpsLocation;
                    break;

                case ActionVM.Targets.Privacy:

                    // Going through Privacy also updates IsPrivate for this document.
                    Privacy = document.Privacy;
                    break;
            }
        }

        #endregion


        #region ApplyGroupedEditionChange

        /// <summary>
        /// The context pairs this document's File with its Index, so RenameOutputRule can resolve
        /// the shared prefix and suffix templates to values specific to each file. Only
        /// DescriptionPrefix and DescriptionSuffix are written.
        /// </summary>
        public override void ApplyGroupedEditionChange(OrganizeDocumentsVM.GroupedEditionData data)
        {
            var ctx = new RenameOutputRule.FileContextInfo(File, Index);

            DescriptionPrefix = RenameOutputRule.GetResolvedString(data.PrefixText, ctx);
            DescriptionSuffix = RenameOutputRule.GetResolvedString(data.SuffixText, ctx);
        }

        #endregion


        #region HandleSelectedMetadataChange

        /// <summary>
        /// Appends the selected metadata's DisplayValue to the focused field. C# string
        /// concatenation treats a null field as empty, so a cleared Title becomes just the value.
        /// Tags get no separator added: "sea,sun" plus "beach" gives "sea,sunbeach". With focus
        /// None, nothing changes.
        /// </summary>
        protected override void HandleSelectedMetaChangedInternal()
        {
            switch (SelectedFocusTarget)
            {
                case FocusTargets.Title:
                    Title += SelectedMetadata.DisplayValue;
                    break;

                case FocusTargets.Description:
                    Description += SelectedMetadata.DisplayValue;
                    break;

                case FocusTargets.Tags:
                    Tags += SelectedMetadata.DisplayValue;
                    break;
            }
        }

        #endregion


        #region Validate

        protected override void ValidateInternal()
        {
        }

        protected override void ValidateInternal(IList<UserDocumentVM> documents)
        {
        }

        #endregion
    }
}
