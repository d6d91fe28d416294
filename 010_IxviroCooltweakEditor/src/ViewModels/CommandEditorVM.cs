/*
 * Backs the editor panel for one menu entry by loading a CommandInfo into an operators view model
 * and an output-options view model, grouping its supported file formats, and choosing between the
 * empty, home and command panels. Edits raised by either child model come back through handlers
 * that copy them into CurrentCommand, refresh the derived lists and raise Change, then
 * StateChange. StateChange also clears the cached validation state and live flag, so they are
 * recomputed on next read. The isInitializing flag silences those handlers while Load or
 * LoadEmptyCommand rebuilds the children. Adding operators opens a modal picker and records an
 * undo action around the insertion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Windows;
using Ixviro.Cooltweak.Editor.Controls.Operators;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.OutputOptions;
using Ixviro.Media;
using Ixviro.Core.Enums;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Editor.Controls.Dialogs;
using Ixviro.Cooltweak.Editor.Controls;

namespace Ixviro.Cooltweak.Editor.ViewModels
{
    using Ixviro.Cooltweak.Editor.Controls;
    using Ixviro.Core.Enums;
    using Ixviro.Wpf.ViewModels;
    using global::Ixviro.Cooltweak.Localization;


    public class CommandEditorVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        /// <summary>
        /// Readonly, so it is cleared and refilled in place; bindings keep the same collection
        /// instance across loads.
        /// </summary>
        protected readonly ObservableCollection<FileFormatGroupsInfo> supportedFileFormats = new ObservableCollection<FileFormatGroupsInfo>();
        private readonly Controls.Operators.MainVM operators = new Controls.Operators.MainVM();
        private readonly global::Ixviro.Cooltweak.Editor.Controls.OutputOptions.MainVM outputOptions = new global::Ixviro.Cooltweak.Editor.Controls.OutputOptions.MainVM();

        /// <summary>
        /// True only inside Load and LoadEmptyCommand; OuputOptions_Change and Operators_Change
        /// return at once while it is set, so changes raised by the children during loading are not
        /// copied into CurrentCommand and do not raise Change.
        /// </summary>
        private bool isInitializing = false;
        protected ContextMenuItemControlVM contextMenuItem;

        /// <summary>
        /// Gets or sets the context menu item.
        /// </summary>
        /// <value>
        /// The context menu item.
        /// </value>
        public ContextMenuItemControlVM ContextMenuItem
        {
            get
            {
                return contextMenuItem;
            }
            set
            {
                contextMenuItem = value;
                // MenuName, MenuDescription and MenuActions all read from the item, so each is
                // re-raised when the item is replaced.
                OnPropertyChanged("ContextMenuItem");
                OnPropertyChanged("MenuName");
                OnPropertyChanged("MenuDescription");
                OnPropertyChanged("MenuActions");
            }
        }

        [LocalizableProperty]
        public string MenuName
        {
            get
            {
                if (ContextMenuItem == null) return string.Empty;
                return ContextMenuItem.Label;
            }
        }

        [LocalizableProperty]
        public string MenuDescription
        {
            get
            {
                // An empty id marks a folder entry, described by its child count; otherwise the
                // text counts operators. For example, a folder with 3 children uses the
                // several-children format string with 3 as its argument.
                if (CommandId == Guid.Empty)
                {
                    if (ContextMenuItem == null || ContextMenuItem.Items.Count == 0)
                    {
                        return Translator.GetString("TweakEditor_FolderMenuNoChild_Label");
                    }
                    else if (ContextMenuItem.Items.Count == 1)
                    {
                        return Translator.GetString("TweakEditor_FolderMenuOneChild_Label");
                    }
                    else
                    {
                        return string.Format(Translator.GetString("TweakEditor_FolderMenuSeveralChildren_Label"), ContextMenuItem.Items.Count);
                    }
                }
                else
                {
                    var operators = Operators.OperatorList.Count;
                    if (operators == 0)
                    {
                        return Translator.GetString("TweakEditor_MenuCommandNoOp_Title");
                    }
                    else if (operators == 1)
                    {
                        return Translator.GetString("TweakEditor_MenuCommandOneOp_Title");
                    }
                    else
                    {
                        return string.Format(Translator.GetString("TweakEditor_MenuCommandSeveralOps_Title"), operators);
                    }
                }

            }
        }

        public IList<ContextMenuItemControlVM.ContextMenuItemActions> MenuActions
        {
            get
            {
                // Returns null rather than an empty list when no item is set; otherwise it keeps
                // the item's actions in order, minus EditLabel, EditPicture and AddTweak.
                if (ContextMenuItem == null) return null;
                IList<ContextMenuItemControlVM.ContextMenuItemActions> list = new List<ContextMenuItemControlVM.ContextMenuItemActions>();
                foreach (var action in ContextMenuItem.MenuActions)
                    if (action != ContextMenuItemControlVM.ContextMenuItemActions.EditLabel &&
                        action != ContextMenuItemControlVM.ContextMenuItemActions.EditPicture &&
                        action != ContextMenuItemControlVM.ContextMenuItemActions.AddTweak)
                        list.Add(action);
                return list;
            }
        }

        public enum CommandActions
        {
            None,
            AddOperator,
            Empty,
            Delete
        }

        public IList<CommandActions> CommandMenuActions
        {
            get
            {
                // AddOperator and Delete are always offered; Empty is inserted between them only
                // when at least one operator exists, so zero operators gives [AddOperator,
                // Delete].
                IList<CommandActions> list = new List<CommandActions>();
                list.Add(CommandActions.AddOperator);
                if (Operators.OperatorList.Count > 0)
                    list.Add(CommandActions.Empty);
                list.Add(CommandActions.Delete);
                return list;
            }
        }

        /// <summary>
        /// The CommandInfo passed to Load; the change handlers mutate this object in place rather
        /// than replacing it.
        /// </summary>
        protected CommandInfo CurrentCommand { get; set; }

        protected Guid commandId;
        public Guid CommandId
        {
            get
            {
                return commandId;
            }
            set
            {
                commandId = value;
                // MenuDescription is re-raised because the id decides between its folder branch
                // and its command branch.
                OnPropertyChanged("MenuDescription");
            }
        }

        public event EventHandler<global::Ixviro.Core.Utils.EventArgs<CommandInfo>> CommandLoaded;
        protected void OnCommandLoaded(CommandInfo command)
        {
            if (CommandLoaded != null)
                CommandLoaded(this, new global::Ixviro.Core.Utils.EventArgs<CommandInfo>(command));
        }

        public event EventHandler<global::Ixviro.Core.Utils.EventArgs<CommandEditorVM>> StateChange;
        protected void OnStateChange()
        {
            // Caches are cleared before listeners run, so a handler that reads CommandState or
            // IsLiveMode gets a freshly computed value.
            commandState = null;
            isLiveMode = null;
            if (StateChange != null)
                StateChange(this, new global::Ixviro.Core.Utils.EventArgs<CommandEditorVM>(this));
        }
        public event EventHandler<global::Ixviro.Core.Utils.EventArgs<CommandEditorVM>> Change;
        public void OnChange()
        {
            if (Change != null)
                Change(this, new global::Ixviro.Core.Utils.EventArgs<CommandEditorVM>(this));
            OnStateChange();
        }

        public event EventHandler<global::Ixviro.Core.Utils.EventArgs<CommandEditorVM>> Delete;
        public void OnDelete()
        {
            if (Delete != null)
                Delete(this, new global::Ixviro.Core.Utils.EventArgs<CommandEditorVM>(this));
        }

        /// <summary>
        /// Null means not yet computed; the getter fills it from a fresh GetCommandInfo snapshot
        /// and it stays until OnStateChange clears it.
        /// </summary>
        protected CommandInfo.ValidationStates? commandState = null;
        public CommandInfo.ValidationStates CommandState
        {
            get
            {
                if (commandState == null)
                    commandState = GetCommandState();
                return commandState.Value;
            }
        }

        protected bool? isLiveMode = null;
        public bool IsLiveMode
        {
            get
            {
                if (isLiveMode == null)
                    isLiveMode = GetCommandIsLiveMode();
                return isLiveMode.Value;
            }
        }

        public Uri CommandTabIconPath { get; protected set; }

        public bool IsCommandTabIconVisible { get; protected set; }

        protected bool isEmptyPanelVisible = false;
        public bool IsEmptyPanelVisible
        {
            get
            {
                // The empty and home panels share the same flag and are told apart by depth. With
                // the flag set, depth 0 shows the home panel and depth 2 shows the empty panel;
                // with the flag cleared, only the command panel is shown.
                return isEmptyPanelVisible && ContextMenuItem != null && ContextMenuItem.Depth > 0;
            }
            protected set
            {
                isEmptyPanelVisible = value;
                OnPropertyChanged("IsEmptyPanelVisible");
                OnPropertyChanged("IsCommandPanelVisible");
                OnPropertyChanged("IsHomePanelVisible");
            }
        }

        public bool IsCommandPanelVisible
        {
            get
            {
                return !IsEmptyPanelVisible && !IsHomePanelVisible;
            }
        }

        public bool IsHomePanelVisible
        {
            get
            {
                return isEmptyPanelVisible && ContextMenuItem != null && ContextMenuItem.Depth == 0;
            }
        }

        public enum EditorTabs
        {
            Actions,
            OutputOptions
        }

        protected int selectedTabIndex = 0;
        public EditorTabs SelectedTab
        {
            get
            {
                return (EditorTabs)selectedTabIndex;
            }
            set
            {
                // Returns early when the tab is unchanged, so no notifications are raised for a
                // repeated assignment.
                if (SelectedTab == value)
                    return;
                SelectedTabIndex = (int)value;
            }
        }

        public int SelectedTabIndex
        {
            get
            {
                return selectedTabIndex;
            }
            set
            {
                selectedTabIndex = value;
                OnPropertyChanged("SelectedTabIndex");
                OnPropertyChanged("SelectedTab");
            }
        }

        public bool IsValid
        {
            get
            {
                return OutputOptions.IsValid && Operators.IsValid;
            }
        }

        public class FileFormatGroupsInfo
        {
            public MediaTypes MediaType { get; set; }
            public string Label { get; set; }
            public Uri IconPath { get; set; }
            public IList<string> Extensions { get; set; }

            /// <summary>
            /// Joins with ", " and upper-cases, so extensions jpg and png give "JPG, PNG"; a null
            /// list gives an empty string.
            /// </summary>
            public string FlattenExtensions
            {
                get
                {
                    return Extensions != null ? String.Join(", ", Extensions).ToUpperInvariant() : "";
                }
            }

            /// <summary>
            /// Builds one group per media type: the first format of a type creates the group with
            /// its default extension, an icon URI built from the media type name and a translated
            /// label, and later formats of that type append their extension. A null list gives an
            /// empty list, and a format listed twice adds its extension twice.
            /// </summary>
            public static IList<FileFormatGroupsInfo> GetGroupsFromFormats(IList<FileFormats> formats)
            {
                if (formats == null) return new List<FileFormatGroupsInfo>();

                IDictionary<MediaTypes, FileFormatGroupsInfo> dic = new Dictionary<MediaTypes, FileFormatGroupsInfo>();
                foreach (var format in formats)
                {
                    var info = FileFormat.Get(format);
                    if (!dic.ContainsKey(info.MediaType))
                    {
                        var groupInfo = new FileFormatGroupsInfo()
                        {
                            MediaType = info.MediaType,
                            Extensions = new List<string>() { info.DefaultExtension },
                            IconPath = new Uri(string.Format("/Ixviro.Cooltweak.Editor;component/Resources/images/mediaTypes/{0}.png", info.MediaType), UriKind.RelativeOrAbsolute),
                            Label = Translator.GetString(info.MediaType)
                        };
                        dic.Add(info.MediaType, groupInfo);
                    }
                    else
                    {
                        dic[info.MediaType].Extensions.Add(info.DefaultExtension);
                    }
                }

                return dic.Values.ToList();
            }

            /// <summary>
            /// Protected, so instances outside derived types come only from GetGroupsFromFormats.
            /// </summary>
            protected FileFormatGroupsInfo()
            {
                Extensions = new List<string>();
            }
        }

        public ObservableCollection<FileFormatGroupsInfo> SupportedFileFormats
        {
            get
            {
                return supportedFileFormats;
            }
        }

        public Controls.Operators.MainVM Operators
        {
            get
            {
                return operators;
            }
        }

        public Controls.OutputOptions.MainVM OutputOptions
        {
            get
            {
                return outputOptions;
            }
        }

        public CommandEditorVM(CommandInfo commandInfo)
        {
            // Handlers are attached before Load, and isInitializing keeps them from acting while
            // that first load runs.
            Operators.Change += Operators_Change;
            Operators.CommandLoaded += Operators_CommandLoaded;

            OutputOptions.Change += OuputOptions_Change;

            Load(commandInfo);
        }

        /// <summary>
        /// Called by both load paths while isInitializing is set, so clearing the formats triggers
        /// no handler work here.
        /// </summary>
        public void Initialize()
        {
            this.CommandId = Guid.Empty;
            this.SupportedFileFormats.Clear();
        }

        public void Load(CommandInfo commandInfo)
        {
            CurrentCommand = commandInfo;
            // Recorded on every Load, including the empty-command branch, before any state
            // changes.
            var action = new CommandNoUndoAction(CommandActionBase.CommandActions.CommandSelect);
            UndoRedoCommandManager.Current.AddAction(action);

            if (commandInfo == null || commandInfo.Id == Guid.Empty)
            {
                // empty panel
                LoadEmptyCommand();
            }
            else
            {
                try
                {
                    isInitializing = true;
                    Initialize();
                    IsEmptyPanelVisible = false;

                    // Operators are loaded before the formats are read, and CommandId is set last,
                    // so the MenuDescription it raises counts the new operators.
                    Operators.Load(commandInfo);

                    OutputOptions.Load(commandInfo.SingleFileOutputOptions, commandInfo.MultipleFileOutputOptions);

                    // Groups come straight from the incoming command, matching what
                    // Operators_Change later rebuilds from CurrentCommand.
                    var groups = FileFormatGroupsInfo.GetGroupsFromFormats(commandInfo.GetSupportedFormats(null));
                    foreach (var groupInfo in groups)
                    {
                        SupportedFileFormats.Add(groupInfo);
                    }

                    SelectedTab = EditorTabs.Actions;

                    CommandId = commandInfo.Id;
                }
                finally
                {
                    // Runs even if a load step throws, so the handlers are re-enabled and
                    // StateChange clears the caches and notifies listeners either way.
                    isInitializing = false;
                    OnStateChange();
                }
            }
        }

        /// <summary>
        /// Shows the empty or home panel; unlike the non-empty branch of Load it raises no
        /// StateChange.
        /// </summary>
        public void LoadEmptyCommand()
        {
            try
            {
                isInitializing = true;
                Initialize();
                CommandId = Guid.Empty;
                IsEmptyPanelVisible = true;
            }
            finally
            {
                isInitializing = false;
            }
        }

        /// <summary>
        /// Builds a new CommandInfo from the children's current state rather than returning
        /// CurrentCommand; operations follow the order of OperatorList. CommandState, IsLiveMode,
        /// the change handlers and the undo action all use this snapshot.
        /// </summary>
        public CommandInfo GetCommandInfo()
        {
            CommandInfo command = new CommandInfo()
            {
                Id = CommandId,
                MultipleFileOutputOptions = OutputOptions.GetOutputInfo(OutputInfo.OutputTypes.ZipArchive),
                SingleFileOutputOptions = OutputOptions.GetOutputInfo(OutputInfo.OutputTypes.SingleFile)
            };

            foreach (var op in Operators.OperatorList)
                command.Operations.Add(op.GetOperation());

            return command;
        }

        public void HandleCommandAction(CommandActions action)
        {
            switch (action)
            {
                case CommandActions.AddOperator:
                    // The picker opens only when the running application implements
                    // IHostApplication; the handlers attached here are detached again in both
                    // AddOperation_TweakSelected and AddOperation_Cancel.
                    var iHostApp = Application.Current as IHostApplication;
                    if (iHostApp != null)
                    {
                        TweakPickerBox tpb = iHostApp.ShowModalTweakPickerBox(TweakPickerBoxVM.PickContexts.AddTweakToCommand);
                        tpb.TweakSelected += AddOperation_TweakSelected;
                        tpb.Cancel += AddOperation_Cancel;
                    }
                    break;
                case CommandActions.Empty:
                    Operators.OperatorList.Clear();
                    break;
                case CommandActions.Delete:
                    // Delete only raises the event; removing the command is left to its
                    // subscribers.
                    OnDelete();
                    break;
            }
        }

        private CommandInfo.ValidationStates GetCommandState()
        {
            var command = GetCommandInfo();
            IList<CommandInfo.ValidationMessage> messages = new List<CommandInfo.ValidationMessage>();
            // The messages produced by validation are discarded; only the resulting state is
            // cached.
            return CommandInfo.GetValidationState(command, out messages);
        }

        private bool GetCommandIsLiveMode()
        {
            var command = GetCommandInfo();
            return command.IsLive();
        }

        protected override void UpdateInternal(CultureInfo culture)
        {
            // Pushes the new culture to both child models and re-raises MenuActions so bound
            // action labels are refreshed.
            base.UpdateInternal(culture);
            Operators.Update(culture);
            OutputOptions.Update(culture);
            OnPropertyChanged("MenuActions");
        }



        void OuputOptions_Change(object sender, EventArgs args)
        {
            if (isInitializing) return;
            if (CurrentCommand != null)
            {
                // Compares the multiple-file options stored in CurrentCommand with a fresh
                // snapshot and expects both to be non-null. For each rule, a statistic is set when
                // the two rules differ in path or pattern, or when exactly one is null. Both null
                // leaves it unset: the outer test passes but the inner one fails. If the old rule
                // is null and the new one is not, both tests pass.
                var command = GetCommandInfo();

                // usage indicators
                if (CurrentCommand.MultipleFileOutputOptions.NewFileMoveRule == null || command.MultipleFileOutputOptions.NewFileMoveRule == null ||
                    CurrentCommand.MultipleFileOutputOptions.NewFileMoveRule.DirectoryPath != command.MultipleFileOutputOptions.NewFileMoveRule.DirectoryPath)
                {
                    if (CurrentCommand.MultipleFileOutputOptions.NewFileMoveRule != null || command.MultipleFileOutputOptions.NewFileMoveRule != null)
                        ApplicationStatistics.Editor.OutputNewPathIsChanged = true; // is changed statistic
                }
                if (CurrentCommand.MultipleFileOutputOptions.NewFileRenameRule == null || command.MultipleFileOutputOptions.NewFileRenameRule == null ||
                    CurrentCommand.MultipleFileOutputOptions.NewFileRenameRule.Pattern != command.MultipleFileOutputOptions.NewFileRenameRule.Pattern)
                {
                    if (CurrentCommand.MultipleFileOutputOptions.NewFileRenameRule != null || command.MultipleFileOutputOptions.NewFileRenameRule != null)
                        ApplicationStatistics.Editor.OutputNewNameIsChanged = true; // is changed statistic
                }
                if (CurrentCommand.MultipleFileOutputOptions.OriginalFileMoveRule == null || command.MultipleFileOutputOptions.OriginalFileMoveRule == null ||
                    CurrentCommand.MultipleFileOutputOptions.OriginalFileMoveRule.DirectoryPath != command.MultipleFileOutputOptions.OriginalFileMoveRule.DirectoryPath)
                {
                    if (CurrentCommand.MultipleFileOutputOptions.OriginalFileMoveRule != null || command.MultipleFileOutputOptions.OriginalFileMoveRule != null)
                        ApplicationStatistics.Editor.OutputIniPathIsChanged = true; // is changed statistic
                }
                if (CurrentCommand.MultipleFileOutputOptions.OriginalFileRenameRule == null || command.MultipleFileOutputOptions.OriginalFileRenameRule == null ||
                    CurrentCommand.MultipleFileOutputOptions.OriginalFileRenameRule.Pattern != command.MultipleFileOutputOptions.OriginalFileRenameRule.Pattern)
                {
                    if (CurrentCommand.MultipleFileOutputOptions.OriginalFileRenameRule != null || command.MultipleFileOutputOptions.OriginalFileRenameRule != null)
                        ApplicationStatistics.Editor.OutputIniNameIsChanged = true; // is changed statistic
                }

                // we apply changes to command before raising event
                CurrentCommand.MultipleFileOutputOptions = command.MultipleFileOutputOptions;
                // Both option sets are copied into CurrentCommand before OnChange, so Change
                // listeners see the updated command.
                CurrentCommand.SingleFileOutputOptions = command.SingleFileOutputOptions;
            }
            OnChange();
        }

        void Operators_Change(object sender, EventArgs e)
        {
            if (isInitializing) return;
            // Operator edits can change whether Empty is offered and the operator count in the
            // description, so both are re-raised first.
            OnPropertyChanged("CommandMenuActions");
            OnPropertyChanged("MenuDescription");

            if (CurrentCommand != null)
            {
                // we clear operation list
                CurrentCommand.Operations.Clear();
                // we populate the command with all the current operations
                foreach (var op in Operators.OperatorList)
                    CurrentCommand.Operations.Add(op.GetOperation());

                // we update the supported file formats
                SupportedFileFormats.Clear();
                // The formats are regrouped from the command after its operations are rebuilt, so
                // the list reflects the current operators.
                var versatilityConcernedParts = CurrentCommand.GetSupportedFormats(null);
                var groupes = FileFormatGroupsInfo.GetGroupsFromFormats(versatilityConcernedParts);
                foreach (var groupInfo in groupes)
                {
                    SupportedFileFormats.Add(groupInfo);
                }
            }

            OnChange();
        }

        void Operators_CommandLoaded(object sender, global::Ixviro.Core.Utils.EventArgs<CommandInfo> e)
        {
            // Forwards the child's event so subscribers only need to listen to this view model.
            OnCommandLoaded(e.Value);
        }

        protected void MessagesOutputOptions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

        }

        protected void AddOperation_TweakSelected(object sender, global::Ixviro.Core.Utils.EventArgs<CommandInfo> e)
        {
            var tpb = sender as TweakPickerBox;
            // Both handlers are removed first, whatever the outcome, so each picker is handled
            // once.
            tpb.TweakSelected -= AddOperation_TweakSelected;
            tpb.Cancel -= AddOperation_Cancel;

            // Operators are inserted only when the picker returned a command and a real command is
            // being edited.
            if (e.Value != null && CommandId != Guid.Empty)
            {
                // The undo action captures the command as it was before insertion; Commit runs
                // after InsertOperators, and the statistic grows by the number of inserted
                // operations.
                var action = new CommandRefreshAllAction(CommandActionBase.CommandActions.OperatorAdd, GetCommandInfo());
                UndoRedoCommandManager.Current.AddAction(action);

                Operators.InsertOperators(e.Value.Operations);
                action.Commit();
                ApplicationStatistics.Editor.OperationCreatedCount += (uint)e.Value.Operations.Count;
            }
        }

        protected void AddOperation_Cancel(object sender, EventArgs e)
        {
            var tpb = sender as TweakPickerBox;
            tpb.TweakSelected -= AddOperation_TweakSelected;
            tpb.Cancel -= AddOperation_Cancel;
        }
    }
}
