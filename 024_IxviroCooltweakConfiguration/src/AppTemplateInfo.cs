/*
 * Holds a whole application template: command categories, commands and context menus. Each kind is
 * read from its own container element, and each entry is built by its own SettingsInfo subclass
 * with the same version. Loading clears the three lists and refills them. Saving builds a Settings
 * element with the same three containers, in the order categories, commands, context menus. The
 * lists are exposed as live, mutable collections, so callers edit the template by adding or
 * removing entries before saving.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration {
    [Serializable]
    public class AppTemplateInfo : SettingsInfo {
        /// <summary>
        /// Field initializers run before the base constructor, so these lists already exist when
        /// the XML constructor hands control to the base class. Any override reached from there can
        /// therefore clear and fill them.
        /// </summary>
        protected readonly IList<CommandInfo> commands = new List<CommandInfo>();
        protected readonly IList<CommandCategoryInfo> categories = new List<CommandCategoryInfo>();
        protected readonly IList<ContextMenuInfo> contextMenus = new List<ContextMenuInfo>();

        public AppTemplateInfo() {
        }

        public AppTemplateInfo(XElement node, int version)
            : base(node, version) {
        }

        /// <summary>
        /// This returns the stored list itself, not a copy, so changes made through it are kept and
        /// later saved; the other two list properties work the same way.
        /// </summary>
        public IList<CommandInfo> Commands {
            get { return this.commands; }
        }

        public IList<CommandCategoryInfo> Categories {
            get { return this.categories; }
        }

        public IList<ContextMenuInfo> ContextMenus {
            get { return this.contextMenus; }
        }

        #region SettingsInfo Members

        protected override void LoadFromXmlNodeInternal(XElement node, int version) {
            // Clearing first makes a second load replace the contents instead of adding to them.
            // The clearing happens even when the version is then rejected.
            this.Commands.Clear();
            this.Categories.Clear();
            this.ContextMenus.Clear();

            if(version == 1) {
                XElement categoriesXmlElement = node.Element(XName.Get("Categories"));
                if(categoriesXmlElement != null) {
                    foreach(XElement categoryXmlElement in categoriesXmlElement.Elements(XName.Get("Category"))) {
                        this.Categories.Add(new CommandCategoryInfo(categoryXmlElement, version));
                    }
                }

                XElement commandsXmlElement = node.Element(XName.Get("Commands"));
                if(commandsXmlElement != null) {
                    foreach(XElement commandXmlElement in commandsXmlElement.Elements(XName.Get("Command"))) {
                        CommandInfo commandInfo = new CommandInfo(commandXmlElement, version);
                        // Commands without operations are dropped. A command saved with an empty
                        // Operations list is therefore lost when the template is loaded again.
                        if(commandInfo.Operations.Count > 0) {
                            this.Commands.Add(commandInfo);
                        }
                    }
                }

                XElement contextMenusXmlElement = node.Element(XName.Get("ContextMenus"));
                if(contextMenusXmlElement != null) {
                    // Context menu entries are read from Command children of ContextMenus, not
                    // from elements with a name of their own.
                    foreach(XElement contextMenuXmlElement in contextMenusXmlElement.Elements(XName.Get("Command"))) {
                        this.ContextMenus.Add(new ContextMenuInfo(contextMenuXmlElement, version));
                    }
                }
                return;
            }
            throw new InvalidArgumentException("version", string.Format("Specified version number could not be parsed. Version number(s) supported: {0}.", version));
        }

        protected override XElement SaveToXmlNodeInternal(int version) {
            if(version == 1) {
                // Each container element is written even when its list is empty: a template with
                // no context menus still gets an empty ContextMenus element.
                XElement settingsXmlElement = new XElement(XName.Get("Settings"));

                XElement categoriesXmlElement = new XElement(XName.Get("Categories"));
                foreach(CommandCategoryInfo category in this.Categories) {
                    categoriesXmlElement.Add(category.SaveToXmlNode(version));
                }
                settingsXmlElement.Add(categoriesXmlElement);

                XElement commandsXmlElement = new XElement(XName.Get("Commands"));
                foreach(CommandInfo command in this.Commands) {
                    commandsXmlElement.Add(command.SaveToXmlNode(version));
                }
                settingsXmlElement.Add(commandsXmlElement);

                XElement contextMenusXmlElement = new XElement(XName.Get("ContextMenus"));
                foreach(ContextMenuInfo contextMenu in this.ContextMenus) {
                    contextMenusXmlElement.Add(contextMenu.SaveToXmlNode(version));
                }
                settingsXmlElement.Add(contextMenusXmlElement);

                return settingsXmlElement;
            }
            throw new InvalidArgumentException("version", string.Format("Specified version number could not be parsed. Version number(s) supported: {0}.", version));
        }
        #endregion
    }
}
