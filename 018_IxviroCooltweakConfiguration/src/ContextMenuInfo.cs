/*
 * Holds a tagged, ordered list of context menu items and converts it to and from a version 1 XML
 * element named ContextMenu with item children. Clone copies a menu by saving and reloading it.
 */
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Ixviro.Cooltweak.Configuration
{
	/// <summary>
	/// Represents a context menu.
	/// </summary>
	[Serializable]
	public class ContextMenuInfo : SettingsInfo
	{
		/* PROPERTIES */
		public string Tag { get; set; }

		protected readonly IList<ContextMenuItemInfo> items = new List<ContextMenuItemInfo>();
		public IList<ContextMenuItemInfo> Items
		{
			get { return this.items; }
		}

		/* CONSTRUCTORS */
		public ContextMenuInfo() : base()
		{
		}

		public ContextMenuInfo(XElement node, int version) : base(node, version)
		{
		}

		/* METHODS */
		public ContextMenuInfo Clone()
		{
			return new ContextMenuInfo(this.SaveToXmlNode(1), 1);
		}

		protected override void LoadFromXmlNodeInternal(XElement node, int version)
		{
			// Items are cleared, but Tag is only overwritten when the tag attribute exists, so a
			// missing attribute keeps the earlier Tag.
			this.Items.Clear();

			XAttribute tagAttribute = node.Attribute(XName.Get("tag"));
			if (tagAttribute != null) { this.Tag = tagAttribute.Value; }

			// The version check comes after Tag is read, so an unsupported version throws with Tag
			// already set.
			if (version == 1)
			{
				// Only children named item are read; any other child element is ignored.
				foreach (XElement itemNode in node.Elements(XName.Get("item")))
				{ this.Items.Add(new ContextMenuItemInfo(itemNode, version)); }
			}
			else { throw new InvalidArgumentException("version", string.Format("Version '{0}' is not supported.", version)); }
		}

		protected override XElement SaveToXmlNodeInternal(int version)
		{
			if (version == 1)
			{
				// A null Tag is saved as an empty attribute, so a reload gives an empty string
				// rather than null.
				XElement node = new XElement(XName.Get("ContextMenu"), new XAttribute(XName.Get("tag"), this.Tag ?? string.Empty));

				foreach (ContextMenuItemInfo item in this.Items)
				{ node.Add(item.SaveToXmlNode(version)); }

				return node;
			}
			else { throw new InvalidArgumentException("version", string.Format("Version '{0}' is not supported.", version)); }
		}
	}
}
