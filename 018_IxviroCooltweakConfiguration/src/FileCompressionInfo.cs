/*
 * Describes one encoder entry by its file format and reads or writes it as an XML element, for
 * format version 1 only. Get first reads the node into a plain instance to learn the format. When
 * the format is Png or Jpeg, it builds the matching subclass from the same node; otherwise it
 * returns the plain instance. GetStatsData and GetUserSummaryData return only the format name here
 * and are virtual so subclasses can add detail.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class FileCompressionInfo : SettingsInfo
    {

        public virtual FileFormats Format { get; set; }


        /// <summary>
        /// For Png and Jpeg the node is parsed twice: once to find Format, and again by the
        /// subclass constructor, which receives the same node and version.
        /// </summary>
        public static FileCompressionInfo Get(XElement node, int version)
        {
            FileCompressionInfo baseComp = new FileCompressionInfo(node, version);
            switch (baseComp.Format)
            {
                case FileFormats.Png:
                    return new PngFileCompressionInfo(node, version);
                case FileFormats.Jpeg:
                    return new JpegFileCompressionInfo(node, version);
                default:
                    return baseComp;
            }
        }

        protected FileCompressionInfo()
            : base()
        {
        }

        protected FileCompressionInfo(System.Xml.Linq.XElement node, int version)
            : base(node, version)
        {
        }

        public virtual string GetStatsData()
        {
            return this.Format.ToString();
        }

        public virtual string GetUserSummaryData()
        {
            return this.Format.ToString();
        }

        protected override void LoadFromXmlNodeInternal(System.Xml.Linq.XElement node, int version)
        {
            // Undefined is kept when the "name" attribute is missing or empty.
            this.Format = FileFormats.Undefined;

            XAttribute formatAttr = node.Attribute(XName.Get("name"));
            if ((formatAttr != null) && (!string.IsNullOrEmpty(formatAttr.Value)))
                this.Format = formatAttr.Value.ConvertTo<FileFormats>();

            // Format is assigned before the version check, so an unsupported version still sets
            // Format before it throws; only version 1 is accepted.
            if (version == 1)
            {
            }
            else
            {
                throw new InvalidArgumentException("version", string.Format("Format version {0} is not supported by FileCompressionInfo.", version));
            }
        }

        protected override System.Xml.Linq.XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                // Named "encoder", the child elements that FileOutputCompressionInfo reads.
                return new XElement(XName.Get("encoder"),
                                    new XAttribute(XName.Get("name"), this.Format.ToString()));
            }
            else
            {
                throw new InvalidArgumentException("version", string.Format("Format version {0} is not supported by FileCompressionInfo.", version));
            }
        }
    }
}
