/*
 * Keeps the menu editor window's view state in step with the context menu and command being
 * edited. While a menu or a command editor is selected, this object listens to its events. From
 * those events it marks unsaved changes, passes command edits back to the menu, and adds or
 * removes entries in the user's command list in ConfigurationManager.Current.User.Commands. Menu
 * item updates rebuild SelectedCommand from that shared list. SummaryHeightLevel is worked out
 * from widths and the operator count. The two undo/redo managers and the network state drive the
 * info panel flags and IsOnlinePageMenuAvailable.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Linq;
using System.Globalization;

using System.ComponentModel;


using Ixviro;
using Ixviro.Media;
using Ixviro.Web.Social;

using Ixviro.Core.Utils;
using Ixviro.Wpf;
using Ixviro.Wpf.Controls;
using Ixviro.Wpf.ViewModels;

using Ixviro.Cooltweak.UI.ViewModels;

using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;

using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.UI.Controls;
using Ixviro.Cooltweak.UI.Features;

namespace Ixviro.Cooltweak.UI.Windows.MenuEditor
{
    /// <summary>
    /// Besides this class's own properties, it uses HasUnsavedChanges, OnPropertyChanged and
    /// PropertyChanged, which are not declared in this class.
    /// </summary>
    public class MainWindowVM : EditorWindowBaseVM, INotifyPropertyChanged
    {
        #region Binding Fields

        #region Enum
        /// <summary>
        /// Width levels picked by the view; SummaryHeightLevel turns Wide and Compact into
        /// different reserved widths.
        /// </summary>
        public enum ContentWidthLevels { Wide, Compact };
        /// <summary>
        /// Height levels; SummaryHeightLevel passes Reduced and Compact through and may lower Wide
        /// to Compact.
        /// </summary>
        public enum ContentHeightLevels { Wide, Reduced, Compact};
        #endregion


        #region Event declarations
        /// <summary>
        /// Raised by the SelectedContextMenu setter when a non-null menu is assigned, carrying that
        /// menu.
        /// </summary>
        public event EventHandler<EventArgs<ContextMenuVM>> SelectedContextMenuChanged;

        // Invoke the Changed event
        protected void OnSelectedContextMenuChanged(ContextMenuVM ctxmenu)
        {
            // With no subscriber the event is null and nothing is raised.
            if (SelectedContextMenuChanged != null)
                SelectedContextMenuChanged(this, new EventArgs<ContextMenuVM>(ctxmenu));
        }
        #endregion

        #region ContextMenuEditor
        /// <summary>
        /// Backing field; only the setter below may replace it, because the setter also moves the
        /// event subscriptions.
        /// </summary>
        protected ContextMenuVM selectedContextMenu;
        public ContextMenuVM SelectedContextMenu
        {
            get
            {
                return this.selectedContextMenu;
            }

            set
            {
                // The old menu is detached first so its later events no longer set
                // HasUnsavedChanges or replace SelectedCommand.
                if (selectedContextMenu != null)
                {
                    selectedContextMenu.Change -= SelectedContextMenu_Change;
                    selectedContextMenu.ItemChange -= SelectedContextMenu_ItemChange;
                    selectedContextMenu.ItemCommandChange -= SelectedContextMenu_ItemCommandChange;
                }

                selectedContextMenu = value;

                // The changed event is raised with the incoming menu, once it is stored, and only
                // when there is one.
                if (selectedContextMenu != null)
                {
                    selectedContextMenu.Change += SelectedContextMenu_Change;
                    selectedContextMenu.ItemChange += SelectedContextMenu_ItemChange;
                    selectedContextMenu.ItemCommandChange += SelectedContextMenu_ItemCommandChange;
                    OnSelectedContextMenuChanged(selectedContextMenu);
                }

                // Sent on every assignment, including null and assigning the same menu again.
                this.OnPropertyChanged("SelectedContextMenu");
            }

        }
        #endregion

        #region CommandEditor

        /// <summary>
        /// Backing field; set it only through SelectedCommand so that the four handlers follow the
        /// current editor.
        /// </summary>
        protected CommandEditorVM selectedCommand;
        [LocalizableProperty]
        public CommandEditorVM SelectedCommand
        {
            get
            {
                return this.selectedCommand;
            }

            set
            {
                // Handlers are moved from the old editor to the new one, so only the current
                // editor can mark changes or delete commands.
                if (selectedCommand != null)
                {
                    selectedCommand.CommandLoaded -= SelectedCommand_CommandLoaded;
                    selectedCommand.Change -= SelectedCommand_Change;
                    selectedCommand.StateChange -= SelectedCommand_StateChange;
                    selectedCommand.Delete -= SelectedCommand_Delete;
                }

                selectedCommand = value;

                if (selectedCommand != null)
                {
                    selectedCommand.CommandLoaded += SelectedCommand_CommandLoaded;
                    selectedCommand.Change += SelectedCommand_Change;
                    selectedCommand.StateChange += SelectedCommand_StateChange;
                    selectedCommand.Delete += SelectedCommand_Delete;
                }
                this.OnPropertyChanged("SelectedCommand");
            }
        }

        /// <summary>
        /// Starts as true and changes only when the network state event reports a state.
        /// </summary>
        private bool isOnlinePageMenuAvailable = true;
        public bool IsOnlinePageMenuAvailable
        {
            get
            {
                return isOnlinePageMenuAvailable;
            }

            protected set
            {
                isOnlinePageMenuAvailable = value;
                this.OnPropertyChanged("IsOnlinePageMenuAvailable");
            }
        }

        /// <summary>
        /// Read by SummaryHeightLevel, which reserves 270 for Wide and 200 for Compact.
        /// </summary>
        protected ContentWidthLevels editorWidthLevel;
        public ContentWidthLevels EditorWidthLevel
        {
            get
            {
                return editorWidthLevel;
            }
            set
            {
                // Only the summary level, and the name ActualHeight, are notified here;
                // EditorWidthLevel itself raises no notification.
                editorWidthLevel = value;

                this.OnPropertyChanged("ActualHeight");
                this.OnPropertyChanged("SummaryHeightLevel");
            }
        }

        /// <summary>
        /// Written from outside and readable only by this class and its subclasses. Assigning it
        /// raises no notification, so SummaryHeightLevel is read again only when another
        /// notification for it fires.
        /// </summary>
        public double CurrentCommandEditorWidth { protected get; set; }

        #endregion

        ContentHeightLevels editorHeightLevel;
        public ContentHeightLevels EditorHeightLevel
        {
            get
            {
                return editorHeightLevel;
            }
            set
            {
                editorHeightLevel = value;
                this.OnPropertyChanged("EditorHeightLevel");
                // The summary level depends on this value, so it is notified together with it.
                this.OnPropertyChanged("SummaryHeightLevel");
            }
        }


        /// <summary>
        /// Derived from EditorHeightLevel, the editor width and the selected command's operator
        /// count; it has no stored value.
        /// </summary>
        public ContentHeightLevels SummaryHeightLevel
        {
            get
            {
                if (EditorHeightLevel == ContentHeightLevels.Wide)
                {
                    // Available width is the editor width minus 60 and minus 270 or 200; needed
                    // width is (operators + 1) * 176 - 66. For example, width 1000, Wide, 2
                    // operators: 670 >= 462 gives Wide. Width 1000, Compact, 4 operators: 740 <
                    // 814 gives Compact. With no command selected the need is 110.
                    if (CurrentCommandEditorWidth - 60 - (EditorWidthLevel == ContentWidthLevels.Wide ? 270 : 200) >= ((SelectedCommand == null ? 1 : SelectedCommand.Operators.OperatorList.Count + 1)) * 176 - 66)
                        return ContentHeightLevels.Wide;
                    else
                        return ContentHeightLevels.Compact;
                }
                else if (EditorHeightLevel == (ContentHeightLevels.Reduced))
                {
                    return ContentHeightLevels.Reduced;
                }

                // Only Compact, or any other value, reaches this point, and it is returned as it
                // is.
                return EditorHeightLevel;
            }
        }

        protected bool isContextMenuPreviewVisible;
        public bool IsContextMenuPreviewVisible
        {
            get
            {
                return isContextMenuPreviewVisible;
            }
            set
            {
                // Assigning the current value returns early, so no notification is sent; the two
                // Is...Expanded setters work the same way.
                if (IsContextMenuPreviewVisible == value)
                    return;

                isContextMenuPreviewVisible = value;

                this.OnPropertyChanged("IsContextMenuPreviewVisible");
            }
        }

        protected bool isContextMenuDragAndDropHelpVisible;
        public bool IsContextMenuDragAndDropHelpVisible
        {
            get
            {
                return isContextMenuDragAndDropHelpVisible;
            }
            set
            {
                if (IsContextMenuDragAndDropHelpVisible == value)
                    return;

                isContextMenuDragAndDropHelpVisible = value;

                this.OnPropertyChanged("IsContextMenuDragAndDropHelpVisible");
            }
        }

        protected bool isContextMenuActionInfoPanelExpanded;
        public bool IsContextMenuActionInfoPanelExpanded
        {
            get
            {
                return isContextMenuActionInfoPanelExpanded;
            }
            set
            {
                if (isContextMenuActionInfoPanelExpanded == value)
                    return;

                isContextMenuActionInfoPanelExpanded = value;

                this.OnPropertyChanged("IsContextMenuActionInfoPanelExpanded");
            }
        }

        protected string contextMenuActionInfoPanelLabel;
        public string ContextMenuActionInfoPanelLabel
        {
            get
            {
                return contextMenuActionInfoPanelLabel;
            }
            set
            {
                // No equality check here: each assignment raises a notification, even with the
                // same text.
                contextMenuActionInfoPanelLabel = value;

                this.OnPropertyChanged("ContextMenuActionInfoPanelLabel");
            }
        }


        protected bool isCommandActionInfoPanelExpanded;
        public bool IsCommandActionInfoPanelExpanded
        {
            get
            {
                return isCommandActionInfoPanelExpanded;
            }
            set
            {
                if (isCommandActionInfoPanelExpanded == value)
                    return;

                isCommandActionInfoPanelExpanded = value;

                this.OnPropertyChanged("IsCommandActionInfoPanelExpanded");
            }
        }

        protected string commandActionInfoPanelLabel;
        public string CommandActionInfoPanelLabel
        {
            get
            {
                return commandActionInfoPanelLabel;
            }
            set
            {
                commandActionInfoPanelLabel = value;

                this.OnPropertyChanged("CommandActionInfoPanelLabel");
            }
        }

        /// <summary>
        /// Subscriptions made through the interface are added to and removed from the class's
        /// PropertyChanged event, so there is a single list of listeners.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                PropertyChanged += value;
            }
            remove
            {
                PropertyChanged -= value;
            }
        }

        #endregion



        #region Constructors and Destructors

        #region Public Constructors
        /// <summary>
        /// Subscribes to the network state and to both undo/redo managers when the object is
        /// created. The info panel and online menu states follow those sources from then on.
        /// </summary>
        public MainWindowVM()
        {
            ConfigurationManager.NetworkAccessStateChanged += new EventHandler<EventArgs<NetworkAccessStates>>(ConfigurationManager_NetworkAccessStateChanged);

            UndoRedoContextMenuManager.Current.ActionAdded += new EventHandler<EventArgs<ContextMenuActionBase>>(UndoRedoContextMenuManager_ActionAdded);
            UndoRedoContextMenuManager.Current.ActionRemoved += new EventHandler<EventArgs<ContextMenuActionBase>>(UndoRedoContextMenuManager_ActionRemoved);
            UndoRedoContextMenuManager.Current.LastActionCommitted += new EventHandler<EventArgs<ContextMenuActionBase>>(UndoRedoContextMenuManager_LastActionCommitted);
            UndoRedoContextMenuManager.Current.LastActionDiscarded += new EventHandler<EventArgs<ContextMenuActionBase>>(UndoRedoContextMenuManager_LastActionDiscarded);

            UndoRedoCommandManager.Current.ActionAdded += new EventHandler<EventArgs<CommandActionBase>>(UndoRedoCommandManager_ActionAdded);
            UndoRedoCommandManager.Current.ActionRemoved += new EventHandler<EventArgs<CommandActionBase>>(UndoRedoCommandManager_ActionRemoved);
            UndoRedoCommandManager.Current.LastActionCommitted += new EventHandler<EventArgs<CommandActionBase>>(UndoRedoCommandManager_LastActionCommitted);
            UndoRedoCommandManager.Current.LastActionDiscarded += new EventHandler<EventArgs<CommandActionBase>>(UndoRedoCommandManager_LastActionDiscarded);
        }

        #endregion Public Constructors

        #endregion Constructors and Destructors

        #region Methods

        #region Event Handlers

        /// <summary>
        /// The base update runs first, and then the selected menu, if any, is switched to the
        /// culture.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);

            // The selected context menu, if any, is updated to the new culture.
            if (SelectedContextMenu != null)
                SelectedContextMenu.Update(culture);
        }

        public override void Clear()
        {
        }

        #region ContextMenuEditor Event Handlers

        /// <summary>
        /// Any change reported by the selected menu counts as an unsaved edit.
        /// </summary>
        void SelectedContextMenu_Change(object sender, EventArgs<ContextMenuVM> e)
        {
            HasUnsavedChanges = true;
        }

        #endregion

        #region CommandEditor Event Handlers

        /// <summary>
        /// A newly loaded command can have a different number of operators, so the summary level is
        /// notified again.
        /// </summary>
        void SelectedCommand_CommandLoaded(object sender, EventArgs<CommandInfo> e)
        {
            this.OnPropertyChanged("SummaryHeightLevel");
        }

        /// <summary>
        /// The menu is told about the changed command so its items can update. The summary level is
        /// notified again because the operator count may have changed.
        /// </summary>
        void SelectedCommand_Change(object sender, EventArgs<CommandEditorVM> e)
        {
            if (SelectedContextMenu != null)
                SelectedContextMenu.NotifyCommandChange(e.Value);

            this.OnPropertyChanged("SummaryHeightLevel");
            HasUnsavedChanges = true;
        }
        /// <summary>
        /// A state change is only passed on to the menu; it neither marks unsaved changes nor
        /// notifies the summary level.
        /// </summary>
        void SelectedCommand_StateChange(object sender, EventArgs<CommandEditorVM> e)
        {
            if (SelectedContextMenu != null)
                SelectedContextMenu.NotifyCommandChange(e.Value);
        }

        /// <summary>
        /// The menus tied to the deleted command are collected before the command is removed. With
        /// no menu selected the list is empty, and only the stored command is removed.
        /// </summary>
        void SelectedCommand_Delete(object sender, EventArgs<CommandEditorVM> e)
        {
            IList<Ixviro.Cooltweak.UI.Controls.ContextMenuItemControlVM> alreadyRelatedMenus =
                                        SelectedContextMenu != null ? SelectedContextMenu.GetRelatedMenus(e.Value) : new List<Ixviro.Cooltweak.UI.Controls.ContextMenuItemControlVM>();

            // Every entry with the command's id is removed. After RemoveAt, i-- makes the loop
            // check the element that moved into the freed slot. For ids [A,B,B,C] with B deleted:
            // the first B is removed at i=1, i goes back to 0, and the next pass at i=1 finds the
            // second B. Without it, the second B would be skipped.
            for (int i = 0; i < ConfigurationManager.Current.User.Commands.Count; i++)
            {
                if (
                    ConfigurationManager.Current.User.Commands[i].Id == e.Value.CommandId
                )
                {
                    ConfigurationManager.Current.User.Commands.RemoveAt(i);
                    i--;
                }
            }

            foreach (Ixviro.Cooltweak.UI.Controls.ContextMenuItemControlVM menu in alreadyRelatedMenus)
            {
                // Each related item receives a CommandInfo with the empty id, which leaves it
                // without a command.
                menu.OnCommandUpdate(new Ixviro.Cooltweak.Configuration.CommandInfo{Id = Guid.Empty});
            }
            HasUnsavedChanges = true;
        }
        #endregion



        /// <summary>
        /// If there is no user configuration or no selected menu, the handler returns before
        /// marking anything unsaved.
        /// </summary>
        void SelectedContextMenu_ItemChange(object sender, ContextMenuItemChangeEventArgs e)
        {
            if (ConfigurationManager.Current.User == null)
                return;

            if (SelectedContextMenu == null)
                return;

            switch (e.ItemChangeType)
            {
                // Creation and deletion only reach the unsaved flag below.
                case ContextMenuVM.ItemChangeTypes.ItemCreation:
                    break;
                case ContextMenuVM.ItemChangeTypes.ItemDeletion:
                    break;
                case ContextMenuVM.ItemChangeTypes.ItemUpdate:
                    // A new editor is built only if no command is selected or the item points at
                    // another command. FirstOrDefault gives null when the list has no entry with
                    // that id, and the null is passed to the constructor. Assigning
                    // SelectedCommand moves the handlers to the new editor.
                    if (SelectedCommand == null || e.Item.CommandId != SelectedCommand.CommandId)
                    {
                        CommandEditorVM model = new CommandEditorVM(ConfigurationManager.Current.User.Commands.Where(c => c.Id == e.Item.CommandId).FirstOrDefault());
                        SelectedCommand = model;
                        e.Item.IsSelected = true;
                        // The updated item is selected and takes its root node's width.
                        e.Item.ItemWidth = e.Item.RootNode.ItemWidth;
                    }

                    // In both branches the item is attached to the command editor that is selected
                    // at this point.
                    SelectedCommand.ContextMenuItem = e.Item;
                    break;
                    // Change types not listed here still mark unsaved changes.
                    default:
                    break;
            }

            HasUnsavedChanges = true;
        }

        /// <summary>
        /// Called when an item's command is replaced. Storing the command, loading it into
        /// SelectedCommand and setting the item's id follow one another in this order.
        /// </summary>
        void SelectedContextMenu_ItemCommandChange(object sender, EventArgs<CommandInfo> e)
        {
            // A null command is ignored completely and marks nothing unsaved.
            if (e.Value == null)
                return;

            // An empty id means the item has no command (the command was deleted): it is not
            // stored, the editor loads it as no command and the item is left without one.
            // A command is stored only once per id; an id already present is loaded without being
            // added again.
            if (e.Value.Id != Guid.Empty && ConfigurationManager.Current.User.Commands.Count(c => c.Id == e.Value.Id) == 0)
            {
                ConfigurationManager.Current.User.Commands.Add(e.Value);
                // The menu is told about the current editor only when a new command was added to
                // the list.
                SelectedContextMenu.NotifyCommandChange(SelectedCommand);
            }

            SelectedCommand.Load(e.Value);

            // The item's id and the unsaved flag are set only when the sender is a menu item view
            // model; otherwise the command is stored and loaded but no unsaved change is marked.
            Ixviro.Cooltweak.UI.Controls.ContextMenuItemControlVM menu = sender as Ixviro.Cooltweak.UI.Controls.ContextMenuItemControlVM;
            if (menu != null)
            {
                menu.CommandId = e.Value.Id;

                HasUnsavedChanges = true;
            }
        }

        void ConfigurationManager_NetworkAccessStateChanged(object sender, EventArgs<NetworkAccessStates> e)
        {
            // Online menus are offered only while the network access is fine; any other state
            // hides them.
            IsOnlinePageMenuAvailable = (e.Value == NetworkAccessStates.Ok);
        }

        /// <summary>
        /// A new context menu action collapses the info panel; it stays collapsed until that action
        /// is committed.
        /// </summary>
        void UndoRedoContextMenuManager_ActionAdded(object sender, EventArgs<ContextMenuActionBase> e)
        {
            IsContextMenuActionInfoPanelExpanded = false;
        }

        /// <summary>
        /// Removing or discarding an action leaves the panel and its label unchanged.
        /// </summary>
        void UndoRedoContextMenuManager_ActionRemoved(object sender, EventArgs<ContextMenuActionBase> e)
        {
        }

        void UndoRedoContextMenuManager_LastActionDiscarded(object sender, EventArgs<ContextMenuActionBase> e)
        {
        }

        /// <summary>
        /// A commit opens the panel and shows the committed action's label.
        /// </summary>
        void UndoRedoContextMenuManager_LastActionCommitted(object sender, EventArgs<ContextMenuActionBase> e)
        {
            IsContextMenuActionInfoPanelExpanded = true;
            ContextMenuActionInfoPanelLabel = e.Value.Label;
        }

        /// <summary>
        /// A new command action collapses the command info panel, in the same way as the context
        /// menu panel.
        /// </summary>
        void UndoRedoCommandManager_ActionAdded(object sender, EventArgs<CommandActionBase> e)
        {
            IsCommandActionInfoPanelExpanded = false;
        }

        /// <summary>
        /// Removed and discarded command actions do not change the command panel either.
        /// </summary>
        void UndoRedoCommandManager_ActionRemoved(object sender, EventArgs<CommandActionBase> e)
        {
        }

        void UndoRedoCommandManager_LastActionDiscarded(object sender, EventArgs<CommandActionBase> e)
        {
        }

        /// <summary>
        /// A committed command action opens the command panel with its label.
        /// </summary>
        void UndoRedoCommandManager_LastActionCommitted(object sender, EventArgs<CommandActionBase> e)
        {
            IsCommandActionInfoPanelExpanded = true;
            CommandActionInfoPanelLabel = e.Value.Label;
        }

        #endregion



        #endregion



    }
}
