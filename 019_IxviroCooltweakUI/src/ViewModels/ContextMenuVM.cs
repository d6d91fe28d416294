/*
 * Presents a context menu configuration as an editable tree of item view models hung under a
 * synthetic root that is not editable, deletable or movable. Load builds that root from a
 * ContextMenuInfo and subscribes to its events, and ToContextMenuInfo turns the root's children
 * back into a ContextMenuInfo. The root's create, delete and update events are re-raised as
 * ItemChange followed by Change. Its copy, cut and paste events go through the application
 * clipboard and the undo manager. Searches walk the tree depth-first. Most members read RootItem,
 * so they expect Load to have built a menu first.
 */
using Ixviro.Cooltweak.Common;
namespace Ixviro.Cooltweak.UI.ViewModels
{
    #region Using Directives


    using Ixviro.Cooltweak.UI.Controls;
    using Ixviro.Wpf.ViewModels;
    using Ixviro.Cooltweak.Configuration;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using Core.Utils;
    using Ixviro.Cooltweak.UI.Features;
    using p = Configuration.ConfigurationManager;
    using ApplicationClipboard = Features.ApplicationClipboard;

    #endregion

    /// <summary>
    /// ContextMenuVM
    /// </summary>
    public class ContextMenuVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Privates
        /// <summary>
        /// Backing delegate for ItemChange. The custom accessors swap it atomically with
        /// Interlocked.CompareExchange rather than under a lock.
        /// </summary>
        private EventHandler<ContextMenuItemChangeEventArgs> itemChange;
        /// <summary>
        /// Backing delegate for ItemCommandChange, updated the same lock-free way.
        /// </summary>
        private EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo>> itemCommandChange;
        /// <summary>
        /// Backing delegate for Change, updated the same lock-free way.
        /// </summary>
        private EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>> change;

        #endregion

        #region Fields

        /// <summary>
        /// Writing this field directly skips the RootItem and Items property notifications that the
        /// RootItem setter raises.
        /// </summary>
        protected ContextMenuItemControlVM rootItem;

        #endregion

        #region Events
        /// <summary>
        /// Occours when context menu item is changed
        /// </summary>
        public event EventHandler<ContextMenuItemChangeEventArgs> ItemChange
        {
            // Lock-free subscribe. The loop builds a combined delegate from the snapshot and
            // stores it only if the field still holds that snapshot. If another thread changed the
            // field in between, it retries with the value CompareExchange returned.
            add
            {
                EventHandler<ContextMenuItemChangeEventArgs> expected = null;
                EventHandler<ContextMenuItemChangeEventArgs> current = this.itemChange;
                do
                {
                    expected = current;
                    EventHandler<ContextMenuItemChangeEventArgs> updated
                        = (EventHandler<ContextMenuItemChangeEventArgs>)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<EventHandler<ContextMenuItemChangeEventArgs>>(
                        ref this.itemChange, updated, expected);
                } while (current != expected);
            }
            // Lock-free unsubscribe with the same retry loop. Removing a handler that was never
            // added leaves the list unchanged, and the exchange still succeeds.
            remove
            {
                EventHandler<ContextMenuItemChangeEventArgs> expected = null;
                EventHandler<ContextMenuItemChangeEventArgs> current = itemChange;
                do
                {
                    expected = current;
                    EventHandler<ContextMenuItemChangeEventArgs> updated = (EventHandler<ContextMenuItemChangeEventArgs>)
                        Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<EventHandler<ContextMenuItemChangeEventArgs>>(
                        ref this.itemChange, updated, expected);
                } while (current != expected);
            }
        }
        /// <summary>
        /// Call it when an item change
        /// </summary>
        public void OnItemChange(
            ItemChangeTypes changeType, 
            Ixviro.Cooltweak.UI.Controls.ContextMenuItemControlVM item)
        {
            // The event is raised with a null sender, so handlers get the item only from the event
            // args.
            if (itemChange != null)
                itemChange(null,
                           new ContextMenuItemChangeEventArgs(changeType, item));
        }

