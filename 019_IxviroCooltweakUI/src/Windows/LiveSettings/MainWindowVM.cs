/*
 * View model for a live-settings editor window that takes a command and the files it acts on, and
 * lets the user edit the command's operations and then its output options in two steps. When the
 * workflow ends it builds a fresh command from the editors and hands it out. The constructor
 * subscribes to the operator and output-option child view models, then loads the command. Their
 * Change handlers copy edits back into CurrentCommand, refresh IsStepValid and raise Change, but
 * they are ignored while isInitializing is set during Load. When a move or rename rule of the
 * multiple-file output options changes, the output-option handler also pushes the new value to
 * application statistics.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Data;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Core.Utils;
using Ixviro.Wpf.ViewModels;

#endregion

namespace Ixviro.Cooltweak.UI.Windows.LiveSettings
{
    public class MainWindowVM : EditorWindowBaseVM
    {
        #region Fields

        /// <summary>
        /// Workflow positions. None marks a finished workflow; EndWorkflow sets it, and neither
        /// navigation method moves out of it.
        /// </summary>
        public enum Steps
        {
            None,
            OperatorList,
            OutputOptions
        }

        public event EventHandler<EventArgs<CommandInfo>> CommandLoaded;

        protected void OnCommandLoaded(CommandInfo command)
        {
            if (CommandLoaded != null) CommandLoaded(this, new EventArgs<CommandInfo>(command));
        }

        public event EventHandler Change;

        public void OnChange()
        {
            if (Change != null) Change(this, null);
        }

        public event EventHandler Cancel;

        public void OnCancel()
        {
            if (Cancel != null) Cancel(this, null);
        }

        public event EventHandler<EventArgs<CommandInfo>> Validate;

        public void OnValidate()
        {
            // The payload is a newly built CommandInfo from GetCommandInfo, with its own new Id,
            // not the CurrentCommand instance.
            if (Validate != null) Validate(this, new EventArgs<CommandInfo>(GetCommandInfo()));
        }

        public event EventHandler<EventArgs<UserMessageBoxVM>> DialogRequest;

        protected void OnDialogRequest(UserMessageBoxVM vm)
        {
            if (DialogRequest != null) DialogRequest(this, new EventArgs<UserMessageBoxVM>(vm));
        }


        /// <summary>
        /// True only inside Load and LoadEmptyCommand, and reset in their finally blocks. While it
        /// is set, both child Change handlers return immediately, so repopulating the editors
        /// neither copies data back nor raises Change.
        /// </summary>
        private bool isInitializing;
        protected Common.Data.LocalizedPackageInfo selectedUiCulture;
        private Steps selectedStep;
        private bool isStepValid;
        /// <summary>
        /// Assigned only in the CommandState getter. After the first read, the same state is
        /// returned even if operations or output options change later.
        /// </summary>
        private GlobalValidator.CommandValidationStates? commandState;
        private bool isTweakSavingChecked;
        protected bool isModalDialogVisible;

        #endregion

        #region Parameters

        /// <summary>
        /// Holds the very object passed to Load. The change handlers write operations and output
        /// options into it, so the caller's instance is modified as the user edits.
        /// </summary>
        private CommandInfo CurrentCommand { get; set; }

        public LiveSettingsActionContextInfo ActionContext { get; private set; }

        public IList<Common.Data.LocalizedPackageInfo> UiCultures
        {
            get { return uiCultures; }
            protected set
            {
                uiCultures = value;
                OnPropertyChanged("UiCultures");
            }
        }

        public Common.Data.LocalizedPackageInfo SelectedUiCulture
        {
            get
            {
                return selectedUiCulture;
            }
            set
            {
                // A null selection is ignored, so clearing the binding never overwrites the saved
                // preference.
                if (value == null) return;

                selectedUiCulture = value;

                OnPropertyChanged("SelectedUiCulture");

                var application = Application.Current as ILocalizedApplication;
                var preferenceInfo = ConfigurationManager.Current.User.Preferences;

                // The culture is saved to user preferences before the application is asked to
                // switch. If Application.Current does not implement ILocalizedApplication, the
                // preference is still saved but the UI language is left unchanged.
                preferenceInfo.Culture = selectedUiCulture.Culture;
                ConfigurationManager.Current.SaveUserPreferences(preferenceInfo);

                if (application != null)
                {
                    application.UpdateUiCulture(selectedUiCulture.Culture, false);
                }
            }
        }

        public Steps SelectedStep
        {
            get { return selectedStep; }
            set
            {
                selectedStep = value;
                OnPropertyChanged("SelectedStep");
            }
        }

        public bool IsStepValid
        {
            get { return isStepValid; }
            protected set
            {
                isStepValid = value;
                OnPropertyChanged("IsStepValid");
            }
        }

        public GlobalValidator.CommandValidationStates CommandState
        {
            // On the first read, the ?? assigns the computed state to the nullable cache. The cast
            // only unwraps it.
            get { return (GlobalValidator.CommandValidationStates)(commandState ?? (commandState = GetCommandState())); }
        }

        public ObservableCollection<Controls.Operators.OperatorBaseVM> Operations
        {
            // Returns the operator editor's own OperatorList rather than a copy, so Initialize
            // clearing Operations empties the editor itself.
            get { return Operators == null ? new ObservableCollection<Controls.Operators.OperatorBaseVM>() : Operators.OperatorList; }
        }
        #endregion

        #region Properties

        protected IList<Common.Data.LocalizedPackageInfo> uiCultures = new List<Common.Data.LocalizedPackageInfo>();

        [LocalizableProperty]
        public string CommandLabel
        {
            get
            {
                if (CurrentCommand == null) return string.Empty;
                // When IsLabelLocalized is true, Label is used as a translation key; otherwise it
                // is shown as is.
                return CurrentCommand.IsLabelLocalized ? Translator.TryGetString(CurrentCommand.Label, null) : CurrentCommand.Label;
            }
        }

        [LocalizableProperty]
        public string ActionCountLabel
        {
            get
            {
                // With 1 operation the fixed "ActionCount" text is used. With 3, "ActionsCount" is
                // formatted with 3 as its argument. Zero also takes the plural form.
                return Operations.Count == 1
                           ? Translator.GetString("ActionCount")
                           : string.Format(Translator.GetString("ActionsCount"), Operations.Count);
            }
        }
        [LocalizableProperty]
        public string FileCountLabel
        {
            get
            {
                // Reads ActionContext.Files with no null check, so the window needs a context that
                // has a Files list. The count works as in ActionCountLabel: 1 gives "FileCount",
                // any other count formats "FilesCount".
                return ActionContext.Files.Count == 1
                           ? Translator.GetString("FileCount")
                           : string.Format(Translator.GetString("FilesCount"), ActionContext.Files.Count);
            }
        }

        /// <summary>
        /// Both child editors are created in live mode and are never replaced, so the event
        /// subscriptions made in the constructor stay valid for the view model's lifetime.
        /// </summary>
        private readonly Controls.Operators.MainVM operators = new Controls.Operators.MainVM(){IsLiveMode = true};
        public Controls.Operators.MainVM Operators
        {
            get { return operators; }
        }

        private readonly Controls.OutputOptions.MainVM outputOptions = new Controls.OutputOptions.MainVM() { IsLiveMode = true };
        public Controls.OutputOptions.MainVM OutputOptions
        {
            get { return outputOptions; }
        }

        public bool IsTweakSavingChecked
        {
            get { return isTweakSavingChecked; }
            set
            {
                isTweakSavingChecked = value;
                OnPropertyChanged("IsTweakSavingChecked");
            }
        }

        public bool IsModalDialogVisible
        {
            get { return isModalDialogVisible; }
            set
            {
                isModalDialogVisible = value;
                OnPropertyChanged("IsModalDialogVisible");
            }
        }
        #endregion

        #region Constructors

        public MainWindowVM(CommandInfo commandInfo, LiveSettingsActionContextInfo actionContext)
        {
            uiCultures = LocalizationManager.Current.LocalizedPackages.Values.ToList();
            // Assigning the field rather than SelectedUiCulture skips the setter, which would save
            // preferences and switch the application culture during construction.
            selectedUiCulture = LocalizationManager.Current.GetPackage(ConfigurationManager.Current.User.Preferences.Culture);

            ActionContext = actionContext;

            // The subscriptions are made before Load, so events the editors raise while loading
            // reach these handlers. Change events from that period are discarded by the
            // isInitializing check.
            Operators.CommandLoaded += Operators_CommandLoaded;
            Operators.Change += Operators_Change;
            OutputOptions.Change += OuputOptions_Change;
            Load(commandInfo);

            // Load has already set this step; it is set again after loading completes.
            SelectedStep = Steps.OperatorList;
        }

        #endregion

        #region Functions & Methods

        public void Initialize()
        {
            // Empties the operator editor's list through the Operations property before a command
            // is loaded into it.
            Operations.Clear();
        }

        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);

            Operators.Update(culture);
            OutputOptions.Update(culture);
        }

        /// <summary>
        /// Intentionally left empty; clearing this window does nothing.
        /// </summary>
        public override void Clear()
        {
        }
        public void GotoNextStep()
        {
            // From OperatorList, this moves to OutputOptions. From OutputOptions, EndWorkflow sets
            // the step to None and raises Validate. At None, nothing happens.
            switch (SelectedStep)
            {
                case Steps.OperatorList: SelectedStep = Steps.OutputOptions; break;
                case Steps.OutputOptions: EndWorkflow(); break;
                case Steps.None: return;
                default: return;
            }
        }

        public void GotoPreviousStep()
        {
            switch (SelectedStep)
            {
                // Only OutputOptions can go back. OperatorList is the first step, and None stays
                // finished.
                case Steps.OutputOptions: SelectedStep = Steps.OperatorList; break;
                case Steps.OperatorList: return;
                default: return;
            }
        }


        private void EndWorkflow()
        {
            // The step is set to None before Validate is raised, so handlers see a finished
            // workflow.
            SelectedStep = Steps.None;
            OnValidate();
        }

        public void Load(CommandInfo commandInfo)
        {
            CurrentCommand = commandInfo;
            SelectedStep = Steps.OperatorList;


            // A null command, or one whose Id is Guid.Empty, is treated as new: the editors are
            // only cleared and IsStepValid is left unchanged. With an empty Id, CurrentCommand
            // still refers to the passed object, so later edits are written into it.
            if (commandInfo == null)
            {
                LoadEmptyCommand();
                return;
            }

            if (commandInfo.Id == Guid.Empty)
            {
                LoadEmptyCommand();
                return;
            }

            try
            {
                // The finally block resets isInitializing even if a load throws, so the change
                // handlers start working again. It then sets IsStepValid from the operator editor,
                // matching the OperatorList step that was just selected.
                isInitializing = true;
                Initialize();

                // Every incoming operation is switched to Live mode before the editors load it.
                // This changes the caller's CommandInfo in place.
                foreach (var o in commandInfo.Operations)
                {
                    // Every incoming operation is switched to Live mode before the editors
                    // load it. This changes the caller's CommandInfo in place.
                    o.ParameterMode = OperationParametersDefinitionModes.Live;
                }

                Operators.Load(commandInfo);
                // Both the single-file and the multiple-file output options are loaded into the
                // output editor.
                OutputOptions.Load(commandInfo.SingleFileOutputOptions, commandInfo.MultipleFileOutputOptions);
            }
            finally
            {
                isInitializing = false;
                IsStepValid = Operators.IsValid;
            }
        }

        public void LoadEmptyCommand()
        {
            try
            {
                isInitializing = true;
                Initialize();
            }
            finally
            {
                isInitializing = false;
            }
        }

        public CommandInfo GetCommandInfo()
        {
            // Each call gets a new Guid, so two calls return commands with different Ids even when
            // nothing was edited.
            var commandInfo = new CommandInfo {Id = Guid.NewGuid()};

            commandInfo.MultipleFileOutputOptions = OutputOptions.GetOutputInfo(OutputInfo.OutputTypes.Multiple);
            commandInfo.SingleFileOutputOptions = OutputOptions.GetOutputInfo(OutputInfo.OutputTypes.Single);
            
            // Operations are added in the editor's list order, each rebuilt by its own view model.
            foreach (var operationViewModel in Operations)
            {
                commandInfo.Operations.Add(operationViewModel.GetOperation());
            }
            return commandInfo;
        }

        protected GlobalValidator.CommandValidationStates GetCommandState()
        {
            var command = GetCommandInfo();
            // The validation messages are discarded; only the overall state is returned.
            IList<GlobalValidator.CommandValidationMessage> messages = new List<GlobalValidator.CommandValidationMessage>();
            return GlobalValidator.GetCommandState(command, out messages);
        }

        #endregion

        #region Events

        private void OuputOptions_Change(object sender, System.EventArgs args)
        {
            // The whole handler is skipped while a command is loading.
            if (!isInitializing)
            {
                if (CurrentCommand != null)
                {
                    var cmd = GetCommandInfo();
                    // previous holds the options stored at the end of the last handled change (or
                    // at load), and current the values just read from the editor.
                    var previous = CurrentCommand.MultipleFileOutputOptions;
                    var current = cmd.MultipleFileOutputOptions;

                    // A statistics update runs when at least one of the two rules exists, unless
                    // both exist with the same DirectoryPath. For example, null then a path is
                    // reported, a path then null is reported, the same path twice is skipped, and
                    // null twice is skipped. Only DirectoryPath is compared, so changing
                    // IsNewWindowOpened alone does not trigger a report.
                    if (!(previous.NewFileMoveRule != null && current.NewFileMoveRule != null &&
                          previous.NewFileMoveRule.DirectoryPath == current.NewFileMoveRule.DirectoryPath) &&
                        (previous.NewFileMoveRule != null || current.NewFileMoveRule != null))
                    {
                        // If the new rule is present, its window flag and directory are recorded.
                        // If it was removed, the flag is set to false and the move is cleared with
                        // null.
                        ApplicationStatistics.Update<IStatsOutputOptionsRequestDataV3>(report =>
                            {
                                if (cmd.MultipleFileOutputOptions.NewFileMoveRule != null)
                                {
                                    report.OutputOptions.IsNewWindow =
                                        cmd.MultipleFileOutputOptions.NewFileMoveRule.IsNewWindowOpened;
                                    report.OutputOptions.SetOutputMove(
                                        cmd.MultipleFileOutputOptions.NewFileMoveRule.DirectoryPath);
                                }
                                else
                                {
                                    report.OutputOptions.IsNewWindow = false;
                                    report.OutputOptions.SetOutputMove(null);
                                }
                            });
                    }

                    // Same rule as for the move, compared on Pattern. The report gets the pattern
                    // plus the string form of each piece extracted from it by
                    // RenameOutputRule.ExtractPatterns.
                    if (!(previous.NewFileRenameRule != null && current.NewFileRenameRule != null &&
                          previous.NewFileRenameRule.Pattern == current.NewFileRenameRule.Pattern) &&
                        (previous.NewFileRenameRule != null || current.NewFileRenameRule != null))
                    {
                        ApplicationStatistics.Update<IStatsOutputOptionsRequestDataV3>(report =>
                            {
                                if (cmd.MultipleFileOutputOptions.NewFileRenameRule != null)
                                {
                                    report.OutputOptions.SetOutputRenaming(
                                        cmd.MultipleFileOutputOptions.NewFileRenameRule.Pattern,
                                        RenameOutputRule.ExtractPatterns(
                                            cmd.MultipleFileOutputOptions.NewFileRenameRule.Pattern).Select(
                                                p => p.ToString()).ToList());
                                }
                                else
                                {
                                    report.OutputOptions.SetOutputRenaming(null, null);
                                }
                            });
                    }

                    // Same comparison for moving the original file, on DirectoryPath. Only the
                    // directory is reported.
                    if (!(previous.OriginalFileMoveRule != null && current.OriginalFileMoveRule != null &&
                          previous.OriginalFileMoveRule.DirectoryPath == current.OriginalFileMoveRule.DirectoryPath) &&
                        (previous.OriginalFileMoveRule != null || current.OriginalFileMoveRule != null))
                    {
                        ApplicationStatistics.Update<IStatsOutputOptionsRequestDataV3>(report =>
                            {
                                if (cmd.MultipleFileOutputOptions.OriginalFileMoveRule != null)
                                {
                                    report.OutputOptions.SetOriginalMove(
                                        cmd.MultipleFileOutputOptions.OriginalFileMoveRule.DirectoryPath);
                                }
                                else
                                {
                                    report.OutputOptions.SetOriginalMove(null);
                                }
                            });
                    }

                    // Same comparison for renaming the original file, on Pattern. The report gets
                    // the pattern and its extracted pieces.
                    if (!(previous.OriginalFileRenameRule != null && current.OriginalFileRenameRule != null &&
                          previous.OriginalFileRenameRule.Pattern == current.OriginalFileRenameRule.Pattern) &&
                        (previous.OriginalFileRenameRule != null || current.OriginalFileRenameRule != null))
                    {
                        ApplicationStatistics.Update<IStatsOutputOptionsRequestDataV3>(report =>
                            {
                                if (cmd.MultipleFileOutputOptions.OriginalFileRenameRule != null)
                                {
                                    report.OutputOptions.SetOriginalRenaming(
                                        cmd.MultipleFileOutputOptions.OriginalFileRenameRule.Pattern,
                                        RenameOutputRule.ExtractPatterns(
                                            cmd.MultipleFileOutputOptions.OriginalFileRenameRule.Pattern).Select(
                                                p => p.ToString()).ToList());
                                }
                                else
                                {
                                    report.OutputOptions.SetOriginalRenaming(null, null);
                                }
                            });
                    }

                    // The options are stored only after the comparisons, so the next change is
                    // compared against the values reported now.
                    CurrentCommand.MultipleFileOutputOptions = cmd.MultipleFileOutputOptions;
                    CurrentCommand.SingleFileOutputOptions = cmd.SingleFileOutputOptions;
                }

                // Validity here reflects the output-options step, while Operators_Change sets it
                // from the operator list.
                IsStepValid = OutputOptions.IsValid;
                OnChange();
            }
        }


        private void Operators_Change(object sender, System.EventArgs e)
        {
            if (!isInitializing)
            {
                // Bindings are told the operation list and its count label changed, since the
                // editor changed the collection itself.
                OnPropertyChanged("Operations");
                OnPropertyChanged("ActionCountLabel");

                if (CurrentCommand != null)
                {
                    // CurrentCommand's operations are replaced as a whole with a rebuilt copy of
                    // every editor entry, in the editor's order.
                    CurrentCommand.Operations.Clear();

                    foreach (var operationViewModel in Operations)
                    {
                        CurrentCommand.Operations.Add(operationViewModel.GetOperation());
                    }
                }

                // After the command is updated, validity is refreshed and listeners are notified.
                IsStepValid = Operators.IsValid;

                OnChange();
            }
        }

        private void Operators_CommandLoaded(object sender, EventArgs<CommandInfo> e)
        {
            // Re-raises the operator editor's CommandLoaded event with this view model as the
            // sender and the same command.
            OnCommandLoaded(e.Value);
        }
        #endregion
    }
}
