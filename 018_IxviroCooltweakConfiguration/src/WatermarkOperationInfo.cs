/*
 * Holds the settings of a watermark operation, whose mark is either text (font, direction,
 * optional border and background) or an image file (path plus an optional sizing mode with min/max
 * limits), placed either docked at a location with X/Y margins or tiled along one or both axes.
 * ValidateInternal checks only the branch that matches WatermarkSource, then checks position and
 * opacity for both sources, and gathers every problem into one status rather than stopping at the
 * first. GetStatsData flattens the settings into compact JSON with short keys. Static helpers
 * share one class-wide list of accepted image formats and give per-unit value ranges for margins,
 * text size and image size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Serializers;
using Ixviro.Media;
using System.Collections;
using System.Windows.Media;

namespace Ixviro.Cooltweak.Configuration {
    [Serializable]
    public partial class WatermarkOperationInfo
        : OperationInfo {

        #region Fields
        /// <summary>
        /// Starts at full strength; the Opacity setter keeps later values within 1..100.
        /// </summary>
        protected int opacity = 100;
        /// <summary>
        /// One list shared by every instance, filled by the static constructor and changed only
        /// through the Add/Remove helpers below.
        /// </summary>
        private static IList<FileFormats> _SupportedBitmapFormats;
        /// <summary>
        /// Never null at construction, so code that reads TextFont on a fresh instance gets a
        /// default font.
        /// </summary>
        protected FontInfo textFont = new FontInfo();

        #endregion
        #region Enums
        public enum WatermarkSources {
            Text,
            Bitmap
        }
        public enum WatermarkPositions {
            Dock,
            Tile
        }
        public enum WatermarkTileModes {
            None,
            TileX,
            TileY,
            TileXY
        }
        public enum TextDirections {
            LeftToRight,
            RightToLeft
        }
        public enum DockLocations {
            None, Absolute,
            /// <summary>
            /// Bottom restarts numbering at 10, so the values run Bottom=10 through TopRight=17 and
            /// Center=18, while None=0 and Absolute=1; these integers are what GetStatsData emits.
            /// </summary>
            Bottom = 10, BottomLeft, BottomRight, Left, Right, Top, TopLeft, TopRight,
            Center
        }
        public enum BitmapSizingModes {
            None,
            FixedWidth,
            FixedHeight,
            FixedArea
        }
        /// <summary>
        /// Codes are grouped by numeric range: 1-8 for text checks, 100-103 for image checks,
        /// 200-201 for position and opacity checks.
        /// </summary>
        public enum ErrorCodes {
            NullTextFont = 1,
            TransparentFontColor,
            InvalidFontPath,
            InvalidFontSize,
            EmptyText,
            InvalidTextBorderSize,
            TransparentTextBorderColor,
            TransparentTextBackgroundColor,

            InvalidImageFilePath = 100,
            UnsupportedFileFormat,
            InvalidImageSize,
            InvalidImageLimitSize,

            InternalInconstistency = 200,
            InvalidOpacity

        }
        #endregion Enums
        #region Properties
        public WatermarkSources WatermarkSource { get; set; }
        public WatermarkPositions WatermarkPosition { get; set; }
        public DockLocations DockLocation { get; set; }
        public WatermarkTileModes TileMode { get; set; }
        #region DockModeOptions
        public DimensionInfo MarginX { get { return marginX; } }
        public DimensionInfo MarginY { get { return marginY; } }
        #endregion DockModeOptions
        #region Common
        public int Opacity {
            get { return opacity; }
            // Clamps instead of throwing: 150 becomes 100, 50 stays 50, and 0 or -5 become 1.
            set { opacity = value > 0 ? (value < 100 ? value : 100) : 1; }
        }
        public double Angle { get; set; }
        public bool IsPatternAutoSized { get; set; }
        #endregion Common
        #region Text
        public string Text { get; set; }
        /// <summary>
        /// A null assignment is replaced with a new default FontInfo rather than stored.
        /// </summary>
        public FontInfo TextFont { get { return textFont; } protected set { textFont = value == null ? new FontInfo() : value; } }
        public TextDirections TextDirection { get; set; }

        public bool IsBorderEnabled { get; set; }
        public double BorderSize { get; set; }
        public Color BorderColor { get; set; }

        public bool IsBackgroundEnabled { get; set; }
        public Color BackgroundColor { get; set; }
        #endregion Text
        #region Image
        public string BitmapPath { get; set; }
        public BitmapSizingModes BitmapSizingMode { get; set; }
        public DimensionInfo BitmapSize { get; set; }
        public DimensionInfo BitmapMaxWidth { get; set; }
        public DimensionInfo BitmapMinWidth { get; set; }
        public DimensionInfo BitmapMaxHeight { get; set; }
        public DimensionInfo BitmapMinHeight { get; set; }
        #endregion Image
        /// <summary>
        /// Watermark settings are never shown as an item of the workflow window.
        /// </summary>
        public override bool IsWorkflowWindowItem {
            get { return false; }
        }
        #endregion Properties

        #region Methods
        #region Constructors
        public WatermarkOperationInfo()
            : base(OperationTypes.Watermark) {
        }
        public WatermarkOperationInfo(XElement node, Int32 version)
            : base(OperationTypes.Watermark, node, version) {
        }
        /// <summary>
        /// Runs once before first use: it sets the default image formats and registers the
        /// processing formats for the Watermark operation type with the base class.
        /// </summary>
        static WatermarkOperationInfo() {
            _SupportedBitmapFormats = new List<FileFormats> {
                FileFormats.Bitmap, FileFormats.Jpeg, FileFormats.Png, FileFormats.Tiff, FileFormats.Gif
            };
            
            OperationInfo.AddSupportedProcessingFormat(OperationTypes.Watermark, InstallSettings.SupportedProcessingImageFileFormats);
        }
        #endregion Constructors
        #region Supported Watermark Image Formats
        public static IList<FileFormats> GetSupportedBitmapFormats() {
            // Returns a new list, so callers can change the result without touching the shared
            // format list.
            return _SupportedBitmapFormats.ToList();
        }
        public static void AddSupportedBitmapFormat(FileFormats format) {
            // The Contains check keeps the shared list free of duplicates; adding a format already
            // present does nothing.
            if (!_SupportedBitmapFormats.Contains(format)) {
                _SupportedBitmapFormats.Add(format);
            }
        }
        public static void RemoveSupportedBitmapFormat(FileFormats format) {
            // Removing a format that is not in the list leaves it unchanged.
            _SupportedBitmapFormats.Remove(format);
        }

        #endregion Supported Watermark Image Formats

        /// <summary>
        /// Serializes the settings into an anonymous object without metadata, with enums emitted as
        /// their integer values.
        /// </summary>
        public override string GetStatsData() {
            var ws = WatermarkSource;
            var wp = WatermarkPosition;
            var dl = DockLocation;
            var tm = TileMode;

            // Margins are converted to pixels through SizeUnitManager so stats are comparable
            // across units; an unset margin counts as 0.
            var mx = MarginX.Value.HasValue ? SizeUnitManager.ConvertToPixel(MarginX.Value.Value, MarginX.Unit) : 0;
            var my = MarginY.Value.HasValue ? SizeUnitManager.ConvertToPixel(MarginY.Value.Value, MarginY.Unit) : 0;
            var pa = IsPatternAutoSized ? 1 : 0;
            var bg = IsBackgroundEnabled ? 1 : 0;
            var br = IsBorderEnabled ? 1 : 0;
            // Casting truncates toward zero, so a border of 12.7 becomes 12 and an angle of -3.9
            // becomes -3.
            var bs = (int)BorderSize;
            var ag = (int)Angle;
            var o = Opacity;

            var sm = BitmapSizingMode;
            // Each image value that is missing, either as an object or as a value, is reported as
            // 0 instead of being left out.
            var sz = BitmapSize != null && BitmapSize.Value.HasValue ? (float)BitmapSize.Value : 0f;
            var mh = BitmapMaxHeight != null && BitmapMaxHeight.Value.HasValue ? (int)BitmapMaxHeight.Value.Value : 0;
            var nh = BitmapMinHeight != null && BitmapMinHeight.Value.HasValue ? (int)BitmapMinHeight.Value.Value : 0;
            var mw = BitmapMaxWidth != null && BitmapMaxWidth.Value.HasValue ? (int)BitmapMaxWidth.Value.Value : 0;
            var nw = BitmapMinWidth != null && BitmapMinWidth.Value.HasValue ? (int)BitmapMinWidth.Value.Value : 0;

            return new {
                ws = (int)ws, wp = (int)wp, dl = (int)dl, tm = (int)tm, mx, my, pa, bg, br, bs, ag, o, sm = (int)sm, sz, mh, nh, mw, nw
            }.JSonSerialize(JSonSerializeOptions.NoMeta);
        }

        #region Extended OperationInfo Methods
        /// <summary>
        /// Marks the operation as not an extraction, as handling one file at a time, and as allowed
        /// to appear more than once.
        /// </summary>
        protected override void InitializeInternal() {
            IsExtraction = false;
            IsMultipleFileProcess = false;
            IsMultipleInstanceAllowed = true;
        }
        // LoadFromXmlNodeInternal and SaveToXmlNodeInternal stand in 024's WatermarkOperationInfo.Settings.cs,
        // with the margin fields whose names they match.
        #endregion Extended OperationInfo Methods


        protected override OperatorValidationStatus ValidateInternal() {
            // Errors are keyed by ErrorCodes values, and several can be collected in one pass.
            var s = new OperatorValidationStatus();
            #region Watermark Mode
            #region Text
            if (WatermarkSource == WatermarkSources.Text) {
                #region TextFont
                if (TextFont == null)
                    s.Errors.Add((int)ErrorCodes.NullTextFont, Module.cf<string>(2380574627u));
                else {
                    // A color is rejected when its alpha is 0, whatever its RGB channels hold.
                    if (TextFont.FontColor == Colors.Transparent || TextFont.FontColor.A == 0)
                        s.Errors.Add((int)ErrorCodes.TransparentFontColor, Module.ce<string>(1565576332u));
                    // Either a font file path or a family name is enough; the error appears only
                    // when both are empty.
                    if (String.IsNullOrEmpty(TextFont.FontFilePath) && String.IsNullOrEmpty(TextFont.FamilyName))
                        s.Errors.Add((int)ErrorCodes.InvalidFontPath, Module.ci<string>(4014482169u));
                    if (TextFont.FontSize.Value <= 0)
                        s.Errors.Add((int)ErrorCodes.InvalidFontSize, Module.cf<string>(1162842054u));
                }
                #endregion TextFont
                #region Text
                if (String.IsNullOrEmpty(Text))
                    s.Errors.Add((int)ErrorCodes.EmptyText, Module.ch<string>(1154405727u));
                #endregion Text
                #region Border
                // Border size and color are checked only when the border is on, so a disabled
                // border may hold any values.
                if (IsBorderEnabled) {
                    if (BorderSize <= 0)
                        s.Errors.Add((int)ErrorCodes.InvalidTextBorderSize, Module.cf<string>(2951746299u));
                    if (BorderColor == Colors.Transparent || BorderColor.A == 0)
                        s.Errors.Add((int)ErrorCodes.TransparentTextBorderColor, Module.cg<string>(1958454992u));
                }
                #endregion Border

                #region BackgroundColor
                if (IsBackgroundEnabled && (BackgroundColor == Colors.Transparent || BackgroundColor.A == 0))
                    s.Errors.Add((int)ErrorCodes.TransparentTextBackgroundColor, Module.ch<string>(3619007810u));

                #endregion BackgroundColor
            } else if (WatermarkSource == WatermarkSources.Bitmap) {
                #region Bitmap Path
                if (String.IsNullOrEmpty(BitmapPath))
                    s.Errors.Add((int)ErrorCodes.InvalidImageFilePath, Module.ci<string>(2615451819u));
                else {
                    // The path must point to an existing file before its extension is mapped to a
                    // format and compared with the formats that GetSupportedFormats returns.
                    var fi = new FileInfo(BitmapPath);
                    if (!fi.Exists)
                        s.Errors.Add((int)ErrorCodes.InvalidImageFilePath, Module.cg<string>(3075007915u));
                    else {
                        var ff = FileFormat.GetFromFileExtension(fi.Extension);
                        var supportedFormats = GetSupportedFormats(new List<FileFormats> { ff.Format });
                        if (!supportedFormats.Contains(ff.Format))
                            s.Errors.Add((int)ErrorCodes.UnsupportedFileFormat, Module.cf<string>(302890330u));
                    }

                }
                #endregion Bitmap Path

                // With sizing mode None the size and its limits are ignored entirely.
                if (BitmapSizingMode != BitmapSizingModes.None) {
                    #region Size check
                    if (BitmapSize == null)
                        s.Errors.Add((int)ErrorCodes.InvalidImageSize, Module.ce<string>(3900718215u));
                    else if (!BitmapSize.Value.HasValue || BitmapSize.Value <= 0)
                        s.Errors.Add((int)ErrorCodes.InvalidImageSize, Module.ce<string>(3900718215u));
                    #endregion Size check

                    #region MinHeight MinWidth Check
                    // Negative minimums are rejected, but a missing minimum is accepted.
                    if (BitmapMinHeight != null && BitmapMinHeight.Value.HasValue && BitmapMinHeight.Value < 0)
                        s.Errors.Add((int)ErrorCodes.InvalidImageLimitSize, Module.cg<string>(101036041u));
                    if (BitmapMinWidth != null && BitmapMinWidth.Value.HasValue && BitmapMinWidth.Value < 0)
                        s.Errors.Add((int)ErrorCodes.InvalidImageLimitSize, Module.ce<string>(2393811115u));
                    #endregion MinHeight MinWidth Check

                    #region MinWidth MaxWidth Check
                    // Lifted comparison: if either limit's Value is null the test is false, so the
                    // order check applies only when both bounds are set; for example, max 100 with
                    // min 200 is an error.
                    if (BitmapMinWidth != null && BitmapMaxWidth != null && BitmapMaxWidth.Value < BitmapMinWidth.Value)
                        s.Errors.Add((int)ErrorCodes.InvalidImageLimitSize, Module.cf<string>(2670951787u));
                    #endregion MinWidth MaxWidth Check

                    #region MinHeight MaxHeight Check
                    if (BitmapMinHeight != null && BitmapMaxHeight != null && BitmapMinHeight.Value > BitmapMaxHeight.Value)
                        s.Errors.Add((int)ErrorCodes.InvalidImageLimitSize, Module.ch<string>(2420584921u));
                    #endregion MinHeight MaxHeight Check
                }
            }
            #endregion Text
            #region Position
            // Checked for both sources: docking needs a real location and tiling needs a tile mode
            // other than None.
            if (WatermarkPosition == WatermarkPositions.Dock && DockLocation == DockLocations.None)
                s.Errors.Add((int)ErrorCodes.InternalInconstistency, Module.ce<string>(3373300730u));
            if (WatermarkPosition == WatermarkPositions.Tile && TileMode == WatermarkTileModes.None)
                s.Errors.Add((int)ErrorCodes.InternalInconstistency, Module.ch<string>(2272114916u));
            #endregion Position
            #region Opacity
            if (Opacity == 0)
                s.Errors.Add((int)ErrorCodes.InvalidOpacity, Module.ce<string>(1941738985u));
            #endregion Opacity
            #endregion Watermark Mode

            return s;
        }
        #region GetSupportedFormats
        /// <summary>
        /// Builds the filter string from the shared format list: one list holds each format's
        /// default extension, the other holds every extension of each format with a prefix, and
        /// both are joined and put into a single format string.
        /// </summary>
        public static String GetBitmapOpenDialogFileFilter() {
            var ff = _SupportedBitmapFormats.Select(f => new { format = f, mf = FileFormat.Get(f) }).ToList();
            IList<String> formats = ff.Select(f => String.Join(Module.ci<string>(888794846u), f.mf.Extensions.Select(s => Module.ci<string>(2896375459u) + s).ToArray())).ToList();
            IList<String> all = ff.Select(f => Module.ch<string>(1530439675u) + f.mf.DefaultExtension).ToList();

            return String.Format(Module.ci<string>(364088098u), String.Join(Module.cf<string>(845639211u), all.ToArray()), String.Join(Module.cg<string>(2593203332u), formats.ToArray()));
        }
        #endregion GetSupportedFormats

        /// <summary>
        /// Gives the lower bound of a docked margin; a side that pushes the mark toward the image
        /// edge is bounded at 0 and the others at the negated unit maximum. In pixels BottomLeft
        /// gives X ≥ 0 and Y ≥ -1000.
        /// </summary>
        public static double GetUnitMinMarginValue(Boolean isHorizontal, SizeUnits unit, DockLocations location) {
            var upper = -1 * WatermarkOperationInfo.GetUnitMaxMarginValue(unit);//max as negative
            switch (location) {
            case DockLocations.BottomLeft:
            case DockLocations.Left:
                return isHorizontal ? 0 : upper;
            case DockLocations.BottomRight:
            case DockLocations.Right:
                return upper;
            case DockLocations.Top:
            case DockLocations.TopRight:
                return isHorizontal ? upper : 0;
            case DockLocations.TopLeft:
                return 0;
            }
            // Bottom, Center, Absolute and None reach here, so both axes may go as low as the
            // negated maximum.
            return upper;
        }
        /// <summary>
        /// Upper bound that pairs with the minimum above; for BottomLeft in pixels X ranges 0..1000
        /// and Y ranges -1000..0, and for Bottom X ranges -1000..1000 while Y stops at 0.
        /// </summary>
        public static double GetUnitMaxMarginValue(Boolean isHorizontal, SizeUnits unit, DockLocations location) {
            var max = WatermarkOperationInfo.GetUnitMaxMarginValue(unit);
            switch (location) {
            case DockLocations.Bottom:
            case DockLocations.BottomLeft:
                return isHorizontal ? max : 0;
            case DockLocations.BottomRight:
                return 0;
            case DockLocations.Right:
            case DockLocations.TopRight:
                return isHorizontal ? 0 : max;
            case DockLocations.Top:
            case DockLocations.TopLeft:
            case DockLocations.Left:
                return max;
            }
            return max;
        }
        /// <summary>
        /// When tiling, the axis being tiled starts at 0, and the other axis keeps the docked range
        /// of the given location. With TileX in pixels at BottomLeft, X minimum is 0 and Y minimum
        /// is -1000.
        /// </summary>
        public static double GetUnitMinMarginValue(Boolean isHorizontal, SizeUnits unit, WatermarkTileModes mode, DockLocations location) {
            switch (mode) {
            case WatermarkTileModes.TileX:
                return !isHorizontal ? GetUnitMinMarginValue(isHorizontal, unit, location) : 0;
            case WatermarkTileModes.TileY:
                return isHorizontal ? GetUnitMinMarginValue(isHorizontal, unit, location) : 0;
            case WatermarkTileModes.TileXY:
                // TileXY, and also None through the fallback below, bound both axes below by 0.
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// Mirrors the minimum overload: the tiled axis may reach the full unit maximum, and the
        /// other axis keeps the docked maximum of the location.
        /// </summary>
        public static double GetUnitMaxMarginValue(Boolean isHorizontal, SizeUnits unit, WatermarkTileModes mode, DockLocations location) {
            switch (mode) {
            case WatermarkTileModes.TileX:
                return !isHorizontal ? WatermarkOperationInfo.GetUnitMaxMarginValue(isHorizontal, unit, location) : GetUnitMaxMarginValue(unit);
            case WatermarkTileModes.TileY:
                return isHorizontal ? WatermarkOperationInfo.GetUnitMaxMarginValue(isHorizontal, unit, location) : GetUnitMaxMarginValue(unit);
            case WatermarkTileModes.TileXY:
                return GetUnitMaxMarginValue(unit);
            }
            return GetUnitMaxMarginValue(unit);
        }

        #region Unit Value Calc
        /// <summary>
        /// Unit-level cap used by every margin range above; a unit not listed here is left
        /// unbounded at double.MaxValue.
        /// </summary>
        static double GetUnitMaxMarginValue(SizeUnits unit) {
            switch (unit) {
            case SizeUnits.Pixel:
                return 1000; //100 inch as pixel at 10 dpi
            case SizeUnits.Picas:
                return 63;
            case SizeUnits.Twip:
                return 15000;
            case SizeUnits.Inch:
                return 10.41;
            case SizeUnits.Percent:
                return 100; //100 percent
            case SizeUnits.Millimetre:
                return 264;
            case SizeUnits.Dot:
                return 752;
            default:
                return double.MaxValue;
            }
        }
        /// <summary>
        /// Smallest text size allowed per unit; each value is about 5 pixels in that unit (75
        /// twips, 0.05 inch), and an unlisted unit gives 1.
        /// </summary>
        public static double GetUnitMinTextValue(SizeUnits unit) {
            switch (unit) {
            case SizeUnits.Pixel:
                return 5;
            case SizeUnits.Picas:
                return 0.31;
            case SizeUnits.Twip:
                return 75;
            case SizeUnits.Inch:
                return 0.05;
            case SizeUnits.Percent:
                return 0.1; //0.1 percent
            case SizeUnits.Millimetre:
                return 1.32;
            case SizeUnits.Dot:
                return 3.75;
            default:
                return 1;
            }
        }
        /// <summary>
        /// Largest text size per unit, about 2000 pixels in each unit (30000 twips, 20.83 inch) and
        /// 200 for percent.
        /// </summary>
        public static double GetUnitMaxTextValue(SizeUnits unit) {
            switch (unit) {
            case SizeUnits.Pixel:
                return 2000;
            case SizeUnits.Picas:
                return 125.47;
            case SizeUnits.Twip:
                return 30000;
            case SizeUnits.Inch:
                return 20.83;
            case SizeUnits.Percent:
                return 200; //200 percent
            case SizeUnits.Millimetre:
                return 529.16;
            case SizeUnits.Dot:
                return 1505.62;
            default:
                return double.MaxValue;
            }
        }
        /// <summary>
        /// FixedArea and None have a minimum of 1; for fixed width or height the minimum depends on
        /// the unit, such as 0.01 inch or 0.1 mm.
        /// </summary>
        public static double GetUnitMinBitmapSizeValue(SizeUnits unit, BitmapSizingModes sizingMode) {
            switch (sizingMode) {
            case BitmapSizingModes.FixedWidth:
            case BitmapSizingModes.FixedHeight:
                switch (unit) {
                case SizeUnits.Pixel:
                    return 1;// 1 pixel
                case SizeUnits.Picas:
                    return 1;
                case SizeUnits.Twip:
                    return 1;
                case SizeUnits.Inch:
                    return 0.01;
                case SizeUnits.Percent:
                    return 1;
                case SizeUnits.Millimetre:
                    return 0.1;
                case SizeUnits.Dot:
                    return 1; 
                }
                // A unit not listed for fixed width or height gives double.MaxValue as its
                // minimum.
                return double.MaxValue;
            case BitmapSizingModes.FixedArea:
                return 1;
            default:
                return 1;
            }
        }
        /// <summary>
        /// For FixedArea the value is capped at 100; for fixed width or height the cap is five
        /// times the margin cap of the unit, so 5000 pixels or 52.05 inches, while percent stays at
        /// 100.
        /// </summary>
        public static double GetUnitMaxBitmapSizeValue(SizeUnits unit, BitmapSizingModes sizingMode) {
            int factor = default(Int32);
            switch (sizingMode) {
            case BitmapSizingModes.FixedArea:
                return 100;
            case BitmapSizingModes.FixedWidth:
            case BitmapSizingModes.FixedHeight:
                factor = 5;
                switch (unit) {
                case SizeUnits.Pixel:
                    return factor * 1000;
                case SizeUnits.Twip:
                    return factor * 15000;
                case SizeUnits.Inch:
                    return factor * 10.41;
                case SizeUnits.Percent:
                    return 100; //100 percent
                case SizeUnits.Picas:
                    return factor * 63;
                case SizeUnits.Millimetre:
                    return factor * 264;
                case SizeUnits.Dot:
                    return factor * 752;
                }
                // A unit not listed, or any sizing mode other than FixedArea, FixedWidth and
                // FixedHeight, leaves the size without an upper bound.
                return double.MaxValue;
            default:
                return double.MaxValue;
            }
        }
        #endregion Unit Value Calc

        #endregion Methods
    }
}