        /// <summary>
        /// Occours when an item's command changes
        /// </summary>
        public event EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo>> ItemCommandChange
        {
            // Same compare-and-swap subscribe loop as ItemChange.
            add
            {
                EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo>> expected = null;
                EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo>> current = this.itemCommandChange;
                do
                {
                    expected = current;
                    EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo>> updated
                        = (EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo>>)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo>>>(
                        ref this.itemCommandChange, updated, expected);
                } while (current != expected);
            }
            // Same compare-and-swap unsubscribe loop as ItemChange.
            remove
            {
                EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo>> expected = null;
                EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo>> current = itemCommandChange;
                do
                {
                    expected = current;
                    EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo>> updated
                        = (EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo>>)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo>>>(
                        ref this.itemCommandChange, updated, expected);
                } while (current != expected);
            }
        }
        /// <summary>
        /// Call it when an item's command change
        /// </summary>
        /// <param name="command"></param>
        public void OnItemCommandChange(ContextMenuItemControlVM item, CommandInfo command)
        {
            // Unlike ItemChange, the changed item is passed as the sender, and the args carry only
            // the command.
            if (itemCommandChange != null)
                itemCommandChange(item, new Ixviro.Core.Utils.EventArgs<CommandInfo>(command));
        }
        /// <summary>
        /// Occours when root item is changed
        /// </summary>
        public event EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>> Change
        {
            // Same compare-and-swap subscribe loop as ItemChange.
            add
            {
                EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>> expected = null;
                EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>> current = this.change;
                do
                {
                    expected = current;
                    EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>> updated
                        = (EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>>)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>>>(
                        ref this.change, updated, expected);
                } while (current != expected);
            }
            // Same compare-and-swap unsubscribe loop as ItemChange.
            remove
            {
                EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>> expected = null;
                EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>> current = this.change;
                do
                {
                    expected = current;
                    EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>> updated
                        = (EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>>)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>>>(
                        ref this.change, updated, expected);
                } while (current != expected);
            }
        }
        /// <summary>
        /// Call it when anything changes
        /// </summary>
        protected void OnChange()
        {
            // The sender is null and the args carry this view model, so one handler can tell which
            // menu changed.
            if (change != null)
                change(null, new Ixviro.Core.Utils.EventArgs<ContextMenuVM>(this));
        }

        #endregion

        #region Types

