/*
 * Edits a watermark operation for a WPF view. The constructor requires a WatermarkOperationInfo
 * and fills the choice lists. LoadInternal copies the operation's values into bindable properties,
 * and GetOperationInternal and PreparePreset write them back through two shared helpers, one for
 * text settings and one for image settings. Most setters store the value, raise PropertyChanged
 * for themselves and for the read-only properties derived from them (labels, bounds, illustration
 * styles), then call the base OnChange hook. Font settings go to and from a FontPickerBoxVM, and
 * OnValidationDone turns validation error codes into per-field validity flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Wpf;
using Ixviro.Wpf.ViewModels;
using static Ixviro.Wpf.Controls.HighlightTextBox;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Media;
using Ixviro.Media.IO;
using Ixviro.Media.Interfaces;

namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    public class OperatorWatermarkVM : OperatorBaseVM
    {
        #region Fields

        /// <summary>
        /// Backing value for ValueRefreshInterval, starting at 500. The property clamps negative
        /// input, and Initialize raises its change notification without changing it.
        /// </summary>
        public int valueRefreshInterval = 500;

        /// <summary>
        /// Filled by Initialize with every WatermarkSources value, in enum declaration order.
        /// </summary>
        protected ObservableCollection<WatermarkOperationInfo.WatermarkSources> sources = new ObservableCollection<WatermarkOperationInfo.WatermarkSources>();

        /// <summary>
        /// This is a delegate field rather than an event, so handlers are attached by assignment or
        /// +=. OnInvalidSelectedImage invokes whatever is stored, with a description text as the
        /// argument.
        /// </summary>
        public EventHandler<EventArgs<string>> InvalidSelectedImage;

        /// <summary>
        /// Raised when IsGroupedUpdate turns true, and GroupedUpdateEnd when it turns false.
        /// SetFontProperties is the only code here that toggles the flag.
        /// </summary>
        public EventHandler GroupedUpdateStart;

        public EventHandler GroupedUpdateEnd;

        /// <summary>
        /// Raised by the SelectedSource setter when an image source is picked while no image path
        /// is set, so the view can ask the user for a file.
        /// </summary>
        public event EventHandler ChooseImageFileRequest;

        private bool isGroupedUpdate;

        /// <summary>
        /// Each validity flag starts true and is reset to true at the start of OnValidationDone. It
        /// is cleared only by the error codes that map to it.
        /// </summary>
        protected bool isImageFieldValid = true;
        protected bool isTextFieldValid = true;
        protected bool isTextColorFieldValid = true;
        protected bool isTextFontFieldValid = true;
        protected bool isTextBorderColorFieldValid = true;
        protected bool isTextBackgroundColorFieldValid = true;

        /// <summary>
        /// Which kind of watermark is drawn. IsTextSource compares it with WatermarkSources.Text,
        /// and GetOperationInternal writes it back as WatermarkSource.
        /// </summary>
        protected WatermarkOperationInfo.WatermarkSources selectedSource;

        protected string text;

        protected Color textColor = Colors.Black;

        /// <summary>
        /// The background and border values stay stored while their checkboxes are off. The public
        /// getters mask them, so turning a checkbox back on restores the earlier choice.
        /// </summary>
        protected Color textBackgroundColor = Colors.Transparent;

        protected double textBorderThickness = 1;

        protected Color textBorderColor = Colors.Transparent;

        protected FontFamily fontFamily;

        protected Typeface textTypeface;

        protected float fontSize;

        protected SizeUnits fontSizeUnit;

        protected bool isTextAutoScaled;

        protected bool isTextBorderChecked;

        protected bool isTextBackgroundChecked;

        protected bool isTextUnderlined;

        protected bool isTextBaselined;

        protected bool isTextStrikedthrough;

        protected bool isTextOverlined;
        protected bool isTextRightToLeft;

        protected string bitmapFilePath;

        /// <summary>
        /// Cache for BitmapPropertiesLabel. Null or empty means the label is recomputed from the
        /// file on the next read, and the BitmapFilePath setter clears it.
        /// </summary>
        private string bitmapPropertiesLabel;

        protected WatermarkOperationInfo.BitmapSizingModes selectedBitmapResizingMode;

        /// <summary>
        /// Filled by Initialize with every BitmapSizingModes value, including modes for which no
        /// size is stored.
        /// </summary>
        protected ObservableCollection<WatermarkOperationInfo.BitmapSizingModes> bitmapResizingModes = new ObservableCollection<WatermarkOperationInfo.BitmapSizingModes>();

        /// <summary>
        /// Pixel by default. Initialize assigns Pixel again when BitmapSizeValue is still zero.
        /// </summary>
        protected SizeUnits selectedBitmapSizeUnit = SizeUnits.Pixel;

        protected double bitmapSizeValue;

        protected bool isBitmapMinWidthEnabled;

        protected int bitmapMinWidth;

        /// <summary>
        /// Default limit of 1000 pixels. Like the other three limits, it is held in pixels and
        /// written to the operation only when its enabled flag is set and the restriction panel is
        /// visible.
        /// </summary>
        protected int bitmapMaxWidth = 1000;

        protected bool isBitmapMaxWidthEnabled;

        protected bool isBitmapMinHeightEnabled;

        protected int bitmapMinHeight;

        protected int bitmapMaxHeight = 1000;

        protected bool isBitmapMaxHeightEnabled;

        /// <summary>
        /// Filled with every WatermarkPositions value. SelectedPattern decides whether the dock
        /// location or the tiled alignment is used.
        /// </summary>
        protected ObservableCollection<WatermarkOperationInfo.WatermarkPositions> patterns = new ObservableCollection<WatermarkOperationInfo.WatermarkPositions>();

        protected WatermarkOperationInfo.WatermarkPositions selectedPattern;

        /// <summary>
        /// Holds every WatermarkTileModes value except None, refilled by Initialize.
        /// </summary>
        protected readonly ObservableCollection<WatermarkOperationInfo.WatermarkTileModes> tileModes = new ObservableCollection<WatermarkOperationInfo.WatermarkTileModes>();

        protected WatermarkOperationInfo.WatermarkTileModes selectedTileMode = WatermarkOperationInfo.WatermarkTileModes.TileXY;

        protected readonly ObservableCollection<WatermarkOperationInfo.DockLocations> dockLocations = new ObservableCollection<WatermarkOperationInfo.DockLocations>();

        protected WatermarkOperationInfo.DockLocations selectedDockLocation = WatermarkOperationInfo.DockLocations.BottomLeft;

        /// <summary>
        /// Alignment used when the pattern is not Dock. It shares the DockLocations type with
        /// selectedDockLocation, and GetOperationInternal stores one or the other in the
        /// operation's single DockLocation.
        /// </summary>
        protected WatermarkOperationInfo.DockLocations selectedTileModeAlignment;

        /// <summary>
        /// Every SizeUnits value, offered for both margin axes.
        /// </summary>
        protected readonly ObservableCollection<SizeUnits> units = new ObservableCollection<SizeUnits>();

        protected SizeUnits selectedUnitX;

        protected SizeUnits selectedUnitY;

        protected double marginX;

        protected double marginY;

        /// <summary>
        /// The Opacity setter keeps this within 1 to 100, but the field starts at 0 until something
        /// is assigned.
        /// </summary>
        protected int opacity;

        /// <summary>
        /// The remainder in the RotationAngle setter keeps this between -359 and 359.
        /// </summary>
        protected int rotationAngle;

        /// <summary>
        /// Keyword highlight styles for the text box, rebuilt by Initialize from
        /// RenameOutputRule.RenammingPatterns.
        /// </summary>
        protected readonly IList<KeywordStyleInfo> textKeywords = new List<KeywordStyleInfo>();

        /// <summary>
        /// Handed to the font picker by GetFontProperties. Setting it raises only its own
        /// notification and does not call OnChange.
        /// </summary>
        protected RenameOutputRule.FileContextInfo fileContext;

        #endregion

        #region Constructor

        /// <summary>
        /// The base constructor stores the operation first, so the typed Operation property can be
        /// tested here. A null or non-watermark operation throws before any list is filled.
        /// </summary>
        public OperatorWatermarkVM(OperationInfo operation)
            : base(operation)
        {
            if (Operation == null)
            {
                throw new InvalidArgumentException("operation", String.Format("The argument should be of Type 'WatermarkOperationInfo'. Received '{0}'", base.Operation == null ? "<null>" : base.Operation.OperationType.ToString()));
            }

            // Initialize runs last. It fills the choice lists and, because BitmapSizeValue is
            // still 0, sets the default image size of 15 pixels.
            Initialize();

        }

        #endregion

        /// <summary>
        /// The raisers below call a handler only when one is attached, passing this view model as
        /// sender.
        /// </summary>
        private void OnInvalidSelectedImage(string description)
        {
            if (InvalidSelectedImage != null)
            {
                InvalidSelectedImage(this, new EventArgs<string>(description));
            }
        }

        private void OnGroupedUpdateStart()
        {
            if (GroupedUpdateStart != null)
            {
                GroupedUpdateStart(this, new EventArgs());
            }
        }

        private void OnGroupedUpdateEnd()
        {
            if (GroupedUpdateEnd != null)
            {
                GroupedUpdateEnd(this, new EventArgs());
            }
        }

        private void OnChooseImageFileRequest()
        {
            if (ChooseImageFileRequest != null)
            {
                ChooseImageFileRequest(this, new EventArgs());
            }
        }

        #region Properties

        public int ValueRefreshInterval
        {
            get
            {
                return this.valueRefreshInterval;
            }
            set
            {
                // Negative values become 0: -20 is stored as 0, and 250 stays 250.
                this.valueRefreshInterval = value > 0 ? value : 0;
                OnPropertyChanged("ValueRefreshInterval");
            }
        }

        /// <summary>
        /// Assigning the current value again raises nothing. A real change raises PropertyChanged
        /// first and then GroupedUpdateStart or GroupedUpdateEnd, so handlers already see the new
        /// flag.
        /// </summary>
        public bool IsGroupedUpdate
        {
            get { return isGroupedUpdate; }
            private set
            {
                if (isGroupedUpdate == value)
                    return;
                isGroupedUpdate = value;
                OnPropertyChanged("IsGroupedUpdate");

                if (isGroupedUpdate)
                    OnGroupedUpdateStart();
                else
                    OnGroupedUpdateEnd();
            }
        }

        /// <summary>
        /// Typed view of the base operation. It is null when the base holds no operation or a
        /// different operation type, and the constructor rejects both.
        /// </summary>
        protected WatermarkOperationInfo Operation
        {
            get
            {
                return base.Operation as WatermarkOperationInfo;
            }
        }

        public override bool IsParametersModeVisible
        {
            get { return true; }
        }


        public ObservableCollection<WatermarkOperationInfo.WatermarkSources> Sources
        {
            get { return sources; }
        }

        /// <summary>
        /// Also notifies IsTextSource and BitmapSummary, since both depend on the source.
        /// </summary>
        public WatermarkOperationInfo.WatermarkSources SelectedSource
        {
            get { return selectedSource; }
            set
            {
                selectedSource = value;
                OnPropertyChanged("SelectedSource");
                OnPropertyChanged("IsTextSource");
                OnPropertyChanged("BitmapSummary");

                OnChange();

                // LoadInternal assigns the source before BitmapFilePath, so during a load this
                // test sees the path held before loading.
                if (!IsTextSource && String.IsNullOrEmpty(BitmapFilePath))
                    OnChooseImageFileRequest();
            }
        }


        public bool IsTextSource
        {
            get
            {
                return SelectedSource == WatermarkOperationInfo.WatermarkSources.Text;
            }
        }

        /// <summary>
        /// OnValidationDone sets these flags. Each setter notifies even when the value does not
        /// change.
        /// </summary>
        public bool IsImageFieldValid
        {
            get { return isImageFieldValid; }
            set
            {
                isImageFieldValid = value;
                OnPropertyChanged("IsImageFieldValid");
            }
        }

        public bool IsTextFieldValid
        {
            get
            {
                return isTextFieldValid;
            }
            set
            {
                isTextFieldValid = value;
                OnPropertyChanged("IsTextFieldValid");
            }
        }

        public bool IsTextColorFieldValid
        {
            get
            {
                return isTextColorFieldValid;
            }
            set
            {
                isTextColorFieldValid = value;
                OnPropertyChanged("IsTextColorFieldValid");
            }
        }

        public bool IsTextFontFieldValid
        {
            get { return isTextFontFieldValid; }
            set
            {
                isTextFontFieldValid = value;
                OnPropertyChanged("IsTextFontFieldValid");
            }
        }

        public bool IsTextBorderColorFieldValid
        {
            get { return isTextBorderColorFieldValid; }
            set
            {
                isTextBorderColorFieldValid = value;
                OnPropertyChanged("IsTextBorderColorFieldValid");
            }
        }

        public bool IsTextBackgroundColorFieldValid
        {
            get { return isTextBackgroundColorFieldValid; }
            set
            {
                isTextBackgroundColorFieldValid = value;
                OnPropertyChanged("IsTextBackgroundColorFieldValid");
            }
        }

        /// <summary>
        /// Text and font setters also refresh TextFontSummary through OnTextPropertiesChange before
        /// calling OnChange. The same sequence runs through the decoration setters below.
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                OnPropertyChanged("Text");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public Color TextColor
        {
            get { return textColor; }
            set
            {
                textColor = value;
                OnPropertyChanged("TextColor");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public Color TextBackgroundColor
        {
            // While the background is unchecked this reports Transparent but keeps the chosen
            // color in the field. UpdateOperationTextProperties writes this getter's value, so a
            // disabled background is stored in the operation as Transparent.
            get { return IsTextBackgroundChecked ? textBackgroundColor : Colors.Transparent; }
            set
            {
                textBackgroundColor = value;
                OnPropertyChanged("TextBackgroundColor");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public double TextBorderThickness
        {
            // Reports 1 while the border is unchecked. Stored values of 0 or below also become 1:
            // 0 and -2 are both stored as 1, while 2.5 stays 2.5.
            get { return IsTextBorderChecked ? textBorderThickness : 1; }
            set
            {
                textBorderThickness = value > 0 ? value : 1;
                OnPropertyChanged("TextBorderThickness");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public Color TextBorderColor
        {
            // Same masking as TextBackgroundColor, controlled by IsTextBorderChecked instead.
            get { return IsTextBorderChecked ? textBorderColor : Colors.Transparent; }
            set
            {
                textBorderColor = value;
                OnPropertyChanged("TextBorderColor");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public FontFamily TextFontFamily
        {
            get { return fontFamily; }
            set
            {
                fontFamily = value;
                OnPropertyChanged("TextFontFamily");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public Typeface TextTypeface
        {
            get { return textTypeface; }
            set
            {
                textTypeface = value;
                OnPropertyChanged("TextTypeface");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public float TextFontSize
        {
            get { return fontSize; }
            set
            {
                fontSize = value;
                OnPropertyChanged("TextFontSize");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public SizeUnits TextFontSizeUnit
        {
            get { return fontSizeUnit; }
            set
            {
                fontSizeUnit = value;
                OnPropertyChanged("TextFontSizeUnit");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public bool IsTextAutoScaled
        {
            get { return isTextAutoScaled; }
            set
            {
                isTextAutoScaled = value;
                OnPropertyChanged("IsTextAutoScaled");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        /// <summary>
        /// Also notifies TextBorderThickness and TextBorderColor, because their getters depend on
        /// this flag.
        /// </summary>
        public bool IsTextBorderChecked
        {
            get { return isTextBorderChecked; }
            set
            {
                isTextBorderChecked = value;
                OnPropertyChanged("IsTextBorderChecked");
                OnPropertyChanged("TextBorderThickness");
                OnPropertyChanged("TextBorderColor");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public bool IsTextBackgroundChecked
        {
            get { return isTextBackgroundChecked; }
            set
            {
                isTextBackgroundChecked = value;
                OnPropertyChanged("IsTextBackgroundChecked");
                OnPropertyChanged("TextBackgroundColor");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public bool IsTextUnderlined
        {
            get { return isTextUnderlined; }
            set
            {
                isTextUnderlined = value;
                OnPropertyChanged("IsTextUnderlined");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public bool IsTextBaselined
        {
            get { return isTextBaselined; }
            set
            {
                isTextBaselined = value;
                OnPropertyChanged("IsTextBaselined");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        public bool IsTextStrikedthrough
        {
            get { return isTextStrikedthrough; }
            set
            {
                isTextStrikedthrough = value;
                OnPropertyChanged("IsTextStrikedthrough");
                OnTextPropertiesChange();
                OnChange();
            }

        }

        public bool IsTextOverlined
        {
            get { return isTextOverlined; }
            set
            {
                isTextOverlined = value;
                OnPropertyChanged("IsTextOverlined");
                OnTextPropertiesChange();
                OnChange();
            }
        }

        /// <summary>
        /// Unlike the setters around it, this one refreshes only the font summary and does not call
        /// OnChange.
        /// </summary>
        public bool IsTextRightToLeft
        {
            get { return isTextRightToLeft; }
            set
            {
                isTextRightToLeft = value;
                OnPropertyChanged("IsTextRightToLeft");
                OnTextPropertiesChange();
            }
        }

        /// <summary>
        /// Fills the translated FontPresenterSummary format with family name, face name, size and
        /// unit as arguments 0 to 3. A null family or typeface is passed as null, which
        /// String.Format prints as empty text.
        /// </summary>
        public string TextFontSummary
        {
            get
            {
                try
                {
                    var fontFamilyName = TextFontFamily == null ? null : TextFontFamily.FamilyNames.GetLocalizedDisplayName();
                    var typefaceName = TextTypeface == null ? null : TextTypeface.FaceNames.GetLocalizedDisplayName();

                    return String.Format(Translator.GetString("FontPresenterSummary"), fontFamilyName, typefaceName, TextFontSize, TextFontSizeUnit);
                }
                catch
                {
                    // Any exception while building the summary, such as a format string with too
                    // few placeholders, yields an empty summary instead of propagating to the
                    // binding.
                    return String.Empty;
                }
            }
        }

        public IList<KeywordStyleInfo> TextKeywords { get { return textKeywords; } }

        public string BitmapFilePath
        {
            get { return bitmapFilePath; }
            set
            {
                bitmapFilePath = value;
                OnPropertyChanged("BitmapFilePath");
                OnPropertyChanged("BitmapSummary");
                // Clearing the cache makes the next BitmapPropertiesLabel read analyse the new
                // file.
                bitmapPropertiesLabel = null;
                OnPropertyChanged("BitmapPropertiesLabel");
                OnBitmapPropertiesChange();
                OnChange();
            }
        }

        public string BitmapSummary
        {
            // Null or empty passes through unchanged. Otherwise only the file name is shown, so
            // pictures\logo.png becomes logo.png.
            get { return String.IsNullOrEmpty(BitmapFilePath) ? BitmapFilePath : Path.GetFileName(BitmapFilePath); }
        }

        /// <summary>
        /// Computed lazily and cached. The file is read only while the cache is empty and the path
        /// names an existing file, so repeated reads for one path analyse it once.
        /// </summary>
        public string BitmapPropertiesLabel
        {
            get
            {
                if (String.IsNullOrEmpty(bitmapPropertiesLabel) && !String.IsNullOrEmpty(BitmapFilePath) && File.Exists(BitmapFilePath))
                {
                    var fi = new FileInfo(BitmapFilePath);
                    IList<string> elements;
                    // The stream is opened read-only and disposed after analysis. An I/O error
                    // while opening propagates to whoever reads the property.
                    using (var stream = new FileStream(this.BitmapFilePath, FileMode.Open, FileAccess.Read))
                    {
                        // When no analyzer recognises the stream, the cache stays empty, so every
                        // later read opens the file again.
                        var fileAnalyzer = FileAnalyzer.GetFileAnalyzerFromStream(stream, fi);
                        if (fileAnalyzer != null)
                        {
                            ISizableFileAnalyzer sizableFileAnalyzer = null;
                            if (fileAnalyzer is ISizableFileAnalyzer)
                                sizableFileAnalyzer = ((ISizableFileAnalyzer) fileAnalyzer);

                            elements = new List<string>();

                            // GetAdjustedSize turns the byte count into a scaled weight and a unit
                            // name. The unit name is translated before it is appended.
                            var weightInfo = ((double)fileAnalyzer.MediaWeight).GetAdjustedSize(WeightUnits.Byte);

                            elements.Add(fileAnalyzer.FormatInfo.Format.ToString());
                            if (sizableFileAnalyzer != null)
                            {
                                var size = sizableFileAnalyzer.MediaSize;
                                // Only analyzers that expose a media size add the width-by-height
                                // element, for example 640x480.
                                elements.Add(String.Format("{0}x{1}", size.Width, size.Height));
                            }
                            elements.Add(weightInfo.Weight + Translator.GetString(weightInfo.Unit));

                            // Elements are joined by a bare comma: format, then the optional
                            // dimensions, then the weight followed by its translated unit.
                            bitmapPropertiesLabel = String.Join(",", elements);
                        }
                    }
                }
                return bitmapPropertiesLabel;
            }
            // The protected setter writes the cache directly and raises no notification.
            protected set
            {
                bitmapPropertiesLabel = value;
            }

        }

        public ObservableCollection<WatermarkOperationInfo.BitmapSizingModes> BitmapResizingModes
        {
            get { return bitmapResizingModes; }
        }

        /// <summary>
        /// Changing the mode or unit re-notifies the bounds and panel visibility. The stored
        /// BitmapSizeValue is not clamped again until it is next assigned.
        /// </summary>
        public WatermarkOperationInfo.BitmapSizingModes SelectedBitmapResizingMode
        {
            get { return selectedBitmapResizingMode; }
            set
            {
                selectedBitmapResizingMode = value;
                OnPropertyChanged("SelectedBitmapResizingMode");
                OnPropertyChanged("IsBitmapSizeRestrictionPanelVisible");
                OnPropertyChanged("MinBitmapSizeValue");
                OnPropertyChanged("MaxBitmapSizeValue");
                OnBitmapPropertiesChange();
                OnChange();
            }
        }

        public SizeUnits SelectedBitmapSizeUnit
        {
            get
            {
                return selectedBitmapSizeUnit;
            }
            set
            {
                selectedBitmapSizeUnit = value;
                OnPropertyChanged("SelectedBitmapSizeUnit");
                OnPropertyChanged("IsBitmapSizeRestrictionPanelVisible");

                OnPropertyChanged("MinBitmapSizeValue");
                OnPropertyChanged("MaxBitmapSizeValue");

                OnBitmapPropertiesChange();
                OnChange();
            }
        }

        public double BitmapSizeValue
        {
            get { return bitmapSizeValue; }
            set
            {
                var maxVal = WatermarkOperationInfo.GetUnitMaxBitmapSizeValue(SelectedBitmapSizeUnit, SelectedBitmapResizingMode);
                var minVal = WatermarkOperationInfo.GetUnitMinBitmapSizeValue(SelectedBitmapSizeUnit, SelectedBitmapResizingMode);
                // Clamps into the bounds for the current unit and mode. With a minimum of 1 and a
                // maximum of 100, 0 becomes 1, 250 becomes 100, and 40 stays 40.
                bitmapSizeValue = value >= minVal ? value < maxVal ? value : maxVal : minVal;
                OnPropertyChanged("BitmapSizeValue");
                OnBitmapPropertiesChange();
                OnChange();
            }
        }

        /// <summary>
        /// The empty setters here and on the margin bounds discard any value. Each bound is
        /// recomputed from the current selections on every read.
        /// </summary>
        public double MaxBitmapSizeValue
        {
            get { return WatermarkOperationInfo.GetUnitMaxBitmapSizeValue(SelectedBitmapSizeUnit, SelectedBitmapResizingMode); }
            set { }
        }

        public double MinBitmapSizeValue
        {
            get { return WatermarkOperationInfo.GetUnitMinBitmapSizeValue(SelectedBitmapSizeUnit, SelectedBitmapResizingMode); }
            set { }
        }

        public bool IsBitmapSizeRestrictionPanelVisible
        {
            get
            {
                // True for FixedArea in any unit, and for FixedWidth or FixedHeight measured in
                // pixels. FixedWidth in another unit hides the panel, and
                // UpdateOperationBitmapProperties then writes no size limits.
                return SelectedBitmapResizingMode == WatermarkOperationInfo.BitmapSizingModes.FixedArea || ((selectedBitmapResizingMode == WatermarkOperationInfo.BitmapSizingModes.FixedWidth || selectedBitmapResizingMode == WatermarkOperationInfo.BitmapSizingModes.FixedHeight) && SelectedBitmapSizeUnit == SizeUnits.Pixel);
            }
        }

        public bool IsBitmapMinWidthEnabled
        {
            get { return isBitmapMinWidthEnabled; }
            set
            {
                isBitmapMinWidthEnabled = value;
                OnPropertyChanged("IsBitmapMinWidthEnabled");
                OnBitmapPropertiesChange();
                OnChange();
            }
        }

        public int BitmapMinWidth
        {
            get { return bitmapMinWidth; }
            set
            {
                // Values below zero are stored as 0, as in the other three limit setters, so -5
                // becomes 0.
                bitmapMinWidth = value > 0 ? value : 0;
                OnPropertyChanged("BitmapMinWidth");
                OnBitmapPropertiesChange();
                OnChange();
            }
        }

        public bool IsBitmapMaxWidthEnabled
        {
            get { return isBitmapMaxWidthEnabled; }
            set
            {
                isBitmapMaxWidthEnabled = value;
                OnPropertyChanged("IsBitmapMaxWidthEnabled");
                OnBitmapPropertiesChange();
                OnChange();
            }
        }

        public int BitmapMaxWidth
        {
            get { return bitmapMaxWidth; }
            set
            {
                bitmapMaxWidth = value > 0 ? value : 0;
                OnPropertyChanged("BitmapMaxWidth");
                OnBitmapPropertiesChange();
                OnChange();
            }
        }

        public bool IsBitmapMinHeightEnabled
        {
            get { return isBitmapMinHeightEnabled; }
            set
            {
                isBitmapMinHeightEnabled = value;
                OnPropertyChanged("IsBitmapMinHeightEnabled");
                OnBitmapPropertiesChange();
                OnChange();
            }
        }

        public int BitmapMinHeight
        {
            get { return bitmapMinHeight; }
            set
            {
                bitmapMinHeight = value > 0 ? value : 0;
                OnPropertyChanged("BitmapMinHeight");
                OnBitmapPropertiesChange();
                OnChange();
            }
        }

        public bool IsBitmapMaxHeightEnabled
        {
            get { return isBitmapMaxHeightEnabled; }
            set
            {
                isBitmapMaxHeightEnabled = value;
                OnPropertyChanged("IsBitmapMaxHeightEnabled");
                OnBitmapPropertiesChange();
                OnChange();
            }
        }

        public int BitmapMaxHeight
        {
            get { return bitmapMaxHeight; }
            set
            {
                bitmapMaxHeight = value > 0 ? value : 0;
                OnPropertyChanged("BitmapMaxHeight");
                OnBitmapPropertiesChange();
                OnChange();
            }
        }

        public ObservableCollection<WatermarkOperationInfo.WatermarkPositions> Patterns
        {
            get
            {
                return patterns;
            }
        }

        /// <summary>
        /// None of the notified properties below is stored; each is derived from the pattern, tile
        /// mode or location. A new derived property must be added here and in the tile mode, dock
        /// location and alignment setters, or the view keeps showing stale values.
        /// </summary>
        public WatermarkOperationInfo.WatermarkPositions SelectedPattern
        {
            get { return selectedPattern; }
            set
            {
                selectedPattern = value;
                OnPropertyChanged("SelectedPattern");
                OnPropertyChanged("IsTiledPattern");
                OnPropertyChanged("IsTileAlignmentEnabled");

                OnPropertyChanged("IsTileAlignmentOptionVisible");
                OnPropertyChanged("IsLocationLabelVisible");

                OnPropertyChanged("IllustrationImageStyle");
                OnPropertyChanged("PositionDetails");

                OnPropertyChanged("MinMarginX");
                OnPropertyChanged("MaxMarginX");
                OnPropertyChanged("MarginXLabel");

                OnPropertyChanged("MinMarginY");
                OnPropertyChanged("MaxMarginY");
                OnPropertyChanged("MarginYLabel");

                OnPropertyChanged("HorizontalHelpFilePath");
                OnPropertyChanged("VerticalHelpFilePath");

                OnChange();
            }
        }

        public ObservableCollection<WatermarkOperationInfo.WatermarkTileModes> TileModes
        {
            get
            {
                return tileModes;
            }
        }

        /// <summary>
        /// Also notifies TileModeAlignments, so a bound alignment list is rebuilt for the new mode.
        /// </summary>
        public WatermarkOperationInfo.WatermarkTileModes SelectedTileMode
        {
            get { return selectedTileMode; }
            set
            {
                selectedTileMode = value;
                OnPropertyChanged("SelectedTileMode");
                OnPropertyChanged("TileModeAlignments");
                OnPropertyChanged("IsTileAlignmentEnabled");
                OnPropertyChanged("IsTileAlignmentOptionVisible");
                OnPropertyChanged("IsLocationLabelVisible");
                OnPropertyChanged("IllustrationImageStyle");
                OnPropertyChanged("PositionDetails");
                OnPropertyChanged("MinMarginX");
                OnPropertyChanged("MaxMarginX");
                OnPropertyChanged("MarginXLabel");
                OnPropertyChanged("MinMarginY");
                OnPropertyChanged("MaxMarginY");
                OnPropertyChanged("MarginYLabel");
                OnPropertyChanged("HorizontalHelpFilePath");
                OnPropertyChanged("VerticalHelpFilePath");
                OnChange();
            }
        }

        public ObservableCollection<WatermarkOperationInfo.DockLocations> DockLocations
        {
            get
            {
                return dockLocations;
            }
        }

        public WatermarkOperationInfo.DockLocations SelectedDockLocation
        {
            get { return selectedDockLocation; }
            set
            {
                selectedDockLocation = value;
                OnPropertyChanged("SelectedDockLocation");
                OnPropertyChanged("IllustrationImageStyle");
                OnPropertyChanged("MarginXLabel");
                OnPropertyChanged("MarginYLabel");
                OnPropertyChanged("MinMarginX");
                OnPropertyChanged("MaxMarginX");
                OnPropertyChanged("MinMarginY");
                OnPropertyChanged("MaxMarginY");
                OnPropertyChanged("HorizontalHelpFilePath");
                OnPropertyChanged("VerticalHelpFilePath");
                OnPropertyChanged("PositionDetails");
                OnChange();
            }
        }

        /// <summary>
        /// A new collection is built on every read, so two reads never return the same instance.
        /// </summary>
        [LocalizableProperty]
        public ObservableCollection<WatermarkOperationInfo.DockLocations> TileModeAlignments
        {
            get
            {
                ObservableCollection<WatermarkOperationInfo.DockLocations> temp = null;
                // TileX offers the band's height (bottom, center, top), the locations the engine
                // reads for a horizontal band. TileY offers its side (left, center, right). Any
                // other tile mode yields null.
                if (SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileX)
                    temp = new ObservableCollection<WatermarkOperationInfo.DockLocations> { WatermarkOperationInfo.DockLocations.Bottom, WatermarkOperationInfo.DockLocations.Center, WatermarkOperationInfo.DockLocations.Top };
                else if (SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileY)
                    temp = new ObservableCollection<WatermarkOperationInfo.DockLocations> { WatermarkOperationInfo.DockLocations.Left, WatermarkOperationInfo.DockLocations.Center, WatermarkOperationInfo.DockLocations.Right };
                if(temp != null)
                {
                    // Reading this property also sets SelectedTileModeAlignment to the first entry
                    // of the new list, which raises all of that property's notifications and
                    // OnChange. IsTileAlignmentEnabled reads it too, so each such read resets the
                    // alignment to the first entry. For TileXY the list is null and
                    // the current alignment is left as it is.
                    SelectedTileModeAlignment = temp.First();
                }
                return temp;
            }
        }

        /// <summary>
        /// The Dock pattern does not use this value. GetOperationInternal writes it to DockLocation
        /// only when the pattern is not Dock.
        /// </summary>
        public WatermarkOperationInfo.DockLocations SelectedTileModeAlignment
        {
            get { return selectedTileModeAlignment; }
            set
            {
                selectedTileModeAlignment = value;
                OnPropertyChanged("SelectedTileModeAlignment");
                OnPropertyChanged("IllustrationImageStyle");
                OnPropertyChanged("PositionDetails");
                OnPropertyChanged("MarginXLabel");
                OnPropertyChanged("MarginYLabel");
                OnPropertyChanged("MinMarginX");
                OnPropertyChanged("MaxMarginX");
                OnPropertyChanged("MinMarginY");
                OnPropertyChanged("MaxMarginY");
                OnPropertyChanged("HorizontalHelpFilePath");
                OnPropertyChanged("VerticalHelpFilePath");
                OnChange();
            }
        }

        public bool IsTiledPattern
        {
            get { return SelectedPattern == WatermarkOperationInfo.WatermarkPositions.Tile; }
        }

        /// <summary>
        /// True only for TileX and TileY, the two modes whose alignment list is not null.
        /// </summary>
        public bool IsTileAlignmentEnabled
        {
            get
            {
                return TileModeAlignments != null;
            }
        }

        public bool IsTileAlignmentOptionVisible
        {
            get
            {
                // The alignment picker is shown only for the tiled modes that have alignment
                // choices. TileXY has none.
                return IsTiledPattern && SelectedTileMode != WatermarkOperationInfo.WatermarkTileModes.TileXY;
            }
        }
        public bool IsLocationLabelVisible
        {
            // The location caption is hidden only for TileXY with the Tiled pattern.
            get { return IsTileAlignmentOptionVisible || !IsTiledPattern; }
        }

        /// <summary>
        /// The style key is chosen by pattern first. Dock always shows the centred picture whatever
        /// the dock location, and Tile chooses by tile mode. Only a pattern that is neither falls
        /// through to the dock location chain, where a location outside the nine handled ones
        /// returns null.
        /// </summary>
        public Style IllustrationImageStyle
        {
            get
            {
                var sp = this.SelectedPattern;
                var dl = this.SelectedDockLocation;
                var tm = this.SelectedTileMode;

                string p = null;
                if (sp == WatermarkOperationInfo.WatermarkPositions.Dock)
                    p = "Position_Center_Center";
                else if (sp == WatermarkOperationInfo.WatermarkPositions.Tile)
                {
                    // TileXY and any unhandled tile mode share the four-alignment picture.
                    switch (tm)
                    {
                        case WatermarkOperationInfo.WatermarkTileModes.TileX:
                            p = "Position_Tiled_TileWith2Alignments";
                            break;
                        case WatermarkOperationInfo.WatermarkTileModes.TileY:
                            p = "Position_Tiled_TileWith2EdgedAlignments";
                            break;
                        case WatermarkOperationInfo.WatermarkTileModes.TileXY:
                        default:
                            p = "Position_Tiled_TileWith4Alignments";
                            break;
                    }

                }
                else if (dl == WatermarkOperationInfo.DockLocations.TopLeft)
                    p = "Position_LeftTop";
                else if (dl == WatermarkOperationInfo.DockLocations.Left)
                    p = "Position_LeftCenter";
                else if (dl == WatermarkOperationInfo.DockLocations.BottomLeft)
                    p = "Position_LeftBottom";
                else if (dl == WatermarkOperationInfo.DockLocations.Top)
                    p = "Position_CenterTop";
                else if (dl == WatermarkOperationInfo.DockLocations.Center)
                    p = "Position_Center";
                else if (dl == WatermarkOperationInfo.DockLocations.Bottom)
                    p = "Position_CenterBottom";
                else if (dl == WatermarkOperationInfo.DockLocations.TopRight)
                    p = "Position_RigthTop";
                else if (dl == WatermarkOperationInfo.DockLocations.Right)
                    p = "Position_RightCenter";
                else if (dl == WatermarkOperationInfo.DockLocations.BottomRight)
                {
                    p = "Position_RigthBottom";
                }
                else
                {
                    return null;
                }

                // FindResource throws when the key is missing from the application resources. A
                // resource that is not a Style yields null through the as cast.
                return Application.Current.FindResource(p) as Style;
            }
        }

        /// <summary>
        /// Same dispatch as IllustrationImageStyle, but each key is looked up as translated text
        /// instead of as a style.
        /// </summary>
        public string PositionDetails
        {
            get
            {
                var sp = this.SelectedPattern;
                var dl = this.SelectedDockLocation;
                var tm = this.SelectedTileMode;

                string p = null;
                if (sp == WatermarkOperationInfo.WatermarkPositions.Dock)
                    p = "PositionDetailedDescription_Center_Center";
                else if (sp == WatermarkOperationInfo.WatermarkPositions.Tile)
                {
                    switch (tm)
                    {
                        case WatermarkOperationInfo.WatermarkTileModes.TileX:
                            p = "PositionDetailedDescription_Tiled_TileWith2Alignments";
                            break;
                        case WatermarkOperationInfo.WatermarkTileModes.TileY:
                            p = "PositionDetailedDescription_Tiled_TileWith2EdgedAlignments";
                            break;
                        case WatermarkOperationInfo.WatermarkTileModes.TileXY:
                        default:
                            p = "PositionDetailedDescription_Tiled_TileWith4Alignments";
                            break;
                    }

                }
                else if (dl == WatermarkOperationInfo.DockLocations.TopLeft)
                    p = "PositionDetailedDescription_LeftTop";
                else if (dl == WatermarkOperationInfo.DockLocations.Left)
                    p = "PositionDetailedDescription_LeftCenter";
                else if (dl == WatermarkOperationInfo.DockLocations.BottomLeft)
                    p = "PositionDetailedDescription_LeftBottom";
                else if (dl == WatermarkOperationInfo.DockLocations.Top)
                    p = "PositionDetailedDescription_CenterTop";
                else if (dl == WatermarkOperationInfo.DockLocations.Center)
                    p = "PositionDetailedDescription_Center";
                else if (dl == WatermarkOperationInfo.DockLocations.Bottom)
                    p = "PositionDetailedDescription_CenterBottom";
                else if (dl == WatermarkOperationInfo.DockLocations.TopRight)
                    p = "PositionDetailedDescription_RigthTop";
                else if (dl == WatermarkOperationInfo.DockLocations.Right)
                    p = "PositionDetailedDescription_RightCenter";
                else if (dl == WatermarkOperationInfo.DockLocations.BottomRight)
                {
                    p = "PositionDetailedDescription_RigthBottom";
                }
                else
                {
                    return null;
                }

                return Translator.GetString(p);
            }
        }

        public ObservableCollection<SizeUnits> Units
        {
            get { return units; }
        }

        public SizeUnits SelectedUnitX
        {
            get { return selectedUnitX; }
            set
            {
                selectedUnitX = value;
                OnPropertyChanged("SelectedUnitX");
                OnPropertyChanged("IsMarginXDecimal");
                OnPropertyChanged("MinMarginX");
                OnPropertyChanged("MaxMarginX");
                // Assigning the margins to themselves re-raises their notifications and OnChange,
                // so bound editors re-read them against the new bounds. The numbers are not
                // converted between units: 10 pixels becomes 10 of the new unit.
                MarginX = MarginX;
                MarginY = MarginY;
                OnChange();
            }
        }

        public SizeUnits SelectedUnitY
        {
            get { return selectedUnitY; }
            set
            {
                selectedUnitY = value;
                OnPropertyChanged("SelectedUnitY");
                OnPropertyChanged("IsMarginYDecimal");
                OnPropertyChanged("MinMarginY");
                OnPropertyChanged("MaxMarginY");
                MarginX = MarginX;
                MarginY = MarginY;
                OnChange();
            }
        }

        /// <summary>
        /// No clamping happens here. The Min and Max properties only expose bounds to the view.
        /// </summary>
        public double MarginX
        {
            get
            {
                return this.marginX;
            }
            set
            {
                this.marginX = value;
                OnPropertyChanged("MarginX");
                OnChange();
            }
        }

        /// <summary>
        /// The first argument is true here and false in the Y bounds. Any non-Dock pattern uses the
        /// overload that takes tile mode and alignment, and Dock uses the one that takes the dock
        /// location.
        /// </summary>
        public double MinMarginX
        {
            get
            {
                if (SelectedPattern != WatermarkOperationInfo.WatermarkPositions.Dock)
                {
                    return WatermarkOperationInfo.GetUnitMinMarginValue(true, this.SelectedUnitX, this.SelectedTileMode, this.SelectedTileModeAlignment);
                }

                return WatermarkOperationInfo.GetUnitMinMarginValue(true, this.SelectedUnitX, this.SelectedDockLocation);
            }
            set
            {

            }
        }

        public double MaxMarginX
        {
            get
            {

                if (SelectedPattern != WatermarkOperationInfo.WatermarkPositions.Dock)
                {
                    return WatermarkOperationInfo.GetUnitMaxMarginValue(true, this.SelectedUnitX, this.SelectedTileMode, this.SelectedTileModeAlignment);
                }

                return WatermarkOperationInfo.GetUnitMaxMarginValue(true, this.SelectedUnitX, this.SelectedDockLocation);
            }
            set
            {

            }
        }

        /// <summary>
        /// Read from SizeUnitManager.IsDecimal for the X unit. SelectedUnitX re-notifies it when
        /// the unit changes.
        /// </summary>
        public bool IsMarginXDecimal
        {
            get { return SizeUnitManager.IsDecimal(SelectedUnitX); }
        }

        [LocalizableProperty]
        public string MarginXLabel
        {
            get
            {
                string s = null;
                // For Dock, a centred dock makes the horizontal margin unused ("Ignored");
                // otherwise it is the distance to the left. TileX and
                // TileXY use a plain horizontal margin, and TileY
                // measures to the right edge.
                if (SelectedPattern == WatermarkOperationInfo.WatermarkPositions.Dock)
                    s = SelectedDockLocation == WatermarkOperationInfo.DockLocations.Center ? "Common_Ignored" : "Common_DistanceToLeft";
                else if (SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileX || SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileXY)
                    s = "Scaling_HorizontalMargin";
                else if (SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileY)
                    s = "Common_DistanceToRight";
                else
                {
                    return null;
                }

                return Translator.GetString(s);
            }
        }

        /// <summary>
        /// Starts from a translated template and fills its first placeholder with a translated
        /// fragment. A centred dock gets the OverlayingAll fragment, other dock locations the
        /// Overlaying one, and TileX and TileXY the Tile2OverlayingLeft one. When no branch
        /// matches, such as tile mode None, the template is returned unformatted.
        /// </summary>
        public string HorizontalHelpFilePath
        {
            get
            {
                var path = Translator.GetString("WatermarkHorizontalHelpTileTileCommon");
                if (SelectedPattern == WatermarkOperationInfo.WatermarkPositions.Dock)
                    path = String.Format(path, SelectedDockLocation == WatermarkOperationInfo.DockLocations.Center ? Translator.GetString("WatermarkHorizontalHelpLeftTile1OverlayingAll") : Translator.GetString("WatermarkHorizontalHelpLeftTile1Overlaying"));
                else if (SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileX || SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileXY)
                    path = String.Format(path, Translator.GetString("WatermarkHorizontalHelpTile2OverlayingLeft"));
                else if (SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileY)
                    path = String.Format(path, Translator.GetString("WatermarkHorizontalHelpLeftTile1Overlaying"));

                return path;
            }
        }

        public double MarginY
        {
            get
            {
                return this.marginY;
            }
            set
            {
                this.marginY = value;
                OnPropertyChanged("MarginY");
                OnChange();
            }
        }

        public double MinMarginY
        {
            get
            {
                if (SelectedPattern != WatermarkOperationInfo.WatermarkPositions.Dock)
                {
                    return WatermarkOperationInfo.GetUnitMinMarginValue(false, this.SelectedUnitY, this.SelectedTileMode, this.SelectedTileModeAlignment);
                }

                return WatermarkOperationInfo.GetUnitMinMarginValue(false, this.SelectedUnitY, this.SelectedDockLocation);
            }
            set
            {

            }
        }

        public double MaxMarginY
        {
            get
            {
                if (SelectedPattern != WatermarkOperationInfo.WatermarkPositions.Dock)
                {
                    return WatermarkOperationInfo.GetUnitMaxMarginValue(false, this.SelectedUnitY, this.SelectedTileMode, this.SelectedTileModeAlignment);
                }

                return WatermarkOperationInfo.GetUnitMaxMarginValue(false, this.SelectedUnitY, this.SelectedDockLocation);
            }
            set
            {

            }
        }

        public bool IsMarginYDecimal
        {
            get { return SizeUnitManager.IsDecimal(SelectedUnitY); }
        }

        [LocalizableProperty]
        public string MarginYLabel
        {
            get
            {
                string s = null;
                // Mirror of MarginXLabel. The vertical margin is plain spacing for
                // TileY and TileXY, and the distance to the bottom
                // for TileX.
                if (SelectedPattern == WatermarkOperationInfo.WatermarkPositions.Dock)
                    s = SelectedDockLocation == WatermarkOperationInfo.DockLocations.Center ? "Common_Ignored" : "Common_DistanceToTop";
                else if (SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileY || SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileXY)
                    s = "Scaling_VerticalMargin";
                else if (SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileX)
                    s = "Common_DistanceToBottom";
                else
                {
                    return null;
                }

                return Translator.GetString(s);
            }
        }

        public string VerticalHelpFilePath
        {
            get
            {
                var path = Translator.GetString("WatermarkVerticalHelpTileTileCommon");
                // Same scheme as HorizontalHelpFilePath, but tested the other way round:
                // non-Dock first, then Dock.
                if (SelectedPattern != WatermarkOperationInfo.WatermarkPositions.Dock)
                {
                    if (SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileY || SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileXY)
                        path = String.Format(path, Translator.GetString("WatermarkVerticalHelpTile2EdgedBottom"));
                    else if (SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.TileX)
                        path = String.Format(path, Translator.GetString("WatermarkVerticalHelpTile2OverlayingTopLeft"));
                }
                else
                    path = String.Format(path, SelectedDockLocation == WatermarkOperationInfo.DockLocations.Center ? Translator.GetString("WatermarkVerticalHelpLeftTile1OverlayingAll") : Translator.GetString("WatermarkVerticalHelpLeftTile1Overlaying"));
                    
                // As in the horizontal case, a non-Dock pattern whose tile mode is not TileX,
                // TileY or TileXY returns the template unformatted.
                return path;
            }
        }

        public int Opacity
        {
            get { return this.opacity; }
            set
            {
                // Clamps to 1 through 100: 0 or -4 becomes 1, 150 becomes 100, and 35 stays 35.
                this.opacity = value > 0 ? (value < 100 ? value : 100) : 1;
                OnPropertyChanged("Opacity");
                OnChange();
            }
        }

        public int RotationAngle
        {
            get
            {
                return this.rotationAngle;
            }
            set
            {
                // The C# remainder keeps the sign, so 370 becomes 10, 720 becomes 0, and -450
                // becomes -90.
                this.rotationAngle = value % 360;
                OnPropertyChanged("RotationAngle");
                OnChange();
            }

        }

        public RenameOutputRule.FileContextInfo FileContext
        {
            get { return fileContext; }
            set
            {
                fileContext = value;
                OnPropertyChanged("FileContext");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a fresh picker view model from the current text and font settings. Text color,
        /// border and background are not part of it, so SetFontProperties leaves them untouched.
        /// </summary>
        public FontPickerBoxVM GetFontProperties()
        {
            return new FontPickerBoxVM()
                {
                    Text = Text,
                    IsBaseline = IsTextBaselined,
                    IsOverline = IsTextOverlined,
                    IsStrikethrough = IsTextStrikedthrough,
                    IsUnderline = IsTextUnderlined,
                    FontSize = TextFontSize,
                    InitialFontFamily = TextFontFamily,
                    InitialFontFontFamiliyTypeFace = TextTypeface,
                    InitialFontSizeUnit = TextFontSizeUnit,
                    IsRightToLeft = IsTextRightToLeft,
                    FileContext = FileContext
                };
        }

        public void SetFontProperties(FontPickerBoxVM fvm)
        {
            // GroupedUpdateStart is raised before the writes, so listeners can tell the changes
            // below belong to one batch. Each setter still calls OnChange on its own.
            IsGroupedUpdate = true;

            Text = fvm.Text;
            IsTextBaselined = fvm.IsBaseline;
            IsTextRightToLeft = fvm.IsRightToLeft;
            IsTextOverlined = fvm.IsOverline;
            IsTextStrikedthrough = fvm.IsStrikethrough;
            IsTextUnderlined = fvm.IsUnderline;
            TextFontSize = fvm.FontSize;
            TextFontSizeUnit = fvm.SelectedTextUnit;
            // The picker's typeface and family wrappers may be null, and the face or family is
            // then cleared. The typeface is set before the family, so the summary briefly pairs
            // the new face with the old family.
            TextTypeface = fvm.SelectedFontFamiliyTypeFace == null ? null : fvm.SelectedFontFamiliyTypeFace.Face;
            TextFontFamily = fvm.SelectedFontFamily == null ? null : fvm.SelectedFontFamily.Family;

            IsGroupedUpdate = false;
        }

        /// <summary>
        /// Lets the view report a rejected image file. The description reaches InvalidSelectedImage
        /// handlers unchanged.
        /// </summary>
        public void NotifyInvalidFileSelection(string description)
        {
            OnInvalidSelectedImage(description);
        }

        private void Initialize()
        {
            // Every list is cleared before it is refilled, so UpdateInternal can run this method
            // again without creating duplicates. Items follow enum declaration order.
            Sources.Clear();
            foreach (WatermarkOperationInfo.WatermarkSources source in Enum.GetValues(typeof(WatermarkOperationInfo.WatermarkSources)))
            {
                Sources.Add(source);
            }
            Patterns.Clear();
            foreach (WatermarkOperationInfo.WatermarkPositions pattern in Enum.GetValues(typeof(WatermarkOperationInfo.WatermarkPositions)))
            {
                Patterns.Add(pattern);
            }
            TileModes.Clear();
            foreach (WatermarkOperationInfo.WatermarkTileModes tileMode in Enum.GetValues(typeof(WatermarkOperationInfo.WatermarkTileModes)))
            {
                // None is a placeholder value and is never offered as a choice; the same
                // applies to the dock locations below.
                if (tileMode != WatermarkOperationInfo.WatermarkTileModes.None)
                    TileModes.Add(tileMode);
            }
            DockLocations.Clear();
            foreach (WatermarkOperationInfo.DockLocations dockLocation in Enum.GetValues(typeof(WatermarkOperationInfo.DockLocations)))
            {
                if (dockLocation != WatermarkOperationInfo.DockLocations.None)
                    DockLocations.Add(dockLocation);
            }
            Units.Clear();
            foreach (SizeUnits unit in Enum.GetValues(typeof(SizeUnits)))
            {
                Units.Add(unit);
            }
            BitmapResizingModes.Clear();
            foreach (WatermarkOperationInfo.BitmapSizingModes mode in Enum.GetValues(typeof(WatermarkOperationInfo.BitmapSizingModes)))
            {
                BitmapResizingModes.Add(mode);
            }

            TextKeywords.Clear();
            // Every keyword of every renaming pattern is converted to its markup and becomes a
            // bold entry using the HighlightedKeywordBrush resource. FindResource throws if that
            // resource is missing, and the cast throws if it is not a SolidColorBrush.
            foreach(var tuple in RenameOutputRule.RenammingPatterns)
            {
                var keywords = tuple.Value.Select((k) => RenameOutputRule.GetKeywordMarkup(k)).ToList() ?? new List<string>();
                foreach (var item in keywords)
                {
                    TextKeywords.Add(new KeywordStyleInfo() { FontWeight = FontWeights.Bold, Foreground = (SolidColorBrush) Application.Current.FindResource("HighlightedKeywordBrush"), Text = item });
                }
            }

            // Notifies ValueRefreshInterval without changing it, so existing bindings re-read the
            // value.
            OnPropertyChanged("ValueRefreshInterval");

            // Only a size that is still zero gets the default of 15 pixels, assigned through the
            // clamping setter. On a later run from UpdateInternal, a loaded nonzero size is kept.
            if (this.BitmapSizeValue == 0)
            {
                this.SelectedBitmapSizeUnit = SizeUnits.Pixel;
                this.BitmapSizeValue = 15;
            }

        }

        private void OnTextPropertiesChange()
        {
            OnPropertyChanged("TextFontSummary");
        }

        private void OnBitmapPropertiesChange()
        {
        }

        #region Implmentation of base class overridable methods

        /// <summary>
        /// Copies the operation into the properties through their setters, so each assignment
        /// raises its notifications and OnChange. Order matters: the source comes before the image
        /// path, each margin unit follows its value, and pattern, tile mode and alignment come
        /// last.
        /// </summary>
        protected override void LoadInternal()
        {
            this.SelectedSource = Operation.WatermarkSource;
            Text = Operation.Text;
            IsTextRightToLeft = Operation.TextDirection == WatermarkOperationInfo.TextDirections.RightToLeft;
            IsTextAutoScaled = Operation.IsPatternAutoSized;
            if (Operation.TextFont != null)
            {
                // A font size with no value loads as 14.
                TextFontSize = Operation.TextFont.FontSize.Value.HasValue ? (float)Operation.TextFont.FontSize.Value : 14;
                TextFontSizeUnit = Operation.TextFont.FontSize.Unit;
                IsTextUnderlined = Operation.TextFont.IsUnderlined;
                IsTextOverlined = Operation.TextFont.IsOverlined;
                IsTextBaselined = Operation.TextFont.IsBaselined;
                IsTextStrikedthrough = Operation.TextFont.IsStrikedThrough;
                TextColor = Operation.TextFont.FontColor;
                if (!String.IsNullOrEmpty(Operation.TextFont.FamilyName))
                {
                    // The family is rebuilt from its stored name. The face is matched by reference
                    // display name, the same name UpdateOperationTextProperties writes, and falls
                    // back to the family's first typeface.
                    TextFontFamily = new FontFamily(Operation.TextFont.FamilyName);
                    if (TextFontFamily.GetTypefaces().Count() != 0)
                    {
                        if (!String.IsNullOrEmpty(Operation.TextFont.TypeFaceName))
                            TextTypeface = TextFontFamily.GetTypefaces().Where(t => t.FaceNames.GetReferenceDisplayName() == Operation.TextFont.TypeFaceName).FirstOrDefault();
                        if (TextTypeface == null)
                            TextTypeface = System.Linq.Enumerable.FirstOrDefault(TextFontFamily.GetTypefaces());
                    }
                }
            }
            // The border and background flags are set before their colors. The later color
            // notifications therefore already report either the real color or the masked
            // Transparent.
            IsTextBorderChecked = Operation.IsBorderEnabled;
            TextBorderColor = Operation.BorderColor;
            TextBorderThickness = Operation.BorderSize;
            IsTextBackgroundChecked = Operation.IsBackgroundEnabled;
            TextBackgroundColor = Operation.BackgroundColor;
            BitmapFilePath = Operation.BitmapPath;
            // Stored limits may use any unit and are converted to whole pixels, the only unit the
            // limit properties hold.
            if (Operation.BitmapMaxWidth != null && Operation.BitmapMaxWidth.Value.HasValue)
                BitmapMaxWidth = SizeUnitManager.ConvertToPixel(Operation.BitmapMaxWidth.Value.Value, Operation.BitmapMaxWidth.Unit);
            if (Operation.BitmapMaxHeight != null && Operation.BitmapMaxHeight.Value.HasValue)
                BitmapMaxHeight = SizeUnitManager.ConvertToPixel(Operation.BitmapMaxHeight.Value.Value, Operation.BitmapMaxHeight.Unit);
            if (Operation.BitmapMinWidth != null && Operation.BitmapMinWidth.Value.HasValue)
                BitmapMinWidth = SizeUnitManager.ConvertToPixel(Operation.BitmapMinWidth.Value.Value, Operation.BitmapMinWidth.Unit);
            if (Operation.BitmapMinHeight != null && Operation.BitmapMinHeight.Value.HasValue)
                BitmapMinHeight = SizeUnitManager.ConvertToPixel(Operation.BitmapMinHeight.Value.Value, Operation.BitmapMinHeight.Unit);
            SelectedBitmapResizingMode = Operation.BitmapSizingMode;
            if (Operation.BitmapSize != null)
            {
                SelectedBitmapSizeUnit = Operation.BitmapSize.Unit;
                // A size with no value falls back to the minimum for the loaded unit and mode. A
                // null BitmapSize leaves the current size and unit as they are.
                BitmapSizeValue = Operation.BitmapSize.Value.HasValue ? Operation.BitmapSize.Value.Value : WatermarkOperationInfo.GetUnitMinBitmapSizeValue(SelectedBitmapSizeUnit, SelectedBitmapResizingMode);
            }
            // A margin with no value loads as 0.
            if (Operation.MarginX.Value == null)
                this.MarginX = 0;
            else
                MarginX = Operation.MarginX.Value.Value;
            SelectedUnitX = Operation.MarginX.Unit;
            if (Operation.MarginY.Value == null)
                this.MarginY = 0;
            else
                MarginY = Operation.MarginY.Value.Value;
            SelectedUnitY = Operation.MarginY.Unit;
            // Opacity goes through its clamping setter, so a stored 0 loads as 1.
            Opacity = Operation.Opacity;
            SelectedDockLocation = Operation.DockLocation;
            SelectedTileMode = Operation.TileMode;
            SelectedPattern = Operation.WatermarkPosition;
            // A tiled pattern keeps its alignment in DockLocation. It is set last, because the
            // tile mode and pattern notifications above reset it to the first entry.
            if (SelectedPattern != WatermarkOperationInfo.WatermarkPositions.Dock)
                SelectedTileModeAlignment = Operation.DockLocation;

            // The cast drops any fractional part of the angle, and the setter then reduces it
            // modulo 360.
            RotationAngle = (int)Operation.Angle;
        }

        /// <summary>
        /// A preset of another operation type is returned unchanged. A watermark preset receives
        /// only the current text and image settings; its position, margins, angle and opacity stay
        /// as the preset has them.
        /// </summary>
        protected override OperationInfo PreparePreset(OperationInfo preset)
        {
            WatermarkOperationInfo watermarkOperation = preset as WatermarkOperationInfo;
            if (watermarkOperation == null)
                return preset;

            watermarkOperation = UpdateOperationTextProperties(watermarkOperation);
            watermarkOperation = UpdateOperationBitmapProperties(watermarkOperation);

            return watermarkOperation;
        }

        protected override void OnValidationDone(OperatorValidationStatus status)
        {
            // Every flag goes back to true first, so errors fixed since the last validation no
            // longer mark their fields.
            IsImageFieldValid = true;
            IsTextFieldValid = true;
            IsTextColorFieldValid = true;
            IsTextFontFieldValid = true;
            IsTextBorderColorFieldValid = true;
            IsTextBackgroundColorFieldValid = true;

            if (status.IsValid)
                return;

            // Each error key is cast to WatermarkOperationInfo.ErrorCodes. InternalInconstistency
            // and codes without a case leave every flag as it is, and the three font codes share
            // the one font flag.
            foreach (var item in status.Errors.Keys)
            {
                var error = (WatermarkOperationInfo.ErrorCodes)item;

                if (error == WatermarkOperationInfo.ErrorCodes.InternalInconstistency)
                    continue;

                switch (error)
                {
                    case WatermarkOperationInfo.ErrorCodes.NullTextFont:
                    case WatermarkOperationInfo.ErrorCodes.InvalidFontPath:
                    case WatermarkOperationInfo.ErrorCodes.InvalidFontSize:
                        IsTextFontFieldValid = false;
                        continue;
                    case WatermarkOperationInfo.ErrorCodes.EmptyText:
                        IsTextFieldValid = false;
                        continue;
                    case WatermarkOperationInfo.ErrorCodes.TransparentFontColor:
                        IsTextColorFieldValid = false;
                        continue;
                    case WatermarkOperationInfo.ErrorCodes.TransparentTextBorderColor:
                        IsTextBorderColorFieldValid = false;
                        continue;
                    case WatermarkOperationInfo.ErrorCodes.TransparentTextBackgroundColor:
                        IsTextBackgroundColorFieldValid = false;
                        continue;
                    case WatermarkOperationInfo.ErrorCodes.InvalidImageFilePath:
                        IsImageFieldValid = false;
                        continue;
                    default:
                        continue;
                }
            }
        }

        protected override OperationInfo GetOperationInternal(OperationInfo operation)
        {
            WatermarkOperationInfo watermarkOperation = operation as WatermarkOperationInfo;

            // Unlike PreparePreset, a null or wrongly typed operation throws here.
            if (watermarkOperation == null)
                throw new InvalidArgumentException("operation", String.Format("The argument should be of Type 'WatermarkOperationInfo'. Received '{0}'", operation == null ? "<null>" : operation.OperationType.ToString()));

            watermarkOperation.WatermarkSource = SelectedSource;

            // The auto-size flag comes from IsTextAutoScaled, the same flag LoadInternal fills
            // from IsPatternAutoSized.
            watermarkOperation.IsPatternAutoSized = this.IsTextAutoScaled;

            watermarkOperation = UpdateOperationTextProperties(watermarkOperation);

            watermarkOperation = UpdateOperationBitmapProperties(watermarkOperation);

            // The single DockLocation field carries either the dock location or the tiled
            // alignment, chosen by pattern. LoadInternal reverses this choice when loading.
            watermarkOperation.DockLocation = SelectedPattern == WatermarkOperationInfo.WatermarkPositions.Dock ? SelectedDockLocation : this.SelectedTileModeAlignment;

            watermarkOperation.TileMode = SelectedTileMode;

            watermarkOperation.WatermarkPosition = SelectedPattern;

            watermarkOperation.Angle = RotationAngle;

            // The margin objects already on the operation are updated in place rather than
            // replaced.
            watermarkOperation.MarginX.Unit = SelectedUnitX;
            watermarkOperation.MarginX.Value = MarginX;

            watermarkOperation.MarginY.Unit = SelectedUnitY;
            watermarkOperation.MarginY.Value = MarginY;

            watermarkOperation.Opacity = Opacity;

            return watermarkOperation;
        }

        protected override void UpdateInternal(CultureInfo culture)
        {
            // The lists and keywords are rebuilt before the base update runs with the new culture.
            Initialize();
            base.UpdateInternal(culture);
        }

        private WatermarkOperationInfo UpdateOperationTextProperties(WatermarkOperationInfo watermarkOperation)
        {
            watermarkOperation.Text = Text;
            watermarkOperation.TextDirection = this.IsTextRightToLeft ? Configuration.WatermarkOperationInfo.TextDirections.RightToLeft : Configuration.WatermarkOperationInfo.TextDirections.LeftToRight;
            // Fonts are identified by reference display names, which LoadInternal matches when
            // loading. The font file path is cleared, so only the names are kept.
            watermarkOperation.TextFont.FamilyName = TextFontFamily == null ? null : TextFontFamily.FamilyNames.GetReferenceDisplayName();
            watermarkOperation.TextFont.TypeFaceName = TextTypeface == null ? null : TextTypeface.FaceNames.GetReferenceDisplayName();
            watermarkOperation.TextFont.FontColor = TextColor;
            watermarkOperation.TextFont.FontFilePath = null;
            watermarkOperation.TextFont.FontSize.Value = TextFontSize;
            watermarkOperation.TextFont.FontSize.Unit = TextFontSizeUnit;
            watermarkOperation.TextFont.IsUnderlined = IsTextUnderlined;
            watermarkOperation.TextFont.IsStrikedThrough = IsTextStrikedthrough;
            watermarkOperation.TextFont.IsOverlined = IsTextOverlined;
            watermarkOperation.TextFont.IsBaselined = IsTextBaselined;
            // Background and border values come from the masking getters. With the background off,
            // Transparent is written; with the border off, Transparent and a thickness of 1 are
            // written.
            watermarkOperation.BackgroundColor = this.TextBackgroundColor;
            watermarkOperation.IsBackgroundEnabled = IsTextBackgroundChecked;
            watermarkOperation.BorderSize = this.TextBorderThickness;
            watermarkOperation.BorderColor = this.TextBorderColor;
            watermarkOperation.IsBorderEnabled = this.IsTextBorderChecked;

            return watermarkOperation;
        }

        private WatermarkOperationInfo UpdateOperationBitmapProperties(WatermarkOperationInfo watermarkOperation)
        {
            watermarkOperation.BitmapPath = BitmapFilePath;
            watermarkOperation.BitmapSizingMode = SelectedBitmapResizingMode;
            // FixedWidth and FixedHeight keep the chosen unit. Any mode other than these and
            // FixedArea stores no size at all.
            if (watermarkOperation.BitmapSizingMode == WatermarkOperationInfo.BitmapSizingModes.FixedHeight || watermarkOperation.BitmapSizingMode == WatermarkOperationInfo.BitmapSizingModes.FixedWidth)
            {
                watermarkOperation.BitmapSize = new DimensionInfo()
                    {
                        Value = BitmapSizeValue,
                        Unit = SelectedBitmapSizeUnit
                    };
            }
            else if (watermarkOperation.BitmapSizingMode == WatermarkOperationInfo.BitmapSizingModes.FixedArea)
            {
                // The unit selector is not used for FixedArea; the same number is written as a
                // pixel value.
                watermarkOperation.BitmapSize = new DimensionInfo()
                    {
                        Value = BitmapSizeValue,
                        Unit = SizeUnits.Pixel
                    };
            }
            else
            {
                watermarkOperation.BitmapSize = null;
            }

            // Limits are written in pixels and only when the panel is visible. A disabled limit,
            // and every limit when the panel is hidden, is stored as null.
            if(IsBitmapSizeRestrictionPanelVisible)
            {
                watermarkOperation.BitmapMaxWidth = IsBitmapMaxWidthEnabled ? new DimensionInfo()
                {
                    Value = BitmapMaxWidth,
                    Unit = SizeUnits.Pixel
                } : null;
                watermarkOperation.BitmapMaxHeight = IsBitmapMaxHeightEnabled ? new DimensionInfo()
                {
                    Value = BitmapMaxHeight,
                    Unit = SizeUnits.Pixel
                } : null;
                watermarkOperation.BitmapMinWidth = IsBitmapMinWidthEnabled ? new DimensionInfo()
                {
                    Value = BitmapMinWidth,
                    Unit = SizeUnits.Pixel
                } : null;
                watermarkOperation.BitmapMinHeight = IsBitmapMinHeightEnabled ? new DimensionInfo()
                {
                    Value = BitmapMinHeight,
                    Unit = SizeUnits.Pixel
                } : null;
            }
            else
            {
                watermarkOperation.BitmapMaxWidth = null;
                watermarkOperation.BitmapMaxHeight = null;
                watermarkOperation.BitmapMinWidth = null;
                watermarkOperation.BitmapMinHeight = null;
            }

            return watermarkOperation;
        }

        #endregion

        #endregion
    }
}
