/*
 * Describes JPEG output settings as a FileCompressionInfo whose format is fixed to Jpeg and whose
 * only extra setting is a quality from 0 to 100. Loading and saving extend the base XML element
 * with a Quality attribute. The two formatted strings report the format together with that
 * quality.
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
    public class JpegFileCompressionInfo : FileCompressionInfo
    {
        /// <summary>
        /// The setter ignores any value, so this type always reports Jpeg.
        /// </summary>
        public override FileFormats Format { get => FileFormats.Jpeg; set { } }

        public int Quality {
            get => quality;
            // Clamps the value into 0–100: setting 150 stores 100, and setting -5 stores 0.
            set => quality = Math.Max(Math.Min(value, 100), 0);
        }

        private int quality = 100;

        public JpegFileCompressionInfo()
        {
        }

        public JpegFileCompressionInfo(XElement node, int version) : base(node, version)
        {
        }

        public override string GetStatsData() => string.Format(Languages.FormatQualityIndicator, Format, Quality);

        public override string GetUserSummaryData() => string.Format(Languages.UserQualityIndicatiorText, Format, Quality);

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Reset before loading so that a reused instance without a Quality attribute returns
            // to 100; the base class loads its part before the version switch here.
            Quality = 100;
            base.LoadFromXmlNodeInternal(node, version);
            switch (version)
            {
                case 1:
                    {
                        var attr = node.Attribute(XName.Get("Quality"));
                        if (!string.IsNullOrEmpty(attr?.Value))
                            Quality = attr.Value.ConvertTo<int>();
                        break;
                    }
                default:
                    throw new InvalidArgumentException("XElement", string.Format(Languages.Error_UnknownSerializedDataVersion, version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            // The base element is built first, and the Quality attribute is then appended to it.
            var node = base.SaveToXmlNodeInternal(version);
            switch (version)
            {
                case 1:
                {
                    // Quality is written as a decimal integer that LoadFromXmlNodeInternal reads back.
                    node.Add(new XAttribute(XName.Get("Quality"), Quality));
                    return node;
                }
                default:
                    throw new InvalidArgumentException("version", string.Format(Languages.Error_UnknownSerializedDataVersion, version));
            }
        }
    }
}
