/*
 * Holds output compression choices and reads or writes them as a "compression" element, for format
 * version 1 only. The choices are an option, a non-negative weight and a list of encoder entries.
 * Both constructors and every load end by making sure a Jpeg encoder exists in the list. Loading
 * clears the list and refills it through FileCompressionInfo.Get, while saving writes the encoders
 * only for the Manual option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class FileOutputCompressionInfo : SettingsInfo
    {
        public enum CompressionOptions
        {
            Auto,
            BestQuality,
            Weight,
            Manual
        }

        public CompressionOptions CompressionOption { get; set; }

        private long weight;
        public long Weight 
        {
            get { return weight; }
            // Negative weights are stored as 0; for example, -10 becomes 0.
            set { weight = Math.Max(value, 0L); }
        }

        /// <summary>
        /// This field initializer runs before the base constructor, so the list already exists if
        /// that constructor loads from the node.
        /// </summary>
        private readonly IList<FileCompressionInfo> encoders = new List<FileCompressionInfo>();
        public IList<FileCompressionInfo> Encoders
        {
            get { return this.encoders; }
        }

        public FileOutputCompressionInfo()
            : base()
        {
            EnsureMinimalEncoderAvailability();
        }

        public FileOutputCompressionInfo(System.Xml.Linq.XElement node, int version)
            : base(node, version)
        {
            EnsureMinimalEncoderAvailability();
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
                // When the attribute is absent or empty, loading yields BestQuality, although a
                // new instance from the parameterless constructor starts at Auto.
                CompressionOption = CompressionOptions.BestQuality;

                // The compression option is kept in an attribute named "version", the same name
                // that SaveToXmlNodeInternal writes.
                XAttribute compOptionAttr = node.Attribute(XName.Get("version"));
                XAttribute weightAttr = node.Attribute(XName.Get("weight"));

                Weight = 0;
                // Clearing first means a repeated load replaces the previous encoders instead of
                // appending to them.
                Encoders.Clear();

                if (version == 1)
                {
                    if ((compOptionAttr != null) && (!string.IsNullOrEmpty(compOptionAttr.Value)))
                        CompressionOption = compOptionAttr.Value.ConvertTo<CompressionOptions>();

                    if ((weightAttr != null) && (!string.IsNullOrEmpty(weightAttr.Value)))
                        Weight = weightAttr.Value.ConvertTo<long>();

                    foreach (XElement encoderNode in node.Elements("encoder"))
                        Encoders.Add(FileCompressionInfo.Get(encoderNode, version));

                    EnsureMinimalEncoderAvailability();
                }
                else
                {
                    throw new InvalidArgumentException("version", string.Format("Version {0} is not supported by OutputCompressionInfo.", version));
                }

        }

        protected override System.Xml.Linq.XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                XElement outputNode = new XElement(XName.Get("compression"),
                                                   new XAttribute(XName.Get("version"), CompressionOption.ToString()),
                                                   new XAttribute(XName.Get("weight"), Weight.ToString()));

                // Encoders are written only for Manual, so after a non-Manual setting is saved and
                // reloaded, the list holds just the default Jpeg entry.
                if (CompressionOption == CompressionOptions.Manual)
                {
                    foreach (FileCompressionInfo encoder in Encoders)
                        outputNode.Add(encoder.SaveToXmlNode(version));
                }
                

                return outputNode;
            }
            else
            {
                throw new InvalidArgumentException("version", string.Format("Version {0} is not supported by OutputCompressionInfo.", version));
            }
        }

        protected void EnsureMinimalEncoderAvailability()
        {
            // Adds a default JpegFileCompressionInfo at the end when no entry has the Jpeg format.
            // With only a Png entry the list becomes Png then Jpeg; with a Jpeg entry already
            // present, nothing changes.
            if (this.Encoders.Count((FileCompressionInfo f) => f.Format == FileFormats.Jpeg) == 0)
            {
                this.Encoders.Add(new JpegFileCompressionInfo());
            }
        }
    }
}
