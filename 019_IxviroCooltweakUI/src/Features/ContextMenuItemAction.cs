using System;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Features
{
    /// <summary>
    /// A undoredo action of a context menu change that only changes a config for a particular element, not the whole menu.
    /// </summary>
    public class ContextMenuItemAction : ContextMenuActionBase, IContextMenuItemAction
    {
        /// <summary>
        /// ContextMenuItemAction Constructor
        /// </summary>
        /// <param name="action">The Menu Action type</param>
        /// <param name="menuItem">The Context Menu item info settings after the change</param>
        public ContextMenuItemAction(MenuActions action, ContextMenuItemInfo menuItem)
            : base(action)
        {
            // A snapshot is required, so a null item is rejected before anything is stored.
            if (menuItem == null) throw new InvalidArgumentException("menuItem", "NULL_MENU_ITEM");

            // The item is stored as XML text rather than as a reference, so later edits to the
            // live object cannot alter this history entry.
            xmlContentMenuItem = menuItem.SaveToXmlNode(1).ToString();
        }

        #region Private Members
        /// <summary>
        /// Menu item settings after the change
        /// </summary>
        protected string xmlContentMenuItem;
        #endregion //Private Members

        /// <summary>
        /// The context menu item after this change
        /// </summary>
        /// <returns></returns>
        public ContextMenuItemInfo GetContextMenuItemInfo()
        {
            CheckPropertyAvailabilityState();
            // A new object is parsed on every call, so callers may modify the result without
            // touching the stored snapshot.
            return new ContextMenuItemInfo(System.Xml.Linq.XElement.Parse(xmlContentMenuItem), 1);
        }

        /// <summary>
        /// Clears all contents, freeing up memory
        /// </summary>
        protected override void ClearInternal()
        {
        }
    }
}