        ///<summary>
        /// Give details of changes
        ///</summary>
        public enum ItemChangeTypes
        {
            ///<summary>
            /// An item was created
            ///</summary>
            ItemCreation,
            ///<summary>
            /// An item was deleted
            ///</summary>
            ItemDeletion,
            ///<summary>
            /// An item was updated
            ///</summary>
            ItemUpdate,
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets root item.
        /// </summary>
        public ContextMenuItemControlVM RootItem
        {
            get { return rootItem; }
            // The setter also raises Items, because Items is computed from RootItem and bindings
            // must read it again.
            protected set
            {
                rootItem = value;
                OnPropertyChanged("RootItem");
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// The top level of the editor's menu tree: the root item alone (none before a menu is
        /// loaded), the menu's items being its children.
        /// </summary>
        public IList<ContextMenuItemControlVM> Items
        {
            // A new list is built on each read, so changing it has no effect on the view model. It
            // holds zero elements before a menu is loaded and one element, the root, afterwards.
            get { return RootItem == null ? new List<ContextMenuItemControlVM>() : new List<ContextMenuItemControlVM> { RootItem }; }
        }

        /// <summary>
        /// The menu's Tag, copied from the loaded ContextMenuInfo and written back by
        /// ToContextMenuInfo. Only Load can set it.
        /// </summary>
        protected string Tag
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Reads and writes go straight through to the root item's ItemWidth, so they need a loaded
        /// menu. A write also raises Width.
        /// </summary>
        public double Width
        {
            get
            {
                return RootItem.ItemWidth;
            }
            set
            {
                RootItem.ItemWidth = value;
                OnPropertyChanged( "Width" );
            }
        }


        #region Constructor

        /// <summary>
        /// vm
        /// </summary>
        public ContextMenuVM(ContextMenuInfo cmenuInfo)
        {
            // No command list is supplied, so null is passed on to the root item view model.
            Load(cmenuInfo, null);
        }

        /// <summary>
        /// Builds the menu with the given commands, which Load passes on to the root item view
        /// model.
        /// </summary>
        public ContextMenuVM(ContextMenuInfo cmenuInfo, IList<CommandInfo> commands)
        {
            Load(cmenuInfo, commands);
        }
        #endregion

        #region Methods

        #region Load / Unload

        /// <summary>
        /// Unloads the current root before checking the input. If cmenuInfo or its Items is null,
        /// the method returns and RootItem is not replaced.
        /// </summary>
        public void Load(ContextMenuInfo cmenuInfo, IList<CommandInfo> commands)
        {
            if (RootItem != null)
                RootItem.Unload();
            // A null cmenuInfo stops loading here, before Tag is overwritten.
            if (cmenuInfo == null)
                return;
            if (cmenuInfo.Items == null)
                return;

            // Tag is set only after the input passes both null checks, so a rejected load keeps
            // the previous Tag.
            Tag = cmenuInfo.Tag;

            // Builds a synthetic root with an empty command id. The menu's real top-level items
            // become its children.
            ContextMenuItemInfo info = new ContextMenuItemInfo()
            {
                CommandId = Guid.Empty
            };

            info.SetLabel("ContextMenu", true);

            // The existing item infos are added as they are, so the root's children mirror
            // cmenuInfo.Items in order.
            foreach (var item in cmenuInfo.Items)
                info.Items.Add( item );

            // The root is created with this view model and the commands. It is locked against
            // edit, delete and move, and it starts out as the selected item.
            RootItem = new ContextMenuItemControlVM( this, info, commands )
            {
                IsEditable = false,
                IsDeletable = false,
                IsMovable = false,
                IsSelected = true,
                CommandId = Guid.Empty
            };

            // Subscribing to the root's events is how this view model learns of changes anywhere
            // in the menu and forwards them as its own events.
            RootItem.Create += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Create);
            RootItem.Delete += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Delete);
            RootItem.Copy += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Copy);
            RootItem.Cut += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Cut);
            RootItem.Update += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Update);
            RootItem.Paste += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Paste);
            RootItem.CommandUpdate += new EventHandler<Ixviro.Core.Utils.EventArgs<CommandInfo>>(RootItem_CommandUpdate);
        }

        /// <summary>
        /// Detaches the handlers from the root and unloads it. RootItem itself keeps its reference.
        /// </summary>
        public void Unload()
        {
            if (RootItem != null)
            {
                RootItem.Create -= new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Create);
                RootItem.Delete -= new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Delete);
                RootItem.Copy -= new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Copy);
                RootItem.Cut -= new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Cut);
                RootItem.Update -= new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Update);
                RootItem.CommandUpdate -= new EventHandler<Ixviro.Core.Utils.EventArgs<CommandInfo>>(RootItem_CommandUpdate);
                RootItem.Unload();
            }
        }

        #endregion

        #region ContextMenuInfo Management

        /// <summary>
        /// Only the root's children are written out, so the synthetic root never appears in the
        /// result. Loading the result again rebuilds the same top-level items. This needs a loaded
        /// menu.
        /// </summary>
        public ContextMenuInfo ToContextMenuInfo()
        {
            ContextMenuInfo info = new ContextMenuInfo()
            {
                Tag = Tag
            };

            foreach (var item in RootItem.Items)
                info.Items.Add(item.ToContextMenuItemInfo());

            return info;
        }

        #endregion

        #region Contextmenu Item Management

        /// <summary>
        /// Returns the first selected item in depth-first order, or null when nothing is loaded or
        /// nothing is selected. The root comes first in that order and is selected right after
        /// Load.
        /// </summary>
        public ContextMenuItemControlVM GetSelectedItem()
        {
            if (RootItem == null)
                return null;

            return FindItemByPredicateRecursive(RootItem, i => i.IsSelected).FirstOrDefault();
        }

        #endregion

        #region Command Management

        /// <summary>
        /// Notifies this context menu for a command change
        /// </summary>
        /// <param name="command"></param>
        public void NotifyCommandChange(CommandEditorVM command)
        {
            // A null command is ignored. Every item in the tree whose CommandId matches gets the
            // editor's state.
            if (command == null)
                return;

            foreach (var item in FindItemByPredicateRecursive(RootItem, m => m.CommandId == command.CommandId))
            {
                // The editor's validator state in the item's terms: Error and Fatal show as an
                // error, Warning as a warning, anything else as no issue.
                item.CommandState = command.CommandState == GlobalValidator.CommandValidationStates.Error || command.CommandState == GlobalValidator.CommandValidationStates.Fatal ? CommandInfo.ValidationStates.Error
                    : command.CommandState == GlobalValidator.CommandValidationStates.Warning ? CommandInfo.ValidationStates.Warning : CommandInfo.ValidationStates.None;
                // The live-mode flag is copied together with the validation state, so matching
                // items show both.
                item.IsLiveModeCommand = command.IsLiveMode;
            }
        }

        /// <summary>
        /// Gets menu names which are referring to the given command
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public IList<ContextMenuItemControlVM> GetRelatedMenus(CommandEditorVM command)
        {
            // A null command gives an empty list rather than null. A non-null command searches
            // from the root, so a menu must be loaded.
            if (command == null)
                return new List<ContextMenuItemControlVM>();

            return FindItemByPredicateRecursive(RootItem, m => m.CommandId == command.CommandId);
        }

        #endregion

        #region Searching

        /// <summary>
        /// Searches the whole tree, root included, so the predicate also sees the synthetic root.
        /// </summary>
        public IList<ContextMenuItemControlVM> FindItemsByPredicate(Predicate<ContextMenuItemControlVM> predicate)
        {
            return FindItemByPredicateRecursive(RootItem, predicate);
        }

        /// <summary>
        /// Use it to search an item inside tree
        /// </summary>
        /// <param name="item"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        protected IList<ContextMenuItemControlVM> FindItemByPredicateRecursive(ContextMenuItemControlVM item,
            Predicate<ContextMenuItemControlVM> predicate)
        {
            // Pre-order walk: a node is tested before its children, and children are visited in
            // their Items order. For a root R with children A (which holds A1) and B, matches come
            // back as R, A, A1, B. The result is never null and is empty when nothing matches.
            IList<ContextMenuItemControlVM> list = new List<ContextMenuItemControlVM>();

            if( predicate(item) )
                list.Add(item);

            // Each level builds its own list and the results are copied up into the parent's list,
            // so the caller gets one flat list.
            foreach (var subitem in item.Items)
                foreach (var result in FindItemByPredicateRecursive(subitem, predicate))
                    list.Add(result);

            return list;
        }

        #endregion

        #endregion

        #region Update

        /// <summary>
        /// The culture goes to the root item after the base update, so the menu tree is localized
        /// together with this view model.
        /// </summary>
        protected override void UpdateInternal(System.Globalization.CultureInfo culture)
        {
            base.UpdateInternal(culture);
            if (RootItem != null)
                ((BaseLocalizedVM)RootItem).Update(culture);
        }

        #endregion
        #region Events

        /// <summary>
        /// Item listeners hear about the change first, then Change tells whole-menu listeners that
        /// the menu is different.
        /// </summary>
        protected void RootItem_Delete(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            OnItemChange(ItemChangeTypes.ItemDeletion, e.Value);
            OnChange();
        }
        /// <summary>
        /// A new item is reported the same way as a deletion: first as an item change, then as a
        /// menu change.
        /// </summary>
        protected void RootItem_Create(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            OnItemChange(ItemChangeTypes.ItemCreation, e.Value);
            OnChange();
        }
        /// <summary>
        /// An edited item is reported as an item change first, then as a menu change.
        /// </summary>
        protected void RootItem_Update(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            OnItemChange(ItemChangeTypes.ItemUpdate, e.Value);
            OnChange();
        }
        /// <summary>
        /// The sender is cast to the item view model. A sender of any other type reaches
        /// ItemCommandChange as null.
        /// </summary>
        protected void RootItem_CommandUpdate(object sender, Ixviro.Core.Utils.EventArgs<CommandInfo> e)
        {
            OnItemCommandChange(sender as ContextMenuItemControlVM, e.Value);
        }
        /// <summary>
        /// The item is stored on the application clipboard and marked as a copy. The tree is not
        /// changed here.
        /// </summary>
        protected void RootItem_Copy(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            ApplicationClipboard.SetContextMenuItem(
                new ApplicationClipboard.ContextMenuItemData(
                e.Value,
                ApplicationClipboard.ContextMenuItemData.Contexts.Copy));
        }
        /// <summary>
        /// Only marks the item for a move. The item stays in the tree until it is pasted.
        /// </summary>
        protected void RootItem_Cut(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            ApplicationClipboard.SetContextMenuItem(
                new ApplicationClipboard.ContextMenuItemData(
                e.Value,
                ApplicationClipboard.ContextMenuItemData.Contexts.Cut));
        }
        /// <summary>
        /// The target item arrives in e.Value. The source item and whether it was cut or copied
        /// come from the application clipboard.
        /// </summary>
        protected void RootItem_Paste(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            ApplicationClipboard.ContextMenuItemData data = ApplicationClipboard.GetContextMenuItem();

            // Nothing has been copied or cut, so there is nothing to paste and no undo action is
            // recorded.
            if (data == null)
                return;

            // The action type follows the clipboard context: a cut becomes a cut-paste and a copy
            // becomes a copy-paste. ToContextMenuInfo runs here, before the tree changes, so the
            // action holds the menu as it was before the paste, together with the pasted item and
            // the current user's commands.
            ContextMenuRefreshAllAction action = new ContextMenuRefreshAllAction(data.Context == ApplicationClipboard.ContextMenuItemData.Contexts.Cut ? ContextMenuActionBase.MenuActions.MenuCutPaste 
                : ContextMenuActionBase.MenuActions.MenuCopyPaste,
                data.Item.ToContextMenuItemInfo(),
                ToContextMenuInfo(),
                p.Current.User.Commands);
            // The action is registered with the undo manager before the tree is changed.
            UndoRedoContextMenuManager.Current.AddAction(action);
            // Move item from one point to another
            Ixviro.Cooltweak.UI.Features.GlobalManager.CopyContextMenuItem(data.Item, e.Value,
                data.Context == ApplicationClipboard.ContextMenuItemData.Contexts.Cut);

            // Clear clipboard
            ApplicationClipboard.ClearContextMenuItem();

            // Commit runs only after the item has been copied or moved and the clipboard cleared.
            // Change is raised last, so listeners see the final tree.
            action.Commit();
            OnChange();
        }
        #endregion

        #region PropertyChanged 
        /// <summary>
        /// Explicit interface implementation that hands subscriptions to the base class's
        /// PropertyChanged, so there is only one list of handlers.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                base.PropertyChanged += value;
            }
            remove
            {
                base.PropertyChanged -= value;
            }
        }

        #endregion

    }
}
