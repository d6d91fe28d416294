/*
 * Edits a script-command operation in the UI. The shared ScriptCommandCommonVM holds the script
 * arguments and log path, and this class adds a file-reload mode and a custom reload path. The
 * constructor and Load reject any other operation type, then call Initialize, which refills the
 * reload-mode list and the macro help and highlight lists. LoadInternal copies the operation's
 * values into properties, and each setter revalidates and raises OnChange. GetOperationInternal
 * writes the common fields and the reload settings back into a ScriptCommandOperationInfo, and
 * edits made in the common block are forwarded through OnChange.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    public class OperatorScriptCommandVM : OperatorBaseVM
    {
        //---------------------------------
        // Members
        //---------------------------------

        private readonly ScriptCommandCommonVM commonProperties = new ScriptCommandCommonVM();
        /// <summary>
        /// Bound list of reload modes; Initialize clears it before adding every enum value, so
        /// repeated Initialize calls never duplicate entries.
        /// </summary>
        protected readonly ObservableCollection<ScriptCommandOperationInfo.FileReloadModes> fileReloadingModes =
            new ObservableCollection<ScriptCommandOperationInfo.FileReloadModes>();
        /// <summary>
        /// Starts true so the custom path field shows no error before ValidateData has run.
        /// </summary>
        private bool isFileReloadCustomPathFieldValid = true;
        protected ScriptCommandOperationInfo.FileReloadModes selectedFileReloadingMode;
        protected bool isFileReloadCustomPathMacroHelperPanelVisible;
        private string fileReloadCustomPath;
        /// <summary>
        /// Cleared at the start of Initialize and set again at its end.
        /// </summary>
        private bool IsInitialized;

        //---------------------------------
        // Properties
        //---------------------------------

        protected ScriptCommandOperationInfo Operation
        {
            // Null when the base holds no operation or one of another type; the constructor and
            // Load throw in that case.
            get { return base.Operation as ScriptCommandOperationInfo; }
        }
        public override bool IsParametersModeVisible
        {
            get { return true; }
        }
        public ScriptCommandCommonVM CommonProperties
        {
            get { return commonProperties; }
        }
        public ObservableCollection<ScriptCommandOperationInfo.FileReloadModes> FileReloadingModes
        {
            get { return fileReloadingModes; }
        }
        public ScriptCommandOperationInfo.FileReloadModes SelectedFileReloadingMode
        {
            get { return selectedFileReloadingMode; }
            // Besides storing the mode, the setter refreshes the properties derived from it,
            // rebuilds the operation in ValidateData to update the path error flag, and then
            // signals the edit.
            set
            {
                selectedFileReloadingMode = value;
                OnPropertyChanged("SelectedFileReloadingMode");

                // These two names depend only on the selected mode, so they are raised here rather
                // than from their own setters.
                OnPropertyChanged("IsFileReloadCustomPathFieldEnabled");
                OnPropertyChanged("IsFileReloadCustomPanelExpanded");

                ValidateData();

                OnChange();
            }
        }
        public bool IsFileReloadCustomPathFieldValid
        {
            get { return isFileReloadCustomPathFieldValid; }
            set
            {
                isFileReloadCustomPathFieldValid = value;
                OnPropertyChanged("IsFileReloadCustomPathFieldValid");
            }
        }
        public bool IsFileReloadCustomPanelExpanded
        {
            // True only for CustomPath. It has no backing field, which is why the
            // SelectedFileReloadingMode setter raises its change.
            get { return SelectedFileReloadingMode == ScriptCommandOperationInfo.FileReloadModes.CustomPath; }
        }
        public bool IsFileReloadCustomPathMacroHelperPanelVisible
        {
            get { return isFileReloadCustomPathMacroHelperPanelVisible; }
            set
            {
                isFileReloadCustomPathMacroHelperPanelVisible = value;
                OnPropertyChanged("IsFileReloadCustomPathMacroHelperPanelVisible");
            }
        }
        public string FileReloadCustomPath
        {
            get { return fileReloadCustomPath; }
            set
            {
                // The stored value is the normalized form, so reading the property back may not
                // equal what was assigned; ValidateData sees the normalized path.
                fileReloadCustomPath = ScriptCommandOperationInfo.NormalizePath(value);
                OnPropertyChanged("FileReloadCustomPath");

                ValidateData();
                OnChange();
            }
        }


        //---------------------------------
        // Constructors
        //---------------------------------

        public OperatorScriptCommandVM(OperationInfo operation)
            : base(operation)
        {
            // The message names the actual operation type, or "(NULL)" when there is no operation.
            if (Operation == null)
                throw new InvalidArgumentException("operation", string.Format("Operation type is not valid. ({0})",
                                                                              (base.Operation != null
                                                                                   ? base.Operation.OperationType.
                                                                                         ToString()
                                                                                   : "(NULL)")));

            // Fills the mode and macro lists before the common-block events are subscribed.
            Initialize();

            // Edits in the common block mark this operator as changed; validation requests from it
            // are received but not acted on.
            CommonProperties.Change += CommonProperties_Change;
            CommonProperties.ValidationRequired += CommonProperties_ValidationRequired;
        }

        //---------------------------------
        // Methods
        //---------------------------------

        public void Load(ScriptCommandOperationInfo operation)
        {
            // Operation reads the base's value, so the type check follows base.Load, and a null
            // argument ends in the exception.
            base.Load(operation);

            if (Operation == null)
                throw new InvalidArgumentException("operation", string.Format("Operation type is not valid. ({0})",
                                                                              (base.Operation != null
                                                                                   ? base.Operation.OperationType.
                                                                                         ToString()
                                                                                   : "(NULL)")));

            Initialize();
        }

        /// <summary>
        /// Each macro handler turns the macro into its markup and passes getter and setter lambdas
        /// for one target field to OnMacroSelected, returning the int that call computes from the
        /// position.
        /// </summary>
        public int OnArgumentMacroSelected(ScriptCommandOperationInfo.MacroPatterns macro, int position)
        {
            string macroString = ScriptCommandOperationInfo.GetPatternMarkup(macro);

            return commonProperties.OnMacroSelected(macroString, position, () => commonProperties.ScriptArguments, val => commonProperties.ScriptArguments = val);
        }
        public int OnLogFilePathMacroSelected(ScriptCommandOperationInfo.MacroPatterns macro, int position)
        {
            string macroString = ScriptCommandOperationInfo.GetPatternMarkup(macro);

            return commonProperties.OnMacroSelected(macroString, position, () => commonProperties.LogFilePath, val => commonProperties.LogFilePath = val);
        }
        public int OnFileReloadCustomPathMacroSelected(ScriptCommandOperationInfo.MacroPatterns macro, int position)
        {
            string macroString = ScriptCommandOperationInfo.GetPatternMarkup(macro);

            // The setter lambda goes through FileReloadCustomPath, so an inserted macro is
            // normalized, validated and raises OnChange like a typed edit.
            return commonProperties.OnMacroSelected(macroString, position, () => FileReloadCustomPath, val => FileReloadCustomPath = val);
        }

        protected override void LoadInternal()
        {
            // Common fields load first, and the reload settings are then reset before being copied
            // from the operation.
            commonProperties.Load(Operation);

            FileReloadCustomPath = null;

            IsFileReloadCustomPathMacroHelperPanelVisible = false;
            // None is the fallback mode when Operation is null; it is overwritten just
            // below otherwise. Each assignment re-runs ValidateData and OnChange.
            SelectedFileReloadingMode = ScriptCommandOperationInfo.FileReloadModes.None;

            if (Operation != null)
            {
                SelectedFileReloadingMode = Operation.FileReloadMode;
                // The mode is set before the path. While the mode is CustomPath and the path is
                // still null, the mode setter's validation may flag the field, and the path
                // assignment that follows revalidates it.
                FileReloadCustomPath = Operation.FileReloadCustomPath;
            }
        }
        protected override void OnValidationDone(OperatorValidationStatus status)
        {
        }
        protected override OperationInfo GetOperationInternal(OperationInfo operation)
        {
            var result = operation as ScriptCommandOperationInfo;
            // The message names the actual type, or "(NULL)" for no operation.
            if (result == null)
                throw new InvalidArgumentException("operation", string.Format("Operation type is not valid. ({0})",
                                                                              (operation != null ? operation.OperationType.ToString() : @"(NULL)")));

            // The common block fills the script fields and returns the object that is completed
            // here; the reload settings are written afterwards from this view model's own state.
            result = commonProperties.ToGetScriptCommandInfo(result);

            result.FileReloadMode = SelectedFileReloadingMode;
            result.FileReloadCustomPath = FileReloadCustomPath;

            return result;
        }
        protected override void UpdateInternal(CultureInfo culture)
        {
            // Initialize rebuilds the macro descriptions from Translator before the common block
            // and the base apply the new culture.
            Initialize();
            commonProperties.Update(culture);

            base.UpdateInternal(culture);
        }

        //---------------------------------
        // Internals
        //---------------------------------

        private void Initialize()
        {
            IsInitialized = false;
            // Live mode is switched off every time the lists are rebuilt.
            IsLiveModeEnabled = false;

            fileReloadingModes.Clear();
            // Enum.GetValues returns the values ordered by their underlying number, which sets the
            // order shown in the list.
            foreach (ScriptCommandOperationInfo.FileReloadModes mode in Enum.GetValues(typeof(ScriptCommandOperationInfo.FileReloadModes)))
                fileReloadingModes.Add(mode);

            commonProperties.HelpPanelAvailableMacros.Clear();
            commonProperties.ArgumentsMacros.Clear();
            // Each pattern adds one help entry, made of its markup and its translated name, plus
            // one bold highlight style for each keyword in its list.
            foreach (var p in ScriptCommandOperationInfo.ArgumentLinePatterns)
            {
                commonProperties.HelpPanelAvailableMacros.Add(new KeyValuePair<string, string>(ScriptCommandOperationInfo.GetPatternMarkup(p.Key), Translator.GetString(p.Key)));

                foreach (string k in p.Value.Select(k => ScriptCommandOperationInfo.GetKeywordMarkup(k)).ToList() ??
                                     new List<string>())
                {
                    commonProperties.ArgumentsMacros.Add(new Ixviro.Wpf.Controls.HighlightTextBox.KeywordStyleInfo()
                        {
                            FontWeight = FontWeights.Bold,
                            Foreground = (SolidColorBrush)Application.Current.FindResource("ForegroundPropValue2Brush"),
                            Text = k
                        });
                }
            }

            OnPropertyChanged("SelectedOperationMode");

            IsInitialized = true;
        }
        private void ValidateData()
        {
            // Reset first, so that an earlier error clears when the current operation now
            // validates.
            IsFileReloadCustomPathFieldValid = true;

            // Validates the operation that GetOperation builds from the current state, not the
            // stored one.
            var status = GetOperation().Validate();
            if (status.IsValid == true)
                return;

            foreach (var err in status.Errors.Keys)
            {
                // Only the empty custom-path error affects this flag; other validation errors are
                // ignored here.
                if (err == (int)ScriptCommandOperationInfo.ErrorCodes.EmptyFileReloadCustomPath)
                    IsFileReloadCustomPathFieldValid = false;
            }
        }

        //---------------------------------
        // Event Handlers
        //---------------------------------

        private void CommonProperties_Change(object sender, EventArgs e)
        {
            OnChange();
        }
        private void CommonProperties_ValidationRequired(object sender, EventArgs e)
        {
        }
    }
}
