/*
 * Holds a preset's label, description and one OperationInfo, and converts them to and from a
 * version 1 XML element. Loading first clears every property. It then fills each property only
 * from a child element that is present, so a missing child leaves null or false. Saving always
 * writes both text elements but writes the operation element only when Presets is set. Any version
 * other than 1 throws InvalidArgumentException in both directions.
 */
namespace Ixviro.Cooltweak.Configuration
{
    using Core;
    using Core.Exceptions;
    using System;
    using System.Xml.Linq;

    [Serializable]
    public class OperationPresetInfo : SettingsInfo
    {
        public OperationPresetInfo()
        {
        }

        /// <summary>
        /// Passes the element and version straight to SettingsInfo; this constructor sets nothing
        /// itself.
        /// </summary>
        public OperationPresetInfo(XElement node, int version) : base(node, version)
        {
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            XElement labelNode, descriptionNode, presetsNode;
            XAttribute labelLocalizedAttribute, descriptionLocalizedAttribute;

            // All five properties are reset first, so values from an earlier load on the same
            // instance cannot survive when the new element lacks a child.
            Label = null;
            IsLabelLocalized = false;

            Description = null;
            IsDescriptionLocalized = false;

            Presets = null;

            switch (version)
            {
                case 1:
                    // Label and description element names carry the prefix
                    // SettingsFormatValues.LocalizedNodeNamePrefix; the preset's Operation element
                    // name does not.
                    labelNode = node.Element(XName.Get(SettingsFormatValues.LocalizedNodeNamePrefix + "Label"));
                    if (labelNode != null)
                    {
                        Label = labelNode.Value;
                        // The isLocalized attribute is optional: when it is missing or empty the
                        // flag stays false, otherwise ConvertTo<bool> parses it, so "true" gives
                        // true.
                        labelLocalizedAttribute = labelNode.Attribute(XName.Get("isLocalized"));
                        if (labelLocalizedAttribute != null && !string.IsNullOrEmpty(labelLocalizedAttribute.Value))
                            IsLabelLocalized = labelLocalizedAttribute.Value.ConvertTo<bool>();
                    }

                    // The description follows the same rules as the label: the element is optional
                    // and so is its isLocalized attribute.
                    descriptionNode = node.Element(XName.Get(SettingsFormatValues.LocalizedNodeNamePrefix + "Description"));
                    if (descriptionNode != null)
                    {
                        Description = descriptionNode.Value;
                        descriptionLocalizedAttribute = descriptionNode.Attribute(XName.Get("isLocalized"));
                        if (descriptionLocalizedAttribute != null && !string.IsNullOrEmpty(descriptionLocalizedAttribute.Value))
                            IsDescriptionLocalized = descriptionLocalizedAttribute.Value.ConvertTo<bool>();
                    }

                    presetsNode = node.Element(XName.Get("Operation"));
                    // A missing Operation element leaves Presets null, and saving then writes no
                    // Operation element.
                    if (presetsNode != null)
                        Presets = OperationInfo.LoadOperationFromXmlNode(presetsNode, version);
                    break;
                default:
                    throw new InvalidArgumentException("version", string.Format(SettingsFormatValues.UnsupportedSettingsVersionMessage, version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            XElement settingsNode;

            switch (version)
            {
                case 1:
                    // The root is named info. A null Label or Description is written as an empty
                    // CDATA section, so after a save and reload it comes back as an empty string
                    // rather than null.
                    settingsNode = new XElement(
                        XName.Get("info"),

                        new XElement(
                            XName.Get(SettingsFormatValues.LocalizedNodeNamePrefix + "Label"),
                            new XAttribute(XName.Get("isLocalized"), IsLabelLocalized.ToString().ToLowerInvariant()),
                            new XCData(Label ?? "")
                            ),

                        new XElement(
                            XName.Get(SettingsFormatValues.LocalizedNodeNamePrefix + "Description"),
                            new XAttribute(XName.Get("isLocalized"), IsDescriptionLocalized.ToString().ToLowerInvariant()),
                            new XCData(Description ?? "")
                            )
                        );

                    if (Presets != null)
                        settingsNode.Add(Presets.SaveToXmlNode(version));

                    return settingsNode;
                default:
                    throw new InvalidArgumentException("version", string.Format(SettingsFormatValues.UnsupportedSettingsVersionMessage, version));
            }
        }

        public string Label { get; set; }

        public bool IsLabelLocalized { get; set; }

        public string Description { get; set; }

        public bool IsDescriptionLocalized { get; set; }

        /// <summary>
        /// Holds one OperationInfo, read from and written to the single Operation child element.
        /// </summary>
        public OperationInfo Presets { get; set; }
    }
}
