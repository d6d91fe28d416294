/*
 * Holds the editable Picasa publishing fields of one media file: a summary with its own prefix and
 * suffix, a comment and a GPS location, seeded from the file's metadata when it has any. Each
 * field setter raises a change notification and then calls ValidateDocument, and the GpsLocation
 * setter also signals GeoMapPreviewData so the read-only map preview is rebuilt on its next read.
 * Three collections of ActionVM items describe the commands offered for each field.
 * ApplyActionInternal runs a local action, while ApplyValueToAll is handed to OnGlobalAction and
 * the copy itself is made in ApplyGlobalActionInternal from the originating document. Grouped
 * prefix and suffix edits and picked metadata values reach the fields through overrides of
 * base-class hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Map;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;

// Ignore Spelling: VM

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    public class PicasaUserDocumentVM : UserDocumentVM, IGeoLocalizableDocument
    {
        #region Public types

        /// <summary>
        /// Decides which text field receives picked metadata in HandleSelectedMetaChangedInternal;
        /// None and Summary both send it to Summary.
        /// </summary>
        public enum FocusTargets
        {
            None,
            Summary,
            Comment,
        }

        /// <summary>
        /// Pairs one operation with one field; the same pair builds the translated label and the
        /// statistics string, and selects the branch taken in ApplyActionInternal.
        /// </summary>
        public class ActionVM : UserDocumentVM.ActionBaseVM
        {
            #region Public types

            /// <summary>
            /// The numeric values are part of GetStatData's output (Clear 0, ApplyValueToAll 1,
            /// AddPrefixSuffix 2, Edit 3), so reordering or inserting members changes the recorded
            /// data.
            /// </summary>
            public enum Actions
            {
                Clear,
                ApplyValueToAll,
                AddPrefixSuffix,
                Edit,
            }

            public enum Targets
            {
                Summary,
                Comment,
                GpsLocation,
            }

            #endregion Public types

            #region Public properties

            public override string Label
            {
                // The resource key is built from the enum names, e.g. Clear on Summary gives
                // "PicasaAction_Clear_Summary", so renaming a member also needs its string key
                // renamed.
                get { return Translator.TryGetString(string.Format("PicasaAction_{0}_{1}", this.Action, this.Target)); }
            }

            public override OrganizeDocumentsVM.DocumentTypes DocumentType
            {
                get { return OrganizeDocumentsVM.DocumentTypes.Picasa; }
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
                // The "d" format writes the underlying integers rather than names, e.g.
                // AddPrefixSuffix on Comment gives "2:1".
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

        private readonly ObservableCollection<ActionVM> summaryActions = new ObservableCollection<ActionVM>();

        private readonly ObservableCollection<ActionVM> commentActions = new ObservableCollection<ActionVM>();

        private readonly ObservableCollection<ActionVM> gpsLocationActions = new ObservableCollection<ActionVM>();

        #endregion Internal fields

        #region Private fields

        private FocusTargets selectedFocusTarget = FocusTargets.None;

        private string summary;

        /// <summary>
        /// In this class it is written by ApplyGroupedEditionChange and kept apart from summary,
        /// which it does not alter.
        /// </summary>
        private string summaryPrefix;

        private string summarySuffix;

        private string comment;

        private GeoLocation gpsLocation;

        #endregion Private fields

        #region Public properties

        public override OrganizeDocumentsVM.DocumentTypes DocumentType
        {
            get { return OrganizeDocumentsVM.DocumentTypes.Picasa; }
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

        public string Summary
        {
            get { return this.summary; }
            set
            {
                this.summary = value;
                this.OnPropertyChanged("Summary");
                // Validation runs after the notification on every assignment, including the ones
                // made by the constructor.
                this.ValidateDocument();
            }
        }

        public string SummaryPrefix
        {
            get { return this.summaryPrefix; }
            set
            {
                this.summaryPrefix = value;
                this.OnPropertyChanged("SummaryPrefix");
                this.ValidateDocument();
            }
        }

        public string SummarySuffix
        {
            get { return this.summarySuffix; }
            set
            {
                this.summarySuffix = value;
                this.OnPropertyChanged("SummarySuffix");
                this.ValidateDocument();
            }
        }

        public string Comment
        {
            get { return this.comment; }
            set
            {
                this.comment = value;
                this.OnPropertyChanged("Comment");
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
                // Announcing GeoMapPreviewData makes bindings call its getter again, and that
                // getter is where the preview picks up the new location.
                this.OnPropertyChanged("GeoMapPreviewData");
                this.ValidateDocument();
            }
        }

        public ReadOnlyMapVM GeoMapPreviewData
        {
            // Reading has side effects: it rewrites the shared preview object, fixing the zoom at
            // 2 and turning off moving and zooming.
            get
            {
                this.geoMapPreviewData.DisplayName = this.File.File.Name;
                this.geoMapPreviewData.InitialZoomLevel = 2;
                this.geoMapPreviewData.IsMovable = false;
                this.geoMapPreviewData.IsZoomable = false;
                this.geoMapPreviewData.IsVisible = true;
                this.geoMapPreviewData.IsMarkerVisible = this.GpsLocation != null;

                // With no location the marker is hidden, but Latitude and Longitude keep whatever
                // values an earlier located read left.
                if (this.GpsLocation != null)
                {
                    GeoLocation.LongitudeLatitude loc = this.GpsLocation.ToLongitudeLatitude();
                    this.geoMapPreviewData.Latitude = loc.Latitude;
                    this.geoMapPreviewData.Longitude = loc.Longitude;
                }

                return this.geoMapPreviewData;
            }
        }

        #endregion Public properties

        #region Public readonly collections

        public ObservableCollection<ActionVM> SummaryActions
        {
            get { return this.summaryActions; }
        }

        public ObservableCollection<ActionVM> CommentActions
        {
            get { return this.commentActions; }
        }

        public ObservableCollection<ActionVM> GpsLocationActions
        {
            get { return this.gpsLocationActions; }
        }

        #endregion Public readonly collections

        #region Public functions

        /// <summary>
        /// Items are added in a fixed order, which becomes each collection's order; only the
        /// summary offers AddPrefixSuffix and only the GPS field offers Edit.
        /// </summary>
        public PicasaUserDocumentVM(FileMetaInfo file) : base(file)
        {
            this.SummaryActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Summary));
            this.SummaryActions.Add(new ActionVM(ActionVM.Actions.AddPrefixSuffix, ActionVM.Targets.Summary));
            this.SummaryActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Summary));

            this.CommentActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Comment));
            this.CommentActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Comment));

            this.GpsLocationActions.Add(new ActionVM(ActionVM.Actions.Edit, ActionVM.Targets.GpsLocation));
            this.GpsLocationActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.GpsLocation));
            this.GpsLocationActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.GpsLocation));

            // Fields are assigned through their properties, so each raises its notification and
            // runs validation; with no metadata all three stay null.
            if (file.MetaData != null)
            {
                this.Summary = file.MetaData.GetProperty(MetadataDefinitions.CommonProperties.Title);
                this.Comment = file.MetaData.GetProperty(MetadataDefinitions.CommonProperties.Description);
                this.GpsLocation = file.MetaData.GetGpsLocation();
            }
        }

        #endregion Public functions

        #region Protected functions

        /// <summary>
        /// Runs one action on this document only; anything that is not this class's ActionVM is
        /// ignored.
        /// </summary>
        protected override void ApplyActionInternal(ActionBaseVM actionbase)
        {
            var action = actionbase as ActionVM;
            if (action == null)
            {
                return;
            }

            switch (action.Action)
            {
                case ActionVM.Actions.ApplyValueToAll:
                    // No value is copied here; the copy happens in ApplyGlobalActionInternal,
                    // which reads it from the originating document.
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
                        case ActionVM.Targets.Summary:
                            // Set to null rather than an empty string, so a later append in
                            // HandleSelectedMetaChangedInternal yields just the picked value.
                            this.Summary = null;
                            break;
                        case ActionVM.Targets.Comment:
                            this.Comment = null;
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

            var originDoc = originatingDocument as PicasaUserDocumentVM;
            if (originDoc == null)
            {
                return;
            }

            switch (action.Action)
            {
                case ActionVM.Actions.ApplyValueToAll:
                    switch (action.Target)
                    {
                        case ActionVM.Targets.Summary:
                            this.Summary = originDoc.Summary;
                            break;
                        case ActionVM.Targets.Comment:
                            this.Comment = originDoc.Comment;
                            break;
                        case ActionVM.Targets.GpsLocation:
                            // The GeoLocation reference is assigned, so both documents then hold
                            // the same object.
                            this.GpsLocation = originDoc.GpsLocation;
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
            this.SummaryPrefix = RenameOutputRule.GetResolvedString(data.PrefixText, context);
            this.SummarySuffix = RenameOutputRule.GetResolvedString(data.SuffixText, context);
        }

        /// <summary>
        /// Appends the picked metadata's DisplayValue to the focused field; string concatenation
        /// treats a null field as empty, so the first append gives just the value.
        /// </summary>
        protected override void HandleSelectedMetaChangedInternal()
        {
            switch (this.SelectedFocusTarget)
            {
                case FocusTargets.Comment:
                    this.Comment += this.SelectedMetadata.DisplayValue;
                    break;
                case FocusTargets.Summary:
                // None falls through here, so a value goes to the summary even before any field
                // has had focus.
                default:
                    this.Summary += this.SelectedMetadata.DisplayValue;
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
