/*
 * Holds an editable context menu as a tree of item view models under one synthetic root. Load
 * wraps the stored top-level items in that root and subscribes to its create, update, delete,
 * copy, cut, paste and command events. It turns them into ItemChange, ItemCommandChange and Change
 * notifications or clipboard operations. ToContextMenuInfo reverses Load by writing the root's
 * children back out. Searches walk the whole tree, root included, in pre-order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Editor.Controls;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core.Utils;
using System.Globalization;

namespace Ixviro.Cooltweak.Editor.ViewModels
{
    /// <summary>
    /// Defines the ViewModel that will be used against the ContextMenuBase.
    /// </summary>
    public class ContextMenuVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Event Implementation

        public enum ItemChangeTypes
        {
            ItemCreation,
            ItemDeletion,
            ItemUpdate
        }

        public event EventHandler<ContextMenuItemChangeEventArgs> ItemChange;
        public void OnItemChange(ItemChangeTypes changeType, ContextMenuItemControlVM item)
        {
            // The sender is null rather than this view model; handlers must read the change type
            // and item from the event args.
            if (ItemChange != null) ItemChange(null, new ContextMenuItemChangeEventArgs(changeType, item));
        }

        public event EventHandler<Ixviro.Core.Utils.EventArgs<CommandInfo>> ItemCommandChange;
        public void OnItemCommandChange(ContextMenuItemControlVM item, CommandInfo command)
        {
            // Unlike the other events, the sender here is the affected item, taken from the
            // handler's sender.
            if (ItemCommandChange != null) ItemCommandChange(item, new Ixviro.Core.Utils.EventArgs<CommandInfo>(command));
        }

        public event EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>> Change;
        protected void OnChange()
        {
            // Signals that the menu as a whole changed; the payload is this view model.
            if (Change != null) Change(null, new Ixviro.Core.Utils.EventArgs<ContextMenuVM>(this));
        }

        #endregion

        #region Properties

        protected ContextMenuItemControlVM rootItem = null;
        public ContextMenuItemControlVM RootItem
        {
            get { return rootItem; }
            protected set
            {
                rootItem = value;
                OnPropertyChanged("RootItem");
            }
        } // RootItem

        protected string Tag { get; private set; } // Tag

        /// <summary>
        /// Stored on the root item rather than in a field. Reading or writing it before a
        /// successful Load throws, because RootItem is null then.
        /// </summary>
        public double Width
        {
            get { return RootItem.ItemWidth; }
            set
            {
                RootItem.ItemWidth = value;
                OnPropertyChanged("Width");
            }
        } // Width

        #endregion

        #region Constructors

        public ContextMenuVM(ContextMenuInfo cmenuInfo)
        {
            this.Load(cmenuInfo, null);
        }

        public ContextMenuVM(ContextMenuInfo cmenuInfo, IList<CommandInfo> commands)
        {
            this.Load(cmenuInfo, commands);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Unloads any existing root first. If cmenuInfo or its Items is null, it returns right
        /// after that, leaving RootItem and Tag unchanged.
        /// </summary>
        public void Load(ContextMenuInfo cmenuInfo, IList<CommandInfo> commands)
        {
            if(RootItem != null)
            {
                RootItem.Unload();
            }

            if (cmenuInfo == null || cmenuInfo.Items == null) return;

            Tag = cmenuInfo.Tag;

            // The root is a synthetic node with an empty command id. The stored top-level items
            // become its children.
            ContextMenuItemInfo rootInfo = new ContextMenuItemInfo() { CommandId = Guid.Empty };
            rootInfo.SetLabel("ContextMenu_RootNode", true);

            foreach (ContextMenuItemInfo item in cmenuInfo.Items)
            {
                rootInfo.Items.Add(item);
            }

            // The root is locked against edit, delete and move, and starts selected, so
            // GetSelectedItem returns it until another item is selected.
            RootItem = new ContextMenuItemControlVM(this, rootInfo, commands)
            {
                IsEditable = false,
                IsDeletable = false,
                IsMovable = false,
                IsSelected = true,
                CommandId = Guid.Empty
            };

            // The events are subscribed on the root only. The handlers below map them to this
            // class's events and clipboard.
            RootItem.Create += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Create);
            RootItem.Update += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Update);
            RootItem.Delete += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Delete);
            RootItem.Copy += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Copy);
            RootItem.Cut += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Cut);
            RootItem.Paste += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Paste);
            RootItem.CommandUpdate += new EventHandler<Ixviro.Core.Utils.EventArgs<CommandInfo>>(RootItem_CommandUpdate);
        }

        /// <summary>
        /// Removing with a newly created delegate works because delegates compare equal when target
        /// and method match. The root is then unloaded.
        /// </summary>
        public void Unload()
        {
            if (RootItem != null)
            {
                RootItem.Create -= new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Create);
                RootItem.Update -= new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Update);
                RootItem.Delete -= new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Delete);
                RootItem.Copy -= new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Copy);
                RootItem.Cut -= new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Cut);
                RootItem.Paste -= new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM>>(RootItem_Paste);
                RootItem.CommandUpdate -= new EventHandler<Ixviro.Core.Utils.EventArgs<CommandInfo>>(RootItem_CommandUpdate);
                RootItem.Unload();
            }
        }

        /// <summary>
        /// The synthetic root itself is not written, only its children, so the result has the same
        /// shape that Load accepts. Tag is carried over unchanged.
        /// </summary>
        public ContextMenuInfo ToContextMenuInfo()
        {
            ContextMenuInfo info = new ContextMenuInfo() { Tag = Tag };
            foreach (ContextMenuItemControlVM item in RootItem.Items)
            {
                info.Items.Add(item.ToContextMenuItemInfo());
            }

            return info;
        } // ToContextMenuInfo

        public ContextMenuItemControlVM GetSelectedItem()
        {
            if (RootItem == null) return null;
            // Pre-order search means the first selected node in document order wins, with the root
            // checked before any child.
            return FindItemByPredicateRecursive(RootItem, i => i.IsSelected).FirstOrDefault();
        } // GetSelectedItem

        public void NotifyCommandChange(CommandEditorVM command)
        {
            if (command == null) return;

            // Every item whose CommandId equals the command's id is updated, at any depth. The
            // root's id is Guid.Empty, so a command with an empty id also updates the root.
            IList<ContextMenuItemControlVM> relatedMenus = FindItemByPredicateRecursive(RootItem, m => m.CommandId == command.CommandId);
            foreach(ContextMenuItemControlVM relatedMenu in relatedMenus)
            {
                relatedMenu.CommandState = command.CommandState;
                relatedMenu.IsLiveModeCommand = command.IsLiveMode;
            }
        } // NotifyCommandChange

        public IList<ContextMenuItemControlVM> GetRelatedMenus(CommandEditorVM command)
        {
            // A null command yields a new empty list rather than null, so callers can iterate at
            // once.
            if (command == null) return new List<ContextMenuItemControlVM>();
            return FindItemByPredicateRecursive(RootItem, m => m.CommandId == command.CommandId);
        } // GetRelatedMenus

        public IList<ContextMenuItemControlVM> FindItemsByPredicate(Predicate<ContextMenuItemControlVM> predicate)
        {
            return FindItemByPredicateRecursive(RootItem, predicate);
        } // FindItemsByPredicate

        /// <summary>
        /// Collects matches depth-first, parent before children. With root → A → B and root → C,
        /// all matching, the result is root, A, B, C.
        /// </summary>
        protected IList<ContextMenuItemControlVM> FindItemByPredicateRecursive(ContextMenuItemControlVM item, Predicate<ContextMenuItemControlVM> predicate)
        {
            IList<ContextMenuItemControlVM> foundItems = new List<ContextMenuItemControlVM>();
            if (predicate(item)) foundItems.Add(item);
            foreach (ContextMenuItemControlVM subItem in item.Items)
            {
                IList<ContextMenuItemControlVM> subFoundItems = FindItemByPredicateRecursive(subItem, predicate);
                foreach (ContextMenuItemControlVM subFoundItem in subFoundItems) foundItems.Add(subFoundItem);
            }

            return foundItems;
        } // FindItemByPredicateRecursive

        #endregion

        #region Protected Methods

        /// <summary>
        /// Passes the new culture down to the root item as well.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);

            if (RootItem != null) ((BaseLocalizedVM)RootItem).Update(culture);
        }

        #endregion

        #region Eventhandlers

        protected void RootItem_Delete(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            // ItemChange is raised before Change, so item-level listeners act before whole-menu
            // listeners. The create and update handlers keep the same order.
            OnItemChange(ItemChangeTypes.ItemDeletion, e.Value);
            OnChange();
        }

        protected void RootItem_Create(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            OnItemChange(ItemChangeTypes.ItemCreation, e.Value);
            OnChange();
        }

        protected void RootItem_Update(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            OnItemChange(ItemChangeTypes.ItemUpdate, e.Value);
            OnChange();
        }

        protected void RootItem_CommandUpdate(object sender, Ixviro.Core.Utils.EventArgs<CommandInfo> e)
        {
            OnItemCommandChange(sender as ContextMenuItemControlVM, e.Value);
        }

        protected void RootItem_Copy(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            // Copy and cut only fill the application clipboard; the tree stays the same here, so
            // no Change is raised.
            ApplicationClipboard.SetContextMenuItem(new ApplicationClipboard.ContextMenuItemData(e.Value, ApplicationClipboard.ContextMenuItemData.Contexts.Copy));
        }

        protected void RootItem_Cut(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            ApplicationClipboard.SetContextMenuItem(new ApplicationClipboard.ContextMenuItemData(e.Value, ApplicationClipboard.ContextMenuItemData.Contexts.Cut));
        }

        protected void RootItem_Paste(object sender, Ixviro.Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            ApplicationClipboard.ContextMenuItemData item = ApplicationClipboard.GetContextMenuItem();
            // Nothing on the clipboard means nothing to paste, and no undo action is recorded.
            if (item == null) return;

            // The action records the menu state from ToContextMenuInfo before CopyContextMenuItem
            // changes the tree. A cut source is recorded as Cut, anything else as Paste.
            ContextMenuRefreshAllAction action = new ContextMenuRefreshAllAction(item.Context == ApplicationClipboard.ContextMenuItemData.Contexts.Cut ? ContextMenuActionBase.MenuActions.Cut : ContextMenuActionBase.MenuActions.Paste, item.Item.ToContextMenuItemInfo(), ToContextMenuInfo(), ConfigurationManager.Current.User.Commands);
            UndoRedoContextMenuManager.Current.AddAction(action);

            GlobalManager.CopyContextMenuItem(item.Item, e.Value, item.Context == ApplicationClipboard.ContextMenuItemData.Contexts.Cut);
            // The clipboard is cleared after every paste, whether the item was cut or copied, so
            // each clipboard entry can be pasted once.
            ApplicationClipboard.ClearContextMenuItem();

            // The action is committed only after the tree change, and Change is then raised for
            // listeners.
            action.Commit();
            OnChange();
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The explicit interface event forwards to the base class's PropertyChanged, so
        /// subscribers through either route get the same notifications.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        #endregion

    } // c:ContextMenuVM
} // namespace
