/*
 * Provides the view model behind the editor for a single command. Load copies a CommandInfo into
 * two child view models, one for operators and one for output options, and fills the supported
 * file format groups, with isInitializing set so the children's change events are ignored
 * meanwhile. After loading, edits in either child come back through Operators_Change or
 * OuputOptions_Change. Those handlers write the edit into CurrentCommand and raise Change, which
 * leads to StateChange. CommandState and IsLiveMode are computed lazily from a fresh
 * GetCommandInfo snapshot and cached until OnStateChange clears them. The selected context menu
 * item and a flag together decide which of the empty, home or command panels is shown.
 */
namespace Ixviro.Cooltweak.UI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using Ixviro.Cooltweak.Common;
    using Ixviro.Cooltweak.Common.Features;
    using Ixviro.Cooltweak.Configuration;
    using Ixviro.Cooltweak.UI.Controls;
    using Ixviro.Cooltweak.UI.Controls.Dialogs;
    using Ixviro.Cooltweak.UI.Controls.Operators;
    using Ixviro.Cooltweak.UI.Controls.OutputOptions;
    using Ixviro.Cooltweak.UI.Features;
    using Ixviro.Cooltweak.Web.Requests.V3;
    using Ixviro.Core.Enums;
    using Ixviro.Media;
    using Ixviro.Wpf.ViewModels;
    using Utils = Ixviro.Core.Utils;

    /// <summary>
    /// Implements INotifyPropertyChanged explicitly on top of BaseLocalizedVM, so the forwarding
    /// accessors below route subscribers to the base class's PropertyChanged event.
    /// </summary>
    public class CommandEditorVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Static
        /// <summary>
        /// Groups a command's supported file formats by media type for display. It holds one icon,
        /// one label and a list of default extensions per group.
        /// </summary>
        public class FileFormatGroupsInfo
        {
            #region Properties
            public MediaTypes MediaType { get; set; }

            public string Label { get; set; }

            public Uri IconPath { get; set; }

            public IList<string> Extensions { get; set; }

            /// <summary>
            /// Returns every extension when there are fewer than 6. Otherwise it returns the first
            /// five, uppercased and space-separated, followed by " …" and the count left over. For
            /// example, 8 extensions give "A B C D E …3". A null list gives an empty string.
            /// </summary>
            public string FlattenExtensionsSummary
            {
                get
                {
                    if (Extensions != null)
                    {
                        if (Extensions.Count < 6)
                            return FlattenExtensions;
                        else
                            return String.Join(" ", Extensions.Take(5)).ToUpperInvariant()
                                    + " …" + (Extensions.Count - 5);
                    }
                    else
                        return "";
                }
            }

            /// <summary>
            /// Joins all extensions with spaces and uppercases the result. It returns an empty
            /// string when Extensions is null.
            /// </summary>
            public string FlattenExtensions
            {
                get
                {
                    if (Extensions != null)
                        return String.Join(" ", Extensions).ToUpperInvariant();
                    else
                        return "";
                }
            }

            /// <summary>
            /// Works like FlattenExtensionsSummary but as a list and without uppercasing. With
            /// fewer than 6 entries it returns the Extensions list itself, not a copy. With 7
            /// entries it returns five plus "…2". With a null list it returns null rather than an
            /// empty list.
            /// </summary>
            public IList<string> ExtensionsSummary
            {
                get
                {
                    if (Extensions != null)
                    {
                        if (Extensions.Count < 6)
                            return Extensions;
                        else
                        {
                            var newList = Extensions.Take(5).ToList();
                            newList.Add("…" + (Extensions.Count - 5));

                            return newList;
                        }
                    }
                    return Extensions;
                }
            }
            #endregion

            #region Static methods
            /// <summary>
            /// Builds one group per distinct media type. Each format's default extension is
            /// appended to its group, and duplicates are not removed. A null input gives an empty
            /// list. Undefined and All are skipped, as are formats for which FileFormat.Get returns
            /// null or whose media type is Undefined.
            /// </summary>
            public static IList<FileFormatGroupsInfo> GetGroupsFromFormats(IList<FileFormats> formats)
            {
                if (formats == null)
                    return new List<FileFormatGroupsInfo>();

                var infosDic = new Dictionary<MediaTypes, FileFormatGroupsInfo>();
                foreach (var format in formats)
                {
                    if (format != FileFormats.Undefined && format != FileFormats.All)
                    {
                        FileFormat fr = FileFormat.Get(format);
                        if (fr != null && fr.MediaType != MediaTypes.Undefined)
                        {
                            // The first format of a media type creates its group. Later formats of
                            // the same type only add their extension to that group.
                            if (infosDic.ContainsKey(fr.MediaType))
                                infosDic[fr.MediaType].Extensions.Add(fr.DefaultExtension);
                            else
                            {
                                var info = new FileFormatGroupsInfo()
                                {
                                    MediaType = fr.MediaType,
                                    Extensions = new List<string>() { fr.DefaultExtension },
                                    IconPath = new Uri("Resources/Images/Formats/ETypes-" + fr.MediaType.ToString() + ".png", UriKind.RelativeOrAbsolute),
                                    Label = fr.MediaType.GetString()
                                };

                                infosDic.Add(fr.MediaType, info);
                            }
                        }
                    }
                }

                return infosDic.Values.ToList();
            }
            #endregion

            /// <summary>
            /// Protected, so groups are normally created only through GetGroupsFromFormats.
            /// Extensions starts as an empty list rather than null.
            /// </summary>
            protected FileFormatGroupsInfo()
            {
                Extensions = new List<string>();
            }
        }
        #endregion

        #region Nested classes
        /// <summary>
        /// The numeric values match SelectedTabIndex: 0 is Actions and 1 is OutputOptions.
        /// </summary>
        public enum EditorTabs
        {
            Actions = 0,
            OutputOptions
        }
        /// <summary>
        /// Actions shown in the command's menu. CommandMenuActions never offers None, and
        /// HandleCommandAction does nothing for it.
        /// </summary>
        public enum CommandActions
        {
            None,
            AddOperator,
            Empty,
            Delete
        }
        #endregion

        #region Events
        public event EventHandler<Utils.EventArgs<CommandInfo>> CommandLoaded;
        protected void OnCommandLoaded(CommandInfo command)
        {
            if (CommandLoaded != null)
                CommandLoaded(this, new Utils.EventArgs<CommandInfo>(command));
        }


        public event EventHandler<Utils.EventArgs<CommandEditorVM>> StateChange;
        /// <summary>
        /// Clears both lazy caches, so the next read of CommandState or IsLiveMode rebuilds a
        /// CommandInfo and evaluates it again.
        /// </summary>
        protected void OnStateChange()
        {
            this.commandState = null;
            this.isLiveMode = null;
            // The command menu offers Empty only while there are operators, so it is read again.
            OnPropertyChanged("CommandMenuActions");

            if (StateChange != null)
                StateChange(this, new Utils.EventArgs<CommandEditorVM>(this));
        }


        public event EventHandler<Utils.EventArgs<CommandEditorVM>> Change;
        /// <summary>
        /// Raises Change first and only then calls OnStateChange. As a result, Change handlers run
        /// before the cached state and live-mode values are cleared.
        /// </summary>
        public void OnChange()
        {
            if (Change != null)
                Change(this, new Utils.EventArgs<CommandEditorVM>(this));

            OnStateChange();
        }


        public event EventHandler<Utils.EventArgs<CommandEditorVM>> Delete;
        /// <summary>
        /// Only raises Delete. Removing the editor is left to whoever handles the event.
        /// </summary>
        public void OnDelete()
        {
            if (Delete != null)
                Delete(this, new Utils.EventArgs<CommandEditorVM>(this));
        }

        /// <summary>
        /// Explicit interface accessors that attach handlers to the base class's PropertyChanged,
        /// so interface subscribers receive every notification the base raises.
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

        #region Variables

        /// <summary>
        /// Both child view models are created once and never replaced. Load reloads them in place,
        /// so the constructor's event subscriptions stay valid for the object's lifetime.
        /// </summary>
        protected readonly ObservableCollection<FileFormatGroupsInfo> supportedFileFormats = new ObservableCollection<FileFormatGroupsInfo>();
        private readonly Controls.Operators.MainVM operators = new Controls.Operators.MainVM();
        private readonly Controls.OutputOptions.MainVM outputOptions = new Controls.OutputOptions.MainVM();

        /// <summary>
        /// While true, Operators_Change and OuputOptions_Change ignore events, so Load can fill the
        /// children without triggering write-backs, statistics or Change.
        /// </summary>
        private bool isInitializing = false;

        protected ContextMenuItemControlVM contextMenuItem = null;
        private Guid commandId = Guid.Empty;
        /// <summary>
        /// A null value means not computed yet. CommandState and IsLiveMode fill these on demand,
        /// and OnStateChange resets them.
        /// </summary>
        private GlobalValidator.CommandValidationStates? commandState = null;
        private bool? isLiveMode = null;
        /// <summary>
        /// This is the raw flag. IsEmptyPanelVisible and IsHomePanelVisible also check the context
        /// menu item's depth.
        /// </summary>
        protected bool isEmptyPanelVisible = false;
        protected int selectedTabIndex = 0;
        #endregion

        #region Properties

        #region Tab related
        public Uri CommandTabIconPath { get; protected set; }
        public bool IsCommandTabIconVisible { get; protected set; }
        #endregion

        public ContextMenuItemControlVM ContextMenuItem
        {
            get
            {
                return contextMenuItem;
            }
            // Raises notifications for every property derived from the item, because the bindings
            // on those properties would not refresh otherwise.
            set
            {
                contextMenuItem = value;
                OnPropertyChanged("ContextMenuItem");
                OnPropertyChanged("MenuDescription");
                OnPropertyChanged("MenuName");
                OnPropertyChanged("MenuActions");
                OnPropertyChanged("IsEmptyPanelVisible");
            }
        }

        #region Global properties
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
        #endregion

        [LocalizableProperty]
        public string MenuName
        {
            get
            {
                if (ContextMenuItem == null)
                    return String.Empty;

                return ContextMenuItem.Label;
            }
        }

        [LocalizableProperty]
        public string MenuDescription
        {
            // When a command is loaded (CommandId not empty), the text counts operators. Otherwise
            // it counts the menu item's sub-items. For example, 3 operators give the localized
            // "Contains {0} operators" with 3 filled in.
            get
            {
                if (CommandId != Guid.Empty)
                {
                    var numOperators = Operators.OperatorList.Count;
                    if (numOperators > 1)
                        return String.Format("Contains {0} operators".GetString(), numOperators);
                    else if (numOperators == 1)
                        return "Contains one operator".GetString();
                    else
                        return "Contains no operator".GetString();
                }
                else
                {
                    if (ContextMenuItem == null)
                        return "Contains no sub-menu".GetString();

                    var itemsCount = ContextMenuItem.Items.Count;

                    if (itemsCount > 1)
                        return String.Format("Contains {0} sub-menus".GetString(), itemsCount);
                    else if (itemsCount == 1)
                        return "Contains one sub-menu".GetString();
                    else
                        return "Contains no sub-menu".GetString();
                }
            }
        }

        public IList<ContextMenuItemControlVM.ContextMenuItemActions> MenuActions
        {
            // Returns null, not an empty list, when no item is selected. Otherwise it returns the
            // item's actions with EditLabel, EditPicture and None filtered out.
            get
            {
                if (ContextMenuItem == null)
                    return null;

                var actions = new List<ContextMenuItemControlVM.ContextMenuItemActions>();
                foreach (ContextMenuItemControlVM.ContextMenuItemActions action in ContextMenuItem.MenuActions)
                {
                    if (action != ContextMenuItemControlVM.ContextMenuItemActions.EditLabel &&
                        action != ContextMenuItemControlVM.ContextMenuItemActions.EditPicture &&
                        action != ContextMenuItemControlVM.ContextMenuItemActions.None)
                        actions.Add(action);
                }

                return actions;
            }
        }

        public IList<CommandActions> CommandMenuActions
        {
            get
            {
                // AddOperator and Delete are always present. Empty is placed between them only
                // when at least one operator exists, so with no operators the list is AddOperator,
                // Delete.
                IList<CommandActions> menuActions = new List<CommandActions>();

                menuActions.Add(CommandActions.AddOperator);
                if (Operators.OperatorList.Count > 0)
                    menuActions.Add(CommandActions.Empty);

                menuActions.Add(CommandActions.Delete);

                return menuActions;
            }
        }

        /// <summary>
        /// This is the CommandInfo given to Load. The change handlers write operations and output
        /// options back into it, and it is the baseline for the statistics comparisons.
        /// </summary>
        protected CommandInfo CurrentCommand { get; set; }
        public Guid CommandId
        {
            get
            {
                return commandId;
            }

            set
            {
                commandId = value;
                OnPropertyChanged("CommandId");
            }
        }

        public GlobalValidator.CommandValidationStates CommandState
        {
            // Validates a fresh GetCommandInfo snapshot on first read after a reset, then serves
            // the cached value until OnStateChange clears it.
            get
            {
                if (!commandState.HasValue)
                    commandState = GetCommandState();

                return commandState.Value;
            }
        }

        public Boolean IsLiveMode
        {
            // Cached like CommandState. It is cleared by OnStateChange and also directly in
            // Operators_Change.
            get
            {
                if (!isLiveMode.HasValue)
                    isLiveMode = GetCommandIsLiveMode();

                return isLiveMode.Value;
            }
        }

        public Boolean IsValid
        {
            // Not cached. Both children must be valid, and output options are checked first.
            get
            {
                if (!OutputOptions.IsValid)
                    return false;

                return Operators.IsValid;
            }
        }

        public Boolean IsEmptyPanelVisible
        {
            // Exactly one of the three panel properties is true at any time. Empty needs the flag
            // and an item deeper than 0, home needs the flag and an item at depth 0, and the
            // command panel shows when neither does, including when the flag is set but no item is
            // selected.
            get
            {
                if (this.isEmptyPanelVisible)
                    return this.ContextMenuItem != null &&
                            this.ContextMenuItem.Depth > 0;
                else
                    return false;
            }
            // Raises all three panel properties because each one is derived from this flag.
            protected set
            {
                this.isEmptyPanelVisible = value;
                this.OnPropertyChanged("IsEmptyPanelVisible");
                this.OnPropertyChanged("IsCommandPanelVisible");
                this.OnPropertyChanged("IsHomePanelVisible");
            }
        }

        public Boolean IsCommandPanelVisible
        {
            get
            {
                return !this.IsEmptyPanelVisible &&
                        !this.IsHomePanelVisible;
            }
        }

        public Boolean IsHomePanelVisible
        {
            get
            {
                if (this.isEmptyPanelVisible)
                    return this.ContextMenuItem != null &&
                            this.ContextMenuItem.Depth == 0;
                else
                    return false;
            }
        }

        public EditorTabs SelectedTab
        {
            get
            {
                return (EditorTabs)selectedTabIndex;
            }
            // Skips unchanged values. Other values go through SelectedTabIndex, which raises
            // notifications for both tab properties.
            set
            {
                if (SelectedTab == value)
                    return;
                SelectedTabIndex = (int)value;
            }
        }

        public Int32 SelectedTabIndex
        {
            get
            {
                return selectedTabIndex;
            }
            // Does not check for equality and accepts any int. A value outside the EditorTabs
            // range makes SelectedTab return an unnamed enum value.
            set
            {
                selectedTabIndex = value;
                OnPropertyChanged("SelectedTab");
                OnPropertyChanged("SelectedTabIndex");
            }
        }
        #endregion


        /// <summary>
        /// Subscribes to the children before the first Load. Load itself silences the change
        /// handlers through isInitializing.
        /// </summary>
        public CommandEditorVM(CommandInfo commandInfo)
        {
            Operators.Change += new EventHandler(Operators_Change);
            OutputOptions.Change += new EventHandler(OuputOptions_Change);

            Operators.CommandLoaded += new EventHandler<Ixviro.Core.Utils.EventArgs<CommandInfo>>(Operators_CommandLoaded);

            Load(commandInfo);
        }

        /// <summary>
        /// Resets only the id and the format groups. The operator and output option children are
        /// refreshed by Load instead.
        /// </summary>
        public void Initialize()
        {
            CommandId = Guid.Empty;

            SupportedFileFormats.Clear();
        }


        /// <summary>
        /// Stores the command and records a non-undoable select action before branching, so this
        /// happens even for a null or empty command. Such commands go to LoadEmptyCommand, which
        /// raises no StateChange.
        /// </summary>
        public void Load(CommandInfo commandInfo)
        {
            this.CurrentCommand = commandInfo;

            #region Undo Redo
            var selectAction = new CommandNoUndoAction(CommandActionBase.CommandActions.CommandSelect);
            UndoRedoCommandManager.Current.AddAction(selectAction);
            #endregion

            if (commandInfo == null || commandInfo.Id == Guid.Empty)
            {
                LoadEmptyCommand();

                return;
            }

            // The finally block always clears isInitializing and then calls OnStateChange once, so
            // listeners see a single state change after the whole load, even if a child's Load
            // throws.
            try
            {
                isInitializing = true;
                Initialize();
                // Clearing the flag switches the view to the command panel.
                IsEmptyPanelVisible = false;

                Operators.Load(commandInfo);
                OutputOptions.Load(commandInfo.SingleFileOutputOptions, commandInfo.MultipleFileOutputOptions);

                foreach (var fileFormatGroup in FileFormatGroupsInfo.GetGroupsFromFormats(commandInfo.GetSupportedFormats(null)))
                    SupportedFileFormats.Add(fileFormatGroup);

                SelectedTab = EditorTabs.Actions;
                // CommandId is set last. MenuDescription switches from counting sub-menus to
                // counting operators once it is non-empty.
                CommandId = commandInfo.Id;
            }
            finally
            {
                isInitializing = false;
                OnStateChange();
            }
        }

        /// <summary>
        /// Shows the empty or home panel, chosen by the selected item's depth. It leaves the
        /// children and CurrentCommand as they were.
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
        /// Builds a new CommandInfo from the children's current state rather than from
        /// CurrentCommand. Operations are added in operator list order.
        /// </summary>
        public CommandInfo GetCommandInfo()
        {
            var info = new CommandInfo();

            info.Id = this.CommandId;
            info.MultipleFileOutputOptions = OutputOptions.GetOutputInfo(OutputInfo.OutputTypes.Multiple);
            info.SingleFileOutputOptions = OutputOptions.GetOutputInfo(OutputInfo.OutputTypes.Single);

            var command = info;
            foreach (OperatorBaseVM op in Operators.OperatorList)
                command.Operations.Add(op.GetOperation());

            return command;
        }

        /// <summary>
        /// The tweak picker is only opened and subscribed to here. The picked operations are
        /// inserted later, in AddOperation_TweakSelected.
        /// </summary>
        public void HandleCommandAction(CommandActions action)
        {
            IHostApplication app = null;

            switch (action)
            {
                case CommandActions.AddOperator:
                    app = Application.Current as IHostApplication;
                    // Without a host application nothing happens and no picker is shown.
                    if (app == null)
                        return;

                    TweakPickerBox tweakPicker = app.ShowModalTweakPickerBox(TweakPickerBoxVM.PickContexts.AddTweakToCommand);

                    tweakPicker.TweakSelected += AddOperation_TweakSelected;
                    tweakPicker.Cancel += AddOperation_Cancel;
                    return;

                case CommandActions.Empty:
                    // Clears the operator list directly. It goes through neither the picker nor
                    // the undo actions used when adding.
                    Operators.OperatorList.Clear();
                    return;
                case CommandActions.Delete:
                    OnDelete();
                    return;
            }
        }

        /// <summary>
        /// The validation messages are discarded, and only the overall state is returned.
        /// </summary>
        private GlobalValidator.CommandValidationStates GetCommandState()
        {
            var info = GetCommandInfo();
            IList<GlobalValidator.CommandValidationMessage> messages = new List<GlobalValidator.CommandValidationMessage>();

            return GlobalValidator.GetCommandState(info, out messages);
        }

        private Boolean GetCommandIsLiveMode()
        {
            return GetCommandInfo().IsLive();
        }

        /// <summary>
        /// The base class updates first, then the culture is passed down to both children.
        /// </summary>
        protected override void UpdateInternal(System.Globalization.CultureInfo culture)
        {
            base.UpdateInternal(culture);

            Operators.Update(culture);
            OutputOptions.Update(culture);

            // Refresh properties
            OnPropertyChanged("StateType");
        }

        // Handler of MainVM change
        private void OuputOptions_Change(Object sender, EventArgs args)
        {
            // Events are ignored during Load. Otherwise the edited options are written back and
            // Change is raised, even when no command is loaded.
            if (!isInitializing)
            {
                if (this.CurrentCommand != null)
                {
                    var cmd = GetCommandInfo();

                    #region Statistics
                    // Collect new file moving
                    var multiNewMove = this.CurrentCommand.MultipleFileOutputOptions.NewFileMoveRule;
                    var cmdNewMove = cmd.MultipleFileOutputOptions.NewFileMoveRule;
                    // Reports when exactly one of the old and new rules is null, or when both
                    // exist with different paths. When both are null nothing is sent. For example,
                    // going from no move rule to one with a path is reported.
                    if ((multiNewMove == null || cmdNewMove == null || multiNewMove.DirectoryPath != cmdNewMove.DirectoryPath)
                        && (multiNewMove != null || cmdNewMove != null))
                    {
                        ApplicationStatistics.Update<IStatsOutputOptionsRequestDataV3>(r =>
                            {
                                if (cmd.MultipleFileOutputOptions.NewFileMoveRule != null)
                                {
                                    r.OutputOptions.IsNewWindow = cmd.MultipleFileOutputOptions.NewFileMoveRule.IsNewWindowOpened;
                                    r.OutputOptions.SetOutputMove(cmd.MultipleFileOutputOptions.NewFileMoveRule.DirectoryPath);
                                }
                                else
                                {
                                    r.OutputOptions.IsNewWindow = false;
                                    r.OutputOptions.SetOutputMove(null);
                                }
                            });
                    }

                    // Collect new file renaming
                    var multiNewRename = this.CurrentCommand.MultipleFileOutputOptions.NewFileRenameRule;
                    var cmdNewRename = cmd.MultipleFileOutputOptions.NewFileRenameRule;
                    // Same test as for moving, comparing patterns. A report sends the pattern text
                    // and the names of the patterns extracted from it.
                    if ((multiNewRename == null || cmdNewRename == null || multiNewRename.Pattern != cmdNewRename.Pattern)
                        && (multiNewRename != null || cmdNewRename != null))
                    {
                        ApplicationStatistics.Update<IStatsOutputOptionsRequestDataV3>(r =>
                            {
                                if (cmd.MultipleFileOutputOptions.NewFileRenameRule != null)
                                    r.OutputOptions.SetOutputRenaming(cmd.MultipleFileOutputOptions.NewFileRenameRule.Pattern,
                                        RenameOutputRule.ExtractPatterns(cmd.MultipleFileOutputOptions.NewFileRenameRule.Pattern)
                                            .Select<Cooltweak.Configuration.RenameOutputRule.RenamePatterns, String>(p => p.ToString()).ToList());
                                else
                                    r.OutputOptions.SetOutputRenaming(null, null);
                            });
                    }


                    // Collect original file moving
                    var multiOriginalMove = this.CurrentCommand.MultipleFileOutputOptions.OriginalFileMoveRule;
                    var cmdOriginalMove = cmd.MultipleFileOutputOptions.OriginalFileMoveRule;
                    // Same null-or-different test, applied to the directory of the rule that moves
                    // the original file.
                    if ((multiOriginalMove == null || cmdOriginalMove == null || multiOriginalMove.DirectoryPath != cmdOriginalMove.DirectoryPath)
                        && (multiOriginalMove != null || cmdOriginalMove != null))
                    {
                        ApplicationStatistics.Update<IStatsOutputOptionsRequestDataV3>(r =>
                            {
                                if (cmd.MultipleFileOutputOptions.OriginalFileMoveRule != null)
                                    r.OutputOptions.SetOriginalMove(cmd.MultipleFileOutputOptions.OriginalFileMoveRule.DirectoryPath);
                                else
                                    r.OutputOptions.SetOriginalMove(null);
                            });
                    }
                    // Collect original file renaming
                    var multiOriginalRename = this.CurrentCommand.MultipleFileOutputOptions.OriginalFileRenameRule;
                    var cmdOriginalRename = cmd.MultipleFileOutputOptions.OriginalFileRenameRule;
                    // Same null-or-different test, applied to the pattern of the rule that renames
                    // the original file.
                    if ((multiOriginalRename == null || cmdOriginalRename == null || multiOriginalRename.Pattern != cmdOriginalRename.Pattern)
                        && (multiOriginalRename != null || cmdOriginalRename != null))
                    {
                        ApplicationStatistics.Update<IStatsOutputOptionsRequestDataV3>(r =>
                            {
                                if (cmd.MultipleFileOutputOptions.OriginalFileRenameRule != null)
                                    r.OutputOptions.SetOriginalRenaming(cmd.MultipleFileOutputOptions.OriginalFileRenameRule.Pattern,
                                        RenameOutputRule.ExtractPatterns(cmd.MultipleFileOutputOptions.OriginalFileRenameRule.Pattern)
                                            .Select<Cooltweak.Configuration.RenameOutputRule.RenamePatterns, String>(p => p.ToString()).ToList());
                                else
                                    r.OutputOptions.SetOriginalRenaming(null, null);
                            });
                    }
                    #endregion

                    // The write-back comes after all four comparisons, because CurrentCommand
                    // holds the old values they compare against. Afterwards it becomes the
                    // baseline for the next change.
                    CurrentCommand.SingleFileOutputOptions = cmd.SingleFileOutputOptions;
                    CurrentCommand.MultipleFileOutputOptions = cmd.MultipleFileOutputOptions;
                }

                OnChange();
            }
        }

        // Handler of MainVM change
        private void Operators_Change(Object sender, EventArgs e)
        {
            // Events are ignored during Load. The live-mode cache is cleared and notified here,
            // before OnChange runs.
            if (!isInitializing)
            {
                this.isLiveMode = null;
                OnPropertyChanged("IsValid");
                OnPropertyChanged("IsLiveMode");

                if (CurrentCommand != null)
                {
                    // Operations are rebuilt from the operator list before the format groups,
                    // because GetSupportedFormats reads the updated operations.
                    CurrentCommand.Operations.Clear();

                    foreach (OperatorBaseVM op in Operators.OperatorList)
                        CurrentCommand.Operations.Add(op.GetOperation());

                    SupportedFileFormats.Clear();
                    foreach (var fileFormatGroup in
                                FileFormatGroupsInfo.GetGroupsFromFormats(CurrentCommand.GetSupportedFormats(null)))
                        SupportedFileFormats.Add(fileFormatGroup);
                }

                OnChange();
            }
        }


        /// <summary>
        /// Passes the children's CommandLoaded event on as this view model's own CommandLoaded
        /// event.
        /// </summary>
        void Operators_CommandLoaded(object sender, Utils.EventArgs<CommandInfo> e)
        {
            OnCommandLoaded(e.Value);
        }

        protected void MessagesOutputOptions_CollectionChanged(object sender,
                                NotifyCollectionChangedEventArgs e)
        {
        }

        #region Events implementation
        /// <summary>
        /// Both handlers are removed first, so the picker is released even when the method returns
        /// early because nothing was picked or no command is loaded.
        /// </summary>
        protected void AddOperation_TweakSelected(Object sender, Utils.EventArgs<CommandInfo> e)
        {
            (sender as TweakPickerBox).TweakSelected -= AddOperation_TweakSelected;
            (sender as TweakPickerBox).Cancel -= AddOperation_Cancel;

            if (e.Value == null || CommandId == Guid.Empty)
                return;

            #region Undo Redo
            // Create an atomic action and add it to the log
            var createAction = new CommandRefreshAllAction(CommandActionBase.CommandActions.OperatorAdd, GetCommandInfo());
            // The snapshot is taken before the insert so the action holds the pre-insert state,
            // and the Commit after the insert records the result.
            UndoRedoCommandManager.Current.AddAction(createAction);
            #endregion

            Operators.InsertOperators(e.Value.Operations);

            #region Undo Redo
            // Save the final state
            createAction.Commit();
            #endregion

            #region Statistics
            // Adds the number of inserted operations to the statistics counter. For example, a
            // picked tweak with 3 operations adds 3.
            ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(r => r.MenuEditor.OperationCreateCount = r.MenuEditor.OperationCreateCount + e.Value.Operations.Count);
            #endregion
        }

        /// <summary>
        /// Removes both subscriptions without changing the command.
        /// </summary>
        protected void AddOperation_Cancel(Object sender, EventArgs e)
        {
            (sender as TweakPickerBox).TweakSelected -= AddOperation_TweakSelected;
            (sender as TweakPickerBox).Cancel -= AddOperation_Cancel;
        }
        #endregion
    }
}
