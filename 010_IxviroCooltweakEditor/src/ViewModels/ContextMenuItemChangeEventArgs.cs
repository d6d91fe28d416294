/*
 * Event data naming which context-menu item was created, deleted or updated. It is raised by
 * ContextMenuVM.OnItemChange.
 */
using System;
using Ixviro.Cooltweak.Editor.Controls;

namespace Ixviro.Cooltweak.Editor.ViewModels
{
    public class ContextMenuItemChangeEventArgs : EventArgs
    {

        #region Properties

        public ContextMenuVM.ItemChangeTypes ItemChangeType { get; set; }
        /// <summary>
        /// Both properties have public setters, so any handler can replace them before later
        /// handlers run.
        /// </summary>
        public ContextMenuItemControlVM Item { get; set; }

        #endregion

        #region Constructors

        public ContextMenuItemChangeEventArgs(ContextMenuVM.ItemChangeTypes itemChange, ContextMenuItemControlVM item)
        {
            this.ItemChangeType = itemChange;
            Item = item;
        }

        #endregion

    }
}
