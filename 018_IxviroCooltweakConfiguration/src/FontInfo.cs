/*
 * Holds a font description (file path, family, typeface, size, color and four line decorations)
 * and converts it to and from a version 1 XML element. Loading first resets every property except
 * the size to an empty, false or transparent default. It then overwrites each one only from the
 * parts present in the node, so missing attributes and elements leave those defaults. Saving
 * writes the color and decoration flags as attributes, and the size, path, family and typeface as
 * child elements, with the strings in CDATA. Any version other than 1 throws
 * InvalidArgumentException on both paths.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class FontInfo : SettingsInfo
    {
        public string FontFilePath { get; set; }
        public string FamilyName { get; set; }
        public string TypeFaceName { get; set; }
        public DimensionInfo FontSize => fontSize;
        public Color FontColor { get; set; }
        public bool IsUnderlined { get; set; }
        public bool IsBaselined { get; set; }
        public bool IsOverlined { get; set; }
        public bool IsStrikedThrough { get; set; }
        /// <summary>
        /// Readonly, so the instance is never swapped; loading copies Unit and Value into it rather
        /// than assigning a new DimensionInfo.
        /// </summary>
        protected readonly DimensionInfo fontSize = new DimensionInfo { Name = "FontSize" };

        public FontInfo()
        {
        }

        /// <summary>
        /// Does nothing beyond passing the node and version to the base constructor.
        /// </summary>
        public FontInfo(XElement node, int version) : base(node, version)
        {
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // The reset runs before the version check, so even an unsupported version leaves these
            // defaults in place when the exception is thrown.
            FamilyName = string.Empty;
            FontColor = Colors.Transparent;
            FontFilePath = string.Empty;
            IsBaselined = false;
            IsOverlined = false;
            IsStrikedThrough = false;
            IsUnderlined = false;
            TypeFaceName = string.Empty;
            switch (version)
            {
                case 1:
                {
                    // A stored path is kept only if a file exists there at load time; a missing or
                    // empty path leaves FontFilePath empty.
                    var fontFilePath = node.GetNodeValue<string>("FontFilePath", null);
                    if (!string.IsNullOrEmpty(fontFilePath))
                    {
                        var fileInfo = new FileInfo(fontFilePath);
                        if (fileInfo.Exists)
                            FontFilePath = fontFilePath;
                    }

                    FamilyName = node.GetNodeValue<string>("FamilyName", null);
                    // The element name "TypFaceName" must stay identical to the one written by
                    // SaveToXmlNodeInternal, or the typeface is lost on reload.
                    TypeFaceName = node.GetNodeValue<string>("TypFaceName", null);

                    // The size is read from the "dim" child element; when that element is absent,
                    // FontSize keeps whatever unit and value it already had.
                    var colorNode = node.Element(XName.Get("dim"));
                    if (colorNode != null)
                    {
                        var fontSizeNode = new DimensionInfo(colorNode, version);
                        FontSize.Unit = fontSizeNode.Unit;
                        FontSize.Value = fontSizeNode.Value;
                    }

                    IsOverlined = node.GetAttributeValue("IsOverlined", false);
                    IsBaselined = node.GetAttributeValue("IsBaselined", false);
                    IsStrikedThrough = node.GetAttributeValue("IsStrikedThrough", false);
                    IsUnderlined = node.GetAttributeValue("IsUnderlined", false);

                    // An empty or missing FontColor attribute leaves the Transparent default set
                    // above.
                    var attr = node.GetAttributeValue("FontColor", "");
                    if (!string.IsNullOrEmpty(attr))
                        FontColor = attr.GetColor();

                    break;
                }
                default:
                    throw new InvalidArgumentException("XElement", string.Format(Languages.Error_UnknownSerializedDataVersion, version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            switch (version)
            {
                case 1:
                {
                    // Booleans are written in lowercase, e.g. "true", and null strings become
                    // empty CDATA sections, so the element always carries the same attributes and
                    // children.
                    return new XElement(XName.Get("FontInfo"),
                        new XAttribute(XName.Get("FontColor"), FontColor.ToString(ColorFormats.AARRGGBBwithoutPrefix)),
                        new XAttribute(XName.Get("IsOverlined"), IsOverlined.ToString().ToLowerInvariant()),
                        new XAttribute(XName.Get("IsBaselined"), IsBaselined.ToString().ToLowerInvariant()),
                        new XAttribute(XName.Get("IsStrikedThrough"), IsStrikedThrough.ToString().ToLowerInvariant()),
                        new XAttribute(XName.Get("IsUnderlined"), IsUnderlined.ToString().ToLowerInvariant()),
                        FontSize.SaveToXmlNode(version),
                        new XElement(XName.Get("FontFilePath"), new XCData(FontFilePath ?? "")),
                        new XElement(XName.Get("FamilyName"), new XCData(FamilyName ?? "")),
                        new XElement(XName.Get("TypFaceName"), new XCData(TypeFaceName ?? "")));
                }
                default:
                    throw new InvalidArgumentException("version", string.Format(Languages.Error_UnknownSerializedDataVersion, version));
            }
        }
    }
}
