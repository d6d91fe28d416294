/*
 * Shows one set of editable metadata fields for a selection of documents (MetaItems), merging
 * their differing values into one label and one value per field, and writes validated edits back
 * to every selected document. Any change to MetaItems rebuilds FieldsValues through
 * UpdateFieldsValues, which first raises UnsavedChangesOverwrite if edits are pending, so a
 * listener can act on them. Each MetadataFieldVM is wired when it is added: MetaValueChanged
 * rebuilds the currentChanges snapshot, and MetaValueValidated goes through SetFieldValue into
 * IMetaContainer.Set. GPS values also drive a read-only map preview and Nominatim reverse lookups
 * for place names, and the date field gets shortcut entries for file dates and recently validated
 * dates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.UI.Controls.Map;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Web.Social.Nominatim;
using static Ixviro.Wpf.Controls.DateTimeInput;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    /// <summary>
    /// View model behind the grouped metadata editor. MetaItems is the input, FieldsValues holds
    /// the aggregated output, and currentChanges holds the pending edits that are reported before
    /// the selection is replaced.
    /// </summary>
    public class MetadataGroupedEditorVM : BaseLocalizedVM, INotifyPropertyChanged
    {

        /// <summary>
        /// Snapshot of pending edits passed to UnsavedChangesOverwrite handlers. It holds the
        /// documents the edits would apply to and one ValueChange per modified field.
        /// </summary>
        public class UnsavedChangesOverwriteEventArgs : EventArgs
        {
            /// <summary>
            /// Before/after preview of one modified field. The constructor computes display strings
            /// at once, and for GPS values it fills the legend properties later, from
            /// reverse-geocoding callbacks that raise PropertyChanged.
            /// </summary>
            public class ValueChange : BaseVM, INotifyPropertyChanged
            {
                /// <summary>
                /// Distinct, non-empty old values in first-seen order. They are filled only by the
                /// constructor.
                /// </summary>
                private readonly IList<string> oldValues = new List<string>();
                private string newDisplayValue;
                private string newValueLegend;
                private string oldDisplayValue;
                private string oldValueLegend;
                /// <summary>
                /// The switch below sets the display previews only for Keywords, DateTaken,
                /// GpsLocation and Rating. For any other field the getters fall back to the raw
                /// NewValue and to the old values joined with commas.
                /// </summary>
                public ValueChange(CommonMetaFields meta, string newVal, IList<string> oldVals)
                {

                    Meta = meta;
                    NewValue = newVal;
                    // A null oldVals list is treated as empty. Empty strings and repeats are
                    // dropped, so the old values ["a", "", "a", "b"] become ["a", "b"].
                    foreach (var oldVal in oldVals ?? new List<string>())
                        if (!string.IsNullOrEmpty(oldVal) && !OldValues.Contains(oldVal))
                            OldValues.Add(oldVal);

                    switch (meta)
                    {
                        case CommonMetaFields.Keywords:
                            // Preview new value
                            NewDisplayValue = MetadataSerializer.GetLabelFromValue(MetaCommonDataTypes.Array, NewValue);
                            // Preview old value
                            char arrayDelim = MetadataSerializer.ArrayDelimiters.First();
                            // Several old values may each hold several keywords. They are joined
                            // with one delimiter and then split on every known delimiter, so each
                            // keyword appears once on its own line. For example, the old values
                            // "x" and "x" plus "y" give x and y on two lines.
                            List<string> oldValuesPreview =
                                string.Join(arrayDelim.ToString(), OldValues)
                                      .Split(MetadataSerializer.ArrayDelimiters.ToArray())
                                      .Distinct()
                                      .ToList();
                            // If this list ends up empty, OldDisplayValue stays unset and its
                            // getter falls back to the comma-joined OldValues.
                            if (oldValuesPreview.Count > 0)
                                OldDisplayValue =
                                    string.Join(Environment.NewLine, oldValuesPreview);
                            break;
                        // Only the new date is formatted here. Old dates already arrive as labels
                        // from GetUnsavedChangesOverwriteEventArgs, so the OldDisplayValue
                        // fallback shows them as they are.
                        case CommonMetaFields.DateTaken:
                            // Preview new value
                            NewDisplayValue = MetadataSerializer.GetLabelFromValue(MetaCommonDataTypes.DateTime, NewValue);
                            break;
                        // The coordinates are shown at once through GeoLocation.ToString, and
                        // place names arrive later through NewValueLegend and OldValueLegend.
                        case CommonMetaFields.GpsLocation:
                            // Preview new value
                            if (!string.IsNullOrEmpty(NewValue))
                                try
                                {
                                    // If the value cannot be parsed, the empty catch leaves
                                    // NewDisplayValue unset, so the getter shows the raw NewValue
                                    // and no lookup is started.
                                    var location = new GeoLocation(NewValue);
                                    var latlon = location.ToLongitudeLatitude();

                                    NewDisplayValue = location.ToString();

                                    // Get place name async
                                    NominatimService.Current.ReverseSearchAsync(
                                        new NominatimProxy.ApiReverseSearchCriteria()
                                            {
                                                Latitude = latlon.Latitude,
                                                Longitude = latlon.Longitude,
                                                Zoom = 5,
                                                MaxResultCount = 1
                                            },
                                        (asyncRes) =>
                                            {
                                                // A failed lookup or an empty result leaves
                                                // NewValueLegend null. A found place name is also
                                                // passed to the auto-completion location list.
                                                if (asyncRes.IsSuccess)
                                                {
                                                    if (asyncRes.Data != null &&
                                                        asyncRes.Data.Count > 0 &&
                                                        !string.IsNullOrEmpty(asyncRes.Data[0].display_name))
                                                    {
                                                        // The setter raises PropertyChanged, so a bound
                                                        // legend updates whenever the callback runs.
                                                        NewValueLegend = asyncRes.Data[0].display_name;
                                                        AutoCompletionManager.Current.AddLocationAsync(
                                                            asyncRes.Data[0],
                                                            Thread.CurrentThread.CurrentUICulture,
                                                            null);
                                                    }
                                                }
                                            });
                                }
                                catch
                                {
                                }
                            // Old values
                            if (OldValues.Count > 0)
                            {
                                // Each old value that parses adds a line to the preview. Values
                                // that throw are skipped silently and do not stop the others.
                                var oldLocationsPreview = new List<string>();
                                foreach (var oldVal in OldValues)
                                    if (!string.IsNullOrEmpty(oldVal))
                                        try
                                        {
                                            var location = new GeoLocation(oldVal);
                                            var latlon = location.ToLongitudeLatitude();

                                            oldLocationsPreview.Add(location.ToString());

                                            // One reverse lookup is started per parsed old value.
                                            // The results are appended to OldValueLegend in the
                                            // order in which their callbacks run.
                                            NominatimService.Current.ReverseSearchAsync(
                                                new NominatimProxy.ApiReverseSearchCriteria()
                                                    {
                                                        Latitude = latlon.Latitude,
                                                        Longitude = latlon.Longitude,
                                                        Zoom = 5,
                                                        MaxResultCount = 1
                                                    },
                                                (asyncRes) =>
                                                    {
                                                        if (asyncRes.IsSuccess)
                                                        {
                                                            if (asyncRes.Data != null &&
                                                                asyncRes.Data.Count > 0 &&
                                                                !string.IsNullOrEmpty(asyncRes.Data[0].display_name))
                                                            {
                                                                // A newline is added only after the first name, so
                                                                // three results give three lines with no leading
                                                                // blank line.
                                                                if (!string.IsNullOrEmpty(OldValueLegend))
                                                                    OldValueLegend += Environment.NewLine;
                                                                OldValueLegend += asyncRes.Data[0].display_name;
                                                                AutoCompletionManager.Current.AddLocationAsync(
                                                                    asyncRes.Data[0],
                                                                    Thread.CurrentThread.CurrentUICulture,
                                                                    null);
                                                            }
                                                        }
                                                    });
                                        }
                                        catch
                                        {
                                        }


                                // If no old value parsed, the OldDisplayValue getter falls back to
                                // the comma-joined raw OldValues.
                                if (oldLocationsPreview.Count > 0)
                                    OldDisplayValue =
                                        string.Join(Environment.NewLine, oldLocationsPreview);
                            }



                            break;
                        case CommonMetaFields.Rating:
                            // Preview new value
                            int iRating = 0;
                            // A non-numeric new rating leaves NewDisplayValue unset, so the raw
                            // string is shown. A value of "4" shows as "4 / 5".
                            if (!string.IsNullOrEmpty(NewValue) &&
                                int.TryParse(NewValue, out iRating))
                                NewDisplayValue = string.Format("{0} / 5", iRating);
                            // Preview old value
                            if (OldValues.Count > 0)
                            {
                                // Old ratings may be single values or lists joined by ',' or ';'.
                                // For example, the old values "3" and "5;3" split into "3", "5",
                                // "3", and Distinct reduces them to "3" and "5".
                                var ordRatings =
                                    string.Join(",", OldValues).Split(new[] { ',', ';' }).Distinct().ToList();
                                if (ordRatings.Count > 0)
                                {
                                    // Parsed ratings are kept once each. Non-numeric parts are
                                    // dropped, and iRating is reused as the out target.
                                    var iOldRatings = new List<int>();
                                    foreach (var oldRating in ordRatings)
                                        if (!string.IsNullOrEmpty(oldRating) && int.TryParse(oldRating, out iRating) &&
                                            !iOldRatings.Contains(iRating))
                                            iOldRatings.Add(iRating);

                                    // The ratings are sorted in ascending order before formatting,
                                    // so 5 and 3 show as "3 / 5" and "5 / 5" on separate lines.
                                    if (iOldRatings.Count > 0)
                                        OldDisplayValue =
                                            string.Join(
                                                Environment.NewLine,
                                                iOldRatings.OrderBy((v) => v).Select(
                                                    (v) => string.Format("{0} / 5", v)));
                                }
                            }
                            break;
                    }
                }

                #region INotifyPropertyChanged Members

                /// <summary>
                /// Explicit interface implementation that forwards subscriptions to the inherited
                /// PropertyChanged event.
                /// </summary>
                event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
                {
                    add { PropertyChanged += value; }
                    remove { PropertyChanged -= value; }
                }

                #endregion

                #region Properties

                /// <summary>
                /// The metadata field
                /// </summary>
                public CommonMetaFields Meta { get; protected set; }
                /// <summary>
                /// Gets the new value.
                /// </summary>
                /// <value>The new value.</value>
                public string NewValue { get; protected set; }
                /// <summary>
                /// Gets the new display value.
                /// </summary>
                /// <value>The new display value.</value>
                public string NewDisplayValue
                {
                    // Falls back to the raw NewValue when no formatted preview was produced.
                    get { return !string.IsNullOrEmpty(newDisplayValue) ? newDisplayValue : NewValue; }
                    protected set { newDisplayValue = value; }
                }

                /// <summary>
                /// Gets the new value legend.
                /// </summary>
                /// <value>The new value legend.</value>
                public string NewValueLegend
                {
                    get { return newValueLegend; }
                    // Raises PropertyChanged because it is assigned from an asynchronous lookup
                    // callback after construction.
                    protected set { newValueLegend = value; OnPropertyChanged("NewValueLegend"); }
                }


                /// <summary>
                /// Gets the old values.
                /// </summary>
                /// <value>The old values.</value>
                public IList<string> OldValues
                {
                    get { return oldValues; }
                }
                /// <summary>
                /// Gets the old display value.
                /// </summary>
                /// <value>The old display value.</value>
                public string OldDisplayValue
                {
                    get
                    {
                        // Falls back to the old values joined with ", " when the constructor built
                        // no multi-line preview.
                        return !string.IsNullOrEmpty(oldDisplayValue)
                                   ? oldDisplayValue
                                   : string.Join(", ", OldValues);
                    }
                    protected set { oldDisplayValue = value; }
                }

                /// <summary>
                /// Gets the old value legend.
                /// </summary>
                /// <value>The old value legend.</value>
                public string OldValueLegend
                {
                    get { return oldValueLegend; }
                    // Raises PropertyChanged because lookup callbacks append to it after
                    // construction.
                    protected set { oldValueLegend = value; OnPropertyChanged("OldValueLegend"); }
                }

                #endregion
            }

            /// <summary>
            /// Gets or sets the context data.
            /// </summary>
            /// <value>The context data.</value>
            public object ContextData { get; set; }

            /// <summary>
            /// Gets a value indicating whether this instance is empty.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if this instance is empty; otherwise, <c>false</c>.
            /// </value>
            public bool IsEmpty
            {
                get
                {
                    // True when there is nothing to report: no affected documents or no modified
                    // fields. SendUnsavedChangesEventIfNeeded raises nothing in that case.
                    return Documents.Count == 0 || UnsavedChanges.Count == 0;
                }
            }

            /// <summary>
            /// Keyed by field, so each field has at most one entry. Dictionary.Add in
            /// GetUnsavedChangesOverwriteEventArgs would throw if one field appeared twice in
            /// FieldsValues.
            /// </summary>
            private readonly IDictionary<CommonMetaFields, ValueChange> unsavedChanges
                = new Dictionary<CommonMetaFields, ValueChange>();
            /// <summary>
            /// Gets the unsaved changes.
            /// </summary>
            /// <value>The unsaved changes.</value>
            public IDictionary<CommonMetaFields, ValueChange> UnsavedChanges
            {
                get { return unsavedChanges; }
            }


            private IList<IMetaContainer> documents = new List<IMetaContainer>();
            /// <summary>
            /// Gets the documents.
            /// </summary>
            /// <value>The documents.</value>
            public IList<IMetaContainer> Documents
            {
                get { return documents; }
            }

            /// <summary>
            /// Compact diagnostic form, for example
            /// "IsEmpty=False||Document=&lt;id&gt;||Keywords=&lt;new value&gt;". It lists every
            /// document id, then every pending field with its new value.
            /// </summary>
            public override string ToString()
            {
                var s = new StringBuilder("IsEmpty=" + IsEmpty);
                foreach (var doc in Documents)
                    s.Append("||Document=" + doc.Id);
                foreach (var unsavedChange in UnsavedChanges)
                    s.Append("||" + unsavedChange.Key + "=" + unsavedChange.Value.NewValue);
                return s.ToString();
            }

        }


        #region Private Methods

        /// <summary>
        /// Builds a fresh snapshot from the current selection and fields. With no MetaItems it
        /// returns an empty snapshot whose IsEmpty is true. Fields count as changed when either
        /// their value or their tag differs.
        /// </summary>
        private UnsavedChangesOverwriteEventArgs GetUnsavedChangesOverwriteEventArgs()
        {
            var args = new UnsavedChangesOverwriteEventArgs();
            // Which documents are affected by the changes?
            if (MetaItems.Count == 0)
                return args;
            // Every selected document is listed, because validated edits are written to all of
            // them.
            foreach (var meta in MetaItems)
                args.Documents.Add(meta);
            // What are theses changes ?
            foreach (var field in
                FieldsValues.Where(f => f.IsMetaValueModified || f.IsTagModified).ToList())
            {
                // Get all unique old values
                var oldValues = MetaItems.Select(m =>
                                                 MetadataSerializer.GetLabelFromValue(
                                                     field.MetaFieldType,
                                                     m.Get(field.MetaField))).Distinct().ToList();
                // Get value display expression
                string newValue = field.MetaValue;

                // For dates, the tag carries the shortcut choice. A file-date shortcut is shown
                // with the shortcut label, because the real date differs per document and is
                // resolved only in SetFieldValue.
                if (field.MetaFieldType == MetaCommonDataTypes.DateTime && !string.IsNullOrEmpty(field.Tag))
                {
                    string tag = field.Tag;
                    if (tag == DateShortcutFileModificationDateTag ||
                        tag == DateShortcutFileCreationDateTag) // date shortcut
                        newValue = Translator.GetString("DateShortcut");
                    else if (string.IsNullOrEmpty(newValue))
                        newValue = Translator.GetString("Empty");
                }
                else if (string.IsNullOrEmpty(newValue))
                    newValue = Translator.GetString("Empty");

                // The old values are labels collected per document through GetLabelFromValue, with
                // repeats removed. ValueChange removes empty ones and repeats again.
                args.UnsavedChanges.Add(
                    field.MetaField, new UnsavedChangesOverwriteEventArgs.ValueChange(field.MetaField, newValue,
                                                                                      oldValues));
            }
            return args;
        }

        #endregion



        #region Protected Properties

        /// <summary>
        /// Each of these labels is looked up on every access, so they follow the current UI
        /// language without being cached.
        /// </summary>
        protected string MultipleValuesLabel
        {
            get { return Translator.GetString(MetadataTranslationKeys.ManyValues); }
        }

        protected string EmptyValueLabel
        {
            get { return Translator.GetString(MetadataTranslationKeys.NoValues); }
        }

        protected string InvalidValueLabel
        {
            get { return Translator.GetString(MetadataTranslationKeys.InvalidValue); }
        }

        protected string AdditionnalValuesLabel
        {
            get { return Translator.GetString(MetadataTranslationKeys.AdditonalValue); }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Tag values that mark the date shortcuts. They are compared with MetadataFieldVM.Tag in
        /// GetUnsavedChangesOverwriteEventArgs and with the context in SetFieldValue.
        /// </summary>
        public const string DateShortcutEmptyTag = "Empty";
        public const string DateShortcutFileCreationDateTag = "FileCreationDate";
        public const string DateShortcutFileModificationDateTag = "FileModificationDate";

        /// <summary>
        /// One entry per metadata field. Entries are created once by UpdateFieldsValues and then
        /// updated in place, which keeps their event handlers attached.
        /// </summary>
        private readonly ObservableCollection<MetadataFieldVM> fieldsValues = new ObservableCollection<MetadataFieldVM>();
        /// <summary>
        /// The metadata fields
        /// </summary>
        public ObservableCollection<MetadataFieldVM> FieldsValues
        {
            get { return fieldsValues; }
        }

        private readonly ObservableCollection<IMetaContainer> metaItems = new ObservableCollection<IMetaContainer>();
        /// <summary>
        /// A single preview instance that is reused. UpdateGpsFieldLocation moves its marker and
        /// coordinates rather than replacing it.
        /// </summary>
        private readonly Controls.Map.ReadOnlyMapVM geoMapPreviewData = new Controls.Map.ReadOnlyMapVM();
        /// <summary>
        /// The addressed documents
        /// </summary>
        public ObservableCollection<IMetaContainer> MetaItems
        {
            get { return metaItems; }
        }

        public ReadOnlyMapVM GeoMapPreviewData
        {
            // Each read reapplies the fixed display settings (world zoom, no panning or zooming)
            // and shows the map only while documents are selected.
            get
            {
                geoMapPreviewData.DisplayName = "";
                geoMapPreviewData.InitialZoomLevel = 3; // world
                geoMapPreviewData.IsMovable = false;
                geoMapPreviewData.IsZoomable = false;
                geoMapPreviewData.IsVisible = MetaItems.Count > 0;
                return geoMapPreviewData;
            }
        }

        /// <summary>
        /// Holds the three placeholder labels (no values, many values, additional values) in the
        /// current language. It is rebuilt on culture change.
        /// </summary>
        private readonly ObservableCollection<string> tagBlackList = new ObservableCollection<string>();
        /// <summary>
        /// The tag black list
        /// </summary>
        public ObservableCollection<string> TagBlackList
        {
            get { return tagBlackList; }
        }

        private double computedFieldColumnWidth;
        /// <summary>
        /// The computed field column width
        /// </summary>
        public double ComputedFieldColumnWidth
        {
            get { return computedFieldColumnWidth; }
            set
            {
                computedFieldColumnWidth = value;
                OnPropertyChanged("ComputedFieldColumnWidth");
            }
        }

        /// <summary>
        /// Only the value flags count here, so a field whose tag changed but whose value did not
        /// leaves this false.
        /// </summary>
        public bool HasUnsavedChanges
        {
            get
            {
                return FieldsValues.Any((i) => i.IsMetaValueModified);

            }
        }

        private MetadataGroupedEditor.ValidationModes selectedValidationMode;

        /// <summary>
        /// Gets or sets the selected validation mode.
        /// </summary>
        /// <value>The selected validation mode.</value>
        public MetadataGroupedEditor.ValidationModes SelectedValidationMode
        {
            get { return selectedValidationMode; }
            set
            {
                selectedValidationMode = value;
                OnPropertyChanged("SelectedValidationMode");
            }
        }

        private string gpsLocationLabel;
        /// <summary>
        /// Gets or sets the GPS location label.
        /// </summary>
        /// <value>The GPS location label.</value>
        public string GpsLocationLabel
        {
            get { return gpsLocationLabel; }
            set
            {
                gpsLocationLabel = value;
                OnPropertyChanged("GpsLocationLabel");
            }
        }


        public bool IsGpsMetaValueModified
        {
            get
            {
                // Returns false when no GpsLocation field exists yet, which is the default of
                // FirstOrDefault on a bool sequence.
                return FieldsValues.Where((f) => f.MetaField == CommonMetaFields.GpsLocation)
                           .Select((f) => f.IsMetaValueModified).FirstOrDefault();
            }
        }

        private bool isMapRollover;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is map rollover.
        /// </summary>
        /// <value><c>true</c> if this instance is map rollover; otherwise, <c>false</c>.</value>
        public bool IsMapRollover
        {
            get { return isMapRollover; }
            set { isMapRollover = value; OnPropertyChanged("IsMapRollover"); }
        }

        private bool isEditing;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is editing.
        /// </summary>
        /// <value><c>true</c> if this instance is editing; otherwise, <c>false</c>.</value>
        public bool IsEditing
        {
            get { return isEditing; }
            set { isEditing = value; OnPropertyChanged("IsEditing"); }
        }


        private readonly ObservableCollection<Shortcut> shortcuts = new ObservableCollection<Shortcut>();
        /// <summary>
        /// Gets the shortcuts.
        /// </summary>
        /// <value>The shortcuts.</value>
        public ObservableCollection<Shortcut> Shortcuts
        {
            get { return shortcuts; }
        }

        /// <summary>
        /// Starts from the UI culture at construction and is replaced with the new culture's short
        /// date pattern in UpdateInternal.
        /// </summary>
        private string dateEditFormat = CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern;
        /// <summary>
        /// Gets or sets the date edit format.
        /// </summary>
        /// <value>The date edit format.</value>
        public string DateEditFormat
        {
            get { return dateEditFormat; }
            set { dateEditFormat = value; OnPropertyChanged("DateEditFormat"); }
        }

        /// <summary>
        /// Most-recent-first list of up to four dates written to DateTaken. It is filled by
        /// AddLastValidatedDate and shown as shortcuts by UpdateDateTakenShorcuts.
        /// </summary>
        private readonly IList<DateTime> lastValidatedDates = new List<DateTime>();
        /// <summary>
        /// Gets the last validated dates.
        /// </summary>
        /// <value>The last validated dates.</value>
        public IList<DateTime> LastValidatedDates
        {
            get { return lastValidatedDates; }
        }


        public MetadataFieldVM GpsMetadataField
        {
            get { return FieldsValues.Where((f) => f.MetaField == CommonMetaFields.GpsLocation).FirstOrDefault(); }
        }


        private bool isReadOnly;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly
        {
            // The view is also read-only when no selected document has editable metadata, which
            // includes the case of an empty selection.
            get
            {
                return isReadOnly || !MetaItems.Any(m => m.HasEditableMeta);
            }
            set
            {
                // Only the stored flag is compared. A change that comes only from MetaItems raises
                // its notice in MetaItems_CollectionChanged instead.
                if (isReadOnly != value)
                {
                    isReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                    // Fields are rebuilt so that every field's IsEnabled picks up the new state.
                    UpdateFieldsValues();
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the pending-edit snapshot before the selection is reloaded, and also when
        /// SendUnsavedChangesEventIfNeeded is called directly.
        /// </summary>
        public event EventHandler<UnsavedChangesOverwriteEventArgs> UnsavedChangesOverwrite;
        protected void OnUnsavedChangesOverwrite(UnsavedChangesOverwriteEventArgs args)
        {
            if (UnsavedChangesOverwrite != null)
                UnsavedChangesOverwrite(this, args);
        }

        public event EventHandler SelectionChanged;
        protected void OnSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, new EventArgs());
        }

        /// <summary>
        /// Asks listeners to show a value for a field without writing it to any document. It is
        /// raised only through UpdateDisplayedValues.
        /// </summary>
        public event EventHandler<Core.Utils.EventArgs<KeyValuePair<CommonMetaFields, string>>> UpdateFieldDisplayValue;

        protected void OnUpdateFieldDisplayValue(CommonMetaFields field, string value)
        {
            if (UpdateFieldDisplayValue != null)
                UpdateFieldDisplayValue(this, new Core.Utils.EventArgs<KeyValuePair<CommonMetaFields, string>>(new KeyValuePair<CommonMetaFields, string>(field, value)));
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { PropertyChanged += value; }
            remove { PropertyChanged -= value; }
        }

        #endregion

        /// <summary>
        /// Pending-edit snapshot. It is rebuilt after every field value change and after every
        /// write, and is replaced with an empty one only when the event is sent with forceReset.
        /// </summary>
        private UnsavedChangesOverwriteEventArgs currentChanges = new UnsavedChangesOverwriteEventArgs();

        /// <summary>
        /// The collection handlers are attached before the first UpdateFieldsValues call, so the
        /// fields it creates get their value handlers as they are added. Without that order, edits
        /// in those fields would never reach the documents.
        /// </summary>
        public MetadataGroupedEditorVM()
            : base()
        {

            MetaItems.CollectionChanged += MetaItems_CollectionChanged;
            FieldsValues.CollectionChanged += FieldsValues_CollectionChanged;
            UpdateFieldsValues();

            UpdateTagBlackList();
        }


        /// <summary>
        /// Splits a stored value into its parts. An empty value gives an empty list, an array field
        /// gives its deserialized items (or an empty list if that yields null), and any other type
        /// gives one trimmed value.
        /// </summary>
        public static IList<string> DeserializeMetaValue(CommonMetaFields meta, string value)
        {
            if (string.IsNullOrEmpty(value))
                return new List<string>();
            return MetadataReferential.GetCommonMetaDataTypes(meta) == MetaCommonDataTypes.Array ?
                    (IList<string>)MetadataSerializer.Deserialize(MetaCommonDataTypes.Array, value) ?? new List<string>() :
                    new List<string>() { value.Trim() };
        }

        /// <summary>
        /// Rebuilds every field from the current selection. Pending edits are reported first,
        /// because overwriting the fields discards them. The method ends by refreshing the date
        /// shortcuts and raising SelectionChanged.
        /// </summary>
        public void UpdateFieldsValues()
        {
            SendUnsavedChangesEventIfNeeded(false);

            // With nothing selected, every mapped field is blanked and disabled, and the GPS
            // marker and map are turned off.
            if (MetaItems.Count == 0)
            {
                // Reset fields
                foreach (var pair in MetadataReferential.GetMetadataTypeMappings())
                {
                    // An existing field is updated in place rather than replaced, so its
                    // subscriptions and bindings stay valid.
                    var field = FieldsValues.Where((f) => f.MetaField == pair.Key).FirstOrDefault();
                    if (field == null)
                    {
                        field = new MetadataFieldVM(pair.Key, pair.Value)
                        {
                            Label = string.Empty,
                            PreviousLabel = string.Empty,
                            MetaValue = string.Empty,
                            MetaPreviousValue = string.Empty,
                            Tag = null,
                            PreviousTag = null,
                            IsEnabled = false,
                            Container = this
                        };
                        FieldsValues.Add(field);
                    }
                    else
                    {
                        field.Label = string.Empty;
                        field.PreviousLabel = string.Empty;
                        field.MetaValue = string.Empty;
                        field.MetaPreviousValue = string.Empty;
                        field.Tag = null;
                        field.PreviousTag = null;
                        field.IsEnabled = false;
                    }
                    field.UpdateAvailableActions();
                }
                // Reset GPS
                UpdateGpsFieldLocation(null);
                GeoMapPreviewData.IsEnabled = false;
            }
            else
            {
                // Add fields
                var unicityCount = new Dictionary<CommonMetaFields, IList<string>>();
                // Pool of value occurrences per field: how many times each value appears across
                // the selected documents. Array fields use it to find the values that every
                // document shares.
                var unicityMetas = new Dictionary<CommonMetaFields, IDictionary<string, int>>();
                // Number of values per document
                var documentValueCounts = new Dictionary<CommonMetaFields, IDictionary<string, int>>();
                // Every value of CommonMetaFields is scanned, not only the mapped ones, so this
                // branch can create fields that the empty-selection branch does not.
                foreach (CommonMetaFields meta in Enum.GetValues(typeof(CommonMetaFields)))
                {
                    unicityMetas.Add(meta, new Dictionary<string, int>());
                    unicityCount.Add(meta, new List<string>());
                    documentValueCounts.Add(meta, new Dictionary<string, int>());

                    foreach (var metaItem in MetaItems)
                    {

                        string metaItemValue = metaItem.Get(meta);
                        // An empty non-array value is recorded as the distinct value "", so one
                        // empty document and one dated document give two distinct values and a
                        // many-values label. Empty arrays are skipped entirely and get no entry in
                        // documentValueCounts.
                        if (string.IsNullOrEmpty(metaItemValue))
                        {
                            // An empty value counts as a distinct value, except for arrays
                            if (MetadataReferential.GetCommonMetaDataTypes(meta) != MetaCommonDataTypes.Array &&
                                !unicityCount[meta].Contains(string.Empty))
                                unicityCount[meta].Add(string.Empty);
                            continue;
                        }
                        var metaValues = DeserializeMetaValue(meta, metaItemValue);

                        // Manage distincts files
                        foreach (var fieldValue in metaValues)
                        {
                            if (!unicityCount[meta].Contains(fieldValue))
                                unicityCount[meta].Add(fieldValue);

                            // unicity pool
                            if (!unicityMetas[meta].ContainsKey(fieldValue))
                                unicityMetas[meta].Add(fieldValue, 0);
                            // Counts one per occurrence, so a value present in all three selected
                            // documents ends at 3.
                            unicityMetas[meta][fieldValue]++;
                        }
                        // Records how many values each document has for this field. Document ids
                        // must be unique within the selection, because Dictionary.Add throws on a
                        // repeated key.
                        documentValueCounts[meta].Add(metaItem.Id, metaValues.Count);
                    }
                }


                foreach (var pair in unicityCount)
                {
                    var field = FieldsValues.Where((f) => f.MetaField == pair.Key).FirstOrDefault();

                    string sLabel = string.Empty;
                    string sValue = string.Empty;
                    switch (MetadataReferential.GetCommonMetaDataTypes(pair.Key))
                    {
                        case MetaCommonDataTypes.DateTime:
                            // Dates are stored as tick counts. With one distinct positive tick
                            // value, the label is the short date and the value is the tick string.
                            // A value that does not parse, or is not positive, gives the invalid
                            // label. Two or more distinct values, counting an empty one, give the
                            // many-values label and an empty value.
                            if (pair.Value.Count == 0 ||
                                (pair.Value.Count == 1 && string.IsNullOrEmpty(pair.Value[0])))
                            {
                                sLabel = EmptyValueLabel;
                            }
                            else
                            {
                                sLabel = MultipleValuesLabel;
                                sValue = string.Empty;
                                if (pair.Value.Count == 1)
                                {
                                    long longValue = 0;
                                    if (long.TryParse(pair.Value[0], out longValue) && longValue > 0)
                                    {
                                        DateTime dVal = new DateTime(longValue);
                                        sLabel = dVal.ToShortDateString();
                                        sValue = string.Concat(longValue);
                                    }
                                    else
                                        sLabel = InvalidValueLabel;
                                }
                            }
                            break;
                        case MetaCommonDataTypes.Text:
                            if (pair.Value.Count == 0 ||
                                (pair.Value.Count == 1 && string.IsNullOrEmpty(pair.Value[0])))
                            {
                                sLabel = EmptyValueLabel;
                                sValue = string.Empty;
                            }
                            else
                            {
                                // The text is shown only when all documents agree. Otherwise the
                                // value stays empty under the many-values label.
                                sLabel = pair.Value.Count == 1 ? pair.Value[0] : MultipleValuesLabel;
                                sValue = pair.Value.Count == 1 ? pair.Value[0] : "";
                            }
                            break;
                        case MetaCommonDataTypes.Array:
                            // An empty pool means no selected document has any item in this field.
                            if (unicityMetas[pair.Key].Count == 0 ||
                                (unicityMetas[pair.Key].Count == 1 && string.IsNullOrEmpty(pair.Value[0]))) // Not setted -> no value
                            {
                                sLabel = EmptyValueLabel;
                                sValue = string.Empty;
                            }
                            else
                            {
                                // Values shared by all the documents
                                var commonValues = unicityMetas[pair.Key].Where((p) => p.Value == MetaItems.Count)
                                                                         .Select((p) => p.Key).ToList();
                                // True when every document with values holds exactly the shared
                                // ones. For example, if A holds cat and dog and B holds cat, the
                                // shared list is [cat], and A's count of 2 differs from 1, so the
                                // label becomes cat plus the additional-values suffix while the
                                // value keeps only cat.
                                bool hasNoAdditionalValues = !documentValueCounts[pair.Key].Any((p) => p.Value != commonValues.Count);
                                // With no value shared by every document (for example when any
                                // selected document has this field empty), the field shows the
                                // many-values label and an empty value.
                                sLabel = commonValues.Count > 0
                                             ? MetadataSerializer.Serialize(MetaCommonDataTypes.Array, commonValues) +
                                               (hasNoAdditionalValues ? "" : " + " + AdditionnalValuesLabel)
                                             : MultipleValuesLabel;
                                sValue = commonValues.Count > 0
                                             ? MetadataSerializer.Serialize(MetaCommonDataTypes.Array, commonValues) ?? string.Empty
                                             : string.Empty;
                            }
                            break;
                        case MetaCommonDataTypes.Double:
                            // Number fields use "-1" as the value whenever there is no single
                            // positive number. Zero or a negative number is labeled empty, and
                            // text that does not parse is labeled invalid.
                            if (pair.Value.Count == 0 ||
                                (pair.Value.Count == 1 && string.IsNullOrEmpty(pair.Value[0])))
                            {
                                sLabel = EmptyValueLabel;
                                sValue = "-1";
                            }
                            else
                            {
                                sLabel = MultipleValuesLabel;
                                sValue = "-1";
                                if (pair.Value.Count == 1)
                                {
                                    double doubleValue = 0;
                                    if (!double.TryParse(pair.Value[0], out doubleValue))
                                        sLabel = InvalidValueLabel;
                                    else if (doubleValue <= 0)
                                        sLabel = EmptyValueLabel;
                                    else
                                    {
                                        sLabel = doubleValue.ToString();
                                        sValue = doubleValue.ToString();
                                    }
                                }
                            }
                            break;
                        case MetaCommonDataTypes.GPSCoordinates:
                            // The marker and place label are cleared first. Only a single shared
                            // location turns them back on, through UpdateGpsFieldLocation.
                            geoMapPreviewData.IsMarkerVisible = false;
                            GpsLocationLabel = null;
                            if (pair.Value.Count == 0 ||
                                (pair.Value.Count == 1 && string.IsNullOrEmpty(pair.Value[0])))
                            {
                                sLabel = EmptyValueLabel;
                                sValue = string.Empty;
                            }
                            else
                            {
                                sLabel = pair.Value.Count == 1 ? pair.Value[0] : MultipleValuesLabel;
                                sValue = pair.Value.Count == 1 ? pair.Value[0] : "";
                                if (pair.Value.Count == 1)
                                {
                                    // Just one (unicity Gps mode)
                                    GeoLocation gps = null;
                                    // An unparsable location leaves gps null, so
                                    // UpdateGpsFieldLocation clears the marker and the field
                                    // value. The field's MetaValue set there is then replaced just
                                    // below by sValue.
                                    try
                                    {
                                        gps = new GeoLocation(pair.Value[0]);
                                    }
                                    catch
                                    {
                                    }
                                    UpdateGpsFieldLocation(gps);
                                }
                            }
                            break;
                    }

                    // Current and previous values are set to the same thing, which makes the
                    // freshly loaded state the baseline for later edits.
                    if (field == null)
                    {
                        field = new MetadataFieldVM(pair.Key, MetadataReferential.GetCommonMetaDataTypes(pair.Key))
                        {
                            Label = sLabel,
                            PreviousLabel = sLabel,
                            MetaValue = sValue,
                            MetaPreviousValue = sValue,
                            IsEnabled = !IsReadOnly,
                            Container = this
                        };
                        FieldsValues.Add(field);
                    }
                    else
                    {
                        field.Label = sLabel;
                        field.PreviousLabel = sLabel;
                        field.MetaValue = sValue;
                        field.MetaPreviousValue = sValue;
                        field.IsEnabled = !IsReadOnly;
                        // The map follows the GPS field's enabled state only when an existing
                        // field is updated. New fields leave the map as it was.
                        if (field.MetaField == CommonMetaFields.GpsLocation)
                            GeoMapPreviewData.IsEnabled = field.IsEnabled;
                    }

                    field.UpdateAvailableActions();
                }
            }

            UpdateDateTakenShorcuts();

            // HasUnsavedChanges is re-announced because every field was just reset to its
            // baseline.
            OnPropertyChanged("FieldsValues");
            OnPropertyChanged("HasUnsavedChanges");
            OnSelectionChanged();
        }

        /// <summary>
        /// Points the map preview at the location, or hides the marker when location is null. It
        /// also writes the location in "L" format into the GPS field, if one exists, and starts a
        /// reverse lookup for its place name.
        /// </summary>
        public void UpdateGpsFieldLocation(GeoLocation location)
        {
            if (location != null)
            {
                geoMapPreviewData.IsMarkerVisible = true;
            }
            else
            {
                geoMapPreviewData.IsMarkerVisible = false;
            }

            var fld = FieldsValues.Where((f) => f.MetaField == CommonMetaFields.GpsLocation).FirstOrDefault();
            if (fld != null)
                fld.MetaValue = (location == null) ? string.Empty : location.ToString("L");

            // The old place name is cleared right away, so it never shows next to the new
            // coordinates while the lookup is running.
            GpsLocationLabel = null;
            if (location != null)
            {
                // Lookup location label, using Nominatim
                var latlon = location.ToLongitudeLatitude();
                geoMapPreviewData.Latitude = latlon.Latitude;
                geoMapPreviewData.Longitude = latlon.Longitude;

                // Asks for one result at a coarse zoom level of 5. The callback sets the place
                // name, or the unknown-location label when the lookup fails or returns no name.
                NominatimService.Current.ReverseSearchAsync(
                    new NominatimProxy.ApiReverseSearchCriteria()
                        {
                            Latitude = latlon.Latitude,
                            Longitude = latlon.Longitude,
                            Zoom = 5,
                            MaxResultCount = 1
                        },
                    (asyncRes) =>
                        {
                            if (asyncRes.IsSuccess &&
                                asyncRes.Data != null &&
                                asyncRes.Data.Count > 0 &&
                                !string.IsNullOrEmpty(asyncRes.Data[0].display_name))
                            {
                                GpsLocationLabel = asyncRes.Data[0].display_name;
                                AutoCompletionManager.Current.AddLocationAsync(
                                    asyncRes.Data[0],
                                    Thread.CurrentThread.CurrentUICulture,
                                    null);
                            }
                            else
                                GpsLocationLabel = Translator.GetString(MetadataTranslationKeys.UnknownLocation); // no result, set to unknow
                        });
            }


            // Raised again even though the setter also raises it, so bindings refresh when
            // location is null and no callback runs.
            OnPropertyChanged("GpsLocationLabel");
        }

        /// <summary>
        /// Writes a value to every selected document and then makes it the field's new baseline.
        /// For DateTaken, a file-date shortcut in context is resolved per document: each file gets
        /// its own creation or modification ticks, and documents that are not files get the raw
        /// value.
        /// </summary>
        public void SetFieldValue(CommonMetaFields meta, string value, string context = null)
        {
            // With nothing selected there is nothing to write, and neither the field baseline nor
            // the snapshot is touched.
            if (MetaItems.Count() == 0) return;

            foreach (var item in MetaItems)
            {
                IFileMetaContainer fileItem;
                string sDate = value;
                DateTime dVal;
                if (meta == CommonMetaFields.DateTaken && !string.IsNullOrEmpty(context))
                {
                    if (context == DateShortcutFileModificationDateTag)
                    {
                        if ((fileItem = (item as IFileMetaContainer)) != null)
                        {
                            dVal = fileItem.ModificationDate;
                            sDate = dVal.Ticks.ToString();
                        }
                    }
                    else if (context == DateShortcutFileCreationDateTag)
                    {
                        if ((fileItem = (item as IFileMetaContainer)) != null)
                        {
                            dVal = fileItem.CreationDate;
                            sDate = dVal.Ticks.ToString();
                        }
                    }
                }
                // sDate starts as the raw value, so for every field other than DateTaken it is the
                // value that gets written.
                item.Set(meta, sDate);
            }

            // Update document navigation history
            var field = FieldsValues.Where((f) => f.MetaField == meta).FirstOrDefault();
            if (field != null)
            {
                // Copying the current state into the previous state marks the field as saved,
                // because the documents now hold this value.
                field.PreviousLabel = field.Label;
                field.MetaPreviousValue = field.MetaValue;
                field.PreviousTag = field.Tag;
            }

            if (meta == CommonMetaFields.GpsLocation)
                OnPropertyChanged("GpsLocationLabel");

            // Only an explicit positive tick value is remembered. A shortcut resolved per document
            // does not add a recent date.
            if (meta == CommonMetaFields.DateTaken && !string.IsNullOrEmpty(value))
            {
                long longValue = 0;
                if (long.TryParse(value, out longValue) && longValue > 0)
                    AddLastValidatedDate(new DateTime(longValue));
            }

            // The snapshot is rebuilt after the write, so fields saved just now no longer appear
            // as pending if their flags were cleared by the baseline update.
            currentChanges = GetUnsavedChangesOverwriteEventArgs();
        }


        /// <summary>
        /// Applies several values with no context, so date shortcut tags are not resolved here. A
        /// null dictionary or an empty selection does nothing.
        /// </summary>
        public void SetFieldValues(IDictionary<CommonMetaFields, string> values)
        {

            if (values != null && MetaItems.Count() > 0)
                foreach (var pair in values)
                    SetFieldValue(pair.Key, pair.Value);
        }


        /// <summary>
        /// Raises UnsavedChangesOverwrite only when some field value is modified and the snapshot
        /// has documents and changes. It returns whether the event was raised. Without forceReset
        /// the same snapshot is kept and can be sent again on the next call.
        /// </summary>
        public bool SendUnsavedChangesEventIfNeeded(bool forceReset, object contextData = null)
        {
            if (HasUnsavedChanges && !currentChanges.IsEmpty)
            {
                currentChanges.ContextData = contextData;
                OnUnsavedChangesOverwrite(currentChanges);
                if (forceReset)
                    currentChanges = new UnsavedChangesOverwriteEventArgs();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Forwards each pair as an UpdateFieldDisplayValue event. Documents and field baselines
        /// are not changed. A null dictionary is ignored.
        /// </summary>
        public void UpdateDisplayedValues(IDictionary<CommonMetaFields, string> values)
        {
            if (values == null) return;
            foreach (var pair in values)
                OnUpdateFieldDisplayValue(pair.Key, pair.Value);
        }

        /// <summary>
        /// On a language change, the placeholder labels and fields are translated before
        /// UpdateFieldsValues rebuilds the labels, so aggregated labels such as many-values come
        /// out in the new language.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);

            UpdateTagBlackList();
            foreach (var field in FieldsValues)
                field.Update(culture);

            DateEditFormat = culture.DateTimeFormat.ShortDatePattern;

            UpdateFieldsValues();
        }

        /// <summary>
        /// Cleared and refilled, so it always holds exactly the three placeholder labels in the
        /// current language.
        /// </summary>
        private void UpdateTagBlackList()
        {
            TagBlackList.Clear();
            TagBlackList.Add(EmptyValueLabel);
            TagBlackList.Add(MultipleValuesLabel);
            TagBlackList.Add(AdditionnalValuesLabel);
        }


        /// <summary>
        /// Keeps at most four dates, newest first. For example, with [d1, d2, d3, d4], adding d5
        /// inserts it at the front and removes d4. A date already in the list is neither added
        /// again nor moved.
        /// </summary>
        private void AddLastValidatedDate(DateTime datetime)
        {
            if (LastValidatedDates.Contains(datetime))
                return;
            LastValidatedDates.Insert(0, datetime);
            if (LastValidatedDates.Count > 4)
                LastValidatedDates.RemoveAt(4);
        }

        /// <summary>
        /// Rebuilt on every selection load. The list is Empty and Now, then file creation and
        /// modification shortcuts, then the recent dates.
        /// </summary>
        private void UpdateDateTakenShorcuts()
        {
            Shortcuts.Clear();
            Shortcuts.Add(new Shortcut(Translator.GetString("Empty"), null) { Tag = DateShortcutEmptyTag });
            Shortcuts.Add(new Shortcut(Translator.GetString("Now"), DateTime.Now));

            if (MetaItems.Count > 0)
            {
                var items = MetaItems.Where((f) => f is IFileMetaContainer).Select((f) => f as IFileMetaContainer).ToList();
                if (items.Count > 0)
                {
                    // Real file dates are offered only when exactly one selected document is a
                    // file. With several files the shortcuts stay, with no date, and SetFieldValue
                    // resolves them per file from the tag.
                    DateTime? dcc = new DateTime?(items[0].CreationDate);
                    DateTime? dmm = new DateTime?(items[0].ModificationDate);
                    if (items.Count != 1)
                    {
                        dcc = null;
                        dmm = null;
                    }

                    Shortcuts.Add(new Shortcut(Translator.GetString("FileCreationDate"), dcc) { Tag = DateShortcutFileCreationDateTag });

                    Shortcuts.Add(new Shortcut(Translator.GetString("FileModificationDate"), dmm) { Tag = DateShortcutFileModificationDateTag });
                }
            }

            foreach (DateTime lastValidatedDate in LastValidatedDates)
                Shortcuts.Add(new Shortcut(lastValidatedDate.ToString(), lastValidatedDate));
        }


        /// <summary>
        /// Any change to the selection, whether an add, remove, reset or replace, leads to a full
        /// rebuild, which may first report pending edits. IsReadOnly is re-announced because it
        /// depends on which documents are selected.
        /// </summary>
        private void MetaItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateFieldsValues();

            OnPropertyChanged("HasUnsavedChanges");
            OnPropertyChanged("IsReadOnly");
        }

        /// <summary>
        /// Keeps the value handlers attached only to fields that are in the collection, so a
        /// removed field no longer writes to the documents.
        /// </summary>
        private void FieldsValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool hasChanged = false;
            if (e.OldItems != null)
            {
                foreach (MetadataFieldVM field in e.OldItems)
                {
                    field.MetaValueChanged -= MetadataField_MetaValueChanged;
                    field.MetaValueValidated -= MetadataField_MetaValueValidated;
                    hasChanged = true;
                }
            }

            if (e.NewItems != null)
            {
                foreach (MetadataFieldVM field in e.NewItems)
                {
                    field.MetaValueChanged += MetadataField_MetaValueChanged;
                    field.MetaValueValidated += MetadataField_MetaValueValidated;
                    hasChanged = true;
                }
            }

            if (hasChanged)
                OnPropertyChanged("HasUnsavedChanges");
        }

        /// <summary>
        /// A validated field is written to every selected document. Its tag is passed as the
        /// context so date shortcuts resolve per file.
        /// </summary>
        private void MetadataField_MetaValueValidated(object sender, EventArgs e)
        {
            var field = sender as MetadataFieldVM;

            SetFieldValue(field.MetaField, field.MetaValue, field.Tag);

            OnPropertyChanged("FieldsValues");
        }

        /// <summary>
        /// Each keystroke-level change refreshes HasUnsavedChanges and rebuilds the snapshot, so a
        /// later selection change reports the latest values.
        /// </summary>
        private void MetadataField_MetaValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("HasUnsavedChanges"); // force refresh
            currentChanges = GetUnsavedChangesOverwriteEventArgs();
        }


    }
}
