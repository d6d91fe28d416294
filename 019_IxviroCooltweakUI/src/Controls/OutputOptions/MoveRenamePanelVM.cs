/*
 * Backs the panel where the user chooses how output files are handled and can move or rename the
 * original and processed files. Settings come in through LoadInternal, which maps the optional
 * move and rename rules of an OutputInfo onto check boxes, paths and patterns. SaveToInternal
 * turns those back into rules, and UpdateStateInternal maps validator messages onto per-field
 * flags and texts. Setters that change settings call OnChange, while the validation-result setters
 * only notify bindings. On a culture change, UpdateInternal rebuilds the mode list and the keyword
 * list so that translated texts are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using static Ixviro.Wpf.Controls.HighlightTextBox;

namespace Ixviro.Cooltweak.UI.Controls.OutputOptions
{
    /// <summary>
    /// View model for the move and rename output options, built on the shared output-option panel
    /// base with the MoveAndRename category.
    /// </summary>
    public class MoveRenamePanelVM : OutputOptionPanelBaseVM
    {
        /// <summary>
        /// Modes offered to the user, rebuilt by UpdateOutputModes; in live mode the Ask mode is
        /// left out.
        /// </summary>
        protected readonly ObservableCollection<OutputInfo.OutputModes> moveModeList = new ObservableCollection<OutputInfo.OutputModes>();
        /// <summary>
        /// Starts as Custom, which the constructor's default options also select.
        /// </summary>
        protected OutputInfo.OutputModes selectedMoveMode = OutputInfo.OutputModes.Custom;

        /// <summary>
        /// One entry per renaming pattern; the list is refilled by InitializeRenameKeywords.
        /// </summary>
        protected readonly ObservableCollection<RenameKeywordVM> renameFileKeywords = new ObservableCollection<RenameKeywordVM>();
        /// <summary>
        /// Highlight styles, one per keyword markup string, built once in the constructor from
        /// RenameFileKeywords.
        /// </summary>
        protected readonly IList<KeywordStyleInfo> renameFileKeywordsStyles = new List<KeywordStyleInfo>();
        /// <summary>
        /// Single-character strings of the characters the platform forbids in file names, excluding
        /// the null character.
        /// </summary>
        protected readonly IList<string> renameFileInvalidTokens = new List<string>();

        /// <summary>
        /// When true, UpdateOutputModes drops the Ask mode from the list.
        /// </summary>
        protected bool isLiveMode;

        /// <summary>
        /// Settings and validation state for moving the processed file; the Valid flag starts true
        /// so no error shows before the first validation.
        /// </summary>
        protected bool isMoveProcessedFileChecked;
        protected bool isMoveProcessedFileValid = true;
        protected string moveProcessedFilePath;
        protected string moveProcessedFileMessage;

        /// <summary>
        /// Defaults to true, but LoadInternal overwrites it from the loaded move rule.
        /// </summary>
        protected bool isOpenNewWindowAtDropLocationChecked = true;

        /// <summary>
        /// Settings and validation state for renaming the processed file; the helper flag only
        /// drives visibility.
        /// </summary>
        protected bool isRenameProcessedFileChecked;
        protected string renameProcessedFilePattern;
        protected bool isProcessedFileRenameHelperVisible;
        protected bool isRenameProcessedFileValid = true;
        protected string renameProcessedFileMessage;

        /// <summary>
        /// Settings and validation state for moving the original file.
        /// </summary>
        protected bool isMoveInitialFileChecked;
        protected bool isMoveInitialFileValid = true;
        protected string moveInitialFilePath;
        protected string moveInitialFileMessage;

        /// <summary>
        /// Settings and validation state for renaming the original file.
        /// </summary>
        protected bool isRenameInitialFileChecked;
        protected string renameInitialFilePattern;
        protected bool isInitialFileRenameHelperVisible;
        protected bool isRenameInitialFileValid = true;
        protected string renameInitialFileMessage;

        /// <summary>
        /// Initializes a new instance of the MoveRenamePanelVM class.
        /// </summary>
        public MoveRenamePanelVM() :
            base(MainVM.OutputOptionsCategories.MoveAndRename)
        {
            // Fills the mode list first, so that later SelectedMoveMode assignments pass the
            // setter's membership check.
            UpdateOutputModes();
            InitializeRenameKeywords();

            // Each keyword variant of each pattern gets a bold style in the CoreColor brush.
            // FindResource requires a running WPF Application that defines that resource, and it
            // throws if the key is missing.
            RenameFileKeywordsStyles.Clear();
            foreach (var keyword in RenameFileKeywords)
            {
                foreach (var renameKeyword in keyword.Keywords ?? new List<string>())
                {
                    RenameFileKeywordsStyles.Add(new KeywordStyleInfo
                                                    {
                                                        FontWeight = FontWeights.Bold,
                                                        Foreground = (SolidColorBrush)Application.Current.FindResource("CoreColor"),
                                                        Text = renameKeyword
                                                    });
                }
            }
            // Tells bindings to recompute the example now that the keyword data exists.
            OnPropertyChanged("RenameProcessedFileExampleText");

            RenameFileInvalidTokens.Clear();
            // The null character is excluded from the invalid-name list, and each remaining
            // character becomes a one-character token.
            foreach (var invalidChar in Path.GetInvalidFileNameChars()
                                                .Where(c => c != '\0')
                                                .Select(c => c.ToString() ?? ""))
            {
                RenameFileInvalidTokens.Add(invalidChar);
            }

            OnPropertyChanged("RenameProcessedFilePattern");

            // Default settings: a single output in Custom mode that moves the processed file into
            // the process's current directory and opens a new window there. Through LoadInternal
            // this leaves IsMoveProcessedFileChecked and IsOpenNewWindowAtDropLocationChecked
            // true.
            var defaultOptions = new OutputInfo
                             {
                                OutputType = OutputInfo.OutputTypes.Single,
                                OutputMode = OutputInfo.OutputModes.Custom,
                                NewFileMoveRule = new MoveOutputRule
                                                    {
                                                        IsNewWindowOpened = true,
                                                        Target = MoveOutputRule.MoveTargets.New,
                                                        DirectoryPath = Environment.CurrentDirectory,
                                                    }
                            };
            // The same object is passed as both arguments to the base Load.
            Load(defaultOptions, defaultOptions);

            // Clears the base loading flag only after all defaults have been applied.
            IsLoading = false;
        }

        /// <summary>
        /// Maps each optional rule to a check box plus its value. Move rules count as enabled only
        /// when they are non-null and have a non-empty directory. Rename rules count as enabled
        /// whenever they are non-null, even with an empty pattern.
        /// </summary>
        protected override void LoadInternal(OutputInfo outputOptions)
        {
            // Ignored by the setter if the mode is not in the current list, for example Ask while
            // in live mode.
            SelectedMoveMode = outputOptions.OutputMode;

            var moveInput = outputOptions.OriginalFileMoveRule;
            IsMoveInitialFileChecked = moveInput != null && !String.IsNullOrEmpty(moveInput.DirectoryPath);
            MoveInitialFilePath = moveInput != null ? moveInput.DirectoryPath : null;

            var renameInput = outputOptions.OriginalFileRenameRule;
            IsRenameInitialFileChecked = renameInput != null;
            // A missing rule or an empty pattern falls back to the default pattern, so the text
            // box is never blank; any other pattern is normalized first.
            RenameInitialFilePattern = renameInput == null || String.IsNullOrEmpty(renameInput.Pattern) ? RenameOutputRule.GetDefaultRenamePattern() : RenameOutputRule.GetNormalizedPattern(renameInput.Pattern);

            var moveOutput = outputOptions.NewFileMoveRule;
            IsMoveProcessedFileChecked = moveOutput != null && !String.IsNullOrEmpty(moveOutput.DirectoryPath);
            MoveProcessedFilePath = moveOutput != null ? moveOutput.DirectoryPath : null;
            // False whenever there is no processed-file move rule.
            IsOpenNewWindowAtDropLocationChecked = moveOutput != null && moveOutput.IsNewWindowOpened;

            var renameOutput = outputOptions.NewFileRenameRule;
            IsRenameProcessedFileChecked = renameOutput != null;
            RenameProcessedFilePattern = renameOutput == null || String.IsNullOrEmpty(renameOutput.Pattern) ? RenameOutputRule.GetDefaultRenamePattern() : RenameOutputRule.GetNormalizedPattern(renameOutput.Pattern);
        }

        /// <summary>
        /// Writes the panel state into the given instance and returns that same instance. Each
        /// unchecked option sets its rule to null, so any path or pattern still typed in the panel
        /// is not saved.
        /// </summary>
        protected override OutputInfo SaveToInternal(OutputInfo outputOptions)
        {
            outputOptions.OutputMode = SelectedMoveMode;

            if (IsMoveInitialFileChecked)
            {
                // Original-file moves use the Original target and carry no new-window flag.
                outputOptions.OriginalFileMoveRule = new MoveOutputRule
                                                                    {
                                                                        Target = MoveOutputRule.MoveTargets.Original,
                                                                        DirectoryPath = MoveInitialFilePath,
                                                                    };
            }
            else
            {
                outputOptions.OriginalFileMoveRule = null;
            }

            if (IsRenameInitialFileChecked)
            {
                outputOptions.OriginalFileRenameRule = new RenameOutputRule
                                                                        {
                                                                            Target = RenameOutputRule.RenameTargets.Original,
                                                                            Pattern = RenameInitialFilePattern,
                                                                        };
            }
            else
            {
                outputOptions.OriginalFileRenameRule = null;
            }

            if (IsMoveProcessedFileChecked)
            {
                // Only the processed-file move rule stores the new-window choice.
                outputOptions.NewFileMoveRule = new MoveOutputRule
                                                                {
                                                                    Target = MoveOutputRule.MoveTargets.New,
                                                                    DirectoryPath = MoveProcessedFilePath,
                                                                    IsNewWindowOpened = IsOpenNewWindowAtDropLocationChecked
                                                                };
            }
            else
            {
                outputOptions.NewFileMoveRule = null;
            }

            if (IsRenameProcessedFileChecked)
            {
                outputOptions.NewFileRenameRule = new RenameOutputRule
                                                            {
                                                                Target = RenameOutputRule.RenameTargets.New,
                                                                Pattern = RenameProcessedFilePattern,
                                                            };
            }
            else
            {
                outputOptions.NewFileRenameRule = null;
            }

            return outputOptions;
        }

        /// <summary>
        /// Resets all four field Valid flags, runs the move/rename validator on the given options
        /// and marks the fields that the messages name. Message texts are not cleared here, so a
        /// field's message only has meaning while its Valid flag is false.
        /// </summary>
        protected override void UpdateStateInternal(OutputInfo outputOptions)
        {
            this.IsMoveProcessedFileValid = true;
            this.IsRenameProcessedFileValid = true;

            IList<GlobalValidator.CommandValidationMessage> validationMessages = null;
            // The validator returns an overall state and fills the list of messages, each tagged
            // with the ObjectId of the field it concerns.
            GlobalValidator.CommandValidationStates state = GlobalValidator.GetOutputOptionsMoveRenamePanelState(outputOptions, out validationMessages);

            this.IsMoveInitialFileValid = true;
            this.IsRenameInitialFileValid = true;
            string warning = null;
            int modificationCount = 0;
            // Messages for the four known fields set that field's flag and text; a later message
            // for the same field replaces the earlier text. Messages with any other ObjectId are
            // translated and concatenated into the panel warning.
            foreach (var message in validationMessages)
            {
                if (message.ObjectId == "MoveInitialFile")
                {
                    IsMoveInitialFileValid = false;
                    MoveInitialFileMessage = Translator.GetString(message.Code);
                }
                else if (message.ObjectId == "RenameInitialFile")
                {
                    IsRenameInitialFileValid = false;
                    RenameInitialFileMessage = Translator.GetString(message.Code);
                }
                else if (message.ObjectId == "MoveProcessedFile")
                {
                    IsMoveProcessedFileValid = false;
                    MoveProcessedFileMessage = Translator.GetString(message.Code);
                }
                else if (message.ObjectId == "RenameProcessedFile")
                {
                    IsRenameProcessedFileValid = false;
                    RenameProcessedFileMessage = Translator.GetString(message.Code);
                }
                else
                {
                    // Concatenating onto the initial null gives just the translated text on the
                    // first match.
                    warning += Translator.GetString(message.Code);
                }
            }

            // Only the Error state makes the panel invalid; other states still count as valid.
            IsValid = state != GlobalValidator.CommandValidationStates.Error;

            // When in error but no unmatched message produced a warning, a generic one is used:
            // the singular text for exactly one message, or a count such as 3 formatted into the
            // plural text.
            if (!IsValid && String.IsNullOrEmpty(warning))
            {
                if (validationMessages.Count == 1)
                    warning = Translator.GetString("CommandValidationCodes.WarningFilesFound");
                else
                    warning = String.Format(Translator.GetString("CommandValidationCodes.WarningFilesFoundMany"), validationMessages.Count);
            }
            WarningMessage = warning;

            // Counts the checked options among moving the original file, renaming the processed
            // file and renaming the original file, for example 2 when both renames are checked.
            modificationCount = 0;
            if (IsMoveInitialFileChecked) modificationCount++;
            if (isRenameProcessedFileChecked) modificationCount++;
            if (IsRenameInitialFileChecked) modificationCount++;

            ModificationCount = modificationCount;
        }

        /// <summary>
        /// Runs the base culture update and then rebuilds the translated lists.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);

            // The mode is saved before the list is rebuilt and then assigned again, so the setter
            // re-raises the mode and panel-visibility notifications and keeps the selection when
            // it is still offered.
            var currentMoveMode = this.SelectedMoveMode;

            UpdateOutputModes();
            InitializeRenameKeywords();
            this.SelectedMoveMode = currentMoveMode;
            // Revalidates so that the messages are translated again in the new culture.
            UpdateState();
        }

        #region events
        /// <summary>
        /// Move file's directory browse request event
        /// </summary>
        public event EventHandler InitialFilesDirectoryBrowseRequest;
        /// <summary>
        /// Raises the event with empty arguments, only if it has subscribers.
        /// </summary>
        public void OnInitialFilesDirectoryBrowseRequest()
        {
            if (InitialFilesDirectoryBrowseRequest != null)
                InitialFilesDirectoryBrowseRequest(this, new EventArgs());
        }
        /// <summary>
        /// Raised with empty arguments for subscribers to focus the original-file rename input.
        /// </summary>
        public event EventHandler InitialFilesRenameFocusRequest;
        public void OnInitialFilesRenameFocusRequest()
        {
            if (InitialFilesRenameFocusRequest != null)
                InitialFilesRenameFocusRequest(this, new EventArgs());
        }

        /// <summary>
        /// Move file's directory browse request event
        /// </summary>
        public event EventHandler ProcessedFilesDirectoryBrowseRequest;
        public void OnProcessedFilesDirectoryBrowseRequest()
        {
            if (ProcessedFilesDirectoryBrowseRequest != null)
                ProcessedFilesDirectoryBrowseRequest(this, new EventArgs());
        }
        /// <summary>
        /// Raised with empty arguments for subscribers to focus the processed-file rename input.
        /// </summary>
        public event EventHandler ProcessedFilesRenameFocusRequest;
        public void OnProcessedFilesRenameFocusRequest()
        {
            if (ProcessedFilesRenameFocusRequest != null)
                ProcessedFilesRenameFocusRequest(this, new EventArgs());
        }
        #endregion

        #region properties
        /// <summary>
        /// Acts only on an actual change; rebuilding the mode list can move the selection off Ask.
        /// </summary>
        public bool IsLiveMode
        {
            get { return isLiveMode; }
            set
            {
                if (isLiveMode != value)
                {
                    isLiveMode = value;
                    OnPropertyChanged("IsLiveMode");
                    UpdateOutputModes();
                }
            }
        }

        public ObservableCollection<OutputInfo.OutputModes> MoveModeList
        {
            get { return moveModeList; }
        }

        /// <summary>
        /// Values missing from MoveModeList are silently ignored. Any accepted value re-raises the
        /// mode and the four panel-visibility notifications, but OnChange fires only when the mode
        /// actually differs.
        /// </summary>
        public OutputInfo.OutputModes SelectedMoveMode
        {
            get { return selectedMoveMode; }
            set
            {
                if (!MoveModeList.Contains(value)) 
                    return;

                var isChanged = selectedMoveMode != value;
                selectedMoveMode = value;
                OnPropertyChanged("SelectedMoveMode");
                OnPropertyChanged("IsAskModePanelVisible");
                OnPropertyChanged("IsOverwriteModePanelVisible");
                OnPropertyChanged("IsCustomModePanelVisible");
                OnPropertyChanged("IsNoOutputFileModePanelVisible");
                if (isChanged)
                {
                    OnChange();
                }
            }
        }
        /// <summary>
        /// Exactly one of these four flags is true for a selected mode among Custom, Overwrite, Ask
        /// and NoOutputFile.
        /// </summary>
        public bool IsCustomModePanelVisible { get { return SelectedMoveMode == OutputInfo.OutputModes.Custom; } }
        public bool IsOverwriteModePanelVisible { get { return SelectedMoveMode == OutputInfo.OutputModes.Overwrite; } }
        public bool IsAskModePanelVisible { get { return SelectedMoveMode == OutputInfo.OutputModes.Ask; } }
        public bool IsNoOutputFileModePanelVisible { get { return SelectedMoveMode == OutputInfo.OutputModes.NoOutputFile; } }

        public ObservableCollection<RenameKeywordVM> RenameFileKeywords
        {
            get { return renameFileKeywords; }
        }
        public IList<KeywordStyleInfo> RenameFileKeywordsStyles
        {
            get { return renameFileKeywordsStyles; }
        }
        public IList<string> RenameFileInvalidTokens
        {
            get { return renameFileInvalidTokens; }
        }

        /// <summary>
        /// Combined flags that the check-box setters re-notify so that dependent bindings update.
        /// </summary>
        public bool IsInitialFileMoveRename { get { return IsMoveInitialFileChecked || IsRenameInitialFileChecked; } }

        public bool IsProcessedFileMoveRename { get { return IsMoveProcessedFileChecked || IsRenameProcessedFileChecked; } }

        /// <summary>
        /// This setter and the path, pattern and new-window setters below notify without comparing
        /// values and always call OnChange.
        /// </summary>
        public bool IsMoveProcessedFileChecked
        {
            get { return isMoveProcessedFileChecked; }
            set
            {
                isMoveProcessedFileChecked = value;
                OnPropertyChanged("IsMoveProcessedFileChecked");
                OnPropertyChanged("IsProcessedFileMoveRename");
                OnChange();
            }
        }
        public string MoveProcessedFilePath
        {
            get { return moveProcessedFilePath; }
            set
            {
                moveProcessedFilePath = value;
                OnPropertyChanged("MoveProcessedFilePath");
                OnChange();
            }
        }
        /// <summary>
        /// The validity and message setters only notify and do not call OnChange;
        /// UpdateStateInternal writes them.
        /// </summary>
        public bool IsMoveProcessedFileValid
        {
            get { return isMoveProcessedFileValid; }
            set
            {
                isMoveProcessedFileValid = value;
                OnPropertyChanged("IsMoveProcessedFileValid");
            }
        }
        public string MoveProcessedFileMessage
        {
            get { return moveProcessedFileMessage; }
            set
            {
                moveProcessedFileMessage = value;
                OnPropertyChanged("MoveProcessedFileMessage");
            }
        }

        public bool IsOpenNewWindowAtDropLocationChecked
        {
            get { return isOpenNewWindowAtDropLocationChecked; }
            set
            {
                isOpenNewWindowAtDropLocationChecked = value;
                OnPropertyChanged("IsOpenNewWindowAtDropLocationChecked");
                OnChange();
            }
        }

        public bool IsRenameProcessedFileChecked
        {
            get { return isRenameProcessedFileChecked; }
            set
            {
                isRenameProcessedFileChecked = value;
                OnPropertyChanged("IsRenameProcessedFileChecked");
                OnPropertyChanged("IsProcessedFileMoveRename");
                OnChange();
            }
        }
        public string RenameProcessedFilePattern
        {
            get { return renameProcessedFilePattern; }
            set
            {
                renameProcessedFilePattern = value;
                OnPropertyChanged("RenameProcessedFilePattern");
                OnPropertyChanged("RenameProcessedFileExampleText");
                OnChange();
            }
        }
        /// <summary>
        /// Recomputed on every read from the current pattern and a translated sample source file
        /// name; the pattern setter notifies it.
        /// </summary>
        public string RenameProcessedFileExampleText
        {
            get { return RenameOutputRule.GetExampleRenameFor(RenameProcessedFilePattern, Translator.GetString("OutputOptions.RenameExampleSourceFileName")); }
        }
        /// <summary>
        /// Helper visibility is display state only and does not call OnChange.
        /// </summary>
        public bool IsProcessedFileRenameHelperVisible
        {
            get { return isProcessedFileRenameHelperVisible; }
            set
            {
                isProcessedFileRenameHelperVisible = value;
                OnPropertyChanged("IsProcessedFileRenameHelperVisible");
            }
        }
        public bool IsRenameProcessedFileValid
        {
            get { return isRenameProcessedFileValid; }
            set
            {
                isRenameProcessedFileValid = value;
                OnPropertyChanged("IsRenameProcessedFileValid");
            }
        }
        public string RenameProcessedFileMessage
        {
            get { return renameProcessedFileMessage; }
            set
            {
                renameProcessedFileMessage = value;
                OnPropertyChanged("RenameProcessedFileMessage");
            }
        }

        public bool IsMoveInitialFileChecked
        {
            get { return isMoveInitialFileChecked; }
            set
            {
                isMoveInitialFileChecked = value;
                OnPropertyChanged("IsMoveInitialFileChecked");
                OnPropertyChanged("IsInitialFileMoveRename");
                OnChange();
            }
        }
        public string MoveInitialFilePath
        {
            get { return moveInitialFilePath; }
            set
            {
                moveInitialFilePath = value;
                OnPropertyChanged("MoveInitialFilePath");
                OnChange();
            }
        }
        public bool IsMoveInitialFileValid
        {
            get { return isMoveInitialFileValid; }
            set
            {
                isMoveInitialFileValid = value;
                OnPropertyChanged("IsMoveInitialFileValid");
            }
        }
        public string MoveInitialFileMessage
        {
            get { return moveInitialFileMessage; }
            set
            {
                moveInitialFileMessage = value;
                OnPropertyChanged("MoveInitialFileMessage");
            }
        }

        public bool IsRenameInitialFileChecked
        {
            get { return isRenameInitialFileChecked; }
            set
            {
                isRenameInitialFileChecked = value;
                OnPropertyChanged("IsRenameInitialFileChecked");
                // Also raises a HasError notification in addition to the flag and the combined
                // flag.
                OnPropertyChanged("HasError");
                OnPropertyChanged("IsInitialFileMoveRename");
                OnChange();
            }
        }
        public string RenameInitialFilePattern
        {
            get { return renameInitialFilePattern; }
            set
            {
                renameInitialFilePattern = value;
                OnPropertyChanged("RenameInitialFilePattern");
                OnPropertyChanged("RenameInitialFileExampleText");
                OnChange();
            }
        }
        /// <summary>
        /// Recomputed on every read from the original-file pattern and the same translated sample
        /// name.
        /// </summary>
        public string RenameInitialFileExampleText
        {
            get { return RenameOutputRule.GetExampleRenameFor(RenameInitialFilePattern, Translator.GetString("OutputOptions.RenameExampleSourceFileName")); }
        }
        public bool IsInitialFileRenameHelperVisible
        {
            get { return isInitialFileRenameHelperVisible; }
            set
            {
                isInitialFileRenameHelperVisible = value;
                OnPropertyChanged("IsInitialFileRenameHelperVisible");
            }
        }
        public bool IsRenameInitialFileValid
        {
            get { return isRenameInitialFileValid; }
            set
            {
                isRenameInitialFileValid = value;
                OnPropertyChanged("IsRenameInitialFileValid");
            }
        }
        public string RenameInitialFileMessage
        {
            get { return renameInitialFileMessage; }
            set
            {
                renameInitialFileMessage = value;
                OnPropertyChanged("RenameInitialFileMessage");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Lists every enum value in declaration order, skipping Ask only in live mode. If the
        /// current selection is no longer listed, it falls back to the first remaining mode, so
        /// going live while Ask is selected switches to the first listed mode.
        /// </summary>
        private void UpdateOutputModes()
        {
            this.MoveModeList.Clear();
            foreach (OutputInfo.OutputModes mode in Enum.GetValues(typeof(OutputInfo.OutputModes)))
            {
                if (!this.IsLiveMode || mode != OutputInfo.OutputModes.Ask)
                    this.MoveModeList.Add(mode);
            }

            if (!MoveModeList.Contains(SelectedMoveMode))
            {
                SelectedMoveMode = this.MoveModeList.FirstOrDefault();
            }
        }

        /// <summary>
        /// Builds one entry per pattern in RenameOutputRule.RenammingPatterns. Keyword is the
        /// markup of the pattern's first keyword, Keywords holds the markup of all of them, and
        /// Description is translated from the key "RenamePattern.&lt;pattern&gt;.Help".
        /// </summary>
        private void InitializeRenameKeywords()
        {
            RenameFileKeywords.Clear();
            foreach (var keywordInfo in RenameOutputRule.RenammingPatterns)
            {
                RenameFileKeywords.Add(new RenameKeywordVM
                {
                    Pattern = keywordInfo.Key,
                    Keyword = RenameOutputRule.GetKeywordMarkup(keywordInfo.Value.FirstOrDefault()),
                    Keywords = (from k in keywordInfo.Value select RenameOutputRule.GetKeywordMarkup(k)).ToList(),
                    Description = Translator.GetString(String.Format("RenamePattern.{0}.Help", keywordInfo.Key)),
                });
            }
        }
        #endregion
    }
}
