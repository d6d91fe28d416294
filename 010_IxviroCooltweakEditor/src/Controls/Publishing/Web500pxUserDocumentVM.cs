/*
 * Holds the editable 500px publishing fields of one media file: title, description with its own
 * prefix and suffix, category, a safety flag, a tags string, licence, GPS location and privacy.
 * The constructor fills per-field ActionVM collections and seeds title, description, location and
 * tags from the file's metadata. Each field setter raises a change notification and calls
 * ValidateDocument; GpsLocation also signals GeoMapPreviewData and Privacy also signals IsPrivate,
 * so the derived bindings refresh. ApplyActionInternal runs local actions and hands
 * ApplyValueToAll to OnGlobalAction, while ApplyGlobalActionInternal copies the chosen field from
 * an originating document of this same class. Grouped prefix and suffix edits and picked metadata
 * values reach the fields through overrides of base-class hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Map;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Web.Social.Web500px;

// Ignore Spelling: VM

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    public class Web500pxUserDocumentVM : UserDocumentVM, IGeoLocalizableDocument
    {
        #region Public types

        /// <summary>
        /// Decides which text field receives picked metadata in HandleSelectedMetaChangedInternal;
        /// None and Title both send it to Title.
        /// </summary>
        public enum FocusTargets
        {
            None,
            Title,
            Description,
            Tags,
        }

        /// <summary>
        /// Pairs one operation with one field; the pair builds the translated label and the
        /// statistics string, and selects the branch in ApplyActionInternal and
        /// ApplyGlobalActionInternal.
        /// </summary>
        public class ActionVM : UserDocumentVM.ActionBaseVM
        {
            #region Public types

            /// <summary>
            /// GetStatData writes these as numbers (Clear 0, ApplyValueToAll 1, AddPrefixSuffix 2,
            /// Edit 3), so their order is part of the recorded data.
            /// </summary>
            public enum Actions
            {
                Clear,
                ApplyValueToAll,
                AddPrefixSuffix,
                Edit,
            }

            /// <summary>
            /// Targets also go into GetStatData as numbers, from Title at 0 to Privacy at 7;
            /// inserting a member shifts every later value.
            /// </summary>
            public enum Targets
            {
                Title,
                Description,
                Category,
                IsSafe,
                Tags,
                Licence,
                GpsLocation,
                Privacy,
            }

            #endregion Public types

            #region Public properties

            public override string Label
            {
                // The key comes from the enum names, e.g. ApplyValueToAll on Privacy gives
                // "Web500pxAction_ApplyValueToAll_Privacy", so renaming a member needs the
                // matching string key.
                get { return Translator.GetString(string.Format("Web500pxAction_{0}_{1}", this.Action, this.Target)); }
            }

            public override OrganizeDocumentsVM.DocumentTypes DocumentType
            {
                get { return OrganizeDocumentsVM.DocumentTypes.Web500px; }
            }

            public Actions Action { get; set; }

            public Targets Target { get; set; }

            #endregion Public properties

            #region Public functions

            public ActionVM(Actions action, Targets target)
            {
                this.Action = action;
                this.Target = target;
            }

            public override string GetStatData()
            {
                // The "d" format gives integers, e.g. ApplyValueToAll on GpsLocation gives "1:6".
                return string.Format("{0}:{1}", this.Action.ToString("d"), this.Target.ToString("d"));
            }

            #endregion Public functions
        }

        #endregion Public types

        #region Internal fields

        /// <summary>
        /// A single preview object is reused for every read of GeoMapPreviewData, which overwrites
        /// its properties each time.
        /// </summary>
        private readonly ReadOnlyMapVM geoMapPreviewData = new ReadOnlyMapVM();

        /// <summary>
        /// One collection per target with a matching read-only property; this class adds items to
        /// them only in the constructor.
        /// </summary>
        private readonly ObservableCollection<ActionVM> titleActions = new ObservableCollection<ActionVM>();

        private readonly ObservableCollection<ActionVM> descriptionActions = new ObservableCollection<ActionVM>();

        private readonly ObservableCollection<ActionVM> categoryActions = new ObservableCollection<ActionVM>();

        private readonly ObservableCollection<ActionVM> isSafeActions = new ObservableCollection<ActionVM>();

        private readonly ObservableCollection<ActionVM> tagsActions = new ObservableCollection<ActionVM>();

        private readonly ObservableCollection<ActionVM> licenceActions = new ObservableCollection<ActionVM>();

        private readonly ObservableCollection<ActionVM> gpsLocationActions = new ObservableCollection<ActionVM>();

        private readonly ObservableCollection<ActionVM> privacyActions = new ObservableCollection<ActionVM>();

        #endregion Internal fields

        #region Private fields

        private FocusTargets selectedFocusTarget = FocusTargets.None;

        private string title;

        private string description;

        /// <summary>
        /// In this class it is written by ApplyGroupedEditionChange and kept apart from
        /// description, which it does not alter.
        /// </summary>
        private string descriptionPrefix;

        private string descriptionSuffix;

        private Web500pxCategories category;

        private bool isSafe;

        /// <summary>
        /// One plain string; when seeded from metadata its entries are separated by commas.
        /// </summary>
        private string tags;

        private Web500pxLicences licence;

        private GeoLocation gpsLocation;

        /// <summary>
        /// Also read and written as a boolean through IsPrivate.
        /// </summary>
        private Web500pxPrivacies privacy;

        #endregion Private fields

        #region Public properties

        public override OrganizeDocumentsVM.DocumentTypes DocumentType
        {
            get { return OrganizeDocumentsVM.DocumentTypes.Web500px; }
        }

        public FocusTargets SelectedFocusTarget
        {
            get { return this.selectedFocusTarget; }
            set
            {
                this.selectedFocusTarget = value;
                this.OnPropertyChanged("SelectedFocusTarget");
            }
        }

        public string Title
        {
            get { return this.title; }
            set
            {
                this.title = value;
                this.OnPropertyChanged("Title");
                // Validation runs after the notification on every assignment, including those made
                // by the constructor.
                this.ValidateDocument();
            }
        }

        public string Description
        {
            get { return this.description; }
            set
            {
                this.description = value;
                this.OnPropertyChanged("Description");
                this.ValidateDocument();
            }
        }

        public string DescriptionPrefix
        {
            get { return this.descriptionPrefix; }
            set
            {
                this.descriptionPrefix = value;
                this.OnPropertyChanged("DescriptionPrefix");
                this.ValidateDocument();
            }
        }

        public string DescriptionSuffix
        {
            get { return this.descriptionSuffix; }
            set
            {
                this.descriptionSuffix = value;
                this.OnPropertyChanged("DescriptionSuffix");
                this.ValidateDocument();
            }
        }

        public Web500pxCategories Category
        {
            get { return this.category; }
            set
            {
                this.category = value;
                this.OnPropertyChanged("Category");
                this.ValidateDocument();
            }
        }

        public bool IsSafe
        {
            get { return this.isSafe; }
            set
            {
                this.isSafe = value;
                this.OnPropertyChanged("IsSafe");
                this.ValidateDocument();
            }
        }

        public string Tags
        {
            get { return this.tags; }
            set
            {
                this.tags = value;
                this.OnPropertyChanged("Tags");
                this.ValidateDocument();
            }
        }

        public Web500pxLicences Licence
        {
            get { return this.licence; }
            set
            {
                this.licence = value;
                this.OnPropertyChanged("Licence");
                this.ValidateDocument();
            }
        }

        public GeoLocation GpsLocation
        {
            get { return this.gpsLocation; }
            set
            {
                this.gpsLocation = value;
                this.OnPropertyChanged("GpsLocation");
                // Announcing GeoMapPreviewData makes bindings call its getter again, which is
                // where the preview takes up the new location.
                this.OnPropertyChanged("GeoMapPreviewData");
                this.ValidateDocument();
            }
        }

        public ReadOnlyMapVM GeoMapPreviewData
        {
            // Reading has side effects: it rewrites the shared preview object and turns off moving
            // and zooming.
            get
            {
                this.geoMapPreviewData.DisplayName = this.File.File.Name;
                // Zoom is 2 when a location exists and 1 when there is none.
                this.geoMapPreviewData.InitialZoomLevel = this.GpsLocation != null ? 2 : 1;
                this.geoMapPreviewData.IsMovable = false;
                this.geoMapPreviewData.IsZoomable = false;
                this.geoMapPreviewData.IsVisible = true;
                this.geoMapPreviewData.IsMarkerVisible = this.GpsLocation != null;

                if (this.GpsLocation != null)
                {
                    GeoLocation.LongitudeLatitude loc = this.GpsLocation.ToLongitudeLatitude();
                    this.geoMapPreviewData.Latitude = loc.Latitude;
                    this.geoMapPreviewData.Longitude = loc.Longitude;
                }
                else
                {
                    // Without a location the coordinates go back to 0,0, so no earlier position is
                    // left in the shared preview object.
                    this.geoMapPreviewData.Latitude = 0;
                    this.geoMapPreviewData.Longitude = 0;
                }

                return this.geoMapPreviewData;
            }
        }

        public Web500pxPrivacies Privacy
        {
            get { return this.privacy; }
            set
            {
                this.privacy = value;
                this.OnPropertyChanged("Privacy");
                // IsPrivate is computed from Privacy and has no field of its own, so its change is
                // announced here.
                this.OnPropertyChanged("IsPrivate");
                this.ValidateDocument();
            }
        }

        /// <summary>
        /// Reads true only for Private; writing false always stores Public, whatever non-private
        /// value Privacy held before.
        /// </summary>
        public bool IsPrivate
        {
            get { return this.Privacy == Web500pxPrivacies.Private; }
            set { this.Privacy = value ? Web500pxPrivacies.Private : Web500pxPrivacies.Public; }
        }

        #endregion Public properties

        #region Public readonly collections

        public IList<Web500pxCategories> AllSortedCategories
        {
            get
            {
                // Builds a new list on each read with every Web500pxCategories member, ordered by
                // name with the default string comparer rather than by numeric value.
                return Enum.GetValues(typeof(Web500pxCategories)).Cast<Web500pxCategories>().OrderBy(e => e.ToString()).ToList();
            }
        }

        public ObservableCollection<ActionVM> TitleActions
        {
            get { return this.titleActions; }
        }

        public ObservableCollection<ActionVM> DescriptionActions
        {
            get { return this.descriptionActions; }
        }

        public ObservableCollection<ActionVM> CategoryActions
        {
            get { return this.categoryActions; }
        }

        public ObservableCollection<ActionVM> IsSafeActions
        {
            get { return this.isSafeActions; }
        }

        public ObservableCollection<ActionVM> TagsActions
        {
            get { return this.tagsActions; }
        }

        public ObservableCollection<ActionVM> LicenceActions
        {
            get { return this.licenceActions; }
        }

        public ObservableCollection<ActionVM> GpsLocationActions
        {
            get { return this.gpsLocationActions; }
        }

        public ObservableCollection<ActionVM> PrivacyActions
        {
            get { return this.privacyActions; }
        }

        #endregion Public readonly collections

        #region Public functions

        /// <summary>
        /// Items are added in a fixed order that becomes each collection's order; only the
        /// description offers AddPrefixSuffix, only the GPS field offers Edit, and category and
        /// privacy get just ApplyValueToAll.
        /// </summary>
        public Web500pxUserDocumentVM(FileMetaInfo file) : base(file)
        {
            this.TitleActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Title));
            this.TitleActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Title));

            this.DescriptionActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Description));
            this.DescriptionActions.Add(new ActionVM(ActionVM.Actions.AddPrefixSuffix, ActionVM.Targets.Description));
            this.DescriptionActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Description));

            this.CategoryActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Category));

            this.TagsActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Tags));
            this.TagsActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Tags));

            this.GpsLocationActions.Add(new ActionVM(ActionVM.Actions.Edit, ActionVM.Targets.GpsLocation));
            this.GpsLocationActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.GpsLocation));
            this.GpsLocationActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.GpsLocation));

            this.PrivacyActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Privacy));

            // With no metadata every field keeps its default value; otherwise each is assigned
            // through its property, so notifications and validation run.
            if (file.MetaData != null)
            {
                this.Title = file.MetaData.GetProperty(MetadataDefinitions.CommonProperties.Title);
                this.Description = file.MetaData.GetProperty(MetadataDefinitions.CommonProperties.Description);
                this.GpsLocation = file.MetaData.GetGpsLocation();
                // Missing keywords become an empty string rather than null, and semicolons become
                // commas, e.g. "sea;sun" gives "sea,sun".
                this.Tags = (file.MetaData.GetProperty(MetadataDefinitions.CommonProperties.Keywords) ?? "")
                    .Replace(";", ",");
            }
        }

        #endregion Public functions

        #region Protected functions

        protected override void ApplyActionInternal(ActionBaseVM actionbase)
        {
            // Anything that is not this class's ActionVM is ignored.
            var action = actionbase as ActionVM;
            if (action == null)
            {
                return;
            }

            switch (action.Action)
            {
                case ActionVM.Actions.ApplyValueToAll:
                    // No value is copied here; ApplyGlobalActionInternal makes the copy from the
                    // originating document.
                    this.OnGlobalAction(action);
                    break;
                case ActionVM.Actions.AddPrefixSuffix:
                    // Only asks for the grouped edition panel to be expanded; the prefix and
                    // suffix arrive later through ApplyGroupedEditionChange.
                    this.OnUpdateGroupedEditionPanelExpansion(true);
                    break;
                case ActionVM.Actions.Clear:
                    switch (action.Target)
                    {
                        case ActionVM.Targets.Title:
                            // Text fields are cleared to null, so a later append in
                            // HandleSelectedMetaChangedInternal yields just the picked value.
                            this.Title = null;
                            break;
                        case ActionVM.Targets.Description:
                            this.Description = null;
                            break;
                        // Clear leaves the enum and boolean fields unchanged.
                        case ActionVM.Targets.Category:
                            break;
                        case ActionVM.Targets.IsSafe:
                            break;
                        case ActionVM.Targets.Tags:
                            this.Tags = null;
                            break;
                        case ActionVM.Targets.Licence:
                            break;
                        case ActionVM.Targets.GpsLocation:
                            this.GpsLocation = null;
                            break;
                        default:
                            break;
                    }
                    break;
                case ActionVM.Actions.Edit:
                    switch (action.Target)
                    {
                        case ActionVM.Targets.GpsLocation:
                            // Edit is handled only for the GPS location; for other targets it does
                            // nothing.
                            this.OnRequestGpsEditMode();
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Copies one field from the originating document into this one, returning unchanged when
        /// either argument is of another type; only ApplyValueToAll is acted on.
        /// </summary>
        protected override void ApplyGlobalActionInternal(ActionBaseVM actionbase, UserDocumentVM originatingDocument)
        {
            var action = actionbase as ActionVM;
            if (action == null)
            {
                return;
            }

            var originDoc = originatingDocument as Web500pxUserDocumentVM;
            if (originDoc == null)
            {
                return;
            }

            switch (action.Action)
            {
                case ActionVM.Actions.ApplyValueToAll:
                    switch (action.Target)
                    {
                        case ActionVM.Targets.Title:
                            this.Title = originDoc.Title;
                            break;
                        case ActionVM.Targets.Description:
                            this.Description = originDoc.Description;
                            break;
                        case ActionVM.Targets.Category:
                            // Enum and boolean values are copied by value; strings and the
                            // GeoLocation are shared references.
                            this.Category = originDoc.Category;
                            break;
                        case ActionVM.Targets.IsSafe:
                            this.IsSafe = originDoc.IsSafe;
                            break;
                        case ActionVM.Targets.Tags:
                            this.Tags = originDoc.Tags;
                            break;
                        case ActionVM.Targets.Licence:
                            this.Licence = originDoc.Licence;
                            break;
                        case ActionVM.Targets.GpsLocation:
                            this.GpsLocation = originDoc.GpsLocation;
                            break;
                        case ActionVM.Targets.Privacy:
                            // Going through the Privacy setter also announces IsPrivate on this
                            // document.
                            this.Privacy = originDoc.Privacy;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resolves the shared prefix and suffix text against a context built from this file and
        /// its Index, so one pattern can give a different result for each document.
        /// </summary>
        public override void ApplyGroupedEditionChange(OrganizeDocumentsVM.GroupedEditionData data)
        {
            var context = new RenameOutputRule.FileContextInfo(this.File, this.Index);
            this.DescriptionPrefix = RenameOutputRule.GetResolvedString(data.PrefixText, context);
            this.DescriptionSuffix = RenameOutputRule.GetResolvedString(data.SuffixText, context);
        }

        /// <summary>
        /// Appends the picked metadata's DisplayValue to the focused field; string concatenation
        /// treats a null field as empty, so the first append gives just the value.
        /// </summary>
        protected override void HandleSelectedMetaChangedInternal()
        {
            switch (this.SelectedFocusTarget)
            {
                case FocusTargets.Description:
                    this.Description += this.SelectedMetadata.DisplayValue;
                    break;
                case FocusTargets.Tags:
                    // No separator is inserted, so two picks in a row run together in the tags
                    // string.
                    this.Tags += this.SelectedMetadata.DisplayValue;
                    break;
                case FocusTargets.Title:
                // None falls through here, so a value goes to the title even before any field has
                // had focus.
                default:
                    this.Title += this.SelectedMetadata.DisplayValue;
                    break;
            }
        }

        /// <summary>
        /// This document type adds no checks of its own.
        /// </summary>
        protected override void ValidateInternal()
        {
        }

        /// <summary>
        /// No checks across the document list either.
        /// </summary>
        protected override void ValidateInternal(IList<UserDocumentVM> documents)
        {
        }

        #endregion Protected functions
    }
}
