/*
 * Backs an editor for one script-command operation: it holds the editable fields, converts them to
 * and from a ScriptCommandOperationInfo, and marks individual fields invalid. Load copies an
 * operation into the properties while IsLoading is set, and ToGetScriptCommandInfo copies them
 * back. Most setters raise property notifications, then OnValidationRequired and OnChange. Both of
 * those do nothing until Initialize has finished and while Load is running, so a load produces a
 * single validation and change at its end. ValidateData builds a fresh operation through
 * ToGetScriptCommandInfo and turns its error codes into the per-field validity flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Ixviro.Core;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using static Ixviro.Wpf.Controls.HighlightTextBox;
using Ixviro.Wpf.ViewModels;
using JetBrains.Annotations;

namespace Ixviro.Cooltweak.UI.ViewModels
{
    /// <summary>
    /// View model whose public properties mirror the fields of a ScriptCommandOperationInfo and
    /// drive the visibility, labels and validity markers of the editor controls.
    /// </summary>
    public class ScriptCommandCommonVM : BaseLocalizedVM, INotifyPropertyChanged
    {

        /// <summary>
        /// Raised with null event args after a user-visible edit, but only once the view model is
        /// initialized and not loading.
        /// </summary>
        public event EventHandler Change;

        protected virtual void OnChange()
        {
            // The IsInitialized and IsLoading guard stops Initialize and the many setter calls
            // inside Load from each raising a change.
            if (Change != null && IsInitialized && !IsLoading)
            {
                Change(this, null);
            }
        }

        /// <summary>
        /// Raised after ValidateData has refreshed the field validity flags, so handlers read
        /// current values.
        /// </summary>
        public event EventHandler ValidationRequired;

        protected virtual void OnValidationRequired()
        {
            // Validation is skipped under the same guard as OnChange, and Load calls this once at
            // its end instead.
            if (IsInitialized && !IsLoading)
            {
                ValidateData();

                if (ValidationRequired != null)
                {
                    ValidationRequired(this, null);
                }
            }
        }

        #region Common Members

        /// <summary>
        /// Filled by Initialize with every value of the ScriptCommandTypes enum, in enum order.
        /// </summary>
        protected readonly ObservableCollection<ScriptCommandOperationInfo.ScriptCommandTypes> scriptCommandTypes = new ObservableCollection<ScriptCommandOperationInfo.ScriptCommandTypes>();

        [UsedImplicitly]
        public ObservableCollection<ScriptCommandOperationInfo.ScriptCommandTypes> ScriptCommandTypes
        {
            get { return scriptCommandTypes; }
        }

        /// <summary>
        /// Starts as Executable, so the first UpdateExecutableContentContainers leaves
        /// EmbeddedContent out of the container list.
        /// </summary>
        protected ScriptCommandOperationInfo.ScriptCommandTypes selectedCommandType = ScriptCommandOperationInfo.ScriptCommandTypes.Executable;

        [UsedImplicitly]
        [LocalizableProperty]
        public ScriptCommandOperationInfo.ScriptCommandTypes SelectedCommandType
        {
            get { return selectedCommandType; }
            set
            {
                // The command type decides which content containers are offered, so the list is
                // rebuilt before validation reads IsEmbeddedScriptContent.
                selectedCommandType = value;

                OnPropertyChanged("SelectedCommandType");

                // May also replace SelectedExecutableContentContainer if the current choice is no
                // longer offered.
                UpdateExecutableContentContainers();
                OnValidationRequired();
                OnChange();
            }
        }

        protected readonly ObservableCollection<ScriptCommandOperationInfo.MacroPathDelimiters> macroPathDelimiters = new ObservableCollection<ScriptCommandOperationInfo.MacroPathDelimiters>();

        [UsedImplicitly]
        public ObservableCollection<ScriptCommandOperationInfo.MacroPathDelimiters> MacroPathDelimiters
        {
            get { return macroPathDelimiters; }
        }

        /// <summary>
        /// Rebuilt by UpdateExecutableContentContainers whenever the command type changes or the
        /// culture is refreshed.
        /// </summary>
        protected readonly ObservableCollection<CommandExecutableContentContainers> executableContentContainers = new ObservableCollection<CommandExecutableContentContainers>();

        [UsedImplicitly]
        public ObservableCollection<CommandExecutableContentContainers> ExecutableContentContainers
        {
            get { return executableContentContainers; }
        }

        protected CommandExecutableContentContainers selectedExecutableContentContainer;

        [UsedImplicitly]
        [LocalizableProperty]
        public CommandExecutableContentContainers SelectedExecutableContentContainer
        {
            get
            {
                return selectedExecutableContentContainer;
            }

            set
            {
                selectedExecutableContentContainer = value;

                // Every property whose value depends on the container is re-announced, including
                // ScriptArguments, whose getter reads a different backing field per container.
                OnPropertyChanged("SelectedExecutableContentContainer");
                OnPropertyChanged("IsEmbeddedScriptContent");
                OnPropertyChanged("IsScriptPathVisible");
                OnPropertyChanged("ScriptArgumentLabel");
                OnPropertyChanged("ScriptArgumentHeight");
                OnPropertyChanged("IsScriptArgumentMultiline");
                OnPropertyChanged("ScriptArguments");

                OnChange();
            }
        }

        protected ScriptCommandOperationInfo.MacroPathDelimiters selectedMacroPathDelimiter;

        [UsedImplicitly]
        [LocalizableProperty]
        public ScriptCommandOperationInfo.MacroPathDelimiters SelectedMacroPathDelimiter
        {
            get
            {
                return selectedMacroPathDelimiter;
            }

            set
            {
                selectedMacroPathDelimiter = value;

                OnPropertyChanged("SelectedMacroPathDelimiter");

                OnChange();
            }
        }

        private string scriptPath;

        public string ScriptPath
        {
            get
            {
                return scriptPath;
            }
            set
            {
                // The value is stored after ScriptCommandOperationInfo.NormalizePath, so reading
                // the property back may return a different string than the one assigned.
                scriptPath = ScriptCommandOperationInfo.NormalizePath(value);
                OnPropertyChanged("ScriptPath");

                OnValidationRequired();
                OnChange();
            }
        }

        /// <summary>
        /// Arguments and embedded code are kept separately, so switching the container does not
        /// overwrite the text entered for the other mode.
        /// </summary>
        private string argumentExternalFile { get; set; }
        private string argumentEmbeddedContent { get; set; }

        public string ScriptArguments
        {
            get
            {
                // Prefers the field of the active container and falls back to the other when it is
                // null: with EmbeddedContent selected, argumentEmbeddedContent null and
                // argumentExternalFile "-v", this returns "-v".
                return SelectedExecutableContentContainer != CommandExecutableContentContainers.ExternalFile ? (argumentEmbeddedContent ?? argumentExternalFile) : (argumentExternalFile ?? argumentEmbeddedContent);
            }
            set
            {
                // Writes go only to the active container's field, so Load must select the
                // container before assigning ScriptArguments.
                if (SelectedExecutableContentContainer != CommandExecutableContentContainers.ExternalFile)
                {
                    argumentEmbeddedContent = value;
                }
                else
                {
                    argumentExternalFile = value;
                }

                OnPropertyChanged("ScriptArguments");
                // Changing the text can add or remove a path-delimiter-sensitive macro, which is
                // what AreMacroDelimitersVisible depends on.
                OnPropertyChanged("AreMacroDelimitersVisible");

                OnValidationRequired();
                OnChange();
            }
        }

        public int ScriptArgumentHeight
        {
            // Embedded code gets a 150-unit multiline box; parameters get a 50-unit one.
            get { return IsEmbeddedScriptContent ? 150 : 50; }
        }

        public bool IsScriptArgumentMultiline
        {
            get { return IsEmbeddedScriptContent; }
        }

        [UsedImplicitly]
        [LocalizableProperty]
        public string ScriptArgumentLabel
        {
            get
            {
                // The label key is looked up through Translator on every read, and BaseLocalizedVM
                // refreshes properties tagged LocalizableProperty.
                return Translator.GetString(IsEmbeddedScriptContent ? "Code" : "Parameters");
            }
        }

        /// <summary>
        /// Set by ValidateData when the operation reports InvalidScriptPath.
        /// </summary>
        public bool IsScriptPathFieldValid
        {
            get
            {
                return isScriptPathFieldValid;
            }
            set
            {
                isScriptPathFieldValid = value;
                OnPropertyChanged("IsScriptPathFieldValid");
            }
        }

        /// <summary>
        /// Keyword styles for highlighting macros in the arguments box; nothing in this class adds
        /// to the list.
        /// </summary>
        protected readonly IList<KeywordStyleInfo> argumentsMacros = new List<KeywordStyleInfo>();

        public IList<KeywordStyleInfo> ArgumentsMacros
        {
            get { return argumentsMacros; }
        }

        public bool IsEmbeddedScriptContent
        {
            // Only the EmbeddedContent container counts as embedded; ScriptArgumentHeight,
            // IsScriptArgumentMultiline and ScriptArgumentLabel all derive from this.
            get { return SelectedExecutableContentContainer == CommandExecutableContentContainers.EmbeddedContent; }
        }

        public bool IsScriptPathVisible
        {
            get { return SelectedExecutableContentContainer != CommandExecutableContentContainers.EmbeddedContent; }
        }

        // ReSharper disable once RedundantDefaultFieldInitializer
        private bool isScriptPathFieldValid = true;

        /// <summary>
        /// Set by ValidateData when the operation reports EmptyEmbeddedScriptContent.
        /// </summary>
        public bool IsScriptArgumentFieldValid
        {
            get
            {
                return isScriptArgumentFieldValid;
            }
            set
            {
                isScriptArgumentFieldValid = value;
                OnPropertyChanged("IsScriptArgumentFieldValid");
            }
        }

        // ReSharper disable once RedundantDefaultFieldInitializer
        private bool isScriptArgumentFieldValid = true;

        public bool AreExecutableContentContainersVisible
        {
            // The container choice is only shown when there is something to choose; an Executable
            // command offers only ExternalFile, giving a count of 1.
            get { return ExecutableContentContainers.Count > 1; }
        }

        public bool AreMacroDelimitersVisible
        {
            get
            {
                // Macros are pulled from the active arguments text, so this follows the container
                // as well as the text.
                var macros = ScriptCommandOperationInfo.ExtractPatterns(ScriptArguments);
                if (macros.Count <= 0) return false;
                // The delimiter selector is visible only when the text uses at least one macro
                // listed in PathDelimiterSensitiveMacros.
                return ScriptCommandOperationInfo.PathDelimiterSensitiveMacros.Any(m => macros.Contains(m));
            }
        }

        protected readonly ObservableCollection<KeyValuePair<string, string>> helpPanelAvailableMacros = new ObservableCollection<KeyValuePair<string, string>>();

        public ObservableCollection<KeyValuePair<string, string>> HelpPanelAvailableMacros
        {
            get { return helpPanelAvailableMacros; }
        }

        protected bool isArgumentMacroHelperPanelVisible;

        public bool IsArgumentMacroHelperPanelVisible
        {
            get
            {
                // The requested state is combined with whether any macros exist, so an empty help
                // list keeps the panel hidden even when the flag is true.
                return isArgumentMacroHelperPanelVisible && HelpPanelAvailableMacros.Count > 0;
            }
            set
            {
                isArgumentMacroHelperPanelVisible = value;

                OnPropertyChanged("IsArgumentMacroHelperPanelVisible");
            }
        }

        protected bool isLogFilePathMacroHelperPanelVisible;

        public bool IsLogFilePathMacroHelperPanelVisible
        {
            get
            {
                // Same rule as the arguments helper panel: hidden whenever
                // HelpPanelAvailableMacros is empty.
                return isLogFilePathMacroHelperPanelVisible && HelpPanelAvailableMacros.Count > 0;
            }
            set
            {
                isLogFilePathMacroHelperPanelVisible = value;

                OnPropertyChanged("IsLogFilePathMacroHelperPanelVisible");
            }
        }

        protected bool isBlockingChecked = true;

        public bool IsBlockingChecked
        {

            get { return isBlockingChecked; }
            set
            {
                isBlockingChecked = value;
                OnPropertyChanged("IsBlockingChecked");

                // The change event is raised before the timeout is switched off; clearing
                // IsTimeoutChecked then raises its own change.
                OnChange();

                // A timeout only applies to a command that is waited on, so turning blocking off
                // also turns the timeout off.
                if (!IsBlockingChecked)
                {
                    IsTimeoutChecked = false;
                }
            }
        }

        protected bool isRunasAdminChecked = false;

        public bool IsRunasAdminChecked
        {
            get
            {
                return isRunasAdminChecked;
            }
            set
            {
                isRunasAdminChecked = value;
                OnPropertyChanged("IsRunasAdminChecked");

                OnChange();
            }
        }

        protected bool isTimeoutChecked = false;

        public bool IsTimeoutChecked
        {
            get
            {
                return isTimeoutChecked;
            }
            set
            {
                isTimeoutChecked = value;
                OnPropertyChanged("IsTimeoutChecked");

                OnChange();
            }
        }


        /// <summary>
        /// Held in seconds; ToGetScriptCommandInfo converts it to milliseconds.
        /// </summary>
        protected int commandTimeout = 60;

        public int CommandTimeout
        {
            get
            {
                return commandTimeout;
            }
            set
            {
                // Zero and negative values become 60, so Load assigning 0 leaves 60 and a timeout
                // of 0 cannot be stored.
                commandTimeout = value > 0 ? value : 60;
                OnPropertyChanged("CommandTimeout");

                OnChange();
            }
        }

        protected bool isErrorIgnoredChecked;

        public bool IsErrorIgnoredChecked
        {
            get { return isErrorIgnoredChecked; }
            set
            {
                isErrorIgnoredChecked = value;
                OnPropertyChanged("IsErrorIgnoredChecked");
                // AreExpectedConditionsVisible is the inverse of this flag, so it is re-announced
                // here.
                OnPropertyChanged("AreExpectedConditionsVisible");

                OnChange();

                if (!IsBlockingChecked)
                {
                    IsExpectedCodeChecked = IsExpectedStringChecked = false;
                }
            }
        }

        protected bool isStdErrorOutputFatal = true;

        public bool IsStdErrorOutputFatal
        {
            get { return isStdErrorOutputFatal; }
            set
            {
                isStdErrorOutputFatal = value;
                OnPropertyChanged("IsStdErrorOutputFatal");

                OnChange();
            }
        }

        public bool AreExpectedConditionsVisible
        {
            get
            {
                // Expected exit code and output string only apply when errors are not ignored;
                // ToGetScriptCommandInfo also forces both off in that case.
                return !IsErrorIgnoredChecked;
            }
        }

        protected bool isExpectedCodeChecked;

        public bool IsExpectedCodeChecked
        {
            get
            {
                return isExpectedCodeChecked;
            }
            set
            {
                isExpectedCodeChecked = value;
                OnPropertyChanged("IsExpectedCodeChecked");

                OnChange();
            }
        }

        protected int expectedCode;

        public int ExpectedCode
        {
            get
            {
                return expectedCode;
            }
            set
            {
                expectedCode = value;
                OnPropertyChanged("ExpectedCode");

                OnChange();
            }
        }

        protected bool isExpectedStringChecked;

        public bool IsExpectedStringChecked
        {
            get
            {
                return isExpectedStringChecked;
            }
            set
            {
                isExpectedStringChecked = value;
                OnPropertyChanged("IsExpectedStringChecked");

                OnChange();
            }
        }

        protected string expectedString = "";

        public string ExpectedString
        {
            get { return expectedString; }
            set
            {
                expectedString = value;
                OnPropertyChanged("ExpectedString");

                OnChange();
            }
        }

        protected bool isLogFileChecked;

        public bool IsLogFileChecked
        {
            get
            {
                return isLogFileChecked;
            }
            set
            {
                isLogFileChecked = value;
                OnPropertyChanged("IsLogFileChecked");

                // Enabling the log file makes EmptyLogFilePath and the relative-path rule
                // relevant, so the fields are validated again.
                OnValidationRequired();

                OnChange();
            }
        }

        protected string logFilePath = "";

        public string LogFilePath
        {
            get { return logFilePath; }
            set
            {
                // Normalized in the same way as ScriptPath before it is stored.
                logFilePath = ScriptCommandOperationInfo.NormalizePath(value);

                OnPropertyChanged("LogFilePath");

                OnValidationRequired();

                OnChange();
            }
        }

        // ReSharper disable once RedundantDefaultFieldInitializer
        private bool isLogFilePathFieldValid = true;

        /// <summary>
        /// Cleared by ValidateData for EmptyLogFilePath, or for a non-absolute, non-network path
        /// when relative paths are disabled.
        /// </summary>
        public bool IsLogFilePathFieldValid
        {
            get { return isLogFilePathFieldValid; }
            set
            {
                isLogFilePathFieldValid = value;
                OnPropertyChanged("IsLogFilePathFieldValid");
            }
        }

        // ReSharper disable once RedundantDefaultFieldInitializer
        protected bool isLogFileClearedChecked = true;

        public bool IsLogFileClearedChecked
        {
            get { return isLogFileClearedChecked; }
            set
            {
                isLogFileClearedChecked = value;

                OnPropertyChanged("IsLogFileClearedChecked");

                OnChange();
            }
        }

        protected bool isLogDebugChecked;

        public bool IsLogDebugChecked
        {
            get
            {
                return isLogDebugChecked;
            }
            set
            {
                isLogDebugChecked = value;
                OnPropertyChanged("IsLogDebugChecked");

                OnChange();
            }
        }

        // ReSharper disable once RedundantDefaultFieldInitializer
        protected bool isRelativeLogFilePathEnabled = true;

        public bool IsRelativeLogFilePathEnabled
        {
            get { return isRelativeLogFilePathEnabled; }
            set
            {
                // Validates directly instead of through OnValidationRequired, so the check runs
                // even during loading and raises neither ValidationRequired nor Change.
                isRelativeLogFilePathEnabled = value;

                OnPropertyChanged("IsRelativeLogFilePathEnabled");

                ValidateData();
            }
        }
        #endregion

        public ScriptCommandCommonVM()
        {
            // Fills the selector lists and sets IsInitialized, which enables the change and
            // validation events.
            Initialize();
        }

        public ScriptCommandCommonVM(ScriptCommandOperationInfo operation)
        {
            Initialize();
            // Initialize must run first so the container list exists before Load selects a
            // container.
            Load(operation);
        }

        #region Methods

        public void Load(ScriptCommandOperationInfo operation)
        {
            // Suppresses OnChange and OnValidationRequired for every setter below; property
            // notifications still go out.
            IsLoading = true;

            // Assigning 0 resets the timeout to its default of 60 through the setter rule.
            CommandTimeout = 0;
            ExpectedCode = 0;

            if (operation == null)
            {
                ScriptPath = null;
                ScriptArguments = null;
                LogFilePath = null;

                // Defaults for a new operation: a DosCommand read from an external file, backslash
                // delimiters, blocking, stderr fatal and no log.
                SelectedCommandType = ScriptCommandOperationInfo.ScriptCommandTypes.DosCommand;
                SelectedExecutableContentContainer = CommandExecutableContentContainers.ExternalFile;
                SelectedMacroPathDelimiter = ScriptCommandOperationInfo.MacroPathDelimiters.Backslash;

                IsBlockingChecked = true;

                IsTimeoutChecked = false;

                IsErrorIgnoredChecked = false;

                IsExpectedCodeChecked = false;

                IsExpectedStringChecked = false;
                ExpectedString = null;

                IsStdErrorOutputFatal = true;

                IsLogFileChecked = false;
                IsLogDebugChecked = false;
                IsLogFileClearedChecked = true;

                // Both argument stores are cleared because ScriptArguments = null above only
                // cleared the one for the container that was active at that moment.
                argumentEmbeddedContent = null;
                argumentExternalFile = null;

                IsArgumentMacroHelperPanelVisible = false;
                IsLogFilePathMacroHelperPanelVisible = false;

                // These false flags are recomputed by the OnValidationRequired call at the end of
                // Load.
                IsScriptArgumentFieldValid = false;
                IsScriptPathFieldValid = false;
                IsRunasAdminChecked = false;
                IsLogFilePathFieldValid = false;
            }
            else
            {
                // Order matters: the command type filters the containers, and the container must
                // be set before ScriptArguments so the text reaches the matching store.
                SelectedCommandType = operation.ScriptCommandType;
                ScriptPath = operation.ScriptPath;
                SelectedMacroPathDelimiter = operation.MacroPathDelimiter;
                SelectedExecutableContentContainer = operation.IsEmbeddedScriptContent ? CommandExecutableContentContainers.EmbeddedContent : CommandExecutableContentContainers.ExternalFile;

                ScriptArguments = operation.GetActualScriptValue();

                // The operation stores the inverse flag: an async process is a non-blocking
                // command.
                IsBlockingChecked = !operation.IsAsyncProcess;

                IsRunasAdminChecked = operation.IsRunAsAdminMode;

                // ProcessTimeout is in milliseconds and integer-divided into seconds: 2500 becomes
                // 2, and 500 becomes 0, which the setter turns into 60.
                IsTimeoutChecked = operation.ProcessTimeout > 0;
                CommandTimeout = operation.ProcessTimeout / 1000;

                IsErrorIgnoredChecked = operation.IsErrorIgnored;

                IsExpectedCodeChecked = operation.HasExpectedOutputCode;
                ExpectedCode = operation.ExpectedOutputCode;

                IsExpectedStringChecked = operation.HasExpectedOutputString;
                ExpectedString = operation.ExpectedOutputString;

                // IsStdErrorOutputFatal and IsLogFileClearedChecked are both stored inverted on
                // the operation.
                IsStdErrorOutputFatal = !operation.IsStdErrOutputIgnored;

                IsLogFileChecked = operation.IsLogFileEnabled;
                IsLogDebugChecked = operation.IsLogDebugInfoAdded;
                IsLogFileClearedChecked = !operation.IsLogFileContentAppend;

                LogFilePath = operation.LogFilePath;
            }

            // Loading ends before the final calls so they are not suppressed, giving one
            // validation pass and one change event for the whole load.
            IsLoading = false;

            OnValidationRequired();

            OnChange();
        }

        /// <summary>
        /// Writes every field into the given operation, or into a new one when none is passed, and
        /// returns it; ValidateData uses this to get an operation to validate.
        /// </summary>
        public ScriptCommandOperationInfo ToGetScriptCommandInfo(ScriptCommandOperationInfo scriptCommandOperation = null)
        {
            if (scriptCommandOperation == null)
            {
                scriptCommandOperation = new ScriptCommandOperationInfo();
            }

            scriptCommandOperation.ScriptCommandType = SelectedCommandType;
            scriptCommandOperation.ScriptPath = ScriptPath;
            scriptCommandOperation.MacroPathDelimiter = SelectedMacroPathDelimiter;

            scriptCommandOperation.IsEmbeddedScriptContent = IsEmbeddedScriptContent;
            scriptCommandOperation.SetActualScriptValue(ScriptArguments);

            scriptCommandOperation.IsAsyncProcess = !IsBlockingChecked;

            scriptCommandOperation.IsRunAsAdminMode = IsRunasAdminChecked;

            // Seconds back to milliseconds: 60 becomes 60000, and an unchecked timeout is written
            // as 0.
            scriptCommandOperation.ProcessTimeout = IsTimeoutChecked ? CommandTimeout * 1000 : 0;

            scriptCommandOperation.IsErrorIgnored = IsErrorIgnoredChecked;
            // With errors ignored, both expected-output checks are written as false whatever their
            // checkboxes say; the code and string values are still copied.
            scriptCommandOperation.HasExpectedOutputCode = !IsErrorIgnoredChecked ? IsExpectedCodeChecked : false;
            scriptCommandOperation.ExpectedOutputCode = ExpectedCode;

            scriptCommandOperation.HasExpectedOutputString = !IsErrorIgnoredChecked ? IsExpectedStringChecked : false;
            scriptCommandOperation.ExpectedOutputString = ExpectedString;

            scriptCommandOperation.IsStdErrOutputIgnored = !IsStdErrorOutputFatal;

            // An invalid log path turns logging off in the output, so ValidateData resets this
            // flag to true before calling here.
            scriptCommandOperation.IsLogFileEnabled = IsLogFileChecked && IsLogFilePathFieldValid;
            scriptCommandOperation.IsLogDebugInfoAdded = IsLogDebugChecked;
            scriptCommandOperation.IsLogFileContentAppend = !IsLogFileClearedChecked;
            scriptCommandOperation.LogFilePath = LogFilePath;

            return scriptCommandOperation;
        }

        /// <summary>
        /// Inserts macro text into a field reached through the two delegates and returns the caret
        /// position after the inserted text, or -1 when either delegate is null.
        /// </summary>
        public int OnMacroSelected(string macroMarkup, int position, Func<string> getValue, Action<string> setValue)
        {
            if (getValue == null || setValue == null)
            {
                return -1;
            }

            string value = getValue.Invoke();

            // An empty or null field becomes the macro alone, with the caret at its end.
            if (string.IsNullOrEmpty(value))
            {
                setValue(macroMarkup);
                return macroMarkup.Length;
            }

            // A position outside the text, including one equal to its length, appends the macro,
            // and the caret goes to the end of the value read back.
            if (position < 0 || position >= value.Length)
            {
                setValue(value + macroMarkup);
                return getValue.Invoke().Length;
            }

            // For "abc", position 1 and markup "%X%", the field becomes "a%X%bc" and the method
            // returns 4.
            setValue(value.Insert(position, macroMarkup));

            return position + macroMarkup.Length;
        }

        #region Internal Methods

        protected void ValidateData()
        {
            // Flags are reset first so a stale false IsLogFilePathFieldValid does not make
            // ToGetScriptCommandInfo disable logging and hide log-path errors.
            IsScriptPathFieldValid = true;
            IsScriptArgumentFieldValid = true;
            IsLogFilePathFieldValid = true;
            var status = ToGetScriptCommandInfo().Validate();

            if (!status.IsValid)
            {
                // Only three error codes map to fields; any other error the operation reports
                // leaves every flag true.
                foreach (var key in status.Errors.Keys)
                {
                    switch ((ScriptCommandOperationInfo.ErrorCodes)key)
                    {
                        case ScriptCommandOperationInfo.ErrorCodes.EmptyEmbeddedScriptContent:
                            IsScriptArgumentFieldValid = false;
                            break;
                        case ScriptCommandOperationInfo.ErrorCodes.EmptyLogFilePath:
                            IsLogFilePathFieldValid = false;
                            break;
                        case ScriptCommandOperationInfo.ErrorCodes.InvalidScriptPath:
                            IsScriptPathFieldValid = false;
                            break;
                    }
                }
            }

            // When relative log paths are not allowed, a path that passed the operation's own
            // checks must still resolve to an absolute or network path.
            if (IsLogFileChecked && IsLogFilePathFieldValid && !IsRelativeLogFilePathEnabled)
            {
                var logFilePath = DirectoryPathInfo.GetFromPath(LogFilePath);

                if (logFilePath.PathType != PathTypes.Absolute && logFilePath.PathType != PathTypes.Network)
                {
                    IsLogFilePathFieldValid = false;
                }
            }
        }

        /// <summary>
        /// On a culture change the selector lists are rebuilt before the base class re-announces
        /// localizable properties.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            Initialize();
            
            base.UpdateInternal(culture);
        }

        private void UpdateExecutableContentContainers()
        {
            // Clearing the bound collection and refilling it keeps the same instance, so bindings
            // to ExecutableContentContainers stay attached.
            ExecutableContentContainers.Clear();

            foreach (CommandExecutableContentContainers containerType in (CommandExecutableContentContainers[])(Enum.GetValues(typeof(CommandExecutableContentContainers))))
            {
                // An Executable command can only be run from an external file, so the embedded
                // option is dropped for that type.
                if (SelectedCommandType == ScriptCommandOperationInfo.ScriptCommandTypes.Executable && containerType == CommandExecutableContentContainers.EmbeddedContent)
                {
                    continue;
                }

                ExecutableContentContainers.Add(containerType);
            }

            // If the current container was removed, the first remaining one is chosen;
            // ExternalFile has value 0, so it is always first and always offered.
            if (ExecutableContentContainers.Contains(SelectedExecutableContentContainer) == false)
            {
                SelectedExecutableContentContainer = ExecutableContentContainers.FirstOrDefault();
            }

            OnPropertyChanged("AreExecutableContentContainersVisible");
        }

        /// <summary>
        /// Rebuilds all three selector lists; IsInitialized is false while this runs, so selection
        /// changes made here raise no Change or validation.
        /// </summary>
        private void Initialize()
        {
            IsInitialized = false;

            scriptCommandTypes.Clear();

            foreach (ScriptCommandOperationInfo.ScriptCommandTypes commandType in (ScriptCommandOperationInfo.ScriptCommandTypes[])(Enum.GetValues(typeof(ScriptCommandOperationInfo.ScriptCommandTypes))))
            {
                scriptCommandTypes.Add(commandType);
            }

            UpdateExecutableContentContainers();

            macroPathDelimiters.Clear();

            foreach (ScriptCommandOperationInfo.MacroPathDelimiters macroPathDelimiter in (ScriptCommandOperationInfo.MacroPathDelimiters[])(Enum.GetValues(typeof(ScriptCommandOperationInfo.MacroPathDelimiters))))
            {
                MacroPathDelimiters.Add(macroPathDelimiter);
            }

            IsInitialized = true;
        }

        #endregion

        #endregion

        /// <summary>
        /// ExternalFile must keep the lowest value because UpdateExecutableContentContainers falls
        /// back to the first entry of the list built in enum order.
        /// </summary>
        public enum CommandExecutableContentContainers
        {
            ExternalFile = 0,
            EmbeddedContent = 1,
        }

        /// <summary>
        /// False until the first Initialize completes, and false again during each rebuild.
        /// </summary>
        private bool IsInitialized;

        /// <summary>
        /// True only inside Load; together with IsInitialized it gates OnChange and
        /// OnValidationRequired.
        /// </summary>
        private bool IsLoading;
    }
}
