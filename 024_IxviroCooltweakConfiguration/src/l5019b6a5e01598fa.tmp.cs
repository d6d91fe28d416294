using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;
using Ixviro.Media;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Media;
using Environment = System.Environment;
using Colors = System.Windows.Media.Colors;
using Color = System.Windows.Media.Color;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary> Represents an image operation for define to bitmap files. </summary>    
    [Serializable]
    public class WatermarkOperationInfo : OperationInfo
    {
        /// <summary> Represents the enumeration of all error codes. </summary>
        public enum ErrorCodes
        {
            /// <summary> The font is invalid. </summary>
            NullTextFont = 1,
            /// <summary> The font color is transparent. </summary>
            TransparentFontColor,
            /// <summary> The application couldn't find the specified font file. </summary>
            InvalidFontPath,
            /// <summary> The specified font size is invalid. </summary>
            InvalidFontSize,
            /// <summary> The text content is empty. </summary>
            EmptyText,
            /// <summary> The border size is invalid. </summary>
            InvalidTextBorderSize,
            /// <summary> The border color is transparent. </summary>
            TransparentTextBorderColor,
            /// <summary> The background color is transparent. </summary>
            TransparentTextBackgroundColor,

            /// <summary> The bitmap file is not specified or does not exist. </summary>
            InvalidImageFilePath = 100,
            /// <summary> The application onlt supports specific bitmap formats. </summary>
            UnsupportedFileFormat,

            /// <summary> The position settings are inconsistent. </summary>
            InternalInconstistency = 200,

            /// <summary> The watermark opacity is 0. </summary>
            InvalidOpacity = 201
        }
        /// <summary> Represents the watermark source types. </summary>
        public enum WatermarkSources
        {
            /// <summary> The watermark is a text. </summary>
            Text,
            /// <summary> The watermark is an image. </summary>
            Bitmap
        }
        /// <summary> Represents the watermark positioning modes. </summary>
        public enum WatermarkPositions
        {
            /// <summary> The watermark is docked to somewhere. </summary>
            Dock,
            /// <summary> The watermark is tiled on the image. </summary>
            Tile
        }
        /// <summary> Represents the possible dock modes. </summary>
        public enum DockLocations
        {
            /// <summary> No dock location is specified. </summary>
            None,
            /// <summary> The watermark is docked to absolute value. </summary>
            Absolute,
            /// <summary> The watermark is docked to bottom. </summary>
            Bottom = 10,
            /// <summary> The watermark is docked to bottom left corner. </summary>
            BottomLeft,
            /// <summary> The watermark is docked to bottom right corner. </summary>
            BottomRight,
            /// <summary> The watermark is docked to left. </summary>
            Left,
            /// <summary> The watermark is docked to right. </summary>
            Right,
            /// <summary> The watermark is docked to top. </summary>
            Top,
            /// <summary> The watermark is docked to top left. </summary>
            TopLeft,
            /// <summary> The watermark is docked to top right. </summary>
            TopRight,
            /// <summary> The watermark is docked to center. </summary>
            Center,
        }
        /// <summary> Represents the watermark tiling modes. </summary>
        public enum WatermarkTileModes
        {
            /// <summary> The watermark is not tiled. </summary>
            None,
            /// <summary> The watermark is tiled only to horizontal axis. </summary>
            TileX,
            /// <summary> The watermark is tiled only to vertical axis. </summary>
            TileY,
            /// <summary> The watermark is tiled to all axes. </summary>
            TileXY
        }
        /// <summary> Represents text directions. </summary>
        public enum TextDirections
        {
            /// <summary> The text is drown from left to right. </summary>
            LeftToRight,
            /// <summary> The text is drown right to left. </summary>
            RightToLeft
        }

        /// <summary>
        /// Internal copy of the supported formats. GetSupportedFormats returns this list itself
        /// when no filter is passed, so callers that get it back share it with every instance.
        /// </summary>
        private static readonly IList<FileFormats> _SupportedFormats = new List<FileFormats>() { FileFormats.BitmapIndexedARGB, FileFormats.BitmapX24, FileFormats.BitmapX32, FileFormats.BitmapX8All, FileFormats.BitmapX8RGB };

        /// <summary> Gets the list of supported bitmap formats to extraction operation. </summary>
        public static readonly IList<FileFormats> SupportedBitmapFormats = new List<FileFormats>() { FileFormats.BitmapIndexedARGB, FileFormats.BitmapX24, FileFormats.BitmapX32, FileFormats.BitmapX8All, FileFormats.BitmapX8RGB };

        /// <summary> Initalizes the object which will be used in process. </summary>
        public WatermarkOperationInfo() : base(OperationTypes.Watermark) { }
        /// <summary> Loads from xml node. </summary>
        /// <param name="node"> The xml node. </param>
        /// <param name="version"> The xml version. </param>
        public WatermarkOperationInfo(XElement node, Int32 version) : base(OperationTypes.Watermark, node, version) { }
        /// <inheritdoc/>
        public WatermarkSources WatermarkSource { get; set; }
        /// <inheritdoc/>
        public WatermarkPositions WatermarkPosition { get; set; }
        /// <inheritdoc/>
        public DockLocations DockLocation { get; set; }
        /// <inheritdoc/>
        public WatermarkTileModes TileMode { get; set; }
        /// <inheritdoc/>
        public DimensionInfo MarginX { get { return this.marginX; } }
        /// <inheritdoc/>
        protected readonly DimensionInfo marginX = new DimensionInfo() { Name = "MarginX" };
        /// <inheritdoc/>
        public DimensionInfo MarginY { get { return this.marginY; } }
        /// <inheritdoc/>
        protected readonly DimensionInfo marginY = new DimensionInfo() { Name = "MarginY" };
        /// <inheritdoc/>
        protected Int32 opacity = 100;
        /// <inheritdoc/>
        public Int32 Opacity { get { return this.opacity; } set { this.opacity = value > 0 ? (value < 100 ? value : 100) : 1; } }
        /// <inheritdoc/>
        public Double Angle { get; set; }
        /// <inheritdoc/>
        public Boolean IsPatternAutoSized { get; set; }
        /// <inheritdoc/>
        public String Text { get; set; }
        /// <inheritdoc/>
        public FontInfo TextFont { get; protected set; }
        /// <inheritdoc/>
        public TextDirections TextDirection { get; set; }
        /// <inheritdoc/>
        public Boolean IsBorderEnabled { get; set; }
        /// <inheritdoc/>
        public Double BorderSize { get; set; }
        /// <inheritdoc/>
        public Color BorderColor { get; set; }
        /// <inheritdoc/>
        public Boolean IsBackgroundEnabled { get; set; }
        /// <inheritdoc/>
        public Color BackgroundColor { get; set; }
        /// <inheritdoc/>
        public String BitmapPath { get; set; }
        /// <inheritdoc/>
        public override bool IsWorkflowWindowItem { get { return false; } }
        /// <inheritdoc/>
        public override string GetStatsData()
        {
            // The anonymous object fixes the names and order of the statistics fields. Enums are
            // sent as their integer values and flags as 1 or 0, so the data stays numeric. A
            // margin with no value counts as 0; otherwise it is converted to pixels from its own
            // unit.
            var statNode = new
            {
                WatermarkSource = (Int32)this.WatermarkSource,
                WatermarkPosition = (Int32)this.WatermarkPosition,
                DockLocation = (Int32)this.DockLocation,
                TileMode = (Int32)this.TileMode,
                MarginX = this.MarginX.Value != null ? SizeUnitManager.ConvertToPixel(this.MarginX.Value.Value, this.MarginX.Unit) : 0,
                MarginY = this.MarginY.Value != null ? SizeUnitManager.ConvertToPixel(this.MarginY.Value.Value, this.MarginY.Unit) : 0,
                IsPatternAutoSized = this.IsPatternAutoSized ? 1 : 0,
                IsBackgroundEnabled = this.IsBackgroundEnabled ? 1 : 0,
                IsBorderEnabled = this.IsBorderEnabled ? 1 : 0,
                BorderSize = (Int32)this.BorderSize,
            };
            // NoMeta leaves type information out of the output, so it holds only the field values
            // listed above.
            return statNode.JSonSerialize(JSonSerializeOptions.NoMeta);
        }
        /// <inheritdoc/>
        public override IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats)
        {
            // With a filter, only formats found in both lists are returned, as a new list. If
            // nothing overlaps, the result is empty.
            if (formats != null)
                return _SupportedFormats.Intersect(formats).ToList();

            // A null filter means no restriction, so the full internal list is returned.
            return _SupportedFormats;
        }
        /// <inheritdoc />
        protected override void InitializeInternal()
        {
            // The watermark changes the image in place and extracts nothing, so it is not marked
            // as an extraction.
            this.IsExtraction = false;
            // Each file is handled on its own rather than as part of a batch.
            this.IsMultipleFileProcess = false;
            // Several watermark steps may appear in one workflow, for example text and a logo
            // together.
            this.IsMultipleInstanceAllowed = true;
            // The font is created here so that validation and saving never meet a null font on a
            // new instance.
            this.TextFont = new FontInfo();
        }
        /// <inheritdoc />
        protected override void LoadFromXmlNodeInternal(XElement node, Int32 version)
        {
            // Every property is reset before the base node is read. Values that the XML leaves out
            // then fall back to these defaults instead of keeping what an earlier load set.
            this.Conditions = String.Empty;
            this.WatermarkSource = WatermarkSources.Text;
            this.WatermarkPosition = WatermarkPositions.Dock;
            this.DockLocation = DockLocations.Center;
            this.TileMode = WatermarkTileModes.None;
            this.MarginX.Unit = SizeUnits.Pixel;
            this.MarginX.Value = 0;
            this.MarginY.Unit = SizeUnits.Pixel;
            this.MarginY.Value = 0;
            // This goes through the Opacity setter, which clamps to 1..100. Since 100 is already
            // in range, it stays 100.
            this.Opacity = 100;
            this.Angle = 0;
            this.BitmapPath = null;
            this.Text = null;
            this.TextFont = new FontInfo();
            this.TextDirection = TextDirections.LeftToRight;
            this.IsPatternAutoSized = false;
            this.IsBorderEnabled = false;
            this.BorderSize = 0;
            // The default border and background colours are fully opaque, so turning either
            // feature on passes the transparency checks in ValidateInternal without further setup.
            this.BorderColor = Color.FromArgb(255, 7, 77, 103);
            this.IsBackgroundEnabled = false;
            this.BackgroundColor = Color.FromArgb(255, 198, 233, 239);
            // The base data must be read before the switch, because it sets Version and
            // ParameterMode, which the code below depends on.
            this.LoadBaseXmlNodeInternal(node, version);

            // The switch uses the Version read from the node, not the version argument. The
            // argument is still passed on to DimensionInfo and FontInfo.
            switch (this.Version)
            {
                // The settings live under an "Extraction" element, even though this is not an
                // extraction operation. SaveToXmlNodeInternal writes the same name, so the two
                // must be changed together.
                case 1:
                    var exoNode = node.Element(XName.Get("Extraction"));
                    if (exoNode == null)
                    {
                        // A missing settings element is allowed only in Live parameter mode; there
                        // the defaults above are kept. In any other mode it is an error.
                        if (this.ParameterMode != OperationParametersDefinitionModes.Live)
                            throw new InvalidArgumentException("node", Language.Current.Texts[44]);

                        return;
                    }
                    // Each attribute is optional. An attribute that is missing or empty leaves the
                    // default in place, while any other value goes through ConvertTo.
                    var eoaAttribute = exoNode.Attribute(XName.Get("WatermarkPosition"));
                    if (eoaAttribute != null && !String.IsNullOrEmpty(eoaAttribute.Value))
                        this.WatermarkPosition = eoaAttribute.Value.ConvertTo<WatermarkPositions>();
                    var notAttribute = exoNode.Attribute(XName.Get("WatermarkSource"));
                    if (notAttribute != null && !String.IsNullOrEmpty(notAttribute.Value))
                        this.WatermarkSource = notAttribute.Value.ConvertTo<WatermarkSources>();
                    var flaAttribute = exoNode.Attribute(XName.Get("DockLocation"));
                    if (flaAttribute != null && !String.IsNullOrEmpty(flaAttribute.Value))
                        this.DockLocation = flaAttribute.Value.ConvertTo<DockLocations>();
                    var tmsAttribute = exoNode.Attribute(XName.Get("TileMode"));
                    if (tmsAttribute != null && !String.IsNullOrEmpty(tmsAttribute.Value))
                        this.TileMode = tmsAttribute.Value.ConvertTo<WatermarkTileModes>();
                    // TryParse failing also leaves the default in place. A parsed value outside
                    // 1..100 is clamped by the Opacity setter, so 0 becomes 1 and 250 becomes 100.
                    Int32 optint = 0;
                    var ovrAttribute = exoNode.Attribute(XName.Get("Opacity"));
                    if (ovrAttribute != null && !String.IsNullOrEmpty(ovrAttribute.Value) && Int32.TryParse(ovrAttribute.Value, out optint))
                        this.Opacity = optint;
                    // The angle is read as an integer only, so a decimal such as "12.5" fails to
                    // parse and the angle stays 0. Saving writes the angle cast to Int32, which
                    // keeps the two sides in step.
                    Int32 aint = 0;
                    var angAttribute = exoNode.Attribute(XName.Get("Angle"));
                    if (angAttribute != null && !String.IsNullOrEmpty(angAttribute.Value) && Int32.TryParse(angAttribute.Value, out aint))
                        this.Angle = aint;
                    // Dimensions are matched by the Name set on the fields, "MarginX" and
                    // "MarginY". Unknown names are skipped, and if a name appears twice the later
                    // one wins.
                    var pnlNode = exoNode.Element(XName.Get("Margin"));
                    if (pnlNode != null)
                    {
                        // Margin
                        foreach (var dtnNode in pnlNode.Elements(XName.Get("Dimension")))
                        {
                            // Only the unit and value are copied, so the fields keep their own
                            // instances and names.
                            var dtnInfo = new DimensionInfo(dtnNode, version);
                            if (this.MarginX.Name == dtnInfo.Name)
                            {
                                this.MarginX.Unit = dtnInfo.Unit;
                                this.MarginX.Value = dtnInfo.Value;
                            }
                            else if (this.MarginY.Name == dtnInfo.Name)
                            {
                                this.MarginY.Unit = dtnInfo.Unit;
                                this.MarginY.Value = dtnInfo.Value;
                            }
                        }
                    }
                    var txnNode = exoNode.Element(XName.Get("Text"));
                    if (txnNode != null)
                    {
                        // The Text and Image elements both carry IsPatternAutoSized, and both are
                        // always saved. Only the copy that matches the selected source is read, so
                        // the other one cannot overwrite it.
                        if (this.WatermarkSource == WatermarkSources.Text)
                        {
                            // Text
                            var atsAttribute = txnNode.Attribute(XName.Get("IsPatternAutoSized"));
                            if (atsAttribute != null && !String.IsNullOrEmpty(atsAttribute.Value))
                                this.IsPatternAutoSized = atsAttribute.Value.ConvertTo<Boolean>();
                        }
                        // Text Definition
                        var txdNode = txnNode.Element(XName.Get("Definition"));
                        if (txdNode != null)
                        {
                            var dirAttribute = txdNode.Attribute(XName.Get("Direction"));
                            if (dirAttribute != null && !String.IsNullOrEmpty(dirAttribute.Value))
                                this.TextDirection = dirAttribute.Value.ConvertTo<TextDirections>();
                            // Value joins all text under the element, which takes in the CDATA
                            // content that saving writes. An empty section gives an empty string,
                            // not null.
                            this.Text = txdNode.Value;
                        }
                        // Font
                        var txfNode = txnNode.Element(XName.Get("Font"));
                        // If there is no Font element, the FontInfo created by the reset above
                        // stays in place.
                        if (txfNode != null)
                            this.TextFont = new FontInfo(txfNode, version);
                        // Border
                        var txbNode = txnNode.Element(XName.Get("Border"));
                        if (txbNode != null)
                        {
                            var ensAttribute = txbNode.Attribute(XName.Get("Enabled"));
                            if (ensAttribute != null && !String.IsNullOrEmpty(ensAttribute.Value))
                                this.IsBorderEnabled = ensAttribute.Value.ConvertTo<Boolean>();
                            Double sizint = 0;
                            var ssiAttribute = txbNode.Attribute(XName.Get("Size"));
                            // The size is parsed with the invariant culture to match how it is
                            // saved, so a value like "1.5" reads the same under any system locale.
                            if (ssiAttribute != null && !String.IsNullOrEmpty(ssiAttribute.Value) && Double.TryParse(ssiAttribute.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out sizint))
                                this.BorderSize = sizint;
                            var colAttribute = txbNode.Attribute(XName.Get("Color"));
                            if (colAttribute != null && !String.IsNullOrEmpty(colAttribute.Value))
                                this.BorderColor = colAttribute.Value.GetColor();
                        }
                        // Background
                        var txbkNode = txnNode.Element(XName.Get("Background"));
                        if (txbkNode != null)
                        {
                            var ensAttribute = txbkNode.Attribute(XName.Get("Enabled"));
                            if (ensAttribute != null && !String.IsNullOrEmpty(ensAttribute.Value))
                                this.IsBackgroundEnabled = ensAttribute.Value.ConvertTo<Boolean>();
                            var colAttribute = txbkNode.Attribute(XName.Get("Color"));
                            if (colAttribute != null && !String.IsNullOrEmpty(colAttribute.Value))
                                this.BackgroundColor = colAttribute.Value.GetColor();
                        }
                    }
                    var imnNode = exoNode.Element(XName.Get("Image"));
                    if (imnNode != null)
                    {
                        if (this.WatermarkSource == WatermarkSources.Bitmap)
                        {
                            // Image
                            var atsAttribute = imnNode.Attribute(XName.Get("IsPatternAutoSized"));
                            if (atsAttribute != null && !String.IsNullOrEmpty(atsAttribute.Value))
                                this.IsPatternAutoSized = atsAttribute.Value.ConvertTo<Boolean>();
                        }
                        // The image path is read whatever the source is, so a text watermark still
                        // keeps the last image path.
                        this.BitmapPath = imnNode.Value;
                    }
                    break;
                default:
                    // Only version 1 is understood. Any other version fails instead of loading
                    // partial settings.
                    throw new InvalidArgumentException("version", String.Format(Language.Current.Texts[73], this.Version, this.OperationType));
            }
        }
        /// <inheritdoc />
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            // Text and Image settings are both written whatever the source is. Switching the
            // source later therefore loses nothing from the other kind.
            switch (this.Version)
            {
                case 1:
                    // The base node gets the settings element as a child. The loader looks for it
                    // directly under the node.
                    var txNode = GetBaseXmlNodeInternal(version);
                    var exoNode = new XElement(XName.Get("Extraction"),
                        new XAttribute(XName.Get("WatermarkPosition"), this.WatermarkPosition.ToString()),
                        new XAttribute(XName.Get("WatermarkSource"), this.WatermarkSource.ToString()),
                        new XAttribute(XName.Get("DockLocation"), this.DockLocation.ToString()),
                        new XAttribute(XName.Get("TileMode"), this.TileMode.ToString()),
                        new XAttribute(XName.Get("Opacity"), this.Opacity.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                        new XAttribute(XName.Get("Angle"), (Int32)this.Angle),
                        new XElement(XName.Get("Margin"),
                            this.MarginX.SaveToXmlNode(version),
                            this.MarginY.SaveToXmlNode(version)
                            )
                    );

                    // Text and the image path are stored as CDATA, so markup characters in them
                    // survive the round trip unescaped. A null value is saved as an empty section.
                    var txnNode = new XElement(XName.Get("Text"),
                        new XAttribute(XName.Get("IsPatternAutoSized"), this.IsPatternAutoSized.ToString()),
                        new XElement(XName.Get("Definition"),
                            new XAttribute(XName.Get("Direction"), this.TextDirection.ToString()),
                            new XCData(this.Text ?? String.Empty)
                        ),
                        new XElement(XName.Get("Border"),
                            new XAttribute(XName.Get("Enabled"), this.IsBorderEnabled.ToString()),
                            new XAttribute(XName.Get("Size"), this.BorderSize.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                            new XAttribute(XName.Get("Color"), this.BorderColor.ToString(ColorFormats.ArgbHexDigit))
                        ),
                        new XElement(XName.Get("Background"),
                            new XAttribute(XName.Get("Enabled"), this.IsBackgroundEnabled.ToString()),
                            new XAttribute(XName.Get("Color"), this.BackgroundColor.ToString(ColorFormats.ArgbHexDigit))
                        ),
                        this.TextFont == null ? new FontInfo().SaveToXmlNode(version) : this.TextFont.SaveToXmlNode(version)
                    );

                    // IsPatternAutoSized is written here as well, with the same value as in the
                    // Text element. Loading reads it back from only one of the two.
                    var imnNode = new XElement(XName.Get("Image"),
                        new XAttribute(XName.Get("IsPatternAutoSized"), this.IsPatternAutoSized.ToString()),
                        new XCData(this.BitmapPath ?? String.Empty)
                    );

                    exoNode.Add(txnNode, imnNode);
                    txNode.Add(exoNode);
                    return txNode;
                default:
                    throw new InvalidArgumentException("version", String.Format(Language.Current.Texts[73], this.Version, this.OperationType));
            }
        }
        /// <summary> Gets the bitmap open dialog file filter from supported bitmap file formats. </summary>
        public static string GetBitmapOpenDialogFileFilter()
        {
            // The result has the form "label|pattern". The label lists each format's default
            // extension, and the pattern lists all of each format's extensions, every one as
            // "*.ext" and joined with ';'.
            return String.Format("{0} ({1})|{1}", String.Join(";", SupportedBitmapFormats.Select(f => new { Format = f, FormatInfo = FileFormat.Get(f) }).Select(f => "*." + f.FormatInfo.DefaultExtension).ToArray()), String.Join(";", SupportedBitmapFormats.Select(f => new { Format = f, FormatInfo = FileFormat.Get(f) }).Select(f => String.Join(";", f.FormatInfo.Extensions.Select(e => "*." + e).ToArray())).ToArray()));
        }

        /// <inheritdoc />
        protected override OperatorValidationStatus ValidateInternal()
        {
            OperatorValidationStatus vdsRes = new OperatorValidationStatus();
            // Only the checks for the selected source run, so unused text or image settings never
            // cause errors.
            switch (this.WatermarkSource)
            {
                case WatermarkSources.Text:
                    if (this.TextFont == null)
                        vdsRes.ErrorCodes.Add((Int32)ErrorCodes.NullTextFont);
                    if (this.TextFont.FontColor == Colors.Transparent || this.TextFont.FontColor.A == 0)
                        vdsRes.ErrorCodes.Add((Int32)ErrorCodes.TransparentFontColor);
                    if (String.IsNullOrEmpty(this.TextFont.FontFilePath) && String.IsNullOrEmpty(this.TextFont.FamilyName))
                        vdsRes.ErrorCodes.Add((Int32)ErrorCodes.InvalidFontPath);
                    if ((this.TextFont.FontSize.Value ?? 0) <= 0 && this.TextFont.FontSize.Value != null) vdsRes.ErrorCodes.Add((Int32)ErrorCodes.InvalidFontSize);
                    if (String.IsNullOrEmpty(this.Text))
                        vdsRes.ErrorCodes.Add((Int32)ErrorCodes.EmptyText);
                    if (this.IsBorderEnabled)
                    {
                        if (this.BorderSize <= 0)
                            vdsRes.ErrorCodes.Add((Int32)ErrorCodes.InvalidTextBorderSize);
                        if (this.BorderColor == Colors.Transparent || this.BorderColor.A == 0)
                            vdsRes.ErrorCodes.Add((Int32)ErrorCodes.TransparentTextBorderColor);
                    }
                    if (this.IsBackgroundEnabled)
                    {
                        if (this.BackgroundColor == Colors.Transparent || this.BackgroundColor.A == 0)
                            vdsRes.ErrorCodes.Add((Int32)ErrorCodes.TransparentTextBackgroundColor);
                    }
                    break;
                case WatermarkSources.Bitmap:
                    if (String.IsNullOrEmpty(this.BitmapPath))
                        vdsRes.ErrorCodes.Add((Int32)ErrorCodes.InvalidImageFilePath);
                    else
                    {
                        // The file is looked up on disk at validation time, so the result depends
                        // on the file system at that moment.
                        var fileinfo = new FileInfo(this.BitmapPath);
                        if (!fileinfo.Exists)
                            vdsRes.ErrorCodes.Add((Int32)ErrorCodes.InvalidImageFilePath);
                        else
                        {
                            // Substring(1) strips the leading dot from the extension. The format
                            // found is kept only if it passes through the supported-format filter.
                            var format = FileFormat.GetFromFileExtension(fileinfo.Extension.Substring(1));
                            if (!this.GetSupportedFormats(new List<FileFormats>() { format.Format }).Contains(format.Format))
                                vdsRes.ErrorCodes.Add((Int32)ErrorCodes.UnsupportedFileFormat);
                        }
                    }
                    break;
            }
            // A docked watermark needs a location and a tiled one needs a mode. Both cases report
            // the same code, 200.
            if (this.WatermarkPosition == WatermarkPositions.Dock && this.DockLocation == DockLocations.None)
                vdsRes.ErrorCodes.Add((Int32)ErrorCodes.InternalInconstistency);
            else if (this.WatermarkPosition == WatermarkPositions.Tile && this.TileMode == WatermarkTileModes.None)
                vdsRes.ErrorCodes.Add((Int32)ErrorCodes.InternalInconstistency);
            // Opacity is held between 1 and 100 by its setter, so this check only matters if a
            // derived class writes the opacity field directly.
            if (this.Opacity == 0)
                vdsRes.ErrorCodes.Add((Int32)ErrorCodes.InvalidOpacity);
            return vdsRes;
        }
        /// <inheritdoc />
        public static double GetUnitMinMarginValue(Boolean isHorizontal, SizeUnits unit, DockLocations location)
        {
            // By default a margin may shift the watermark by up to one axis limit in either
            // direction.
            double min = -1 * GetAxis(unit);
            // A margin cannot push the watermark past the edges it is docked to, so the minimum
            // becomes 0 for those edges. Center, Top-to-bottom and similar cases keep the full
            // negative range.
            switch (location)
            {
                case DockLocations.BottomLeft:
                case DockLocations.Left:
                    if (isHorizontal) return 0;
                    break;
                case DockLocations.Top:
                case DockLocations.TopRight:
                    if (!isHorizontal) return 0;
                    break;
                case DockLocations.TopLeft:
                    return 0;
            }
            return min;
        }
        /// <inheritdoc />
        public static double GetUnitMaxMarginValue(Boolean isHorizontal, SizeUnits unit, DockLocations location)
        {
            // This mirrors the minimum: for the right and bottom edges the upper bound is 0, so
            // the margin can only pull inward.
            double max = GetAxis(unit);
            switch (location)
            {
                case DockLocations.Right:
                case DockLocations.TopRight:
                    if (isHorizontal) return 0;
                    break;
                case DockLocations.Bottom:
                case DockLocations.BottomLeft:
                    if (!isHorizontal) return 0;
                    break;
                case DockLocations.BottomRight:
                    return 0;
            }
            return max;
        }
        /// <inheritdoc />
        public static double GetUnitMinMarginValue(Boolean isHorizontal, SizeUnits unit, WatermarkTileModes mode, DockLocations location)
        {
            // Along a tiled axis the margin is a spacing, so it cannot go below 0. The other axis
            // keeps the dock limits; for TileXY or no tiling, both axes start at 0.
            switch (mode)
            {
                case WatermarkTileModes.TileX:
                    return isHorizontal ? (double)0 : GetUnitMinMarginValue(isHorizontal, unit, location);
                case WatermarkTileModes.TileY:
                    return isHorizontal ? GetUnitMinMarginValue(isHorizontal, unit, location) : (double)0;
                case WatermarkTileModes.TileXY:
                default:
                    return (double)0;
            }
        }
        /// <inheritdoc/>
        public static double GetUnitMaxMarginValue(Boolean isHorizontal, SizeUnits unit, WatermarkTileModes mode, DockLocations location)
        {
            // Along a tiled axis the whole axis limit is allowed. The untiled axis keeps the dock
            // limits.
            switch (mode)
            {
                case WatermarkTileModes.TileX:
                    return isHorizontal ? GetAxis(unit) : GetUnitMaxMarginValue(isHorizontal, unit, location);
                case WatermarkTileModes.TileY:
                    return isHorizontal ? GetUnitMaxMarginValue(isHorizontal, unit, location) : GetAxis(unit);
                case WatermarkTileModes.TileXY:
                default:
                    return GetAxis(unit);
            }
        }
        /// <summary> Gets the unit axis limit. </summary>
        /// <param name="unit"> The unit. </param>
        /// <returns> </returns>
        private static double GetAxis(SizeUnits unit)
        {
            // These are the margin limits per unit. An unknown unit has no upper bound; with a
            // negative sign it gives -Double.MaxValue as the minimum.
            switch (unit)
            {
                case SizeUnits.Pixel:
                    return 1000 * 1;
                case SizeUnits.Dot:
                    return 752;
                case SizeUnits.Millimetre:
                    return 264;
                case SizeUnits.Picas:
                    return 63;
                case SizeUnits.Twip:
                    return 15000 * 1;
                case SizeUnits.Inch:
                    return 10.41;
                case SizeUnits.Percent:
                    return 100 * 1;
                default:
                    return Double.MaxValue;
            }
        }
        /// <inheritdoc />
        public static double GetUnitMinTextValue(SizeUnits unit)
        {
            // These are the smallest text sizes allowed per unit. An unknown unit allows sizes
            // from 1 upward.
            switch (unit)
            {
                case SizeUnits.Pixel:
                    return 5 * 1;
                case SizeUnits.Dot:
                    return 3.75;
                case SizeUnits.Millimetre:
                    return 1.32;
                case SizeUnits.Picas:
                    return 0.31;
                case SizeUnits.Twip:
                    return 75;
                case SizeUnits.Inch:
                    return 0.05;
                case SizeUnits.Percent:
                    return 0.1;
                default:
                    return 1d;
            }
        }
        /// <inheritdoc />
        public static double GetUnitMaxTextValue(SizeUnits unit)
        {
            // These are the largest text sizes, set at twice the margin axis limit for each unit,
            // for example 2000 against 1000 for pixels and 30000 against 15000 for twips.
            switch (unit)
            {
                case SizeUnits.Pixel:
                    return 1000 * 2;
                case SizeUnits.Dot:
                    return 1505.62;
                case SizeUnits.Millimetre:
                    return 529.16;
                case SizeUnits.Picas:
                    return 125.47;
                case SizeUnits.Twip:
                    return 15000 * 2;
                case SizeUnits.Inch:
                    return 20.83;
                case SizeUnits.Percent:
                    return 100 * 2;
                default:
                    return Double.MaxValue;
            }
        }
    }
}
