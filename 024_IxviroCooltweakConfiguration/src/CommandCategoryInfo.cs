/*
 * Describes one command category: a label that may be flagged as localized, a category type and an
 * ordered list of command IDs. These are read from and written to a Category XML element in the
 * version 1 format. The category refers to commands only by Guid, not by holding command objects.
 * Loading resets every member before reading, so missing parts fall back to an empty label, not
 * localized, StaticList and no commands.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration {
    [Serializable]
    public class CommandCategoryInfo : SettingsInfo {
        /// <summary>
        /// The list is initialized in the field, so it exists before the base constructor runs. The
        /// Commands property hands out this same list.
        /// </summary>
        protected readonly IList<Guid> commands = new List<Guid>();

        public CommandCategoryInfo() {
        }

        public CommandCategoryInfo(XElement node, int version)
            : base(node, version) {
        }

        public string Label { get; set; }
        public bool IsLocalized { get; set; }
        public CategoryTypes CategoryType { get; set; }

        public IList<Guid> Commands {
            get { return this.commands; }
        }

        #region SettingsInfo Members

        protected override void LoadFromXmlNodeInternal(XElement node, int version) {
            this.Label = string.Empty;
            this.IsLocalized = false;
            // StaticList is also the enum's default value, because it is its first member.
            this.CategoryType = CategoryTypes.StaticList;
            this.Commands.Clear();

            if(version == 1) {
                XAttribute attr = node.Attribute(XName.Get("Type"));
                if(attr != null && !string.IsNullOrEmpty(attr.Value)) {
                    // Saving writes the member name, such as "UserCommands", and that text is what
                    // this step reads back.
                    this.CategoryType = attr.Value.ConvertTo<CategoryTypes>();
                }
                XElement labelElement = node.Element(XName.Get("Label"));
                if(labelElement != null) {
                    this.Label = labelElement.Value;

                    // The Localized flag is read only from inside the Label element, so without a
                    // Label it stays false.
                    attr = labelElement.Attribute(XName.Get("Localized"));
                    if(attr != null && !string.IsNullOrEmpty(attr.Value)) {
                        this.IsLocalized = attr.Value.ConvertTo<bool>();
                    }
                }
                XElement commandsElement = node.Element(XName.Get("Commands"));
                if(commandsElement != null) {
                    foreach(XElement commandElement in commandsElement.Elements(XName.Get("Command"))) {
                        XAttribute commandIdAttribute = commandElement.Attribute(XName.Get("Id"));
                        // Command elements with a missing or empty Id are skipped. Repeated IDs
                        // are all kept, because the list does not check for duplicates.
                        if(commandIdAttribute != null && !string.IsNullOrEmpty(commandIdAttribute.Value)) {
                            this.Commands.Add(new Guid(commandIdAttribute.Value));
                        }
                    }
                }
                return;
            }
            throw new InvalidArgumentException("version", string.Format("Specified version number could not be parsed. Version number(s) supported: {0}.", version));
        }

        protected override XElement SaveToXmlNodeInternal(int version) {
            if(version == 1) {
                // Localized is written in lower case, e.g. "true", rather than bool.ToString()'s
                // "True". The label is wrapped in CDATA, with null written as empty text.
                XElement categoryXmlElement = new XElement(XName.Get("Category"),
                        new XAttribute(XName.Get("Type"), this.CategoryType.ToString()),
                        new XElement(XName.Get("Label"),
                            new XAttribute(XName.Get("Localized"), this.IsLocalized.ToString().ToLowerInvariant()),
                            new XCData(this.Label ?? string.Empty)
                        )
                    );
                // The Commands element is always appended, empty when there are no IDs, and the
                // IDs are written in list order.
                XElement commandsXmlElement = new XElement(XName.Get("Commands"));
                foreach(Guid commandId in this.Commands) {
                    commandsXmlElement.Add(
                            new XElement(XName.Get("Command"),
                                new XAttribute(XName.Get("Id"), commandId.ToString())
                            )
                        );
                }
                categoryXmlElement.Add(commandsXmlElement);

                return categoryXmlElement;
            }
            throw new InvalidArgumentException("version", string.Format("Specified version number could not be parsed. Version number(s) supported: {0}.", version));
        }
        #endregion

        /// <summary>
        /// The members are unnumbered, so StaticList is 0 and UserCommands is 1.
        /// </summary>
        public enum CategoryTypes {
            StaticList,
            UserCommands
        }
    }
}
