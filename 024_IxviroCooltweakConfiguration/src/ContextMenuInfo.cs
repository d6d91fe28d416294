/*
 * Holds a context menu's optional tag and its ordered items, and maps them to and from a version-1
 * "ContextMenu" element whose children are the items' own XML. Loading empties the list and
 * rebuilds one ContextMenuItemInfo per "item" child in document order. Saving writes the Tag
 * attribute and appends each item's element in list order. The two protected overrides are this
 * type's format-specific versions of the SettingsInfo methods; only version 1 is handled, and any
 * other number throws InvalidArgumentException.
 */
using Ixviro.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// A context menu with an optional tag and an ordered list of items, stored as a "ContextMenu"
    /// element with one "item" child per entry.
    /// </summary>
    [Serializable]
    public class ContextMenuInfo : SettingsInfo
    {
        #region Properties
        public String Tag
        {
            [System.Diagnostics.DebuggerStepThrough]
            get; [System.Diagnostics.DebuggerStepThrough]
            set;
        }

        /// <summary>
        /// Created once per instance and never replaced; Items hands out this same list, so callers
        /// edit it in place.
        /// </summary>
        protected readonly IList<ContextMenuItemInfo> items = new List<ContextMenuItemInfo>();
        public IList<ContextMenuItemInfo> Items
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return items; }
        }
        #endregion

        [System.Diagnostics.DebuggerStepThrough]
        public ContextMenuInfo()
        { }

        [System.Diagnostics.DebuggerStepThrough]
        public ContextMenuInfo(XElement node, Int32 version) : base(node, version)
        { }

        /// <summary>
        /// Copies by writing this menu to version-1 XML and building a new instance from that
        /// element, so the copy is made from serialized data and gets its own list rather than
        /// sharing this one.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public ContextMenuInfo Clone()
        {
            return new ContextMenuInfo(
                SaveToXmlNode(1),
                1);
        }

        #region Protected Methods
        protected override void LoadFromXmlNodeInternal(XElement    node,
                                                        Int32       version)
        {
            // Emptied first so that loading into an existing instance does not append to its old
            // items.
            Items.Clear();

            switch (version)
            {
                case 1:
                {
                    XAttribute attrTag    = node.Attribute(XName.Get("Tag"));
                    // When the attribute is absent, Tag keeps whatever value it already had; save
                    // writes an empty string for a null Tag, so a null comes back from a round
                    // trip as an empty string.
                    if (attrTag != null)
                    {   Tag = attrTag.Value;
                    }

                    // Only direct "item" children count, and each one is parsed with the same
                    // version number as the menu.
                    foreach (XElement itemNode in node.Elements(XName.Get("item")))
                    {   Items.Add(new ContextMenuItemInfo(itemNode,
                                                                version));
                    }

                    break;
                }

                default:
                {
                    throw new InvalidArgumentException(
                                    "version",
                                    $"Unknown version specified '{version}'");
                }
            }
        }

        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            switch (version)
            {
                case 1:
                {
                    XElement menuNode  = new XElement(
                                                XName.Get("ContextMenu"),
                                                new XAttribute(
                                                        XName.Get("Tag"),
                                                        Tag ?? ""));
                    foreach (ContextMenuItemInfo item in Items)
                    {
                        // Items are serialized in list order, which is the order load restores.
                        menuNode.Add(
                            item.SaveToXmlNode(version));
                    }

                    return menuNode;
                }

                default:
                {
                    throw new InvalidArgumentException(
                                    "version",
                                    $"Unknown version specified '{version}'");
                }
            }
        }
        #endregion
    }
}
