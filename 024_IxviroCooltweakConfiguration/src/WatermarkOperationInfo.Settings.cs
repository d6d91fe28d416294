/*
 * Reads and writes a watermark operation's settings as XML, handling only settings version 1; any
 * other version throws. Loading first resets every setting to a default, then applies the shared
 * base settings, then reads an Extraction element whose attributes and Text, Image and Margin
 * children override only the values they actually carry. Saving takes the base node, adds an
 * Extraction element built from the current settings, and always writes both the Text and Image
 * sections whatever the watermark source is. As a result, a value that is absent or unparsable
 * when loading keeps its default rather than any earlier value.
 */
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
    // The load and save of the settings, in plain names; the rest of the class stands in 018's WatermarkOperationInfo.cs.
    public partial class WatermarkOperationInfo : OperationInfo
    {
        /// <inheritdoc/>
        protected readonly DimensionInfo marginX = new DimensionInfo() { Name = "MarginX" };
        /// <inheritdoc/>
        protected readonly DimensionInfo marginY = new DimensionInfo() { Name = "MarginY" };
        /// <inheritdoc />
        protected override void LoadFromXmlNodeInternal(XElement node, Int32 version)
        {
            // Every setting is reset before anything is read, so an element or attribute missing
            // from the XML leaves that default in place instead of a value from an earlier load on
            // the same instance.
            this.Conditions = String.Empty;
            this.WatermarkSource = WatermarkSources.Text;
            this.WatermarkPosition = WatermarkPositions.Dock;
            this.DockLocation = DockLocations.Center;
            this.TileMode = WatermarkTileModes.None;
            this.MarginX.Unit = SizeUnits.Pixel;
            this.MarginX.Value = 0;
            this.MarginY.Unit = SizeUnits.Pixel;
            this.MarginY.Value = 0;
            this.Opacity = 100;
            this.Angle = 0;
            this.BitmapPath = null;
            this.Text = null;
            this.TextFont = new FontInfo();
            this.TextDirection = TextDirections.LeftToRight;
            this.IsPatternAutoSized = false;
            this.IsBorderEnabled = false;
            this.BorderSize = 0;
            // Both default colours are fully opaque, since the alpha argument is 255.
            this.BorderColor = Color.FromArgb(255, 7, 77, 103);
            this.IsBackgroundEnabled = false;
            this.BackgroundColor = Color.FromArgb(255, 198, 233, 239);
            // The base settings load comes after the defaults and before the switch. The switch
            // reads the Version property, not the version argument, so it relies on whatever the
            // base load has left in Version.
            this.LoadBaseXmlNodeInternal(node, version);

            // Only case 1 is handled; any other value of Version reaches the default branch and
            // throws.
            switch (this.Version)
            {
                case 1:
                    // All of the watermark-specific settings sit under this single Extraction
                    // element.
                    var extractionNode = node.Element(XName.Get("Extraction"));
                    if (extractionNode == null)
                    {
                        // In Live parameter mode a missing Extraction element is allowed, and the
                        // operation keeps the defaults set above; in any other mode it is treated
                        // as malformed input.
                        if (this.ParameterMode != OperationParametersDefinitionModes.Live)
                            throw new InvalidArgumentException("node", Properties.Resources.InvalidXmlNodeFormat);

                        return;
                    }
                    // Each enum attribute is converted only when it is present and non-empty; an
                    // empty string such as WatermarkPosition="" keeps the default, here Dock.
                    var positionAttribute = extractionNode.Attribute(XName.Get("WatermarkPosition"));
                    if (positionAttribute != null && !String.IsNullOrEmpty(positionAttribute.Value))
                        this.WatermarkPosition = positionAttribute.Value.ConvertTo<WatermarkPositions>();
                    var sourceAttribute = extractionNode.Attribute(XName.Get("WatermarkSource"));
                    if (sourceAttribute != null && !String.IsNullOrEmpty(sourceAttribute.Value))
                        this.WatermarkSource = sourceAttribute.Value.ConvertTo<WatermarkSources>();
                    var dockLocationAttribute = extractionNode.Attribute(XName.Get("DockLocation"));
                    if (dockLocationAttribute != null && !String.IsNullOrEmpty(dockLocationAttribute.Value))
                        this.DockLocation = dockLocationAttribute.Value.ConvertTo<DockLocations>();
                    var tileModeAttribute = extractionNode.Attribute(XName.Get("TileMode"));
                    if (tileModeAttribute != null && !String.IsNullOrEmpty(tileModeAttribute.Value))
                        this.TileMode = tileModeAttribute.Value.ConvertTo<WatermarkTileModes>();
                    // If TryParse fails, for example on Opacity="abc", the assignment is skipped
                    // and Opacity stays at its default of 100.
                    Int32 optint = 0;
                    var opacityAttribute = extractionNode.Attribute(XName.Get("Opacity"));
                    if (opacityAttribute != null && !String.IsNullOrEmpty(opacityAttribute.Value) && Int32.TryParse(opacityAttribute.Value, out optint))
                        this.Opacity = optint;
                    // Angle is read as a whole number, which matches the save path writing it as
                    // an Int32.
                    Int32 aint = 0;
                    var angleAttribute = extractionNode.Attribute(XName.Get("Angle"));
                    if (angleAttribute != null && !String.IsNullOrEmpty(angleAttribute.Value) && Int32.TryParse(angleAttribute.Value, out aint))
                        this.Angle = aint;
                    var marginNode = extractionNode.Element(XName.Get("Margin"));
                    if (marginNode != null)
                    {
                        // Margin
                        foreach (var dimensionNode in marginNode.Elements(XName.Get("dim")))
                        {
                            // Each dim element is parsed in full and then matched by its Name. A
                            // dim whose Name matches neither margin is ignored, and if two dims
                            // share a name the later one wins.
                            var dimension = new DimensionInfo(dimensionNode, version);
                            // Only Unit and Value are copied, so the existing margin objects and
                            // their names are kept.
                            if (this.MarginX.Name == dimension.Name)
                            {
                                this.MarginX.Unit = dimension.Unit;
                                this.MarginX.Value = dimension.Value;
                            }
                            else if (this.MarginY.Name == dimension.Name)
                            {
                                this.MarginY.Unit = dimension.Unit;
                                this.MarginY.Value = dimension.Value;
                            }
                        }
                    }
                    var textNode = extractionNode.Element(XName.Get("Text"));
                    if (textNode != null)
                    {
                        // The same IsPatternAutoSized flag is written into both the Text and Image
                        // sections on save. On load it is taken only from the section that matches
                        // the source, which was already read from the Extraction attributes above.
                        if (this.WatermarkSource == WatermarkSources.Text)
                        {
                            // Text
                            var autoSizedAttribute = textNode.Attribute(XName.Get("IsPatternAutoSized"));
                            if (autoSizedAttribute != null && !String.IsNullOrEmpty(autoSizedAttribute.Value))
                                this.IsPatternAutoSized = autoSizedAttribute.Value.ConvertTo<Boolean>();
                        }
                        // Text Definition
                        var definitionNode = textNode.Element(XName.Get("Definition"));
                        if (definitionNode != null)
                        {
                            var directionAttribute = definitionNode.Attribute(XName.Get("Direction"));
                            if (directionAttribute != null && !String.IsNullOrEmpty(directionAttribute.Value))
                                this.TextDirection = directionAttribute.Value.ConvertTo<TextDirections>();
                            // The element's Value joins all of its text content, so the CDATA
                            // written on save reads back as a plain string. A null Text saved as
                            // empty CDATA comes back as an empty string, not null.
                            this.Text = definitionNode.Value;
                        }
                        // Font
                        var fontNode = textNode.Element(XName.Get("FontInfo"));
                        // Without a FontInfo element, the new FontInfo created during the reset
                        // stays in use.
                        if (fontNode != null)
                            this.TextFont = new FontInfo(fontNode, version);
                        // Border
                        var borderNode = textNode.Element(XName.Get("Border"));
                        if (borderNode != null)
                        {
                            var enabledAttribute = borderNode.Attribute(XName.Get("Enabled"));
                            if (enabledAttribute != null && !String.IsNullOrEmpty(enabledAttribute.Value))
                                this.IsBorderEnabled = enabledAttribute.Value.ConvertTo<Boolean>();
                            Double borderSize = 0;
                            var sizeAttribute = borderNode.Attribute(XName.Get("Size"));
                            // Border size is parsed with the invariant culture, the same culture
                            // used to write it, so a value saved as "1.5" reads back correctly
                            // whatever the machine's culture is.
                            if (sizeAttribute != null && !String.IsNullOrEmpty(sizeAttribute.Value) && Double.TryParse(sizeAttribute.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out borderSize))
                                this.BorderSize = borderSize;
                            var colorAttribute = borderNode.Attribute(XName.Get("Color"));
                            // Colour text is turned into a colour by GetColor, matching the Argb
                            // format used when saving.
                            if (colorAttribute != null && !String.IsNullOrEmpty(colorAttribute.Value))
                                this.BorderColor = colorAttribute.Value.GetColor();
                        }
                        // Background
                        var backgroundNode = textNode.Element(XName.Get("Background"));
                        if (backgroundNode != null)
                        {
                            var enabledAttribute = backgroundNode.Attribute(XName.Get("Enabled"));
                            if (enabledAttribute != null && !String.IsNullOrEmpty(enabledAttribute.Value))
                                this.IsBackgroundEnabled = enabledAttribute.Value.ConvertTo<Boolean>();
                            var colorAttribute = backgroundNode.Attribute(XName.Get("Color"));
                            if (colorAttribute != null && !String.IsNullOrEmpty(colorAttribute.Value))
                                this.BackgroundColor = colorAttribute.Value.GetColor();
                        }
                    }
                    var imageNode = extractionNode.Element(XName.Get("Image"));
                    if (imageNode != null)
                    {
                        // When the source is Text, an Image section is still read for its path,
                        // but its IsPatternAutoSized attribute is ignored.
                        if (this.WatermarkSource == WatermarkSources.Bitmap)
                        {
                            // Image
                            var autoSizedAttribute = imageNode.Attribute(XName.Get("IsPatternAutoSized"));
                            if (autoSizedAttribute != null && !String.IsNullOrEmpty(autoSizedAttribute.Value))
                                this.IsPatternAutoSized = autoSizedAttribute.Value.ConvertTo<Boolean>();
                        }
                        // As with Text, a null BitmapPath saved as empty CDATA reads back as an
                        // empty string.
                        this.BitmapPath = imageNode.Value;
                    }
                    break;
                // Any Version other than 1 throws here, after the defaults and the base settings
                // have already been applied.
                default:
                    throw new InvalidArgumentException("version", String.Format(Properties.Resources.ExCantCreateVersionDataForOperation, this.Version, this.OperationType));
            }
        }
        /// <inheritdoc />
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            // Like loading, saving chooses the format from the Version property rather than the
            // version argument, which is only passed on to the nested saves.
            switch (this.Version)
            {
                case 1:
                    // The base node is the root of the result, and Extraction is added to it as a
                    // child at the end.
                    var operationNode = GetBaseXmlNodeInternal(version);
                    // Angle is cast to Int32 when written, so any fractional part is dropped and
                    // the load path's integer parse can read the value back.
                    var extractionNode = new XElement(XName.Get("Extraction"),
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

                    // The Text section is written even when the source is Bitmap. This keeps the
                    // text, border and background settings in the file so they survive a later
                    // switch of source.
                    var textNode = new XElement(XName.Get("Text"),
                        new XAttribute(XName.Get("IsPatternAutoSized"), this.IsPatternAutoSized.ToString()),
                        new XElement(XName.Get("Definition"),
                            new XAttribute(XName.Get("Direction"), this.TextDirection.ToString()),
                            new XCData(this.Text ?? String.Empty)
                        ),
                        new XElement(XName.Get("Border"),
                            new XAttribute(XName.Get("Enabled"), this.IsBorderEnabled.ToString()),
                            new XAttribute(XName.Get("Size"), this.BorderSize.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                            new XAttribute(XName.Get("Color"), this.BorderColor.ToString(ColorFormats.Argb))
                        ),
                        new XElement(XName.Get("Background"),
                            new XAttribute(XName.Get("Enabled"), this.IsBackgroundEnabled.ToString()),
                            new XAttribute(XName.Get("Color"), this.BackgroundColor.ToString(ColorFormats.Argb))
                        ),
                        this.TextFont == null ? new FontInfo().SaveToXmlNode(version) : this.TextFont.SaveToXmlNode(version)
                    );

                    // The Image section is always written as well, with an empty path when
                    // BitmapPath is null.
                    var imageNode = new XElement(XName.Get("Image"),
                        new XAttribute(XName.Get("IsPatternAutoSized"), this.IsPatternAutoSized.ToString()),
                        new XCData(this.BitmapPath ?? String.Empty)
                    );

                    // The resulting child order is Margin, Text, Image. Loading looks these
                    // elements up by name, so their order does not affect reading.
                    extractionNode.Add(textNode, imageNode);
                    operationNode.Add(extractionNode);
                    return operationNode;
                default:
                    // The failure message includes both Version and OperationType to identify
                    // which operation could not be saved.
                    throw new InvalidArgumentException("version", String.Format(Properties.Resources.ExCantCreateVersionDataForOperation, this.Version, this.OperationType));
            }
        }
    }
}
