/*
 * Acts as the view model of the editor's main window, holding the context menu and the command
 * currently being edited. Assigning SelectedContextMenu or SelectedCommand moves this object's
 * event handlers from the old object to the new one, so their events reach the handlers further
 * down. Those handlers keep the user configuration's command list in line with menu items, route
 * command edits back to the menu and set HasUnsavedChanges. SummaryHeightLevel derives a layout
 * level from the editor width, the width level and the selected command's operator count. Both
 * undo/redo managers drive the two action info panels.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;

using Ixviro.Wpf.ViewModels;
using Ixviro.Wpf.Controls;
using Ixviro.Cooltweak.Editor.Controls;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core.Utils;
using Ixviro.Wpf.Dialogs;
using Ixviro.Cooltweak.Localization;
using Ixviro.Messaging;

namespace Ixviro.Cooltweak.Editor.Windows
{
    /// <summary>
    /// Extends the editor window base with main-window state; property change notifications go
    /// through the base OnPropertyChanged with literal property names, so renaming a property also
    /// means updating its string.
    /// </summary>
    public class MainWindowVM : EditorWindowBaseVM, INotifyPropertyChanged
    {

        /// <summary>
        /// Levels of the content width.
        /// </summary>
        public enum ContentWidthLevels
        {
            Wide,
            Compact
        }


        /// <summary>
        /// Levels of the content height.
        /// </summary>
        public enum ContentHeightLevels
        {
            /// <summary>
            /// Reduced can come out of SummaryHeightLevel even while the editor height level is
            /// Wide.
            /// </summary>
            Wide,
            Reduced,
            Compact
        }

        #region events

        #region publicEvents

        /// <summary>
        /// Raised by the SelectedContextMenu setter after its property change notification, on
        /// every assignment, including null and re-assigning the same menu.
        /// </summary>
        public event EventHandler<EventArgs<ContextMenuVM>> SelectedContextMenuChanged;

        #endregion

        #region releaseEvents

        /// <summary>
        /// Event invocator to raise selected context menu change event.
        /// </summary>
        /// <param name="ctxmenu">Context menu.</param>
        protected void OnSelectedContextMenuChanged(ContextMenuVM ctxmenu)
        {
            // Raises the event only when at least one handler is attached.
            if (SelectedContextMenuChanged != null)
                SelectedContextMenuChanged(this, new EventArgs<ContextMenuVM>(ctxmenu));
        }

        #endregion

        #endregion

        #region members

        #region notifyinMembers

        #region selectedContextMenu

        /// <summary>
        /// Selected context menu.
        /// </summary>
        protected ContextMenuVM selectedContextMenu;

        #endregion

        #region selectedCommand

        /// <summary>
        /// Selected command.
        /// </summary>
        protected CommandEditorVM selectedCommand;

        #endregion

        #region isOnlinePageMenuAvailable

        /// <summary>
        /// Indicates if the online menu contents is available.
        /// </summary>
        private bool isOnlinePageMenuAvailable = true;

        #endregion

        #region editorWidthLevel


        /// <summary>
        /// Level of window width.
        /// </summary>
        private ContentWidthLevels editorWidthLevel;

        #endregion

        #region editorHeightLevel

        /// <summary>
        /// Level of window height.
        /// </summary>
        private ContentHeightLevels editorHeightLevel;

        #endregion

        #region isContextMenuPreviewVisible

        /// <summary>
        /// Indicates context menu panel collapse.
        /// </summary>
        protected bool isContextMenuPreviewVisible;

        #endregion

        #region isContextMenuDragAndDropHelpVisible

        /// <summary>
        /// Indicates if the drag and drop help should be visible or not.
        /// </summary>
        protected bool isContextMenuDragAndDropHelpVisible;

        #endregion

        #region isContextMenuActionInfoPanelExpanded

        /// <summary>
        /// Indicates if the context menu action info panel expanded.
        /// </summary>
        protected bool isContextMenuActionInfoPanelExpanded;

        #endregion

        #region contextMenuActionInfoPanelLabel

        /// <summary>
        /// Holds action info.
        /// </summary>
        protected string contextMenuActionInfoPanelLabel;

        #endregion

        #region isCommandActionInfoPanelExpanded

        /// <summary>
        /// Indicates if the comman action info panel expanded.
        /// </summary>
        protected bool isCommandActionInfoPanelExpanded;

        #endregion

        #region commandActionInfoPanelLabel

        /// <summary>
        /// Holds command action info.
        /// </summary>
        protected string commandActionInfoPanelLabel;

        #endregion

        #endregion

        #region notNotifyinMembers

        #region selectedContextMenu

        /// <summary>
        /// Selected context menu to edit.
        /// </summary>
        public ContextMenuVM SelectedContextMenu
        {
            get
            {
                return selectedContextMenu;
            }
            set
            {
                // Detaches this view model's handlers from the outgoing menu, so edits to a menu
                // that is no longer selected stop changing the unsaved flag or the selected
                // command.
                if (selectedContextMenu != null)
                {
                    selectedContextMenu.Change -= SelectedContextMenu_Change;
                    selectedContextMenu.ItemChange -= SelectedContextMenu_ItemChange;
                    selectedContextMenu.ItemCommandChange -= SelectedContextMenu_ItemCommandChange;
                }

                selectedContextMenu = value;

                if (selectedContextMenu != null)
                {
                    selectedContextMenu.Change += SelectedContextMenu_Change;
                    selectedContextMenu.ItemChange += SelectedContextMenu_ItemChange;
                    selectedContextMenu.ItemCommandChange += SelectedContextMenu_ItemCommandChange;
                }

                // The property change is raised before the custom event, so
                // SelectedContextMenuChanged subscribers already see the new value. No equality
                // check is made, so both notifications fire even when the same menu is assigned
                // again.
                base.OnPropertyChanged("SelectedContextMenu");

                OnSelectedContextMenuChanged(selectedContextMenu);
            }
        }

        #endregion

        #region selectedCommand

        /// <summary>
        /// Currently selected command to edit.
        /// </summary>
        [LocalizableProperty]
        public CommandEditorVM SelectedCommand
        {
            get
            {
                return selectedCommand;
            }
            set
            {
                // Same swap pattern as SelectedContextMenu: handlers leave the old editor before
                // the field is replaced. Unlike the menu setter, no custom event is raised here.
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
                base.OnPropertyChanged("SelectedCommand");

            }
        }

        #endregion

        #region isOnlinePageMenuAvailable

        /// <summary>
        /// Indicates if the online menu contents is available.
        /// </summary>
        public bool IsOnlinePageMenuAvailable
        {
            get
            {
                return isOnlinePageMenuAvailable;
            }
            // The setter is protected; in this class only the network access handler changes the
            // value. It starts as true.
            protected set
            {
                isOnlinePageMenuAvailable = value;
                base.OnPropertyChanged("IsOnlinePageMenuAvailable");
            }
        }

        #endregion

        #region editorWidthLevel

        /// <summary>
        /// Level of window width.
        /// </summary>
        public ContentWidthLevels EditorWidthLevel
        {
            get
            {
                return editorWidthLevel;
            }
            set
            {
                editorWidthLevel = value;

                base.OnPropertyChanged("EditorWidthLevel");
                // SummaryHeightLevel reads EditorWidthLevel, so bindings to it are told to re-read
                // as well.
                base.OnPropertyChanged("SummaryHeightLevel");
            }
        }

        #endregion

        #region currentCommandEditorWidth

        /// <summary>
        /// Current width of the command editor.
        /// </summary>
        public double CurrentCommandEditorWidth { protected get; set; }

        #endregion

        #region editorHeightLevel

        /// <summary>
        /// Level of window height.
        /// </summary>
        public ContentHeightLevels EditorHeightLevel
        {
            get
            {
                return editorHeightLevel;
            }
            set
            {
                editorHeightLevel = value;

                base.OnPropertyChanged("EditorHeightLevel");
                // SummaryHeightLevel passes EditorHeightLevel through when it is not Wide, so a
                // change here can change the summary level too.
                base.OnPropertyChanged("SummaryHeightLevel");
            }
        }

        #endregion

        #region summaryHeightLevel

        /// <summary>
        /// Level of summmary height.
        /// </summary>
        public ContentHeightLevels SummaryHeightLevel
        {
            // Computed on every read. CurrentCommandEditorWidth raises no notification when set,
            // so a new width is picked up only when some other code raises SummaryHeightLevel.
            get
            {
                // A Reduced or Compact editor height is returned unchanged; only a Wide editor
                // height is checked against the width.
                if (EditorHeightLevel != ContentHeightLevels.Wide)
                    return EditorHeightLevel;

                // Width left for the summary after a fixed 60 and a side part of 270 (Wide) or 200
                // (Compact). With an editor width of 900 this gives 570 for Wide and 640 for
                // Compact.
                double summaryWidthDesired = CurrentCommandEditorWidth - 60 - (EditorWidthLevel == ContentWidthLevels.Wide ? 270 : 200);

                // Needed width grows by 176 for each operator plus one, minus 66. With no selected
                // command it is 110; with 2 operators it is 3 * 176 - 66 = 462, and with 3
                // operators it is 638.
                int comparisonNum = (SelectedCommand != null ? SelectedCommand.Operators.OperatorList.Count + 1 : 1) * 176 - 66;

                // The comparison is strict, so an exact fit stays Wide. With 900 wide and a Wide
                // width level, 2 operators (462 against 570) stay Wide, while 3 operators (638)
                // give Reduced.
                if (comparisonNum > summaryWidthDesired)
                    return ContentHeightLevels.Reduced;

                return ContentHeightLevels.Wide;
            }
        }

        #endregion

        #region isContextMenuPreviewVisible

        /// <summary>
        /// Indicates context menu panel collapse.
        /// </summary>
        public bool IsContextMenuPreviewVisible
        {
            get
            {
                return isContextMenuPreviewVisible;
            }
            set
            {
                // Returns early on an unchanged value, so repeated sets raise no notification.
                if (IsContextMenuPreviewVisible == value)
                    return;

                isContextMenuPreviewVisible = value;
                base.OnPropertyChanged("IsContextMenuPreviewVisible");
            }
        }

        #endregion

        #region isContextMenuDragAndDropHelpVisible

        /// <summary>
        /// Indicates if the drag and drop help should be visible or not.
        /// </summary>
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
                base.OnPropertyChanged("IsContextMenuDragAndDropHelpVisible");
            }
        }

        #endregion

        #region isContextMenuActionInfoPanelExpanded

        /// <summary>
        /// Indicates if the context menu action info panel expanded.
        /// </summary>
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
                base.OnPropertyChanged("IsContextMenuActionInfoPanelExpanded");
            }
        }

        #endregion

        #region contextMenuActionInfoPanelLabel

        /// <summary>
        /// Holds context menu action info.
        /// </summary>
        public string ContextMenuActionInfoPanelLabel
        {
            get
            {
                return contextMenuActionInfoPanelLabel;
            }
            set
            {
                // Both label setters notify on every assignment, even when the text is the same.
                contextMenuActionInfoPanelLabel = value;
                base.OnPropertyChanged("ContextMenuActionInfoPanelLabel");
            }
        }

        #endregion

        #region isCommandActionInfoPanelExpanded

        /// <summary>
        /// Indicates if the comman action info panel expanded.
        /// </summary>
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
                base.OnPropertyChanged("IsCommandActionInfoPanelExpanded");
            }
        }

        #endregion

        #region commandActionInfoPanelLabel

        /// <summary>
        /// Holds command action info.
        /// </summary>
        public string CommandActionInfoPanelLabel
        {
            get
            {
                return commandActionInfoPanelLabel;
            }
            set
            {
                commandActionInfoPanelLabel = value;
                base.OnPropertyChanged("CommandActionInfoPanelLabel");
            }
        }

        #endregion

        #endregion

        #endregion

        #region constructors

        public MainWindowVM()
        {
            // Handlers are attached to the shared configuration manager and to the Current
            // undo/redo managers when the instance is built. Nothing in this class detaches them.
            ConfigurationManager.NetworkAccessStateChanged += ConfigurationManager_NetworkAccessStateChanged;

            UndoRedoContextMenuManager.Current.ActionAdded += UndoRedoContextMenuManager_ActionAdded;
            UndoRedoContextMenuManager.Current.ActionRemoved += UndoRedoContextMenuManager_ActionRemoved;
            UndoRedoContextMenuManager.Current.LastActionCommitted += UndoRedoContextMenuManager_LastActionCommitted;
            UndoRedoContextMenuManager.Current.LastActionDiscarded += UndoRedoContextMenuManager_LastActionDiscarded;

            UndoRedoCommandManager.Current.ActionAdded += UndoRedoCommandManager_ActionAdded;
            UndoRedoCommandManager.Current.ActionRemoved += UndoRedoCommandManager_ActionRemoved;
            UndoRedoCommandManager.Current.LastActionCommitted += UndoRedoCommandManager_LastActionCommitted;
            UndoRedoCommandManager.Current.LastActionDiscarded += UndoRedoCommandManager_LastActionDiscarded;
        }

        #endregion

        #region methods

        #region notifyingMethods

        /// <summary>
        /// Runs the base culture update first, then passes the culture to the selected context
        /// menu, if any.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);
            if (SelectedContextMenu != null)
                SelectedContextMenu.Update(culture);
        }

        #endregion

        #region releaseEventMethods

        #region ContextMenu

        private void SelectedContextMenu_Change(object sender, EventArgs<ContextMenuVM> e)
        {
            // Any change reported by the selected menu marks the document as having unsaved
            // changes.
            HasUnsavedChanges = true;
        }

        #endregion

        #region CommandEditor

        private void SelectedCommand_CommandLoaded(object sender, EventArgs<CommandInfo> e)
        {
            // Loading a command can change its operator count, which SummaryHeightLevel depends
            // on, so bindings are told to re-read it.
            base.OnPropertyChanged("SummaryHeightLevel");
        }

        private void SelectedCommand_Change(object sender, EventArgs<CommandEditorVM> e)
        {
            // Lets the menu refresh the items that show this command, then re-evaluates the
            // summary level, since an edit may add or remove operators.
            if (SelectedContextMenu != null)
                SelectedContextMenu.NotifyCommandChange(e.Value);

            base.OnPropertyChanged("SummaryHeightLevel");

            HasUnsavedChanges = true;
        }

        private void SelectedCommand_StateChange(object sender, EventArgs<CommandEditorVM> e)
        {
            // A state change is forwarded to the menu but, unlike Change, does not set
            // HasUnsavedChanges or refresh the summary level.
            if (SelectedContextMenu != null)
                SelectedContextMenu.NotifyCommandChange(e.Value);
        }

        private void SelectedCommand_Delete(object sender, EventArgs<CommandEditorVM> e)
        {
            // Related menu items are collected before the command is removed from the
            // configuration. Without a selected menu the list is empty and only the configuration
            // is cleaned up.
            IList<ContextMenuItemControlVM> itm = SelectedContextMenu != null ? SelectedContextMenu.GetRelatedMenus(e.Value) : new List<ContextMenuItemControlVM>();

            // Removes every entry with the deleted command's id, not just the first one.
            for (int k = 0; k < ConfigurationManager.Current.User.Commands.Count; k++)
            {
                if (ConfigurationManager.Current.User.Commands[k].Id == e.Value.CommandId)
                {
                    ConfigurationManager.Current.User.Commands.RemoveAt(k);
                    // Steps back after RemoveAt so the element that moved into slot k is checked
                    // too. With ids A, B, B, C and B deleted, k=1 removes B, k goes back to 0,
                    // then k=1 finds the second B; A and C are left.
                    k--;
                }
            }

            foreach (var menuItem in itm)
                menuItem.OnCommandUpdate(new CommandInfo { Id = Guid.Empty });

            HasUnsavedChanges = true;
        }

        #endregion

        #region ContextMenuItem

        private void SelectedContextMenu_ItemChange(object sender, ContextMenuItemChangeEventArgs e)
        {
            // Item changes are ignored when there is no user configuration or no selected menu;
            // the unsaved flag is then left untouched.
            if (ConfigurationManager.Current.User == null || SelectedContextMenu == null)
                return;

            if (e.ItemChangeType == ContextMenuVM.ItemChangeTypes.ItemSelectionChange)
            {
                // FirstOrDefault gives null when no user command has the item's CommandId, and
                // that value is passed to the editor constructor unchanged.
                CommandInfo clinfo = ConfigurationManager.Current.User.Commands.Where(c => c.Id == e.Item.CommandId).FirstOrDefault();

                CommandEditorVM cle = new CommandEditorVM(clinfo);
                // Selection always builds a new editor. Assigning it through the property moves
                // the command handlers off the previous editor.
                SelectedCommand = cle;

                e.Item.IsSelected = true;
                // The selected item takes its width from its root node.
                e.Item.ItemWidth = e.Item.RootNode.ItemWidth;
            }
            else if (e.ItemChangeType == ContextMenuVM.ItemChangeTypes.ItemUpdate)
            {
                if (SelectedCommand != null)
                {
                    // An updated item is bound to the current editor only when it refers to the
                    // command being edited.
                    if (e.Item.CommandId == SelectedCommand.CommandId)
                        SelectedCommand.ContextMenuItem = e.Item;
                }
            }

            // Reached for every change type that passes the guard, including types other than
            // selection and update.
            HasUnsavedChanges = true;
        }

        private void SelectedContextMenu_ItemCommandChange(object sender, EventArgs<CommandInfo> e)
        {
            // Only senders that are menu item view models are handled; any other sender, or a null
            // CommandInfo, returns before anything is changed.
            ContextMenuItemControlVM ctrlm = sender as ContextMenuItemControlVM;

            if (ctrlm == null || e.Value == null)
                return;

            // A command is added to the user configuration only when its id is not Guid.Empty and
            // no command with that id is there yet. This keeps a single entry per id, the
            // condition the delete handler scans for.
            if (e.Value.Id != Guid.Empty && ConfigurationManager.Current.User.Commands.Count(c => c.Id == e.Value.Id) == 0)
                ConfigurationManager.Current.User.Commands.Add(e.Value);

            // The item takes the new id even when it is Guid.Empty, so an empty CommandInfo
            // unlinks the item without touching the command list.
            ctrlm.CommandId = e.Value.Id;
            HasUnsavedChanges = true;

            // When the changed item is the selected one, the open editor reloads the new command
            // and the menu is told about it. This branch uses SelectedCommand and
            // SelectedContextMenu without a null check.
            if (ctrlm.IsSelected)
            {
                SelectedCommand.Load(e.Value);
                SelectedContextMenu.NotifyCommandChange(SelectedCommand);
            }
        }


        #endregion

        #region configurationManager

        private void ConfigurationManager_NetworkAccessStateChanged(object sender, EventArgs<NetworkAccessStates> e)
        {
            // Only the ContentReady state makes the online menu available; every other network
            // state turns it off.
            IsOnlinePageMenuAvailable = e.Value == NetworkAccessStates.ContentReady;
        }

        #endregion

        #region undoRedoManager

        private void UndoRedoContextMenuManager_ActionAdded(object sender, EventArgs<ContextMenuActionBase> e)
        {
            // A newly added context menu action collapses the info panel; it opens again only when
            // an action is committed.
            IsContextMenuActionInfoPanelExpanded = false;
        }

        private void UndoRedoContextMenuManager_ActionRemoved(object sender, EventArgs<ContextMenuActionBase> e)
        {

        }

        private void UndoRedoContextMenuManager_LastActionDiscarded(object sender, EventArgs<ContextMenuActionBase> e)
        {

        }

        private void UndoRedoContextMenuManager_LastActionCommitted(object sender, EventArgs<ContextMenuActionBase> e)
        {
            // Opens the panel and shows the label of the committed action.
            IsContextMenuActionInfoPanelExpanded = true;

            ContextMenuActionInfoPanelLabel = e.Value.Label;
        }

        private void UndoRedoCommandManager_ActionAdded(object sender, EventArgs<CommandActionBase> e)
        {
            // Mirrors the context menu flow for command actions: adding an action collapses the
            // command info panel.
            IsCommandActionInfoPanelExpanded = false;
        }

        private void UndoRedoCommandManager_ActionRemoved(object sender, EventArgs<CommandActionBase> e)
        {

        }

        private void UndoRedoCommandManager_LastActionDiscarded(object sender, EventArgs<CommandActionBase> e)
        {

        }

        private void UndoRedoCommandManager_LastActionCommitted(object sender, EventArgs<CommandActionBase> e)
        {
            // Opens the command info panel and shows the committed action's label.
            IsCommandActionInfoPanelExpanded = true;

            CommandActionInfoPanelLabel = e.Value.Label;
        }

        #endregion

        #endregion

        #endregion

    }
}
