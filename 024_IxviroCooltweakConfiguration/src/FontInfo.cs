/*
 * Stores the font used for watermark text: the font file path, family and typeface names, size,
 * colour, and four line-decoration flags. LoadFromXmlNodeInternal first resets every simple
 * property to a default. It then reads each version 1 child element or attribute only when it is
 * present and usable. SaveToXmlNodeInternal writes a WATERMARKFONT element with the colour and
 * flags as attributes and the names as CDATA children. Both directions throw for any version other
 * than 1.
 */
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Extensions;
using System;
using System.Xml.Linq;
using System.Windows.Media;
using System.IO;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class FontInfo : SettingsInfo
    {
        #region FIELDS
        /// <summary>
        /// The field is readonly and created once. Loading copies Unit and Value into it rather
        /// than replacing it, so a reference obtained from FontSize stays the same object. When the
        /// node has no dim child, the size keeps whatever it held before the load.
        /// </summary>
        protected readonly DimensionInfo fontSize = new DimensionInfo() { Name = "FONTSIZE" };

        #endregion
        #region CONSTRUCTORS
        public FontInfo()
        {

        }
        public FontInfo(XElement node, int version) : base(node, version) { }

        #endregion
        #region PROPERTIES
        /// <summary>
        /// After a load this is either a path to a file that existed at load time or an empty
        /// string.
        /// </summary>
        public String FontFilePath
        {
            get;
            set;
        }
        public String FamilyName
        {
            get;
            set;
        }
        public String TypeFaceName
        {
            get;
            set;
        }
        public DimensionInfo FontSize
        {
            get
            {
                return this.fontSize;
            }
        }
        public System.Windows.Media.Color FontColor
        {
            get;
            set;
        }

        public bool IsUnderlined
        {
            get;
            set;
        }
        public bool IsBaselined
        {
            get;
            set;
        }
        public bool IsOverlined
        {
            get;
            set;
        }
        public bool IsStrikedThrough
        {
            get;
            set;
        }
        #endregion

        #region METHODS
        protected override void LoadFromXmlNodeInternal(XElement node, Int32 version)
        {
            // These resets come before any parsing, so an absent element or attribute yields the
            // default instead of a value left from an earlier load.
            this.FamilyName = String.Empty;
            this.FontColor = System.Windows.Media.Colors.Transparent;
            this.FontFilePath = String.Empty;
            this.IsBaselined = false;
            this.IsOverlined = false;
            this.IsStrikedThrough = false;
            this.IsUnderlined = false;
            this.TypeFaceName = String.Empty;
            if (version == 1)
            {
                XElement fontFileNode = node.Element(XName.Get("FONTFILE"));
                // FileInfo.Exists checks the disk during the load. A path whose file has been
                // moved or deleted is dropped, and FontFilePath stays empty.
                if (fontFileNode != null && !string.IsNullOrEmpty(fontFileNode.Value) && new FileInfo(fontFileNode.Value).Exists)
                {
                    this.FontFilePath = fontFileNode.Value;
                }

                XElement fontFamilyNode = node.Element(XName.Get("FONTFAMILY"));
                if (fontFamilyNode != null && !string.IsNullOrEmpty(fontFamilyNode.Value))
                {
                    this.FamilyName = fontFamilyNode.Value;
                }

                XElement fontTypeFaceNode = node.Element(XName.Get("FONTTYPEFACE"));
                if (fontTypeFaceNode != null && !string.IsNullOrEmpty(fontTypeFaceNode.Value))
                {
                    this.TypeFaceName = fontTypeFaceNode.Value;
                }

                XElement fontSizeNode = node.Element(XName.Get("dim"));
                if (fontSizeNode != null)
                {
                    // Only Unit and Value are taken from the parsed DimensionInfo; the Name of the
                    // existing field stays FONTSIZE.
                    DimensionInfo di = new DimensionInfo(fontSizeNode, version);
                    this.FontSize.Unit = di.Unit;
                    this.FontSize.Value = di.Value;
                }
                // One bValue serves all four flags. bool.TryParse accepts "true" or "false" in any
                // letter case, so "TRUE" sets a flag, while "yes" fails and leaves it false.
                bool bValue;
                XAttribute fontOlAttribute = node.Attribute(XName.Get("OVERLINED"));
                if (fontOlAttribute != null && !string.IsNullOrEmpty(fontOlAttribute.Value) && bool.TryParse(fontOlAttribute.Value, out bValue))
                {
                    this.IsOverlined = bValue;
                }
                XAttribute fontBlAttribute = node.Attribute(XName.Get("BASELINED"));
                if (fontBlAttribute != null && !string.IsNullOrEmpty(fontBlAttribute.Value) && bool.TryParse(fontBlAttribute.Value, out bValue))
                {
                    this.IsBaselined = bValue;
                }
                XAttribute fontStAttribute = node.Attribute(XName.Get("STRIKEDTHROUGH"));
                if (fontStAttribute != null && !string.IsNullOrEmpty(fontStAttribute.Value) && bool.TryParse(fontStAttribute.Value, out bValue))
                {
                    this.IsStrikedThrough = bValue;
                }
                XAttribute fontUlAttribute = node.Attribute(XName.Get("UNDERLINED"));
                if (fontUlAttribute != null && !string.IsNullOrEmpty(fontUlAttribute.Value) && bool.TryParse(fontUlAttribute.Value, out bValue))
                {
                    this.IsUnderlined = bValue;
                }
                XAttribute attribute = node.Attribute(XName.Get("COLOR"));
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    // The colour text goes to ColorExtensions.GetColor. Save writes it in the
                    // SharpArgb format, and when the attribute is absent the colour stays
                    // Transparent.
                    this.FontColor = ColorExtensions.GetColor(attribute.Value);
                }
            }
            else
                throw new InvalidArgumentException("Güncel versiyonunda olmayan bir font versiyonu", "XML Dosyası hatalı");
        }
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            XElement node;
            if (version == 1)
            {
                // Flags are written as lowercase "true" or "false", which bool.TryParse reads
                // back. Null names are written as empty CDATA, and the load leaves those as empty
                // strings, so null round-trips to an empty string.
                node = new XElement(XName.Get("WATERMARKFONT"), new XAttribute(XName.Get("COLOR"), this.FontColor.ToString(ColorFormats.SharpArgb)),
                    new XAttribute(XName.Get("OVERLINED"), this.IsOverlined.ToString().ToLowerInvariant()),
                    new XAttribute(XName.Get("BASELINED"), this.IsBaselined.ToString().ToLowerInvariant()),
                    new XAttribute(XName.Get("STRIKEDTHROUGH"), this.IsStrikedThrough.ToString().ToLowerInvariant()),
                    new XAttribute(XName.Get("UNDERLINED"), this.IsUnderlined.ToString().ToLowerInvariant()),
                    this.FontSize.SaveToXmlNode(version), new XElement(XName.Get("FONTFILE"), new XCData(this.FontFilePath ?? string.Empty)),
                    new XElement(XName.Get("FONTFAMILY"), new XCData(this.FamilyName ?? string.Empty)),
                    new XElement(XName.Get("FONTTYPEFACE"), new XCData(this.TypeFaceName ?? string.Empty)));
                return node;
            }
            else
                throw new InvalidArgumentException("Üzgünüz :(", "Serialization-FontInfo_1 Şu anda Geçerli Faydalı Yük için serileştirilemiyor");
        }

        #endregion

    }
}
