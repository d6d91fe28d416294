namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Ixviro.Core.Exceptions;

    /// <summary>
    /// Full Sflow application.
    /// </summary>
    [Serializable]
    public class AppTemplateInfo : SettingsInfo
    {
        /// <summary>
        /// List of Sflow commands.
        /// </summary>
        protected readonly IList<CommandInfo> commands = new List<CommandInfo>();
        /// <summary>
        /// List of Sflow command categories.
        /// </summary>
        protected readonly IList<CommandCategoryInfo> categories = new List<CommandCategoryInfo>();
        /// <summary>
        /// List of Sflow Contextmenus.
        /// </summary>
        protected readonly IList<ContextMenuInfo> contextMenus = new List<ContextMenuInfo>();

        /// <summary>
        /// Gets a <see cref="CommandInfo"/> list that can be accessed by index.
        /// </summary>
        public IList<CommandInfo> Commands
        {
            // This returns the live list, so changes made by callers change this template
            // directly.
            get { return this.commands; }
        }

        /// <summary>
        /// Gets a <see cref="CommandCategoryInfo"/> list that can be accessed by index.
        /// </summary>
        public IList<CommandCategoryInfo> Categories
        {
            // This returns the live list, so changes made by callers change this template
            // directly.
            get { return this.categories; }
        }

        /// <summary>
        /// Gets a <see cref="ContextMenuInfo"/> list that can be accessed by index.
        /// </summary>
        public IList<ContextMenuInfo> ContextMenus
        {
            // This returns the live list, so changes made by callers change this template
            // directly.
            get { return this.contextMenus; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppTemplateInfo"/> class.
        /// </summary>
        public AppTemplateInfo()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppTemplateInfo"/> class.
        /// </summary>
        /// <param name="node">XML node from which to initialize the class.</param>
        /// <param name="version">XML version.</param>
        public AppTemplateInfo(XElement node, int version)
            : base(node, version)
        {
        }

        /// <summary>
        /// Load class internal values from XML.
        /// </summary>
        /// <param name="node">XML node from which to initialize the class.</param>
        /// <param name="version">XML version.</param>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Commands are cleared before the version check, so even a rejected version leaves the
            // command list empty.
            this.Commands.Clear();

            // Only version 1 is understood; any other value throws after the command list has been
            // cleared.
            if (version == 1)
            {
                // Every section is optional on load; a missing element leaves that list untouched
                // apart from the clears above.
                var usedCommandsNode = node.Element(XName.Get("UsedCommands"));
                if (usedCommandsNode != null)
                {
                    // Categories are cleared only when a UsedCommands element exists; without it,
                    // the categories already in the list are kept.
                    this.Categories.Clear();
                    foreach (var elem in usedCommandsNode.Elements(XName.Get("category")))
                    {
                        this.Categories.Add(new CommandCategoryInfo(elem, version));
                    }
                }

                var commandsNode = node.Element(XName.Get("Commands"));
                if (commandsNode != null)
                {
                    foreach (var elem in commandsNode.Elements(XName.Get("Command")))
                    {
                        var cmd = new CommandInfo(elem, version);
                        // Commands with no operations are dropped on load, so a saved command with
                        // zero operations does not come back after a round trip.
                        if (cmd.Operations.Count > 0)
                        {
                            this.Commands.Add(cmd);
                        }
                    }
                }

                var conmenusNode = node.Element(XName.Get("ContextMenus"));
                if (conmenusNode != null)
                {
                    // Context menus are cleared only when a ContextMenus element exists, so the
                    // loaded menus replace any the instance already holds.
                    this.ContextMenus.Clear();
                    foreach (var elem in conmenusNode.Elements(XName.Get("ContextMenu")))
                    {
                        this.ContextMenus.Add(new ContextMenuInfo(elem, version));
                    }
                }
            }
            else
            {
                throw new InvalidArgumentException(
                    "version",
                    string.Format("Version ({0}) can not be parsed.", version));
            }
        }

        /// <summary>
        /// Saves class internal values to XML.
        /// <para>
        /// This function used to save XML file.
        /// </para>
        /// </summary>
        /// <param name="version">XML version.</param>
        /// <returns>Parsed XML.</returns>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            XElement node;

            if (version == 1)
            {
                // The root element is named Action, and the loader never checks this name.
                node = new XElement(XName.Get("Action"));

                var usedCommandsNode = new XElement(XName.Get("UsedCommands"));
                foreach (var cat in this.Categories)
                {
                    usedCommandsNode.Add(cat.SaveToXmlNode(version));
                }

                // The three containers are always written, even when empty, so a saved file always
                // carries every section the loader looks for.
                node.Add(usedCommandsNode);

                var cnode = new XElement(XName.Get("Commands"));
                foreach (var cmd in this.Commands)
                {
                    cnode.Add(cmd.SaveToXmlNode(version));
                }

                node.Add(cnode);

                var conmenusNode = new XElement(XName.Get("ContextMenus"));
                foreach (var cm in this.ContextMenus)
                {
                    conmenusNode.Add(cm.SaveToXmlNode(version));
                }

                node.Add(conmenusNode);

                return node;
            }
            else
            {
                // Saving rejects every version except 1, the same rule the loader applies.
                throw new InvalidArgumentException(
                    "version",
                    string.Format("Version ({0}) can not be parsed.", version));
            }
        }
    }
}
