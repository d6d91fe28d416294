/*
 * A WPF editor that shows one input control per metadata field and keeps each control and its
 * MetadataFieldVM in step in both directions. Each control's Loaded handler registers it in
 * ControlMapping by field. Later, SetControlValue pushes values from the view model to the screen,
 * and UpdateMetadataFieldVM reads screen state back, feeds auto-completion and statistics, and
 * then marks the field validated. Subscriptions to the view model's events move with DataContext
 * changes. Size, orientation and column-size changes all go through ArrangeFieldsLayout to
 * recompute the field column width. GPS editing is not done here: it is passed out through
 * GpsLocationEditRequest.
 */
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Common.MetaRepository;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Behaviors;
using Ixviro.Cooltweak.UI.Controls.Map;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Wpf;
using Ixviro.Wpf.Controls;
using Ixviro.Wpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    /// <summary>
    /// Logique d'interaction pour MetadataGroupedEditor.xaml
    /// </summary>
    public partial class MetadataGroupedEditor : UserControl
    {
        #region Events

        /// <summary>
        /// Raised when the user opens the map; the location is null when the GPS field value cannot
        /// be parsed.
        /// </summary>
        public event EventHandler<Core.Utils.EventArgs<GeoLocation>> GpsLocationEditRequest;
        /// <summary>
        /// Raises GpsLocationEditRequest with this control as the sender, and does nothing when no
        /// handler is attached.
        /// </summary>
        protected void OnGpsLocationEditRequest(GeoLocation location)
        {
            if (GpsLocationEditRequest != null)
                GpsLocationEditRequest(this, new Core.Utils.EventArgs<GeoLocation>(location));
        }

        /// <summary>
        /// Re-raises the view model's UnsavedChangesOverwrite event to this control's listeners,
        /// passing the same args object through.
        /// </summary>
        public event EventHandler<MetadataGroupedEditorVM.UnsavedChangesOverwriteEventArgs> UnsavedChangesOverwrite;
        private void OnUnsavedChangesOverwrite(MetadataGroupedEditorVM.UnsavedChangesOverwriteEventArgs args)
        {
            if (UnsavedChangesOverwrite != null)
                UnsavedChangesOverwrite(this, args);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Horizontal (the default) puts the field list and the GPS map side by side, and Vertical
        /// stacks them; OnOrientationChanged applies the grid positions.
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation",
            typeof(Orientation),
            typeof(MetadataGroupedEditor),
            new FrameworkPropertyMetadata(Orientation.Horizontal, new PropertyChangedCallback(OnOrientationChanged))
        );

        /// <summary>
        /// Padding around each field, 10 on every side by default. ArrangeFieldsLayout also uses
        /// its left and right values in the column-count and width formula.
        /// </summary>
        public Thickness FieldPadding
        {
            get { return (Thickness)GetValue(FieldPaddingProperty); }
            set { SetValue(FieldPaddingProperty, value); }
        }
        public static readonly DependencyProperty FieldPaddingProperty = DependencyProperty.Register(
            "FieldPadding",
            typeof(Thickness),
            typeof(MetadataGroupedEditor),
            new FrameworkPropertyMetadata(new Thickness(10))
        );

        /// <summary>
        /// Wanted minimum field column width in horizontal layout, 250 by default.
        /// ArrangeFieldsLayout raises any value under 50 to 50.
        /// </summary>
        public double MinHorizontalColumnSize
        {
            get { return (double)GetValue(MinHorizontalColumnSizeProperty); }
            set { SetValue(MinHorizontalColumnSizeProperty, value); }
        }
        public static readonly DependencyProperty MinHorizontalColumnSizeProperty = DependencyProperty.Register(
            "MinHorizontalColumnSize",
            typeof(double),
            typeof(MetadataGroupedEditor),
            new FrameworkPropertyMetadata(250.0, new PropertyChangedCallback(OnMinHorizontalColumnSizeChanged))
        );

        /// <summary>
        /// Per-field OK buttons (SingleFieldValidation, the default) versus one global apply button
        /// (GroupedValidation). It also decides which statistics flags are reported.
        /// </summary>
        public ValidationModes ValidationMode
        {
            get { return (ValidationModes)GetValue(ValidationModeProperty); }
            set
            {
                SetValue(ValidationModeProperty, value);
                // The view model's SelectedValidationMode is copied only when the value is
                // assigned through this CLR setter. WPF bindings and styles call SetValue directly
                // and do not reach this line.
                if (ViewModel != null) ViewModel.SelectedValidationMode = this.ValidationMode;
            }
        }
        public static readonly DependencyProperty ValidationModeProperty = DependencyProperty.Register(
            "ValidationMode",
            typeof(ValidationModes),
            typeof(MetadataGroupedEditor),
            new FrameworkPropertyMetadata(ValidationModes.SingleFieldValidation)
        );


        /// <summary>
        /// Row span of the field list, kept by OnOrientationChanged: 2 when horizontal, 1 when
        /// vertical.
        /// </summary>
        protected int MetaListRowSpan
        {
            get { return (int)GetValue(MetaListRowSpanProperty); }
            set { SetValue(MetaListRowSpanProperty, value); }
        }
        private static readonly DependencyProperty MetaListRowSpanProperty = DependencyProperty.Register(
            "MetaListRowSpan",
            typeof(int),
            typeof(MetadataGroupedEditor),
            new FrameworkPropertyMetadata(2)
        );

        /// <summary>
        /// Column span of the field list: 1 when horizontal, 2 when vertical.
        /// </summary>
        protected int MetaListColSpan
        {
            get { return (int)GetValue(MetaListColSpanProperty); }
            set { SetValue(MetaListColSpanProperty, value); }
        }
        private static readonly DependencyProperty MetaListColSpanProperty = DependencyProperty.Register(
            "MetaListColSpan",
            typeof(int),
            typeof(MetadataGroupedEditor),
            new FrameworkPropertyMetadata(1)
        );


        /// <summary>
        /// Grid row of the GPS map area: 0 when horizontal, 1 when vertical.
        /// </summary>
        protected int MetaGpsRow
        {
            get { return (int)GetValue(MetaGpsRowProperty); }
            set { SetValue(MetaGpsRowProperty, value); }
        }
        private static readonly DependencyProperty MetaGpsRowProperty = DependencyProperty.Register(
            "MetaGpsRow",
            typeof(int),
            typeof(MetadataGroupedEditor),
            new FrameworkPropertyMetadata(0)
        );

        /// <summary>
        /// Grid column of the GPS map area: 1 when horizontal, 0 when vertical.
        /// </summary>
        protected int MetaGpsColumn
        {
            get { return (int)GetValue(MetaGpsColumnProperty); }
            set { SetValue(MetaGpsColumnProperty, value); }
        }
        private static readonly DependencyProperty MetaGpsColumnProperty = DependencyProperty.Register(
            "MetaGpsColumn",
            typeof(int),
            typeof(MetadataGroupedEditor),
            new FrameworkPropertyMetadata(1)
        );

        private double computedFieldColumnWidth;

        /// <summary>
        /// Maps each metadata field to the first control loaded for it. The Loaded handlers log any
        /// later control for the same field and do not register it, so lookups always reach the
        /// first one.
        /// </summary>
        protected IDictionary<CommonMetaFields, FrameworkElement> ControlMapping
        {
            get { return controlMapping; }
        }
        private readonly IDictionary<CommonMetaFields, FrameworkElement> controlMapping = new Dictionary<CommonMetaFields, FrameworkElement>();

        /// <summary>
        /// Typed view of DataContext. It is null whenever DataContext holds something other than a
        /// MetadataGroupedEditorVM, which is why many handlers guard against null.
        /// </summary>
        public MetadataGroupedEditorVM ViewModel
        {
            get { return DataContext as MetadataGroupedEditorVM; }
            private set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// Plain CLR value on the control; ArrangeFieldsLayout writes the view model's
        /// ComputedFieldColumnWidth, not this one.
        /// </summary>
        public double ComputedFieldColumnWidth
        {
            get { return computedFieldColumnWidth; }
            set { computedFieldColumnWidth = value; }
        }
        #endregion

        #region Life Cycle
        /// <summary>
        /// Builds the XAML tree and then assigns a fresh view model as DataContext. Loaded and
        /// SizeChanged both recompute the column layout, because the width depends on the list's
        /// ActualWidth.
        /// </summary>
        public MetadataGroupedEditor()
        {
            InitializeComponent();
            ViewModel = new MetadataGroupedEditorVM();
            SizeChanged += MetadataGroupedEditor_SizeChanged;
            Loaded += MetadataGroupedEditor_Loaded;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Pushes a value from the view model onto the control for a field; the value is in
        /// MetaValue form, such as ticks for dates or a serialized list for tags. GPS has no
        /// registered control, so it is written straight into the view model's GPS field and map
        /// location. Any other unmapped field is ignored.
        /// </summary>
        public void SetControlValue(CommonMetaFields field, string value)
        {
            if (!ControlMapping.ContainsKey(field))
            {
                if (field != CommonMetaFields.GpsLocation) return;

                var mapField = ViewModel.FieldsValues.Where(f => f.MetaField == CommonMetaFields.GpsLocation).FirstOrDefault();
                if (mapField == null) return;
                mapField.MetaValue = value;
                var gpsLocation = new GeoLocation();
                // GeoLocation.Set reports whether the string parsed; on failure the map location
                // is cleared with null while MetaValue keeps the raw string.
                ViewModel.UpdateGpsFieldLocation(gpsLocation.Set(value) ? gpsLocation : null);
                return;
            }

            FrameworkElement mappedControl = ControlMapping[field];
            MetadataFieldVM mappedControlDataContext = mappedControl.DataContext as MetadataFieldVM;
            if (mappedControlDataContext == null) return;
            // The field view model gets the new MetaValue before the control is updated, so both
            // hold the same value even when the control type does not match the case below.
            mappedControlDataContext.MetaValue = value;
            MetaCommonDataTypes dataType = mappedControlDataContext.MetaFieldType;

            switch (dataType)
            {
                case MetaCommonDataTypes.Rating:
                    var ratingBox = mappedControl as StarRatingBox;
                    if (ratingBox == null) break;
                    // An empty value shows 0 stars. Any other value must be an integer string,
                    // because int.Parse throws on "3.5" or on text.
                    ratingBox.Value = string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
                    break;
                case MetaCommonDataTypes.DateTime:
                    var dateInput = mappedControl as DateTimeInput;
                    if (dateInput == null) break;
                    // Date values are DateTime ticks as a decimal string, matching what
                    // UpdateMetadataFieldVM writes. An empty value clears both the date and the
                    // placeholder text.
                    dateInput.SelectedDate = string.IsNullOrEmpty(value) ? (DateTime?)null : new DateTime(long.Parse(value));
                    if (string.IsNullOrEmpty(value))
                        dateInput.DatePlaceHolder = null;
                    break;
                case MetaCommonDataTypes.Int:
                    var tagControl = mappedControl as TagFocusTextBox;
                    if (tagControl == null) break;
                    // Int fields are shown as tag lists: the serialized value is split into tags
                    // before being handed to the tag box.
                    var tagList = MetadataGroupedEditorVM.DeserializeMetaValue(field, value);
                    tagControl.SetTagList(tagList);
                    break;
                case MetaCommonDataTypes.Str:
                    var textBox = mappedControl as TextBox;
                    if (textBox == null) break;
                    textBox.Text = value;
                    break;
            }
        }

        /// <summary>
        /// Subscribes to the view model events that drive SetControlValue and the re-raised
        /// overwrite event; a null view model is ignored.
        /// </summary>
        private void BindViewModel(MetadataGroupedEditorVM vm)
        {
            if (vm == null) return;
            vm.UpdateFieldDisplayValue += ViewModel_UpdateFieldDisplayValue;
            vm.UnsavedChangesOverwrite += ViewModel_UnsavedChangesOverwrite;
        }

        /// <summary>
        /// Reverse of BindViewModel, so a replaced view model stops calling into this control.
        /// </summary>
        private void UnbindViewModel(MetadataGroupedEditorVM vm)
        {
            if (vm == null) return;
            vm.UpdateFieldDisplayValue -= ViewModel_UpdateFieldDisplayValue;
            vm.UnsavedChangesOverwrite -= ViewModel_UnsavedChangesOverwrite;
        }

        /// <summary>
        /// Updates underlying MetadataFieldVM value to reflect current state of the control on screen.
        /// </summary>
        private void UpdateMetadataFieldVM(MetadataFieldVM field)
        {
            // Each branch returns early when no control is registered for the field. In that case
            // nothing below runs: no auto-completion update, no statistics and no validation
            // notice.
            switch (field.MetaFieldType)
            {
                case MetaCommonDataTypes.Str:
                    if (!ControlMapping.ContainsKey(field.MetaField)) return;
                    TextBox textControl = ControlMapping[field.MetaField] as TextBox;
                    string textValue = "";
                    // While the box has focus its Text is the live edit. Otherwise the value comes
                    // from the placeholder behavior, whose Text is two-way bound to MetaValue in
                    // TextBox_Loaded.
                    if (textControl.IsFocused)
                        textValue = textControl.Text;
                    else
                        textValue = this.GetBehavior<TextBoxPlaceholderBehavior>(textControl).Text;
                    field.Label = textValue;
                    field.MetaValue = textValue;
                    break;
                case MetaCommonDataTypes.DateTime:
                    if (!ControlMapping.ContainsKey(field.MetaField)) return;
                    var dateInput = ControlMapping[field.MetaField] as DateTimeInput;
                    var date = dateInput.SelectedDate;
                    field.Label = date.HasValue ? date.Value.ToString() : "";
                    // MetaValue stores ticks and Label stores the culture-formatted date; no date
                    // gives "" for both.
                    field.MetaValue = date.HasValue ? date.Value.Ticks.ToString() : "";
                    break;
                case MetaCommonDataTypes.Int:
                    if (!ControlMapping.ContainsKey(field.MetaField)) return;
                    var tagControl = ControlMapping[field.MetaField] as TagTextBox;
                    // The tag list is serialized for the field type, and a null result becomes "",
                    // so Label and MetaValue never end up null here.
                    string tagValue = MetadataSerializer.Serialize(field.MetaFieldType, tagControl.GetTagList(true)) ?? "";
                    field.Label = tagValue;
                    field.MetaValue = tagValue;
                    break;
                case MetaCommonDataTypes.Rating:
                    if (!ControlMapping.ContainsKey(field.MetaField)) return;
                    var ratingControl = ControlMapping[field.MetaField] as StarRatingBox;
                    var ratingValue = ratingControl.Value;
                    field.Label = ratingValue.ToString();
                    field.MetaValue = ratingValue.ToString();
                    break;
                default:
                    return;
            }

            // Only fields that AutoCompletionManager maps to a MetaTypes feed their validated
            // words back into its store, with the current culture, colours and locations as
            // context.
            MetaTypes? autoCompleteType = AutoCompletionManager.Current.GetMetaType(field.MetaField);
            if (autoCompleteType.HasValue)
            {
                MetaValueContext valueContext = GetMetaValueContext(autoCompleteType.Value);
                AutoCompletionManager.Current.AddValuesAsync(valueContext, MetadataGroupedEditorVM.DeserializeMetaValue(field.MetaField, field.Label), null);
            }

            // GroupedValidation sets the SFT flags and list, and the other mode sets the MFT ones,
            // each recording the field's data type as an int.
            ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(report =>
                {
                    if (ValidationMode == MetadataGroupedEditor.ValidationModes.GroupedValidation)
                    {
                        report.LiveEditor.SFTIsMetaEditValidate = true;
                        report.LiveEditor.AddSFTMetaEditList((int)field.MetaFieldType);
                    }
                    else
                    {
                        report.LiveEditor.MFTIsMetaEditValidate = true;
                        report.LiveEditor.AddMFTMetaEditList((int)field.MetaFieldType);
                    }
                });

            // Runs last, after Label and MetaValue are final, so listeners see the validated
            // value.
            field.OnMetaValueValidated();
        }

        /// <summary>
        /// In horizontal mode, fits as many columns as the minimum size allows into the list width
        /// and gives each field what is left of its share. For example, ActualWidth 820 gives
        /// available 800. With min 250 and padding 10+10, 800/270 gives 2 columns. In single-field
        /// mode the extra width is 10+10+80+30 = 130, so each field gets 400-130 = 270. Vertical
        /// mode uses NaN so the width is not fixed.
        /// </summary>
        private void ArrangeFieldsLayout()
        {
            if (ViewModel == null) return;

            if (Orientation == Orientation.Horizontal)
            {
                double availableWidth = LBoxFields.ActualWidth - 20;
                double minColWidth = MinHorizontalColumnSize > 50 ? MinHorizontalColumnSize : 50;
                double gpsWidth = 80;
                int vertControlBaseMargin = ValidationMode == ValidationModes.SingleFieldValidation ? 30 : 0;
                double horizPadding = FieldPadding.Left + FieldPadding.Right + gpsWidth + vertControlBaseMargin;

                // Math.Max keeps at least one column even when ActualWidth is still 0 before
                // layout; the width computed below is then negative.
                int cols = Math.Max(1, (int)(availableWidth / Math.Max(1.0, minColWidth + FieldPadding.Left + FieldPadding.Right)));

                ViewModel.ComputedFieldColumnWidth = availableWidth / cols - horizPadding;
            }
            else
                ViewModel.ComputedFieldColumnWidth = double.NaN;

            // The extra 10 top margin in vertical mode separates the map from the list stacked
            // above it.
            MapArea.Margin = new Thickness(0, Orientation == Orientation.Horizontal ? 0 : 10, 0, 0);
        }

        /// <summary>
        /// Builds the context that auto-completion uses for a metadata type: the current thread's
        /// two-letter language code, the distinct palette colours of every edited item that
        /// implements IImageMetaContainer, and every parsable GPS location among the edited items.
        /// </summary>
        private MetaValueContext GetMetaValueContext(MetaTypes metaType)
        {
            var context = new MetaValueContext(metaType);
            context.Culture = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

            var colorLists = ViewModel.MetaItems.Where(i => i is IImageMetaContainer).Select(i => ((IImageMetaContainer)i).ImagePalette).ToList();
            foreach (var l in colorLists)
            {
                foreach (var c in l)
                {
                    // Several items can share palette colours; the Contains check keeps each
                    // colour once.
                    if (!context.Colors.Contains(c))
                        context.Colors.Add(c);
                }
            }

            var locations = ViewModel.MetaItems.Select(m => m.Get(CommonMetaFields.GpsLocation)).Where(s => !string.IsNullOrEmpty(s)).ToList();
            foreach (var loc in locations)
            {
                try
                {
                    // GPS strings that the GeoLocation constructor rejects with an exception are
                    // skipped, so one bad value does not stop the rest.
                    context.Locations.Add(new GeoLocation(loc));
                }
                catch { }
            }
            return context;
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Moves the field list and the map between side-by-side and stacked grid cells, then
        /// recomputes the column width. SetCurrentValue changes the effective value without
        /// replacing any binding or local value on those properties.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as MetadataGroupedEditor;
            var orientation = (Orientation)e.NewValue;
            (d as MetadataGroupedEditor).SetCurrentValue(MetadataGroupedEditor.MetaListRowSpanProperty, orientation == Orientation.Horizontal ? 2 : 1);
            control.SetCurrentValue(MetadataGroupedEditor.MetaListColSpanProperty, orientation == Orientation.Horizontal ? 1 : 2);
            control.SetCurrentValue(MetadataGroupedEditor.MetaGpsRowProperty, orientation == Orientation.Horizontal ? 0 : 1);
            control.SetCurrentValue(MetadataGroupedEditor.MetaGpsColumnProperty, orientation == Orientation.Horizontal ? 1 : 0);
            control.ArrangeFieldsLayout();
        }

        private static void OnMinHorizontalColumnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MetadataGroupedEditor).ArrangeFieldsLayout();
        }

        /// <summary>
        /// Moves the two view-model subscriptions from the old DataContext to the new one; either
        /// side may be null or some other type.
        /// </summary>
        private void Container_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UnbindViewModel(e.OldValue as MetadataGroupedEditorVM);
            BindViewModel(e.NewValue as MetadataGroupedEditorVM);
        }

        private void MetadataGroupedEditor_Loaded(object sender, RoutedEventArgs e)
        {
            ArrangeFieldsLayout();
        }

        private void MetadataGroupedEditor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ArrangeFieldsLayout();
        }

        /// <summary>
        /// A press that lands directly on the ScrollViewer, meaning empty space rather than a
        /// field, drops keyboard focus from the current field.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            if (source == null) return;
            if (source is ScrollViewer)
                ClearFocus();
        }

        /// <summary>
        /// Any mouse press on the read-only map opens map editing, subject to the checks in
        /// ShowWorldMap.
        /// </summary>
        private void ReadOnlyMap_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowWorldMap();
        }

        /// <summary>
        /// Return on the focused map area opens map editing, the keyboard equivalent of clicking
        /// the map.
        /// </summary>
        private void GridMap_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                ShowWorldMap();
        }

        /// <summary>
        /// The per-field OK button's DataContext is its MetadataFieldVM, which is validated from
        /// the control's current state.
        /// </summary>
        private void ButMetaValidate_Click(object sender, RoutedEventArgs e)
        {
            var field = (sender as FrameworkElement).DataContext as MetadataFieldVM;
            UpdateMetadataFieldVM(field);
        }

        /// <summary>
        /// GPS has no registered control, so its OK button sends the field's current MetaValue
        /// straight to the view model instead of going through UpdateMetadataFieldVM.
        /// </summary>
        private void ButGpsMetaValidate_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;

            MetadataFieldVM gpsFieldVM = ViewModel.FieldsValues.Where(f => f.MetaField == CommonMetaFields.GpsLocation).FirstOrDefault();
            if (gpsFieldVM == null) return;

            ViewModel.SetFieldValue(CommonMetaFields.GpsLocation, gpsFieldVM.MetaValue, null);
        }

        /// <summary>
        /// Global apply validates only the fields flagged as modified; each one goes through the
        /// same path as its own OK button.
        /// </summary>
        private void ButAllMetaValidate_Click(object sender, RoutedEventArgs e)
        {
            foreach (var f in ViewModel.FieldsValues)
            {
                if (f.IsMetaValueModified)
                    UpdateMetadataFieldVM(f);
            }
        }

        private void ViewModel_UnsavedChangesOverwrite(object sender, MetadataGroupedEditorVM.UnsavedChangesOverwriteEventArgs e)
        {
            OnUnsavedChangesOverwrite(e);
        }

        /// <summary>
        /// The view model asks for a field's display to change; the pair holds the field and its
        /// new MetaValue string.
        /// </summary>
        private void ViewModel_UpdateFieldDisplayValue(object sender, Core.Utils.EventArgs<KeyValuePair<CommonMetaFields, string>> e)
        {
            SetControlValue(e.Value.Key, e.Value.Value);
        }

        /// <summary>
        /// Runs a field's action, such as a batch action shown next to the field, then records the
        /// click in statistics. When the action changed the value, the control is refreshed from
        /// the field's new MetaValue.
        /// </summary>
        private void MetaFieldAction_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var actionInfo = sender.GetControlDataContext<MetadataFieldVM.ActionInfo>();
            if (actionInfo == null) return;
            actionInfo.Field.HandleAction(actionInfo);

            ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(report =>
            {
                if (ValidationMode == ValidationModes.GroupedValidation)
                    report.LiveEditor.SFTIsMetaBatchActionClick = true;
                else
                    report.LiveEditor.MFTIsMetaBatchActionClick = true;
            });

            if (actionInfo.IsValueUpdateAction)
                SetControlValue(actionInfo.Field.MetaField, actionInfo.Field.MetaValue);
        }

        #region TextBox
        /// <summary>
        /// Registers a string field's TextBox, binds its placeholder behavior to the field, and
        /// installs the auto-completion source. The bindings and callback are set even when the box
        /// was not registered as the field's control.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var textControl = sender as TextBox;
            var field = textControl.DataContext as MetadataFieldVM;

            if (field.MetaFieldType != MetaCommonDataTypes.Str) return;

            if (!ControlMapping.ContainsKey(field.MetaField))
                ControlMapping.Add(field.MetaField, textControl);
            else
                Tracer.Info(string.Format("Field {0} is already mapped to {1}, {2} is not registered.", field.MetaField, ControlMapping[field.MetaField], textControl));

            // The box shows the field's label while it is not focused; what is typed goes to the
            // field's MetaValue, which the OK button then validates.
            var placeholder = this.GetBehavior<TextBoxPlaceholderBehavior>(textControl);
            BindingOperations.SetBinding(placeholder, TextBoxPlaceholderBehavior.PlaceholderLabelProperty, new Binding("Label") { Source = field });
            BindingOperations.SetBinding(placeholder, TextBoxPlaceholderBehavior.TextProperty, new Binding("MetaValue") { Source = field, Mode = BindingMode.TwoWay });

            // Builds up to five named groups of at most 6 entries each for the typed text, passing
            // the field's current label as the word list. Empty groups are left out and the last
            // group kept is flagged IsLastItem. A field without an auto-completion type gets an
            // empty list.
            this.GetBehavior<TextBoxMultipleAutoCompleteBehavior>(textControl).AutocompleteCallback = (context) =>
                {
                    MetaTypes? autoCompleteType = AutoCompletionManager.Current.GetMetaType(field.MetaField);
                    IList<MultipleAutoCompleteGroupVM> results = new List<MultipleAutoCompleteGroupVM>();
                    MultipleAutoCompleteGroupVM catResults, ctyResults, rgnResults, ahpResults, iesResults;

                    if (!autoCompleteType.HasValue)
                        return results;

                    MetaValueContext groupTopValueContext = GetMetaValueContext(autoCompleteType.Value);

                    catResults = new MultipleAutoCompleteGroupVM("Suggestions", Translator.GetString("label.field.meta.autocomplete.group.suggestions"));
                    foreach (var item in AutoCompletionManager.Current.Get(groupTopValueContext, AutoCompletionManager.CompletionFilters.Suggestions, context.Text, new[] { field.Label }, 6))
                        catResults.Items.Add(new MultipleAutoCompleteItemVM(item));

                    if (catResults.Items.Count > 0)
                        results.Add(catResults);

                    ctyResults = new MultipleAutoCompleteGroupVM("City", Translator.GetString("label.field.meta.autocomplete.group.city"));
                    foreach (var item in AutoCompletionManager.Current.Get(groupTopValueContext, AutoCompletionManager.CompletionFilters.Location, context.Text, new[] { field.Label }, 6))
                        ctyResults.Items.Add(new MultipleAutoCompleteItemVM(item));

                    if (ctyResults.Items.Count > 0)
                        results.Add(ctyResults);

                    rgnResults = new MultipleAutoCompleteGroupVM("Region", Translator.GetString("label.field.meta.autocomplete.group.region"));
                    foreach (var item in AutoCompletionManager.Current.Get(groupTopValueContext, AutoCompletionManager.CompletionFilters.Color, context.Text, new[] { field.Label }, 6))
                        rgnResults.Items.Add(new MultipleAutoCompleteItemVM(item));

                    if (rgnResults.Items.Count > 0)
                        results.Add(rgnResults);

                    ahpResults = new MultipleAutoCompleteGroupVM("Ahp", Translator.GetString("label.field.meta.autocomplete.group.ahp"));
                    foreach (var item in AutoCompletionManager.Current.Get(groupTopValueContext, AutoCompletionManager.CompletionFilters.DateLastUse, context.Text, new[] { field.Label }, 6))
                        ahpResults.Items.Add(new MultipleAutoCompleteItemVM(item));

                    if (ahpResults.Items.Count > 0)
                        results.Add(ahpResults);

                    iesResults = new MultipleAutoCompleteGroupVM("Ies", Translator.GetString("label.field.meta.autocomplete.group.ies"));
                    foreach (var item in AutoCompletionManager.Current.Get(groupTopValueContext, AutoCompletionManager.CompletionFilters.UseCount, context.Text, new[] { field.Label }, 6))
                        iesResults.Items.Add(new MultipleAutoCompleteItemVM(item));

                    if (iesResults.Items.Count > 0)
                        results.Add(iesResults);

                    if (results.Count > 0)
                        results.Last().IsLastItem = true;

                    return results;
                };
        }

        /// <summary>
        /// Return validates the field and moves focus to its OK button. Escape copies the box's
        /// text into Label, the same as losing focus.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textControl = sender as TextBox;

            if (e.Key == Key.Return)
            {
                var field = (sender as FrameworkElement).DataContext as MetadataFieldVM;
                UpdateMetadataFieldVM(field);
                FocusAssociatedValidationButton(sender as DependencyObject);
            }
            else if (e.Key == Key.Escape)
                (textControl.DataContext as MetadataFieldVM).Label = textControl.Text;

        }

        /// <summary>
        /// An auto-completion entry sits in a popup. The top of the ancestor chain is read
        /// dynamically for its PlacementTarget, which is the Popup, and that popup's
        /// PlacementTarget is the text box to fill. This throws at runtime if the tree has another
        /// shape.
        /// </summary>
        private void TextBoxAutocompleteItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = (sender as FrameworkElement).DataContext as MultipleAutoCompleteItemVM;
            if (item == null) return;

            var itemLabel = item.Label ?? "";
            var popupRoot = (dynamic)(sender as FrameworkElement).GetSelfAndAncestors().Last();
            Popup popup = popupRoot.PlacementTarget as Popup;
            TextBox textBox = popup.PlacementTarget as TextBox;
            this.GetBehavior<TextBoxMultipleAutoCompleteBehavior>(textBox).SelectAutocompletionEntry(itemLabel);
        }

        /// <summary>
        /// When focus leaves, the typed text becomes the field's Label, which is the text the
        /// placeholder shows.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textControl = sender as TextBox;
            (textControl.DataContext as MetadataFieldVM).Label = textControl.Text;
        }
        #endregion

        #region TagTextBox
        /// <summary>
        /// Registers an Int (tag) field's TagTextBox, tells it how to spot a finished tag, listens
        /// for field changes, and installs grouped auto-completion that uses the words already
        /// typed.
        /// </summary>
        private void TagTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var textControl = sender as TagTextBox;
            var field = textControl.DataContext as MetadataFieldVM;

            if (field.MetaFieldType != MetaCommonDataTypes.Int) return;

            if (!ControlMapping.ContainsKey(field.MetaField))
            {
                ControlMapping.Add(field.MetaField, textControl);

                // A tag is complete when the text ends with one of the serializer's array
                // delimiters. For a delimiter d, "beach d" returns "beach" without the delimiter
                // and trimmed, and text with no trailing delimiter returns null.
                textControl.TagDetector = text =>
                {
                    foreach (var ch in MetadataSerializer.ArrayDelimiters.Select(c => c.ToString() ?? ""))
                    {
                        if (text.EndsWith(ch))
                            return text.Substring(0, text.Length - ch.Length).Trim();
                    }
                    return null;
                };
            }
            else
                Tracer.Info(string.Format("Field {0} is already mapped to {1}, {2} is not registered.", field.MetaField, ControlMapping[field.MetaField], textControl));

            // Subscribed for every loaded tag box, so field changes made elsewhere are pushed back
            // into the mapped control.
            field.PropertyChanged += TagTextBoxMetadataFieldVM_PropertyChanged;
            this.GetBehavior<TagTextBoxMultipleAutoCompleteBehavior>(textControl).AutocompleteCallback = (context) =>
            {
                MetaTypes? autoCompleteType = AutoCompletionManager.Current.GetMetaType(field.MetaField);
                IList<MultipleAutoCompleteGroupVM> results = new List<MultipleAutoCompleteGroupVM>();
                MultipleAutoCompleteGroupVM catResults, ctyResults, rgnResults, ahpResults, iesResults;

                if (!autoCompleteType.HasValue)
                    return results;

                MetaValueContext topGroupValueContext = GetMetaValueContext(autoCompleteType.Value);

                catResults = new MultipleAutoCompleteGroupVM("Suggestions", Translator.GetString("label.field.meta.autocomplete.group.suggestions"));
                foreach (var item in AutoCompletionManager.Current.Get(topGroupValueContext, AutoCompletionManager.CompletionFilters.Suggestions, context.Text, context.Words, 6))
                    catResults.Items.Add(new MultipleAutoCompleteItemVM(item));

                if (catResults.Items.Count > 0)
                    results.Add(catResults);

                ctyResults = new MultipleAutoCompleteGroupVM("City", Translator.GetString("label.field.meta.autocomplete.group.city"));
                foreach (var item in AutoCompletionManager.Current.Get(topGroupValueContext, AutoCompletionManager.CompletionFilters.Location, context.Text, context.Words, 6))
                    ctyResults.Items.Add(new MultipleAutoCompleteItemVM(item));

                if (ctyResults.Items.Count > 0)
                    results.Add(ctyResults);

                rgnResults = new MultipleAutoCompleteGroupVM("Region", Translator.GetString("label.field.meta.autocomplete.group.region"));
                foreach (var item in AutoCompletionManager.Current.Get(topGroupValueContext, AutoCompletionManager.CompletionFilters.Color, context.Text, context.Words, 6))
                    rgnResults.Items.Add(new MultipleAutoCompleteItemVM(item));

                if (rgnResults.Items.Count > 0)
                    results.Add(rgnResults);

                ahpResults = new MultipleAutoCompleteGroupVM("Ahp", Translator.GetString("label.field.meta.autocomplete.group.ahp"));
                foreach (var item in AutoCompletionManager.Current.Get(topGroupValueContext, AutoCompletionManager.CompletionFilters.DateLastUse, context.Text, context.Words, 6))
                    ahpResults.Items.Add(new MultipleAutoCompleteItemVM(item));

                if (ahpResults.Items.Count > 0)
                    results.Add(ahpResults);

                iesResults = new MultipleAutoCompleteGroupVM("Ies", Translator.GetString("label.field.meta.autocomplete.group.ies"));
                foreach (var item in AutoCompletionManager.Current.Get(topGroupValueContext, AutoCompletionManager.CompletionFilters.UseCount, context.Text, context.Words, 6))
                    iesResults.Items.Add(new MultipleAutoCompleteItemVM(item));

                if (iesResults.Items.Count > 0)
                    results.Add(iesResults);

                if (results.Count > 0)
                    results.Last().IsLastItem = true;

                return results;
            };
        }

        /// <summary>
        /// Label joins the tags with the box's own delimiter for display, and MetaValue joins them
        /// with the serializer's first array delimiter for storage.
        /// </summary>
        private void TagTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textControl = sender as TagTextBox;
            var field = textControl.DataContext as MetadataFieldVM;
            var tagList = textControl.GetTagList(true);
            field.Label = string.Join(textControl.DefaultTagDelimiter.ToString(), tagList);
            field.MetaValue = string.Join(MetadataSerializer.ArrayDelimiters.First().ToString(), tagList);
        }

        /// <summary>
        /// Same popup walk as the text-box version, but it fills the TagTextBox through its tag
        /// auto-completion behavior.
        /// </summary>
        private void TagTextBoxAutocompleteItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = (sender as FrameworkElement).DataContext as MultipleAutoCompleteItemVM;
            if (item == null) return;

            var itemLabel = item.Label ?? "";
            var popupRoot = (dynamic)(sender as FrameworkElement).GetSelfAndAncestors().Last();
            Popup popup = popupRoot.PlacementTarget as Popup;
            TagTextBox tagTextBox = popup.PlacementTarget as TagTextBox;
            this.GetBehavior<TagTextBoxMultipleAutoCompleteBehavior>(tagTextBox).SelectAutocompletionEntry(itemLabel);
        }

        /// <summary>
        /// Only Label and MetaValue changes matter. The control receives the raw label text
        /// together with the tag list decoded from MetaValue.
        /// </summary>
        private void TagTextBoxMetadataFieldVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Label" && e.PropertyName != "MetaValue") return;

            var field = sender as MetadataFieldVM;
            if (!ControlMapping.ContainsKey(field.MetaField)) return;
            var tagList = MetadataGroupedEditorVM.DeserializeMetaValue(field.MetaField, field.MetaValue);

            (ControlMapping[field.MetaField] as TagFocusTextBox).SetRawTagTextList(field.Label, tagList);
        }

        private void TagTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                FocusAssociatedValidationButton(sender as DependencyObject);
        }

        /// <summary>
        /// The close button's DataContext is the tag itself; string.Concat turns null into "".
        /// Focus goes back to the box so editing can go on.
        /// </summary>
        private void ButTagItemClose_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement control = sender as FrameworkElement;

            string tag = string.Concat(control.DataContext);
            TagTextBox tagTextBox = control.GetSelfAndAncestors().Where(a => a is TagTextBox).FirstOrDefault() as TagTextBox;

            if (tagTextBox != null)
            {
                tagTextBox.RemoveTag(tag);
                tagTextBox.Focus();
            }
        }
        #endregion

        #region DateTimeInput
        /// <summary>
        /// Registers a DateTime field's input, shows the field's label as placeholder, and
        /// preselects the stored date when MetaValue parses as ticks. A value that does not parse
        /// leaves no date selected. The two subscriptions keep the control following later field
        /// changes.
        /// </summary>
        private void DateTimeInput_Loaded(object sender, RoutedEventArgs e)
        {
            var textControl = sender as DateTimeInput;
            var field = textControl.DataContext as MetadataFieldVM;

            if (field.MetaFieldType != MetaCommonDataTypes.DateTime) return;

            if (!ControlMapping.ContainsKey(field.MetaField))
                ControlMapping.Add(field.MetaField, textControl);
            else
                Tracer.Info(string.Format("Field {0} is already mapped to {1}, {2} is not registered.", field.MetaField, ControlMapping[field.MetaField], textControl));

            textControl.DatePlaceHolder = field.Label;

            if (!string.IsNullOrEmpty(field.MetaValue))
            {
                long ticks = 0;
                if (long.TryParse(field.MetaValue, out ticks))
                    textControl.SelectedDate = new DateTime(ticks);
            }

            field.MetaValueChanged += DatePickerMetaField_MetaValueChanged;
            field.LabelChanged += DatePickerMetaField_LabelChanged;
        }
        private void DateTimeInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                FocusAssociatedValidationButton(sender as DependencyObject);
        }
        /// <summary>
        /// Copies the picked date into MetaValue as ticks and records any shortcut's tag on the
        /// field. For the "none", "today" and "something" shortcuts, which leave no concrete date,
        /// it sets the matching label and forces a change notice.
        /// </summary>
        private void DateTimeInput_SelectedDateChanged(object sender, Core.Utils.EventArgs<DateTime?> e)
        {
            string ticksCurrValue = "", tag = null;
            DateTimeInput.Shortcut newShortcut;
            bool valueChanged = false, hasNoValue;
            DateTime? selectedDate = null;

            DateTimeInput control = sender as DateTimeInput;
            MetadataFieldVM field = control.DataContext as MetadataFieldVM;

            selectedDate = control.SelectedDate;
            ticksCurrValue = selectedDate.HasValue ? selectedDate.Value.Ticks.ToString() : "";
            newShortcut = control.LastSelectedDateShortcut;
            if (newShortcut != null)
                tag = string.Concat(newShortcut.Tag);

            field.Tag = tag;
            selectedDate = control.SelectedDate;
            hasNoValue = !selectedDate.HasValue;

            if (field.MetaValue != ticksCurrValue)
            {
                field.MetaValue = ticksCurrValue;
                valueChanged = true;
            }

            // A date picked without a shortcut ends here, once MetaValue is updated.
            if (newShortcut == null) return;

            if (tag == "none")
            {
                if (!hasNoValue) return;
                field.Label = null;
                // When MetaValue was already "", setting a different previous value and raising
                // OnMetaValueChanged still reports the shortcut as an edit. "none" uses "", while
                // "today" and "something" use DateTime.MinValue ticks, which is "0".
                if (!valueChanged)
                {
                    field.MetaPreviousValue = "";
                    field.OnMetaValueChanged();
                }
            }
            else if (tag == "today")
            {
                if (!hasNoValue) return;
                field.Label = Translator.GetString("label.field.meta.datatype.datetime.now");
                if (!valueChanged)
                {
                    field.MetaPreviousValue = DateTime.MinValue.Ticks.ToString();
                    field.OnMetaValueChanged();
                }
            }
            else if (tag == "something")
            {
                if (!hasNoValue) return;
                field.Label = Translator.GetString("label.field.meta.datatype.datetime.something");
                if (!valueChanged)
                {
                    field.MetaPreviousValue = DateTime.MinValue.Ticks.ToString();
                    field.OnMetaValueChanged();
                }
            }
        }

        /// <summary>
        /// Keeps the input's date in line with MetaValue ticks. An empty or unparsable value clears
        /// the date. This assumes the field is registered, because the ControlMapping lookup throws
        /// otherwise.
        /// </summary>
        private void DatePickerMetaField_MetaValueChanged(object sender, EventArgs e)
        {
            var field = sender as MetadataFieldVM;
            var dateInput = ControlMapping[field.MetaField] as DateTimeInput;
            DateTime? date = null;

            if (!string.IsNullOrEmpty(field.MetaValue))
            {
                long ticks = 0;
                if (long.TryParse(field.MetaValue, out ticks))
                    date = new DateTime(ticks);
            }

            dateInput.SelectedDate = date;
        }

        /// <summary>
        /// The field's Label is shown as the date input's placeholder, including the shortcut
        /// labels set above.
        /// </summary>
        private void DatePickerMetaField_LabelChanged(object sender, EventArgs e)
        {
            var field = sender as MetadataFieldVM;
            var dateInput = ControlMapping[field.MetaField] as DateTimeInput;

            dateInput.DatePlaceHolder = field.Label;
        }
        #endregion

        #region StarRatingBox
        /// <summary>
        /// Registers a Rating field's star box and makes it follow later label changes.
        /// </summary>
        private void StarRatingBox_Loaded(object sender, RoutedEventArgs e)
        {
            var starControl = sender as StarRatingBox;
            var field = starControl.DataContext as MetadataFieldVM;
            if (field.MetaFieldType != MetaCommonDataTypes.Rating) return;

            if (!ControlMapping.ContainsKey(field.MetaField))
                ControlMapping.Add(field.MetaField, starControl);
            else
                Tracer.Info(string.Format("Field {0} is already mapped to {1}, {2} is not registered.", field.MetaField, ControlMapping[field.MetaField], starControl));

            field.LabelChanged += StarRatingBoxMetaField_LabelChanged;
        }

        private void StarRatingBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                FocusAssociatedValidationButton(sender as DependencyObject);
        }

        /// <summary>
        /// Picking stars writes the value to MetaValue only. It is validated later by the OK button
        /// or the global apply button.
        /// </summary>
        private void StarRatingBox_ValueSelected(object sender, EventArgs e)
        {
            var starControl = sender as StarRatingBox;
            MetadataFieldVM field = starControl.DataContext as MetadataFieldVM;
            var fieldValue = starControl.Value;
            field.MetaValue = fieldValue.ToString();
        }

        /// <summary>
        /// The star count follows Label: a positive number such as "3" shows 3, while zero,
        /// negatives and text that does not parse all show 0.
        /// </summary>
        private void StarRatingBoxMetaField_LabelChanged(object sender, EventArgs e)
        {
            var field = sender as MetadataFieldVM;
            var starControl = ControlMapping[field.MetaField] as StarRatingBox;
            double val = 0.0;
            if (double.TryParse(field.Label, out val))
            {
                if (val > 0)
                    starControl.Value = val;
                else
                    starControl.Value = 0;
            }
            else
                starControl.Value = 0;
        }
        #endregion

        /// <summary>
        /// Attached to the map's Loaded event and does nothing.
        /// </summary>
        private void ReadOnlyMap_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The map hover state is shown only when the editor is editable.
        /// </summary>
        private void GridMap_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel != null && !ViewModel.IsReadOnly)
            {
                ViewModel.IsMapRollover = true;
            }
        }

        private void GridMap_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel == null) return;
            ViewModel.IsMapRollover = false;
        }

        /// <summary>
        /// Entering a button on the map marks the event handled and clears hover, so the map's own
        /// hover state stays off while the button is under the mouse.
        /// </summary>
        private void GridMapButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel == null) return;
            e.Handled = true;
            ViewModel.IsMapRollover = false;
        }
        #endregion

        #region Helper
        /// <summary>
        /// Returns the first behavior of type T attached to the control, or null when there is
        /// none.
        /// </summary>
        private T GetBehavior<T>(DependencyObject control) where T : Behavior
        {
            return Interaction.GetBehaviors(control).Where(b => b is T).FirstOrDefault() as T;
        }

        /// <summary>
        /// Opens map editing only when the map preview is enabled. Focus is cleared first, then
        /// GpsLocationEditRequest is raised with the parsed GPS value, or with null when there is
        /// none or it does not parse.
        /// </summary>
        private void ShowWorldMap()
        {
            if (!ViewModel.GeoMapPreviewData.IsEnabled) return;

            ClearFocus();

            var location = new GeoLocation();
            string fieldValue = ViewModel.FieldsValues.Where(f => f.MetaField == CommonMetaFields.GpsLocation).Select(f => f.MetaValue).FirstOrDefault();
            bool set = location.Set(fieldValue);
            OnGpsLocationEditRequest(set ? location : null);
        }

        /// <summary>
        /// Takes focus away from field editors by making the hidden TBoxFocusOut element the
        /// focused element of its focus scope.
        /// </summary>
        public void ClearFocus()
        {
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(TBoxFocusOut), TBoxFocusOut);
        }

        /// <summary>
        /// After a field edit ends, focus moves to the OK button inside the same
        /// "MetadataFieldEditor" container. If there is no such button and validation is not
        /// single-field, focus goes to the global apply button instead.
        /// </summary>
        private void FocusAssociatedValidationButton(DependencyObject control)
        {
            ClearFocus();

            var root = control != null ? control.FindVisualParent<FrameworkElement>(c => c.Name == "MetadataFieldEditor") : null;
            var button = root != null ? root.FindVisualChildren<FrameworkElement>(b => b.Name == "ButMetaValidate").FirstOrDefault() : null;
            if (button != null)
            {
                Keyboard.Focus(button);
                return;
            }

            if (ValidationMode != ValidationModes.SingleFieldValidation) Keyboard.Focus(ButMetaApplyGlobal);
        }
        #endregion

        /// <summary>
        /// GroupedValidation and SingleFieldValidation select which validate buttons receive focus,
        /// the layout margin, and which statistics flags are reported.
        /// </summary>
        public enum ValidationModes
        {
            GroupedValidation,
            SingleFieldValidation
        }
    }
}
