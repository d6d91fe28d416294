/*
 * Describes what happens to output files: a single or multiple output type, an
 * ask/overwrite/custom mode, optional rename and move rules for the original and the new file,
 * optional compression settings, and three preserve flags. Loading first sets every property to a
 * default, then overrides each one from the output element's attributes and children, so anything
 * absent keeps its default. Rule children are routed by their own Target value into the original
 * or the new slot. Saving writes the attributes and then whichever optional children are set. Only
 * version 1 is accepted.
 */
using System;
using System.Dynamic;
using System.Xml.Linq;

using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class OutputInfo : SettingsInfo
    {
        #region Const
        /// <summary>
        /// The numeric values are fixed, but both enums are written to XML by name.
        /// </summary>
        public enum OutputModes
        {
            Ask = 0,
            Overwrite = 1,
            Custom = 2
        }

        public enum OutputTypes
        {
            Single = 0,
            Multiple = 1
        }
        #endregion

        #region Init
        public OutputInfo()
        {
        }
        public OutputInfo(XElement node, int version) : base(node, version)
        {
        }
        #endregion

        public OutputInfo.OutputTypes OutputType { get; set; }
        public OutputInfo.OutputModes OutputMode { get; set; }

        public RenameOutputRule OriginalFileRenameRule { get; set; }
        public RenameOutputRule NewFileRenameRule { get; set; }

        public MoveOutputRule OriginalFileMoveRule { get; set; }
        public MoveOutputRule NewFileMoveRule { get; set; }

        public FileOutputCompressionInfo CompressionOptions { get; set; }

        public bool IsMetaDataPreserved { get; set; }
        public bool IsFileAttributePreserved { get; set; }
        public bool IsFileDatePreserved { get; set; }

        #region Cloning & Serialization
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Defaults used when the node lacks an attribute or element: Ask, Single, no rules or
            // compression, metadata preserved, file attributes and dates not preserved.
            this.OutputMode = OutputModes.Ask;
            this.OutputType = OutputTypes.Single;
            this.OriginalFileRenameRule = null;
            this.NewFileRenameRule = null;
            this.OriginalFileMoveRule = null;
            this.NewFileMoveRule = null;
            this.CompressionOptions = null;
            this.IsMetaDataPreserved = true;
            this.IsFileAttributePreserved = false;
            this.IsFileDatePreserved = false;

            if (version == 1)
            {   
                bool flag;

                var attribute = node.Attribute(XName.Get("mode"));
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    this.OutputMode = attribute.Value.ConvertTo<OutputModes>();
                }
                attribute = node.Attribute(XName.Get("type"));
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    this.OutputType = attribute.Value.ConvertTo<OutputTypes>();
                }

                // bool.TryParse accepts true or false in any letter case. Other text leaves the
                // default, so preserveMetadata="yes" keeps true.
                attribute = node.Attribute(XName.Get("preserveMetadata"));
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                    if (bool.TryParse(attribute.Value, out flag))
                        this.IsMetaDataPreserved = flag;

                attribute = node.Attribute(XName.Get("preserveFileAttribute"));
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                    if (bool.TryParse(attribute.Value, out flag))
                        this.IsFileAttributePreserved = flag;

                attribute = node.Attribute(XName.Get("preserveFileDate"));
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                    if (bool.TryParse(attribute.Value, out flag))
                        this.IsFileDatePreserved = flag;

                // Each nameAction builds a rule, and its Target picks the slot. A second element
                // with the same target replaces the first, and a target matching neither case is
                // dropped.
                var elements = node.Elements(XName.Get("nameAction"));
                if (elements != null)
                {
                    foreach (var child in elements)
                    {
                        var rule = new RenameOutputRule(child, version);
                        switch(rule.Target)
                        {
                            case RenameOutputRule.RenameTargets.Original:
                                this.OriginalFileRenameRule = rule;
                                break;
                            case RenameOutputRule.RenameTargets.New:
                                this.NewFileRenameRule = rule;
                                break;
                        }
                    }
                }

                // pathAction elements follow the same routing, but for move rules.
                elements = node.Elements(XName.Get("pathAction"));
                if (elements != null)
                {
                    foreach (var child in elements)
                    {
                        var rule = new MoveOutputRule(child, version);
                        switch (rule.Target)
                        {
                            case MoveOutputRule.MoveTargets.Original:
                                this.OriginalFileMoveRule = rule;
                                break;
                            case MoveOutputRule.MoveTargets.New:
                                this.NewFileMoveRule = rule;
                                break;
                        }
                    }
                }

                // Only the first compression element is read.
                var compressionNode = node.Element(XName.Get("compression"));
                if (compressionNode != null)
                {
                    this.CompressionOptions = new FileOutputCompressionInfo(compressionNode, version);
                }

            }
            else
            {
                throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersion, version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                // Booleans are written in lowercase, which the loader's TryParse reads back.
                var result = new XElement(XName.Get("output")
                                         ,new XAttribute(XName.Get("type"), ((OutputTypes)this.OutputType).ToString())
                                         ,new XAttribute(XName.Get("mode"), ((OutputModes)this.OutputMode).ToString())
                                         ,new XAttribute(XName.Get("preserveMetadata"), this.IsMetaDataPreserved.ToString().ToLowerInvariant())
                                         ,new XAttribute(XName.Get("preserveFileAttribute"), this.IsFileAttributePreserved.ToString().ToLowerInvariant())
                                         ,new XAttribute(XName.Get("preserveFileDate"), this.IsFileDatePreserved.ToString().ToLowerInvariant())
                                         );
                // Children are written in this order: compression, original move, original rename,
                // new move, new rename. The loader picks children by name and routes rules by
                // Target, so it does not depend on this order.
                if (this.CompressionOptions != null)
                {
                    result.Add(this.CompressionOptions.SaveToXmlNode(version));
                }

                if (this.OriginalFileMoveRule != null)
                {
                    result.Add(this.OriginalFileMoveRule.SaveToXmlNode(version));
                }
                if (this.OriginalFileRenameRule != null)
                {
                    result.Add(this.OriginalFileRenameRule.SaveToXmlNode(version));
                }
                if (this.NewFileMoveRule != null)
                {
                    result.Add(this.NewFileMoveRule.SaveToXmlNode(version));
                }
                if (this.NewFileRenameRule != null)
                {
                    result.Add(this.NewFileRenameRule.SaveToXmlNode(version));
                }

                return result;
            }

            throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersion, version));
        }
        #endregion
    }
}
