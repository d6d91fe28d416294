/*
 * Describes PNG output settings as a FileCompressionInfo fixed to the Png format, with one extra
 * choice from the Modes enum. Loading falls back to PngQuantPalette256 when no Mode attribute is
 * present. Saving appends Mode to the element the base class builds.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media;

namespace Ixviro.Cooltweak.Configuration
{
	[Serializable]
    public class PngFileCompressionInfo : FileCompressionInfo
    {
        public enum Modes
        {
            WpfPng24 = 0,
            PngQuantPalette256 = 1, //Default mode for PNG files.
            /// <summary>
            /// For the WpfPalette members the numeric value equals the number in the name, while
            /// WpfPng24 and PngQuantPalette256 use 0 and 1.
            /// </summary>
            WpfPalette256 = 256,
            WpfPalette128 = 128,
            WpfPalette64 = 64,
            WpfPalette32 = 32,
            WpfPalette16 = 16,
        }

        /// <summary>
        /// As in the JPEG variant, assigning Format has no effect.
        /// </summary>
        public override FileFormats Format { get => FileFormats.Png; set { } }

        public Modes Mode { get; set; }

        public PngFileCompressionInfo()
        {
        }

        public PngFileCompressionInfo(XElement node, int version) : base(node, version)
        {
        }

        public override string GetStatsData() => string.Format(Languages.FormatModeIndicator, Format, Mode);

        public override string GetUserSummaryData() => string.Format(Languages.UserModeIndicatiorText, Format, Mode);

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Reset first so that a reused instance without a Mode attribute returns to the
            // default.
            Mode = Modes.PngQuantPalette256;
            base.LoadFromXmlNodeInternal(node, version);
            switch (version)
            {
                case 1:
                {
                    var attr = node.Attribute(XName.Get("Mode"));
                    if (!string.IsNullOrEmpty(attr?.Value))
                        Mode = attr.Value.ConvertTo<Modes>();
                    return;
                }
                default:
                    throw new InvalidArgumentException("XElement", string.Format(Languages.Error_UnknownSerializedDataVersion, version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            var node = base.SaveToXmlNodeInternal(version);
            switch (version)
            {
                case 1:
                    {
                        // XAttribute stores the enum member's name, such as "WpfPalette64", which
                        // LoadFromXmlNodeInternal passes to ConvertTo<Modes>.
                        node.Add(new XAttribute(XName.Get("Mode"), Mode));
                        return node;
                    }
                default:
                    throw new InvalidArgumentException("version", string.Format(Languages.Error_UnknownSerializedDataVersion, version));
            }
        }
    }
}
