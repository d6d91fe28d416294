/*
 * Holds an operation preset: a label and a description, each flagged as localized or not, plus one
 * nested operation. Loading resets every field and then reads label, description and an optional
 * operator element, which is built through OperationInfo.LoadOperationFromXmlNode. Saving writes
 * the same elements back, with text in CDATA and flags as lowercase booleans. Only encoding
 * version 1 is accepted in either direction.
 */
using System;
using System.Dynamic;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class OperationPresetInfo : SettingsInfo
    {
        #region Init
        public OperationPresetInfo()
        {
        }
        public OperationPresetInfo(XElement node, int version) : base(node, version)
        {
        }
        #endregion

        public string Label { get; set; }
        public bool IsLabelLocalized { get; set; }

        public string Description { get; set; }
        public bool IsDescriptionLocalized { get; set; }

        public OperationInfo Presets { get; set; }

        #region Cloning & Serialization
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Fields are cleared first, so any element missing from the node leaves null or false
            // instead of a previous value.
            this.Label = null;
            this.IsLabelLocalized = false;
            this.Description = null;
            this.IsDescriptionLocalized = false;

            this.Presets = null;

            if (version == 1)
            {
                
                var child = node.Element(XName.Get("label"));
                if (child != null)
                {
                    this.Label = child.Value;
                    var attribute = child.Attribute(XName.Get("localized"));
                    if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                    {
                        // The localized flags stay false when the attribute is absent or empty.
                        this.IsLabelLocalized = attribute.Value.ConvertTo<bool>();
                    }
                }

                child = node.Element(XName.Get("description"));
                if (child != null)
                {
                    this.Description = child.Value;
                    var attribute = child.Attribute(XName.Get("localized"));
                    if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                    {
                        this.IsDescriptionLocalized = attribute.Value.ConvertTo<bool>();
                    }
                }

                child = node.Element(XName.Get("operator"));
                if (child != null)
                {
                    // The nested operator goes through the factory with the preset's version. Its
                    // type comes from its operatorType attribute, and an unknown type throws.
                    this.Presets = OperationInfo.LoadOperationFromXmlNode(child, version);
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
                // Label and description are always written, with null as empty CDATA. A preset
                // saved with a null Label therefore loads back with Label equal to an empty
                // string, not null.
                var result = new XElement(XName.Get("preset")
                                         , new XElement(XName.Get("label")
                                                       ,new XAttribute(XName.Get("localized"), this.IsLabelLocalized.ToString().ToLowerInvariant())
                                                       ,new XCData(this.Label ?? string.Empty))
                                         , new XElement(XName.Get("description")
                                                       ,new XAttribute(XName.Get("localized"), this.IsDescriptionLocalized.ToString().ToLowerInvariant())
                                                       ,new XCData(this.Description ?? string.Empty))
                                         );
                // Presets is optional: without it no operator element is written, and loading then
                // leaves Presets null.
                if (this.Presets != null)
                {
                    result.Add(this.Presets.SaveToXmlNode(version));
                }

                return result;
            }

            throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersion, version));
        }
        #endregion
    }
}
