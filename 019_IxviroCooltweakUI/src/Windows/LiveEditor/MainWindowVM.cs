/*
 * Drives a WPF live editor. Files dropped or loaded into a shared file list are shown one at a
 * time or as a group, while resize, watermark and share panels and three output-option panels
 * describe a processing command. Changes in any panel reach OnCommandChanged, which rebuilds the
 * command with GetCurrentCommand and has GlobalValidator set CommandState, and the start and
 * add-menu buttons are enabled from that state. SetCommand loads a saved command into the panels
 * and keeps it, so Share operations it holds are put back into each rebuilt command. Watermark
 * settings are rendered as preview layers over the single-file view, and watermark deletions are
 * recorded with the shared undo manager so an undo can restore them. Clear must be called when the
 * window closes, to detach handlers from the application-wide managers and dispose the message
 * timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Timers;
using System.Collections.Specialized;
using System.Globalization;
using Ixviro.Core;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.UI.Controls.LiveEditor;
using Ixviro.Media;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.UI.Controls.Map;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Common.Data;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Core.Enums;
using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Core.Exceptions;
using Ixviro.Media.IO;
using Ixviro.Cooltweak.Web.Requests.V3;
using CommandValidationStates = Ixviro.Cooltweak.Common.GlobalValidator.CommandValidationStates;
using CommandValidationMessage = Ixviro.Cooltweak.Common.GlobalValidator.CommandValidationMessage;

namespace Ixviro.Cooltweak.UI.Windows.LiveEditor
{
    /// <summary>
    /// Owns every child view model as a readonly field or a property created in the constructor, so
    /// the event subscriptions made there hold for the life of this instance.
    /// </summary>
    public class MainWindowVM : EditorWindowBaseVM
    {
        #region " -- Events -- "

        /// <summary>
        /// Raised only when no dialog host window is open, or when the user picks the discard
        /// option in the quit dialog.
        /// </summary>
        public event EventHandler Cancel;

        /// <summary>
        /// Asks for confirmation before closing. It takes the first open window that implements
        /// IDialogHost, fills a two-button dialog with the files whose metadata was modified (which
        /// may be none), shows it and returns at once. Cancel then fires only from
        /// ModalQuitConfirmDialogBox_ButtonClick. With no dialog host window open, it cancels
        /// straight away.
        /// </summary>
        public void OnCancel()
        {
            foreach (var dialogHost in Application.Current.Windows)
            {
                if (dialogHost is IDialogHost)
                {
                    // The multi-button template is looked up in the host window's resources, so
                    // that window must be able to resolve it.
                    var dialogTemplate = (dialogHost as FrameworkElement).FindResource("MessageBoxMultiButtonsTemplate") as DataTemplate;

                    var messageBoxVm = new LiveEditorConfirmQuitVM(dialogHost as IDialogHost);
                    // Only the ignoreChanges action leads to cancelling; the cancel button just
                    // closes the dialog after the click handler detaches.
                    messageBoxVm.Buttons.Add(new DialogBoxVM.DialogButtonVM()
                    {
                        Action = "ignoreChanges",
                        Label = Translator.GetString("common-i-do-not-want-to-keep-changes")
                    });
                    messageBoxVm.Buttons.Add(new DialogBoxVM.DialogButtonVM()
                    {
                        Action = "cancel",
                        Label = Translator.GetString("common-cancel")
                    });

                    // Only files whose metadata was modified are listed, so the dialog shows the
                    // edits that would be lost.
                    foreach (var f in EditorCommonView.Files.Where(f => f.IsMetadataModified))
                    {
                        messageBoxVm.UpdatedDocuments.Add(f);
                    }

                    // The handler removes itself on the first click, so showing the dialog again
                    // does not stack subscriptions.
                    messageBoxVm.ButtonClick += ModalQuitConfirmDialogBox_ButtonClick;
                    (dialogHost as IDialogHost).ShowDialog(dialogTemplate, messageBoxVm);

                    return;
                }
            }

            OnCancelInternal();
        }

        /// <summary>
        /// IsValidated becomes false only when a subscriber exists; with no Cancel handler it keeps
        /// its previous value, null at start.
        /// </summary>
        private void OnCancelInternal()
        {
            if (Cancel != null)
            {
                Cancel(this, null);
                IsValidated = false;
            }
        }

        /// <summary>
        /// Carries a ProcessValidationInfo built on demand from the current command and the
        /// supported files with their edits.
        /// </summary>
        public event EventHandler<EventArgs<ProcessValidationInfo>> Validate;
        /// <summary>
        /// Builds the validation info only when someone listens, then marks the editor validated;
        /// without a subscriber nothing is built and IsValidated is unchanged.
        /// </summary>
        public void OnValidate()
        {
            if (Validate != null)
            {
                Validate(this, new EventArgs<ProcessValidationInfo>(GetProcessValidationInfo()));
                IsValidated = true;
            }
        }

        public event EventHandler<EventArgs<UserMessageBoxVM>> DialogRequest;
        /// <summary>
        /// Hands a message box model to whoever shows dialogs; does nothing when no handler is
        /// attached.
        /// </summary>
        public void OnDialogRequest(UserMessageBoxVM vm)
        {
            if (DialogRequest != null)
            {
                DialogRequest(this, new EventArgs<UserMessageBoxVM>(vm));
            }
        }
        #endregion

        #region " -- Enums -- "

        /// <summary>
        /// The two left-panel tabs; the tab selected decides which of the two group selections
        /// below is reset.
        /// </summary>
        public enum LeftTabs
        {
            Actions, OutputOptions
        }

        /// <summary>
        /// None means no operation panel is open; each other value marks exactly one of the resize,
        /// watermark or share panels as selected.
        /// </summary>
        public enum OperationTypeGroups
        {
            None, Resize, Watermark, Share
        }

        /// <summary>
        /// None means no output panel is open; each other value marks exactly one of the
        /// move-and-rename, quality or event-command panels as selected.
        /// </summary>
        public enum OutputOptionsTypeGroups
        {
            None, MoveAndRename, QualityProperties, EventCommands
        }

        #endregion

        #region " -- Properties -- "

        private bool isFileDragAndDropEnabled;
        /// <summary>
        /// The constructor sets it to true; while it is false, a drag gets no effect and a drop
        /// only resets the drag state.
        /// </summary>
        public bool IsFileDragAndDropEnabled
        {
            get { return this.isFileDragAndDropEnabled; }
            set
            {
                this.isFileDragAndDropEnabled = value;
                this.OnPropertyChanged("IsFileDragAndDropEnabled");
            }
        }

        private bool isInDragAndDropMode;
        /// <summary>
        /// True while files hover over the window; OnFileDragEnter sets it and both leave and drop
        /// reset it.
        /// </summary>
        public bool IsInDragAndDropMode
        {
            get { return this.isInDragAndDropMode; }
            set
            {
                this.isInDragAndDropMode = value;
                this.OnPropertyChanged("IsInDragAndDropMode");
            }
        }

        private string dragAndDropLabel;
        /// <summary>
        /// Text shown during a drag: the invalid, import or no-input message set by the drag
        /// handlers.
        /// </summary>
        public string DragAndDropLabel
        {
            get { return this.dragAndDropLabel; }
            set
            {
                this.dragAndDropLabel = value;
                this.OnPropertyChanged("DragAndDropLabel");
            }
        }

        private LeftTabs selectedLeftTab;
        /// <summary>
        /// Besides notifying, every set records a tab click in the live-editor statistics and
        /// resets the group selection of the other tab. There is no equality check, so selecting
        /// the same tab again is also counted.
        /// </summary>
        public LeftTabs SelectedLeftTab
        {
            get { return this.selectedLeftTab; }
            set
            {
                this.selectedLeftTab = value;
                this.OnPropertyChanged("SelectedLeftTab");

                ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(report =>
                {
                    if (this.SelectedLeftTab == LeftTabs.Actions)
                    {
                        report.LiveEditor.IsActionTabClick = true;
                    }
                    else if (this.SelectedLeftTab == LeftTabs.OutputOptions)
                    {
                        report.LiveEditor.IsOutputOptionsClick = true;
                    }
                });

                if (this.SelectedLeftTab == LeftTabs.OutputOptions)
                {
                    this.SelectedOperationTypeGroup = OperationTypeGroups.None;
                }
                else
                {
                    this.SelectedOutputOptionsTypeGroup = OutputOptionsTypeGroups.None;
                }
            }
        }

        private OperationTypeGroups selectedOperationTypeGroup;
        /// <summary>
        /// Selecting a group flags only the matching operator panel as selected and resets the
        /// output-options group. The equality guard makes this setter and
        /// SelectedOutputOptionsTypeGroup stop calling each other, because the second nested call
        /// sees an unchanged value and returns.
        /// </summary>
        public OperationTypeGroups SelectedOperationTypeGroup
        {
            get { return this.selectedOperationTypeGroup; }
            set
            {
                if (this.selectedOperationTypeGroup != value)
                {
                    this.selectedOperationTypeGroup = value;
                    this.OnPropertyChanged("SelectedOperationTypeGroup");

                    this.ResizeOptions.IsSelected = (value == OperationTypeGroups.Resize);
                    this.WatermarkOptions.IsSelected = (value == OperationTypeGroups.Watermark);
                    this.ShareOptions.IsSelected = (value == OperationTypeGroups.Share);
                    this.SelectedOutputOptionsTypeGroup = OutputOptionsTypeGroups.None;
                }
            }
        }

        private OutputOptionsTypeGroups selectedOutputOptionsTypeGroup;
        /// <summary>
        /// Counterpart of SelectedOperationTypeGroup for the output panels: it resets the operation
        /// group to None, then flags the panel that matches the requested value.
        /// </summary>
        public OutputOptionsTypeGroups SelectedOutputOptionsTypeGroup
        {
            get { return this.selectedOutputOptionsTypeGroup; }
            set
            {
                if (this.selectedOutputOptionsTypeGroup != value)
                {
                    this.selectedOutputOptionsTypeGroup = value;
                    this.OnPropertyChanged("SelectedOutputOptionsTypeGroup");

                    this.SelectedOperationTypeGroup = OperationTypeGroups.None;
                    this.MoveRenameOptions.IsSelected = (value == OutputOptionsTypeGroups.MoveAndRename);
                    this.QualityPropertiesOptions.IsSelected = (value == OutputOptionsTypeGroups.QualityProperties);
                    this.EventCommandsOptions.IsSelected = (value == OutputOptionsTypeGroups.EventCommands);
                }
            }
        }


        /// <summary>
        /// Shared file list and edition mode. The single and multiple editors are built around this
        /// same instance, so all three work on the same files.
        /// </summary>
        private readonly FileEditorCommonVM editorCommonView;
        public FileEditorCommonVM EditorCommonView
        {
            get { return this.editorCommonView; }
        }

        public FileEditorSingleVM EditorSingleView { get; private set; }

        public FileEditorMultipleVM EditorMultipleView { get; private set; }

        /// <summary>
        /// Map used to pick a GPS location; its Validate and Cancel events hide it again and leave
        /// modal mode.
        /// </summary>
        private readonly EditableMapVM mapEditableViewmodel;
        public EditableMapVM MapEditableViewmodel
        {
            get { return this.mapEditableViewmodel; }
        }

        /// <summary>
        /// This panel and the five below are created once in the constructor and never replaced, so
        /// the handlers attached there never need to be moved to a new instance.
        /// </summary>
        private readonly ResizeOperatorSettingsVM resizeOptions;
        public ResizeOperatorSettingsVM ResizeOptions { get { return resizeOptions; } }

        private readonly WatermarkOperatorSettingsVM watermarkOptions;
        public WatermarkOperatorSettingsVM WatermarkOptions { get { return watermarkOptions; } }

        private readonly ShareOperatorSettingsVM shareOptions;
        public ShareOperatorSettingsVM ShareOptions { get { return shareOptions; } }

        private readonly MoveAndRenameSettingsVM moveRenameOptions;
        public MoveAndRenameSettingsVM MoveRenameOptions { get { return moveRenameOptions; } }

        private readonly QualityPropertiesSettingsVM qualityPropertiesOptions;
        public QualityPropertiesSettingsVM QualityPropertiesOptions { get { return qualityPropertiesOptions; } }

        private readonly EventCommandSettingsVM eventCommandsOptions;
        public EventCommandSettingsVM EventCommandsOptions { get { return eventCommandsOptions; } }


        /// <summary>
        /// Filled in the constructor with every package known to the LocalizationManager.
        /// </summary>
        protected IList<LocalizedPackageInfo> uiCultures;
        public IList<LocalizedPackageInfo> UiCultures
        {
            get
            {
                return this.uiCultures;
            }
            protected set
            {
                this.uiCultures = value;
                this.OnPropertyChanged("UiCultures");
            }
        }

        protected LocalizedPackageInfo selectedUiCulture;
        /// <summary>
        /// A null value is ignored. Otherwise the application UI culture is switched when the
        /// application implements ILocalizedApplication, and the culture is written into the user
        /// preferences through SaveUserPreferences. Applications without that interface keep their
        /// culture, but the preference is still saved.
        /// </summary>
        public LocalizedPackageInfo SelectedUiCulture
        {
            get
            {
                return this.selectedUiCulture;
            }
            set
            {
                if (value == null)
                    return;

                this.selectedUiCulture = value;

                if (Application.Current is ILocalizedApplication)
                {
                    (Application.Current as ILocalizedApplication).UpdateUiCulture(this.selectedUiCulture.Culture, false);
                }

                this.OnPropertyChanged("SelectedUiCulture");

                var configuration = ConfigurationManager.Current;
                var preferences = configuration.User.Preferences;
                preferences.Culture = selectedUiCulture.Culture;
                configuration.SaveUserPreferences(preferences);
            }
        }

        /// <summary>
        /// Counts the checked operator panels, from 0 to 3, and returns the count as text, or an
        /// empty string when none is checked. With resize and share checked it returns "2".
        /// </summary>
        public string ActionTabLabelSuffix
        {
            get
            {
                var imageActionsCount = 0;

                if (ResizeOptions.IsChecked) imageActionsCount++;
                if (WatermarkOptions.IsChecked) imageActionsCount++;
                if (ShareOptions.IsChecked) imageActionsCount++;

                return (imageActionsCount == 0) ? "" : String.Concat("", imageActionsCount, "");
            }
        }

        /// <summary>
        /// Sums the modification counts of the three output panels and returns the sum as text, or
        /// an empty string when it is 0. Counts of 1, 0 and 2 give "3".
        /// </summary>
        public string OutputOptionsTabLabelSuffix
        {
            get
            {
                var modificationCount = this.MoveRenameOptions.PanelViewModel.ModificationCount;
                modificationCount += this.QualityPropertiesOptions.PanelViewModel.ModificationCount;
                modificationCount += this.EventCommandsOptions.PanelViewModel.ModificationCount;

                return (modificationCount == 0) ? "" : String.Concat("", modificationCount, "");
            }
        }

        private CommandValidationStates commandState;
        /// <summary>
        /// Setting it also notifies the two button properties derived from it, since bindings
        /// cannot see that dependency on their own.
        /// </summary>
        public CommandValidationStates CommandState
        {
            get { return commandState; }
            set
            {
                commandState = value;
                this.OnPropertyChanged("CommandState");
                this.OnPropertyChanged("IsStartButtonEnabled");
                this.OnPropertyChanged("IsAddMenuButtonEnabled");
            }
        }

        /// <summary>
        /// Valid needs at least one supported file. Warning still enables start when a supported
        /// file has modified metadata. OnCommandChanged reports Warning when no operation is
        /// active, so metadata-only edits can run. Any other state disables the button.
        /// </summary>
        public bool IsStartButtonEnabled
        {
            get
            {
                var state = this.CommandState;

                return (state == CommandValidationStates.Valid && this.EditorCommonView.Files.Any(f => f.IsSupportedFile)) ||
                    (state == CommandValidationStates.Warning && this.EditorCommonView.Files.Any(f => f.IsSupportedFile && f.IsMetadataModified));
            }
        }

        protected bool isModalDialogBoxVisible;
        public bool IsModalDialogBoxVisible
        {
            get { return isModalDialogBoxVisible; }
            set
            {
                isModalDialogBoxVisible = value;
                this.OnPropertyChanged("IsModalDialogBoxVisible");
            }
        }

        protected bool isModalUserMessageBoxVisible;
        public bool IsModalUserMessageBoxVisible
        {
            get { return isModalUserMessageBoxVisible; }
            set
            {
                isModalUserMessageBoxVisible = value;
                this.OnPropertyChanged("IsModalUserMessageBoxVisible");
            }
        }

        /// <summary>
        /// Follows the same rule as the start button and is notified together with it whenever
        /// CommandState is set.
        /// </summary>
        public bool IsAddMenuButtonEnabled
        {
            get { return IsStartButtonEnabled; }
        }

        public string errorMessage;
        /// <summary>
        /// Every assignment, including the null written when the timer elapses, stops the hide
        /// timer. ShowErrorMessageFor restarts it afterwards for non-empty text.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                // Clear the timer in case it's been fired already
                MessageDisplayTimer.Stop();

                errorMessage = value;
                this.OnPropertyChanged("ErrorMessage");
                this.OnPropertyChanged("IsErrorMessagePanelVisible");
            }
        }
        /// <summary>
        /// Derived from ErrorMessage and notified from its setter; null and empty text both hide
        /// the panel.
        /// </summary>
        public bool IsErrorMessagePanelVisible
        {
            get { return !String.IsNullOrEmpty(ErrorMessage); }
        }

        protected bool isAsyncLoaderVisible;
        /// <summary>
        /// Driven by the AsyncManager task count: visible while more than zero tasks run.
        /// </summary>
        public bool IsAsyncLoaderVisible
        {
            get { return isAsyncLoaderVisible; }
            set
            {
                isAsyncLoaderVisible = value;
                this.OnPropertyChanged("IsAsyncLoaderVisible");
            }
        }

        protected bool isCommandActionInfoPanelExpanded;
        /// <summary>
        /// Unchanged values raise no notification. The undo manager handlers collapse the panel
        /// when an action is added and expand it when the last action is committed.
        /// </summary>
        public bool IsCommandActionInfoPanelExpanded
        {
            get
            {
                return this.isCommandActionInfoPanelExpanded;
            }
            set
            {
                if (this.isCommandActionInfoPanelExpanded != value)
                {
                    this.isCommandActionInfoPanelExpanded = value;
                    this.OnPropertyChanged("IsCommandActionInfoPanelExpanded");
                }
            }
        }

        protected string commandActionInfoPanelLabel;
        public string CommandActionInfoPanelLabel
        {
            get
            {
                return this.commandActionInfoPanelLabel;
            }
            set
            {
                this.commandActionInfoPanelLabel = value;
                this.OnPropertyChanged("CommandActionInfoPanelLabel");
            }
        }

        /// <summary>
        /// While true, removing a watermark from the collection records no undo action.
        /// </summary>
        public bool IsWatermarkDeletionContext { get; set; }

        /// <summary>
        /// Null until OnValidate or OnCancelInternal runs with a subscriber, then true after
        /// validating and false after cancelling.
        /// </summary>
        public bool? IsValidated { get; protected set; }

        /// <summary>
        /// True only when all three operator panels are valid; OperatorTab_IsValidChanged notifies
        /// it.
        /// </summary>
        public bool IsOperatorTabValid
        {
            get { return ResizeOptions.IsValid && WatermarkOptions.IsValid && ShareOptions.IsValid; }
        }

        public bool IsOutputOptionsTabValid
        {
            get { return MoveRenameOptions.IsValid && QualityPropertiesOptions.IsValid && EventCommandsOptions.IsValid; }
        }

        /// <summary>
        /// True when either tab holds an invalid panel.
        /// </summary>
        public bool HasValidationErrors
        {
            get { return !IsOperatorTabValid || !IsOutputOptionsTabValid; }
        }


        /// <summary>
        /// One-shot timer that clears ErrorMessage when it elapses; ShowErrorMessageFor sets its
        /// interval.
        /// </summary>
        private readonly System.Timers.Timer MessageDisplayTimer;
        /// <summary>
        /// Command last passed to SetCommand, null before the first call and never null after it.
        /// GetCurrentCommand reads its Share operations back.
        /// </summary>
        private CommandInfo originalCommand;
        #endregion

        #region " -- Constructor -- "
        /// <summary>
        /// Creates every child view model, then wires their events to this instance. The common
        /// view is created before the single and multiple editors because they take it as an
        /// argument. Handlers on the resize and watermark panels are attached only after those
        /// panels exist. The final OnCommandChanged gives CommandState its first value.
        /// </summary>
        public MainWindowVM()
        {
            MessageDisplayTimer = new System.Timers.Timer();
            // With AutoReset false, each start raises Elapsed once. Enabled true also starts the
            // timer now with its default interval, and that first Elapsed only sets ErrorMessage
            // to null.
            MessageDisplayTimer.AutoReset = false;
            MessageDisplayTimer.Enabled = true;

            this.isFileDragAndDropEnabled = true;

            this.editorCommonView = new FileEditorCommonVM();
            this.mapEditableViewmodel = new EditableMapVM();

            this.resizeOptions = new ResizeOperatorSettingsVM();
            this.watermarkOptions = new WatermarkOperatorSettingsVM();
            this.shareOptions = new ShareOperatorSettingsVM();
            this.moveRenameOptions = new MoveAndRenameSettingsVM();
            this.qualityPropertiesOptions = new QualityPropertiesSettingsVM();
            this.eventCommandsOptions = new EventCommandSettingsVM();

            this.uiCultures = new List<LocalizedPackageInfo>();
            EditorCommonView.FileEditionModeChangeRequest += EditorCommonView_FileEditionModeChangeRequest;

            EditorSingleView = new FileEditorSingleVM(EditorCommonView);
            EditorMultipleView = new FileEditorMultipleVM(EditorCommonView);

            EditorCommonView.FileEditionModeChanged += EditorCommonView_FileEditionModeChanged;
            EditorCommonView.Files.CollectionChanged += EditorCommonView_FilesCollectionChanged;
            EditorSingleView.SelectedFileChanged += EditorSingleView_SelectedFileChanged;
            EditorSingleView.SelectedFileMetaValueChanged += EditorSingleView_SelectedFileMetaValueChanged;
            EditorMultipleView.SelectedFilesMetaValueChanged += EditorMultipleView_SelectedFilesMetaValueChanged;

            MapEditableViewmodel.Validate += MapEditableViewmodel_Validate;
            MapEditableViewmodel.Cancel += MapEditableViewmodel_Cancel;

            // Replaces the empty list assigned above. The field is set directly, so no change
            // notification is raised during construction.
            this.uiCultures = LocalizationManager.Current.LocalizedPackages.Values.ToList();
            // The field is set rather than the property, so the culture switch and preference save
            // in the setter do not run during construction.
            this.selectedUiCulture = LocalizationManager.Current.GetPackage(ConfigurationManager.Current.User.Preferences.Culture);

            ResizeOptions.IsCheckedChanged += ResizeOptions_IsCheckedChanged;
            ResizeOptions.ResizeSettings.Change += ResizeSettings_Change;
            ResizeOptions.IsValidChanged += OperatorTab_IsValidChanged;

            WatermarkOptions.IsCheckedChanged += WatermarkOptions_IsCheckedChanged;
            WatermarkOptions.SelectedItemChanged += WatermarkOptions_SelectedItemChanged;
            WatermarkOptions.WatermarkPreviewChanged += WatermarkOptions_WatermarkPreviewChanged;
            WatermarkOptions.WatermarkSettings.CollectionChanged += WatermarkSettings_CollectionChanged;

            // Watermarks present at construction get their Change handler here; items added later
            // get theirs in WatermarkSettings_CollectionChanged.
            foreach (var wo in WatermarkOptions.WatermarkSettings)
            {
                wo.WatermarkSettings.Change += WatermarkSettings_Change;
            }

            WatermarkOptions.IsValidChanged += OperatorTab_IsValidChanged;

            ShareOptions.IsCheckedChanged += ShareOptions_IsCheckedChanged;
            ShareOptions.IsValidChanged += OperatorTab_IsValidChanged;

            ShareOptions.SelectionChanged += ShareOptions_SelectionChanged;

            MoveRenameOptions.PanelViewModel.Change += MoveRenameSettings_Change;
            MoveRenameOptions.IsValidChanged += OutputOptionsTab_IsValidChanged;

            QualityPropertiesOptions.PanelViewModel.Change += QualityPropertiesSettings_Change;
            QualityPropertiesOptions.IsValidChanged += OutputOptionsTab_IsValidChanged;

            EventCommandsOptions.PanelViewModel.Change += EventCommandsSettings_Change;
            EventCommandsOptions.IsValidChanged += OutputOptionsTab_IsValidChanged;

            // Out-of-memory errors raised anywhere, including from GetWatermarkPreviewLayer, are
            // shown as a four-second message.
            GlobalEventManager.Current.OutOfMemoryError += GlobalEventManager_OutOfMemoryError;

            MessageDisplayTimer.Elapsed += new ElapsedEventHandler(MessageDisplayTimer_Elapsed);
            AsyncManager.AsyncTaskCountChanged += AsyncManager_AsyncTaskCountChanged;

            #region " -- Undo/Redo -- "

            // These handlers are attached to the application-wide Current instance, which is why
            // Clear removes them again.
            UndoRedoCommandManager.Current.ActionAdded += UndoRedoCommandManager_ActionAdded;
            UndoRedoCommandManager.Current.ActionRemoved += UndoRedoCommandManager_ActionRemoved;
            UndoRedoCommandManager.Current.LastActionCommitted += UndoRedoCommandManager_LastActionCommitted;
            UndoRedoCommandManager.Current.LastActionDiscarded += UndoRedoCommandManager_LastActionDiscarded;
            UndoRedoCommandManager.Current.ActionUndo += UndoRedoCommandManager_ActionUndo;
            #endregion

            OnCommandChanged();
        }

        /// <summary>
        /// Shows the loader while the reported task count is above zero; a count of 0 hides it.
        /// </summary>
        private void AsyncManager_AsyncTaskCountChanged(object sender, EventArgs<int> e)
        {
            this.IsAsyncLoaderVisible = e.Value > 0;
        }


        #endregion

        #region " -- Event Handlers -- "

        /// <summary>
        /// Keeps the selection consistent when switching modes. Entering one-by-one mode shows the
        /// first selected file, or the first file when none is selected, or no file when the list
        /// is empty. Entering multiple mode starts a selection holding only the file that was shown
        /// singly, or an empty selection.
        /// </summary>
        private void EditorCommonView_FileEditionModeChanged(object sender, EventArgs<FileEditorCommonVM.FileEditionModes> e)
        {
            var fileEditionMode = e.Value;

            FilePreviewVM selectedFile;

            switch (fileEditionMode)
            {
                case FileEditorCommonVM.FileEditionModes.OneByOne:
                    selectedFile = EditorCommonView.Files.Where(f => f.IsSelected).FirstOrDefault();

                    if (selectedFile == null)
                    {
                        selectedFile = EditorCommonView.Files.FirstOrDefault();
                    }

                    // Reset before the assignment, so with an empty list the single view ends with
                    // no file rather than the one it showed before.
                    EditorSingleView.SelectedFile = null;

                    if (selectedFile != null)
                    {
                        EditorSingleView.SelectedFile = selectedFile;
                    }
                    break;
                case FileEditorCommonVM.FileEditionModes.Multiple:

                    EditorMultipleView.SetSelectedFiles(null);

                    if (EditorSingleView.SelectedFile != null)
                    {
                        EditorMultipleView.SetSelectedFiles(new List<FilePreviewVM>() { EditorSingleView.SelectedFile });
                    }

                    break;
            }

        }

        /// <summary>
        /// The requested mode is applied to the common view itself, which then raises
        /// FileEditionModeChanged, handled above.
        /// </summary>
        private void EditorCommonView_FileEditionModeChangeRequest(object sender, EventArgs<FileEditorCommonVM.FileEditionModes> e)
        {
            EditorCommonView.FileEditionMode = e.Value;
        }

        /// <summary>
        /// Keeps the per-file handlers in step with the list. Each removed file is detached and
        /// refreshes the start button. Added files are only subscribed here; the refresh comes
        /// later from File_MetaContextLoaded once their metadata loads.
        /// </summary>
        private void EditorCommonView_FilesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (FilePreviewVM f in e.OldItems)
                {
                    f.MetaContextLoaded -= File_MetaContextLoaded;
                    f.MetaValueChanged -= File_MetaValueChanged;

                    this.OnFileChanged();
                }
            }

            if (e.NewItems != null)
            {
                foreach (FilePreviewVM f in e.NewItems)
                {
                    f.MetaContextLoaded += File_MetaContextLoaded;
                    f.MetaValueChanged += File_MetaValueChanged;
                }
            }
        }

        /// <summary>
        /// The watermark file context is updated before rendering, so text watermarks resolve their
        /// patterns against the newly selected file.
        /// </summary>
        private void EditorSingleView_SelectedFileChanged(object sender, EventArgs<FilePreviewVM> e)
        {
            UpdateWatermarksFileContext();
            RenderFileWatermarks(e.Value);
        }

        /// <summary>
        /// Re-renders only the text watermarks whose text uses a rename pattern tied to the changed
        /// metadata field. A change to a field with no patterns returns at once. Each rebuilt layer
        /// replaces, in place, the layer with the same Id, so the stacking order is kept.
        /// </summary>
        private void EditorSingleView_SelectedFileMetaValueChanged(object sender, EventArgs<KeyValuePair<CommonMetaFields, String>> e)
        {
            var keywordPatterns = MetadataReferential.GetRenamePatterns(e.Value.Key);

            if (keywordPatterns.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < WatermarkOptions.WatermarkSettings.Count; i++)
            {
                var item = WatermarkOptions.WatermarkSettings[i];

                if (item.WatermarkSettings.SelectedSource == WatermarkOperationInfo.WatermarkSources.Text && !String.IsNullOrEmpty(item.WatermarkSettings.Text))
                {
                    // Patterns found in the watermark text; a text without patterns cannot depend
                    // on the changed field.
                    var usedPatterns = RenameOutputRule.ExtractPatterns(item.WatermarkSettings.Text);

                    if (usedPatterns.Count == 0)
                    {
                        continue;
                    }

                    // A non-empty intersection means the rendered text depends on the field that
                    // just changed.
                    var intersectionIfExists = keywordPatterns.Intersect(usedPatterns).ToList();

                    if (intersectionIfExists.Count != 0)
                    {
                        var layer = GetWatermarkPreviewLayer(item);

                        if (layer != null)
                        {
                            for (int j = 0; j < EditorSingleView.WatermarkPreviewLayers.Count; j++)
                            {
                                if (EditorSingleView.WatermarkPreviewLayers[j].Id == layer.Id)
                                {
                                    EditorSingleView.WatermarkPreviewLayers[j] = layer;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void EditorMultipleView_SelectedFilesMetaValueChanged(object sender, FileEditorMultipleVM.SelectionMetaValueChangeEventArgs e)
        {

        }

        /// <summary>
        /// Closing the map leaves modal mode in both outcomes. With a marker shown, its coordinates
        /// go to the common view as a GeoLocation; without one, null is sent instead.
        /// </summary>
        private void MapEditableViewmodel_Validate(object sender, EventArgs<GeoLocation> e)
        {
            MapEditableViewmodel.IsVisible = false;
            IsInModalMode = false;

            if (MapEditableViewmodel.IsMarkerVisible)
            {
                GeoLocation generatedCoordinate = new GeoLocation(new GeoLocation.LongitudeLatitude((float)MapEditableViewmodel.Latitude, (float)MapEditableViewmodel.Longitude));
                EditorCommonView.OnGpsLocationChanged(generatedCoordinate);
            }
            else
            {
                EditorCommonView.OnGpsLocationChanged(null);
            }
        }

        /// <summary>
        /// Cancelling only hides the map; no location is sent to the common view.
        /// </summary>
        private void MapEditableViewmodel_Cancel(object sender, EventArgs e)
        {
            MapEditableViewmodel.IsVisible = false;
            IsInModalMode = false;
        }

        /// <summary>
        /// Toggling the resize panel changes both the action count in the tab label and the
        /// command, so both are refreshed.
        /// </summary>
        private void ResizeOptions_IsCheckedChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("ActionTabLabelSuffix");
            OnCommandChanged();
        }

        private void ResizeSettings_Change(object sender, EventArgs e)
        {
            // Any edit of the resize settings can change the command's validity.
            OnCommandChanged();
        }

        /// <summary>
        /// Picking a watermark item opens the watermark group; a null selection leaves the group as
        /// it is.
        /// </summary>
        private void WatermarkOptions_SelectedItemChanged(object sender, EventArgs<WatermarkOperatorSettingsVM.WatermarkItemOptionVM> e)
        {
            if (e.Value != null)
                SelectedOperationTypeGroup = OperationTypeGroups.Watermark;
        }

        /// <summary>
        /// Keeps preview layers, Change handlers and undo history in step with the watermark list.
        /// For each removed item it detaches the handler, removes and clears its preview layer, and
        /// may record an undo action holding a clone of the operation and the old index. Added
        /// items get a handler and a preview layer, and the last one added becomes selected. File
        /// context and command state are refreshed for every change.
        /// </summary>
        private void WatermarkSettings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (WatermarkOperatorSettingsVM.WatermarkItemOptionVM watermark in e.OldItems)
                {
                    if (watermark.WatermarkSettings != null) watermark.WatermarkSettings.Change -= WatermarkSettings_Change;

                    var existingWatermarkPreviewLayer = this.EditorSingleView.WatermarkPreviewLayers.Where(l => l.Id == watermark.Id).FirstOrDefault();

                    if (existingWatermarkPreviewLayer != null)
                    {
                        this.EditorSingleView.WatermarkPreviewLayers.Remove(existingWatermarkPreviewLayer);
                        existingWatermarkPreviewLayer.Clear();
                    }

                    WatermarkItemAction action = null;

                    // Only a Remove action is recorded. Other actions that carry old items, such
                    // as Replace or Move, drop layers but add no undo step, and so does any
                    // removal while IsWatermarkDeletionContext is true.
                    if (e.Action == NotifyCollectionChangedAction.Remove && !this.IsWatermarkDeletionContext)
                    {
                        // A clone of the operation is stored, not the operation object of the
                        // removed item.
                        action = new WatermarkItemAction(CommandActionBase.CommandActions.OperatorDelete, watermark.WatermarkSettings.GetOperation().Clone() as WatermarkOperationInfo);

                        // UndoRedoCommandManager_ActionUndo reinserts the watermark at this index.
                        action.OperationIndex = e.OldStartingIndex;
                    }

                    if (action != null)
                    {
                        // The action is committed before it is handed to the undo manager.
                        action.Commit();

                        UndoRedoCommandManager.Current.AddAction(action);
                    }
                }
            }

            if (e.NewItems != null)
            {
                int insertIndex;

                foreach (WatermarkOperatorSettingsVM.WatermarkItemOptionVM watermark in e.NewItems)
                {
                    watermark.WatermarkSettings.Change += WatermarkSettings_Change;
                    var newLayer = GetWatermarkPreviewLayer(watermark);

                    if (newLayer != null)
                    {
                        // IndexInList is clamped to the layer count, since some watermarks have no
                        // layer. With 2 layers and IndexInList 4, the layer is inserted at index
                        // 2.
                        insertIndex = (watermark.IndexInList > this.EditorSingleView.WatermarkPreviewLayers.Count) ? this.EditorSingleView.WatermarkPreviewLayers.Count : watermark.IndexInList;

                        this.EditorSingleView.WatermarkPreviewLayers.Insert(insertIndex, newLayer);
                    }
                }

                // When several items are added at once, the last one in NewItems is selected.
                this.WatermarkOptions.SelectedWatermarkSettings = e.NewItems.Cast<WatermarkOperatorSettingsVM.WatermarkItemOptionVM>().LastOrDefault();
            }

            this.UpdateWatermarksFileContext();
            this.OnCommandChanged();
        }

        private void WatermarkSettings_Change(object sender, EventArgs e)
        {
            OnCommandChanged();
        }



        /// <summary>
        /// Replaces one watermark's preview layer after its preview changes. Nothing happens for a
        /// null item, or when no layer can be rendered; the old layer then stays. Otherwise the old
        /// layer with the same Id is removed and its Preview set to null before the new layer is
        /// inserted.
        /// </summary>
        private void WatermarkOptions_WatermarkPreviewChanged(object sender, EventArgs<WatermarkOperatorSettingsVM.WatermarkItemOptionVM> e)
        {
            if (e.Value == null)
            {
                return;
            }

            var newLayer = GetWatermarkPreviewLayer(e.Value);

            if (newLayer == null)
            {
                return;
            }

            var existingWatermarkPreviewLayer = this.EditorSingleView.WatermarkPreviewLayers.Where(l => l.Id == newLayer.Id).FirstOrDefault();

            if (existingWatermarkPreviewLayer != null)
            {
                this.EditorSingleView.WatermarkPreviewLayers.Remove(existingWatermarkPreviewLayer);
                existingWatermarkPreviewLayer.Preview = null;
            }

            // The position comes from the currently selected watermark, not from e.Value, and is
            // clamped to the layer count in the same way as in
            // WatermarkSettings_CollectionChanged.
            var insertIndex = (WatermarkOptions.SelectedWatermarkSettings.IndexInList > this.EditorSingleView.WatermarkPreviewLayers.Count) ? this.EditorSingleView.WatermarkPreviewLayers.Count : WatermarkOptions.SelectedWatermarkSettings.IndexInList;

            this.EditorSingleView.WatermarkPreviewLayers.Insert(insertIndex, newLayer);
        }

        /// <summary>
        /// Checking the watermark panel also shows the preview and renders every watermark for the
        /// current file. Unchecking only hides the preview and leaves the existing layers in the
        /// list.
        /// </summary>
        private void WatermarkOptions_IsCheckedChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("ActionTabLabelSuffix");
            OnCommandChanged();

            this.EditorSingleView.IsWatermarkPreviewVisible = WatermarkOptions.IsChecked;

            if (this.EditorSingleView.IsWatermarkPreviewVisible)
            {
                RenderFileWatermarks(this.EditorSingleView.SelectedFile);
            }
        }



        private void ShareOptions_IsCheckedChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("ActionTabLabelSuffix");
            OnCommandChanged();
        }

        /// <summary>
        /// Share selections feed the condition in OnCommandChanged, so any change re-evaluates the
        /// command.
        /// </summary>
        private void ShareOptions_SelectionChanged(object sender, EventArgs e)
        {
            OnCommandChanged();
        }

        /// <summary>
        /// Output panel changes alter both the modification count in the tab label and the command,
        /// so both are refreshed; the two handlers below follow the same pattern.
        /// </summary>
        private void MoveRenameSettings_Change(object sender, EventArgs e)
        {
            this.OnPropertyChanged("OutputOptionsTabLabelSuffix");
            OnCommandChanged();
        }

        private void QualityPropertiesSettings_Change(object sender, EventArgs e)
        {
            this.OnPropertyChanged("OutputOptionsTabLabelSuffix");
            OnCommandChanged();
        }

        private void EventCommandsSettings_Change(object sender, EventArgs e)
        {
            this.OnPropertyChanged("OutputOptionsTabLabelSuffix");
            OnCommandChanged();
        }

        /// <summary>
        /// Shown for 4000 ms instead of the 5000 ms default.
        /// </summary>
        private void GlobalEventManager_OutOfMemoryError(object sender, EventArgs<string> e)
        {
            ShowErrorMessageFor(e.Value, 4000);
        }

        /// <summary>
        /// Runs once per timer start because AutoReset is false; assigning null hides the panel and
        /// stops the timer again.
        /// </summary>
        void MessageDisplayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ErrorMessage = null;
        }

        /// <summary>
        /// A newly added action collapses the info panel until the next commit reopens it.
        /// </summary>
        void UndoRedoCommandManager_ActionAdded(object sender, EventArgs<CommandActionBase> e)
        {
            this.IsCommandActionInfoPanelExpanded = false;
        }

        void UndoRedoCommandManager_ActionRemoved(object sender, EventArgs<CommandActionBase> e) { }

        void UndoRedoCommandManager_LastActionDiscarded(object sender, EventArgs<CommandActionBase> e) { }

        /// <summary>
        /// Expands the info panel and shows the label carried by the committed action.
        /// </summary>
        void UndoRedoCommandManager_LastActionCommitted(object sender, EventArgs<CommandActionBase> e)
        {
            this.IsCommandActionInfoPanelExpanded = true;
            this.CommandActionInfoPanelLabel = e.Value.Label;
        }

        /// <summary>
        /// Undoes watermark deletions recorded by WatermarkSettings_CollectionChanged. A new item
        /// is built from the stored operation and put back at its old index, or appended when the
        /// list has become shorter than that index, then selected. Other undo actions are ignored
        /// here, and failures are traced rather than thrown.
        /// </summary>
        void UndoRedoCommandManager_ActionUndo(object sender, EventArgs<INotifyUndoAction> e)
        {
            if (e.Value is WatermarkItemAction)
            {
                var watermarkAction = e.Value as WatermarkItemAction;

                if (watermarkAction.CommandAction == CommandActionBase.CommandActions.OperatorDelete && watermarkAction.Operation != null)
                {
                    try
                    {
                        var watermark = new WatermarkOperatorSettingsVM.WatermarkItemOptionVM(watermarkAction.Operation);

                        // With 2 items left and a stored index of 3, the watermark is appended as
                        // the third item.
                        if (watermarkAction.OperationIndex < this.WatermarkOptions.WatermarkSettings.Count)
                        {
                            this.WatermarkOptions.WatermarkSettings.Insert(watermarkAction.OperationIndex, watermark);
                        }
                        else
                        {
                            this.WatermarkOptions.WatermarkSettings.Add(watermark);
                        }

                        watermark.WatermarkSettings.Change += WatermarkSettings_Change;
                        this.WatermarkOptions.SelectedWatermarkSettings = watermark;
                    }
                    catch (Exception ex)
                    {
                        ErrorManager.TraceErrorAsync(ex, "errors-title", "liveeditor-op-reset-error", ErrorGravities.Error);
                    }
                }
            }
        }

        /// <summary>
        /// After a file's metadata loads, the start button is refreshed and the single view may
        /// show the file. The file at index 0 always takes the selection; any other file takes it
        /// only when nothing is selected yet.
        /// </summary>
        private void File_MetaContextLoaded(object sender, EventArgs e)
        {
            OnFileChanged();

            var file = sender as FilePreviewVM;

            if (file == null) return;

            if (file.IndexInList == 0)
            {
                EditorSingleView.SelectedFile = file;
            }
            else if (EditorSingleView.SelectedFile == null)
            {
                EditorSingleView.SelectedFile = file;
            }
        }

        private void File_MetaValueChanged(object sender, EventArgs<KeyValuePair<CommonMetaFields, String>> e)
        {
            OnFileChanged();
        }

        /// <summary>
        /// Detaches from the dialog on any button, so the handler cannot fire twice; only
        /// ignoreChanges goes on to raise Cancel.
        /// </summary>
        private void ModalQuitConfirmDialogBox_ButtonClick(object sender, EventArgs<DialogBoxVM.ButtonClickInfo> e)
        {
            e.Value.ViewModel.ButtonClick -= ModalQuitConfirmDialogBox_ButtonClick;

            if (e.Value.Button.Action == "ignoreChanges")
            {
                OnCancelInternal();
            }
        }

        #endregion

        #region " -- Methods -- "

        /// <summary>
        /// Notifies both the tab flag and HasValidationErrors, which is derived from it.
        /// </summary>
        private void OperatorTab_IsValidChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("IsOperatorTabValid");
            this.OnPropertyChanged("HasValidationErrors");
        }

        /// <summary>
        /// Notifies both the output tab flag and HasValidationErrors, which is derived from it.
        /// </summary>
        private void OutputOptionsTab_IsValidChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("IsOutputOptionsTabValid");
            this.OnPropertyChanged("HasValidationErrors");
        }

        /// <summary>
        /// Sets the drag feedback. Move is allowed when at least one dragged item has a known
        /// format or is a folder. The label reads import only when supported formats remain after
        /// the check below. When drag and drop is disabled, the effect stays None; errors are only
        /// traced.
        /// </summary>
        public void OnFileDragEnter(DragEventArgs e)
        {
            var dragDropEffects = DragDropEffects.None;

            if (this.IsFileDragAndDropEnabled)
            {
                try
                {
                    this.IsInDragAndDropMode = true;
                    string infoLabel = Translator.GetString("liveeditor-file-drop-invalid");

                    var fileList = GetDraggedFiles(e);
                    var fileFormats = LoadDraggedFileFormats(fileList, true);

                    if (fileFormats.Count > 0)
                    {
                        dragDropEffects = System.Windows.DragDropEffects.Move;

                        // Distinct formats of the dragged items: two files of the same format plus
                        // a folder give two entries, one of them Folder.
                        var supportedFormats = fileFormats.Select(f => f.Value).Distinct().ToList();

                        if (fileFormats.Any(p => p.Value == FileFormats.Folder))
                        {
                            // Without a folder the label is always import, because every
                            // recognized format counts. With a folder, the list goes through
                            // GetSupportedFileFormats and may come back empty, leaving the invalid
                            // label.
                            supportedFormats = GetSupportedFileFormats(supportedFormats).ToList();
                        }

                        if (supportedFormats.Count > 0)
                        {
                            infoLabel = Translator.GetString("liveeditor-file-drop-import");
                        }
                    }

                    this.DragAndDropLabel = infoLabel;
                }
                catch (Exception ex)
                {
                    Tracer.Error("Drag and drop import error.", ex, true);
                }
            }

            // The effect is assigned on every path, so a disabled editor or a drag with nothing
            // recognized refuses the drop.
            e.Effects = dragDropEffects;
        }

        public void OnFileDragLeave(DragEventArgs e)
        {
            this.IsInDragAndDropMode = false;
        }

        /// <summary>
        /// Adds dropped files to the shared list. A dropped folder opens a loader dialog in which
        /// files can be picked. Folders themselves and files already in the list are skipped, and
        /// an empty result shows the canceled message. Errors are reported through ErrorManager and
        /// not thrown back into the drop call.
        /// </summary>
        public void OnFileDrop(DragEventArgs e)
        {
            this.IsInDragAndDropMode = false;

            // The drag state is reset before the enabled check, so the overlay closes even when
            // drops are disabled.
            if (!IsFileDragAndDropEnabled)
                return;

            try
            {
                var fileList = GetDraggedFiles(e);

                var fileFormats = LoadDraggedFileFormats(fileList, true);

                // Nothing recognized means nothing to add, and no message is shown in that case.
                if (fileFormats.Count == 0)
                    return;

                // When a folder is dropped, the loader dialog lets the user choose files. The
                // chosen files are added as Undefined, and only the path matters from here on.
                // The directory keys themselves are filtered out below.
                if (fileFormats.Any(p => p.Value == FileFormats.Folder))
                {
                    this.IsInDragAndDropMode = false;
                    this.DragAndDropLabel = Translator.GetString("liveeditor-no-input");
                    var loader = new FileLoaderWindow();

                    // The loader is offered the formats from GetSupportedFileFormats, so what it
                    // accepts depends on the current command.
                    var supportedFormats = GetSupportedFileFormats(null);
                    foreach (var supFmt in supportedFormats)
                    {
                        loader.ViewModel.AcceptableFormats.Add(supFmt);
                    }

                    foreach (var sourcePath in fileFormats.Keys)
                    {
                        loader.ViewModel.SourceItems.Add(sourcePath);
                    }

                    var dialogResult = loader.ShowDialog();

                    this.IsInDragAndDropMode = false;

                    // Three outcomes: true collects the selected files, false shows the canceled
                    // message and stops, and no result continues with the dropped items alone.
                    if (dialogResult.HasValue)
                    {
                        if (dialogResult.Value)
                        {
                            // Only selected file entries are taken; a path already present keeps
                            // the format detected for it.
                            loader.ViewModel.ItemRoot.BrowseRecursive((FileSystemEntryVM entry) =>
                            {
                                if (entry.IsSelected && entry.IsFile)
                                {
                                    if (!fileFormats.ContainsKey(entry.Path))
                                    {
                                        fileFormats.Add(entry.Path, FileFormats.Undefined);
                                    }
                                }
                            });
                        }
                        else
                        {
                            ShowErrorMessageFor(Translator.GetString("liveeditor-loading-canceled"), 5000);
                            return;
                        }
                    }
                }

                // Folders and already loaded paths are excluded. Dropping a folder together with a
                // file that is already in the list leaves nothing, and the canceled message is
                // shown.
                var newFiles = fileFormats
                    .Where(p => p.Value != FileFormats.Folder && !EditorCommonView.Files.Any(f => f.FilePath == p.Key))
                    .Select(p => p.Key)
                    .ToList();

                if (newFiles.Count == 0)
                {
                    ShowErrorMessageFor(Translator.GetString("liveeditor-loading-canceled"), 5000);
                    return;
                }

                // Statistics count only the files actually added.
                ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(report =>
                {
                    report.LiveEditor.DroppedFileCount += newFiles.Count;
                });

                foreach (var filePath in newFiles)
                {
                    EditorCommonView.Files.Add(new FilePreviewVM(filePath));
                }
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(new WrappedErrorException("errors-title", "liveeditor-loading-error", ex), ErrorGravities.Error);
            }
        }

        /// <summary>
        /// Returns the dropped paths, or an empty list when the data holds no file drop, the
        /// payload is null or reading it fails; callers never receive null.
        /// </summary>
        private IList<String> GetDraggedFiles(DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
                {
                    var files = e.Data.GetData(DataFormats.FileDrop, false) as string[];

                    return (files ?? (new String[] { })).ToList();
                }
            }
            catch (Exception ex)
            {
                Tracer.Error("Drag and drop file list extract error.", ex, false);
            }

            return new List<String>();
        }

        /// <summary>
        /// Maps each path to a known format and leaves out unknown ones. With isExtensionBased
        /// false, every item is looked up as the Folder format. Otherwise a path with an extension
        /// is judged by the extension alone. A path without one is first checked as a directory
        /// and, failing that, analyzed from the path. Items whose format is Undefined or not found
        /// are left out, so the result may be smaller than the input. A path given twice makes
        /// Dictionary.Add throw; both callers catch it.
        /// </summary>
        private IDictionary<String, FileFormats> LoadDraggedFileFormats(IList<String> files, bool isExtensionBased)
        {
            IDictionary<String, FileFormats> fileFormats = new Dictionary<string, FileFormats>();

            if (files != null)
            {
                foreach (var f in files)
                {
                    FileFormat metadata = null;
                    var fileExtension = Path.GetExtension(f);

                    if (isExtensionBased == false)
                    {
                        metadata = FileFormat.Get(FileFormats.Folder);
                    }
                    else if (String.IsNullOrEmpty(fileExtension))
                    {
                        try
                        {
                            if (Directory.Exists(f))
                            {
                                fileFormats.Add(f, FileFormats.Folder);
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed directory query is only traced, and the path still goes on
                            // to content analysis below.
                            Tracer.Error(String.Format("{0} is an invalid drag and drop item or does not permit folder query.", f), ex, true);
                        }

                        try
                        {
                            metadata = FileAnalyzer.GetFileFormatFormPath(f);
                        }
                        catch (Exception ex)
                        {
                            Tracer.Error(String.Format("{0} is an invalid drag and drop item.", f), ex, true);
                        }
                    }
                    else
                    {
                        metadata = FileFormat.GetFromFileExtension(fileExtension);
                    }

                    if (metadata != null)
                    {
                        if (metadata.Format != FileFormats.Undefined)
                        {
                            fileFormats.Add(f, metadata.Format);
                        }
                    }
                }
            }

            return fileFormats;
        }

        /// <summary>
        /// Uses the command built from the panels. When that command has no operations, a default
        /// ResizeOperationInfo is asked instead, so formats are never judged against an empty
        /// operation list.
        /// </summary>
        private IList<FileFormats> GetSupportedFileFormats(IList<FileFormats> fileFormats)
        {
            var command = this.GetCurrentCommand();

            if (command != null && command.Operations.Count > 0)
            {
                return command.GetSupportedFormats(fileFormats);
            }
            else
            {
                return new ResizeOperationInfo().GetSupportedFormats(fileFormats);
            }
        }

        /// <summary>
        /// Loads a saved command into the panels. Null becomes an empty command, which unchecks the
        /// resize and watermark panels. The command is kept so GetCurrentCommand can add back its
        /// Share operations. Output options that validate only with a warning are replaced by
        /// defaults on the command object itself, so the caller's instance changes too.
        /// </summary>
        public void SetCommand(CommandInfo command)
        {
            if (command == null)
            {
                command = new CommandInfo();
            }

            originalCommand = command;

            // Only the first resize operation is read; any further ones are not shown in the
            // panel.
            var resizeOperation = command.Operations.Where(o => o.OperationType == OperationTypes.Resize).FirstOrDefault() as ResizeOperationInfo;

            ResizeOptions.IsChecked = resizeOperation != null;

            // Operations in Live parameter mode are not loaded into the panel. Resize stays
            // checked, but its settings are left as they were.
            if (resizeOperation != null && resizeOperation.ParameterMode != OperationParametersDefinitionModes.Live)
            {
                ResizeOptions.ResizeSettings.Load(resizeOperation);
            }

            // Watermark operations keep their order; operations that fail the cast are dropped.
            var watermarkOperations = command.Operations.Where(o => o.OperationType == OperationTypes.Watermark).Select(o => o as WatermarkOperationInfo).Where(o => o != null).ToList();

            WatermarkOptions.IsChecked = watermarkOperations.Count > 0;

            if (WatermarkOptions.IsChecked)
            {
                // Load watermarks

                WatermarkOptions.WatermarkSettings.Clear();

                // Live-mode watermarks are skipped. If none remain, one empty watermark is
                // added so the checked tab always has an item to show.
                foreach (var o in watermarkOperations.Where(o => o.ParameterMode != OperationParametersDefinitionModes.Live))
                {
                    WatermarkOptions.WatermarkSettings.Add(new WatermarkOperatorSettingsVM.WatermarkItemOptionVM(o));
                }

                if (WatermarkOptions.WatermarkSettings.Count == 0)
                {
                    WatermarkOptions.WatermarkSettings.Add(WatermarkOperatorSettingsVM.GetEmptyWatermark());
                }
            }

            // Share selection is rebuilt from scratch: all entries are cleared, then each entry
            // whose operation type appears in the command is selected.
            foreach (var share in ShareOptions.ShareSettings)
            {
                share.IsSelected = false;
            }

            foreach (var o in command.Operations)
            {
                var share = ShareOptions.ShareSettings.Where(s => s.OperationType == o.OperationType).FirstOrDefault();

                if (share != null)
                {
                    share.IsSelected = true;
                }
            }

            IList<CommandValidationMessage> messages = null;

            // Only the returned state is used here; the messages filled through the out parameter
            // are not read.
            if (GlobalValidator.GetOutputOptionsState(command.SingleFileOutputOptions, out messages) == CommandValidationStates.Warning)
            {
                command.SingleFileOutputOptions = OutputInfo.GetDefault(OutputInfo.OutputTypes.Single);
            }

            if (GlobalValidator.GetOutputOptionsState(command.MultipleFileOutputOptions, out messages) == CommandValidationStates.Warning)
            {
                command.MultipleFileOutputOptions = OutputInfo.GetDefault(OutputInfo.OutputTypes.Multiple);
            }

            // All three panels receive both option sets, after any replacement above.
            MoveRenameOptions.PanelViewModel.Load(command.SingleFileOutputOptions, command.MultipleFileOutputOptions);
            QualityPropertiesOptions.PanelViewModel.Load(command.SingleFileOutputOptions, command.MultipleFileOutputOptions);
            EventCommandsOptions.PanelViewModel.Load(command.SingleFileOutputOptions, command.MultipleFileOutputOptions);
        }

        /// <summary>
        /// Shows a message and hides it after duration milliseconds, 5000 by default. Null or empty
        /// text clears the panel, because the setter stops the timer and it is not restarted. Stop
        /// before Start gives a new message its full duration even while an earlier one was still
        /// counting.
        /// </summary>
        public void ShowErrorMessageFor(String message, int duration = 5000)
        {
            ErrorMessage = message;

            if (!String.IsNullOrEmpty(message))
            {
                this.MessageDisplayTimer.Interval = duration;
                this.MessageDisplayTimer.Stop();
                this.MessageDisplayTimer.Start();
            }
        }

        /// <summary>
        /// Releases the three editors and detaches from the application-wide managers, whose
        /// Current instances would otherwise keep referencing and calling this view model. The
        /// message timer is stopped, closed and disposed last.
        /// </summary>
        public override void Clear()
        {
            EditorCommonView.Clear();
            EditorSingleView.Clear();
            EditorMultipleView.Clear();
            GlobalEventManager.Current.OutOfMemoryError -= GlobalEventManager_OutOfMemoryError;
            UndoRedoCommandManager.Current.ActionAdded -= UndoRedoCommandManager_ActionAdded;
            UndoRedoCommandManager.Current.ActionRemoved -= UndoRedoCommandManager_ActionRemoved;
            UndoRedoCommandManager.Current.LastActionCommitted -= UndoRedoCommandManager_LastActionCommitted;
            UndoRedoCommandManager.Current.LastActionDiscarded -= UndoRedoCommandManager_LastActionDiscarded;
            UndoRedoCommandManager.Current.ActionUndo -= UndoRedoCommandManager_ActionUndo;
            MessageDisplayTimer.Stop();
            MessageDisplayTimer.Close();
            MessageDisplayTimer.Dispose();
        }

        /// <summary>
        /// Opens the create-menu dialog for the current command, only while the add button is
        /// enabled and a template is given. The first open window implementing IDialogHost is used;
        /// when there is none, nothing happens. Errors are traced and also shown for 5000 ms.
        /// </summary>
        public void ShowAddMenuFromSettingsDialog(DataTemplate template)
        {
            if (IsAddMenuButtonEnabled && template != null)
            {
                try
                {

                    // Get the dialog host here since the viewmodel is not rendered yet.
                    IDialogHost host = null;
                    foreach (var dialogHost in Application.Current.Windows)
                    {
                        if (dialogHost is IDialogHost)
                        {
                            host = dialogHost as IDialogHost;
                            break;
                        }
                    }

                    if (host == null)
                        return;

                    var command = GetCurrentCommand();
                    var vm = new CreateNewMenuDialogBoxVM(host, command);

                    host.ShowDialog(template, vm);
                }
                catch (Exception ex)
                {
                    ErrorManager.TraceErrorAsync(ex, "errors-title", "errors-default-cs", ErrorGravities.Error);
                    ShowErrorMessageFor(Translator.GetString("errors-default-cs"), 5000);
                }
            }
        }

        /// <summary>
        /// Passes a culture change on to the child view models and the auto-completion manager
        /// after the base class has updated itself.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);

            ResizeOptions.Update(culture);
            WatermarkOptions.Update(culture);
            ShareOptions.Update(culture);
            MoveRenameOptions.Update(culture);
            QualityPropertiesOptions.Update(culture);

            EditorCommonView.Update(culture);
            EditorSingleView.Update(culture);
            EditorMultipleView.Update(culture);

            AutoCompletionManager.Current.Culture = culture;
        }

        /// <summary>
        /// Renders one watermark as a bitmap layer over the single view. It returns null when the
        /// item or its settings are missing, when the image has zero width or height, when no file
        /// is selected, when the watermark panel is unchecked, or when the operation fails
        /// validation. Rendering uses the image's native size, the selected file's metadata and a
        /// context of file 1 of 1.
        /// </summary>
        private FileEditorSingleVM.WatermarkPreviewLayerVM GetWatermarkPreviewLayer(WatermarkOperatorSettingsVM.WatermarkItemOptionVM data)
        {
            if (data == null || data.WatermarkSettings == null)
            {
                return null;
            }

            if (this.EditorSingleView.ImageBox.NativeImageSize.Height == 0 || this.EditorSingleView.ImageBox.NativeImageSize.Width == 0 || this.EditorSingleView.SelectedFile == null || WatermarkOptions.IsChecked == false)
            {
                return null;
            }

            try
            {
                // The loader flag is cleared in the finally block, so it is reset on every path,
                // errors included.
                this.EditorSingleView.IsLoaderVisible = true;
                var operation = data.WatermarkSettings.GetOperation() as WatermarkOperationInfo;

                FileMetaInfo finalSourceData = null;

                if (operation != null && operation.Validate().IsValid)
                {
                    finalSourceData = this.EditorSingleView.SelectedFile.GetInitialFileMetaInfo();
                    finalSourceData.MetaData = this.EditorSingleView.SelectedFile.GetNativeMetaData();

                    var op = new WatermarkOperator(operation);
                    var preview = op.RenderBitmap(this.EditorSingleView.ImageBox.NativeImageSize, new EngineFileMetaInfo(finalSourceData), new EngineContext() { FileIndex = 1, FileCount = 1 });

                    return new FileEditorSingleVM.WatermarkPreviewLayerVM(data.Id, preview);
                }
            }
            catch (OutOfMemoryException)
            {
                // Out of memory goes through the global event, which this class turns into a
                // four-second message, and the method then returns null.
                GlobalEventManager.Current.SendOutOfMemoryError(Translator.GetString("outofmemory-error-subtitle"));
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, "errors-title", "watermarks-preview-error", ErrorGravities.Warning);
            }
            finally
            {
                this.EditorSingleView.IsLoaderVisible = false;
            }

            return null;
        }

        /// <summary>
        /// Rebuilds a file's preview layers from scratch. The list is emptied first, so a null file
        /// leaves no layers. Layers are rendered in one pass, then added in a second pass in
        /// WatermarkSettings order, matched by Id; watermarks that could not be rendered are
        /// skipped.
        /// </summary>
        private void RenderFileWatermarks(FilePreviewVM file)
        {
            this.EditorSingleView.WatermarkPreviewLayers.Clear();

            if (file == null)
            {
                return;
            }

            var layers = new List<FileEditorSingleVM.WatermarkPreviewLayerVM>();

            foreach (var watermark in WatermarkOptions.WatermarkSettings)
            {
                var layer = GetWatermarkPreviewLayer(watermark);

                if (layer != null)
                {
                    layers.Add(layer);
                }
            }

            foreach (var watermark in WatermarkOptions.WatermarkSettings)
            {
                var sv = watermark;
                var layer = layers.Where(l => l.Id == sv.Id).FirstOrDefault();

                if (layer != null)
                {
                    this.EditorSingleView.WatermarkPreviewLayers.Add(layer);
                }
            }
        }

        /// <summary>
        /// Gives every watermark the selected file as its pattern context, or null when no file is
        /// selected. The position passed is one-based, so the file at IndexInList 0 is passed as 1.
        /// </summary>
        private void UpdateWatermarksFileContext()
        {
            RenameOutputRule.FileContextInfo fileContext = null;

            if (this.EditorSingleView.SelectedFile != null)
            {
                fileContext = new RenameOutputRule.FileContextInfo(new EngineFileMetaInfo(this.EditorSingleView.SelectedFile.GetInitialFileMetaInfo()), this.EditorSingleView.SelectedFile.IndexInList + 1);
            }

            foreach (var wo in WatermarkOptions.WatermarkSettings)
            {
                wo.WatermarkSettings.FileContext = fileContext;
            }
        }

        /// <summary>
        /// Builds a command from the panels. Operations come from the checked resize, watermark and
        /// share panels, in that order. Each Share operation of the command kept by SetCommand is
        /// then put back at its position in that command. Output options pass through the three
        /// output panels in turn, and the multiple-file options are a clone of the single-file ones
        /// with only the output type changed.
        /// </summary>
        private CommandInfo GetCurrentCommand()
        {
            var command = new CommandInfo();

            if (ResizeOptions.IsChecked)
            {
                foreach (var operation in ResizeOptions.GetCommand().Operations)
                {
                    command.Operations.Add(operation);
                }
            }

            if (WatermarkOptions.IsChecked)
            {
                foreach (var operation in WatermarkOptions.GetCommand().Operations)
                {
                    command.Operations.Add(operation);
                }
            }

            if (ShareOptions.IsChecked)
            {
                foreach (var operation in ShareOptions.GetCommand().Operations)
                {
                    command.Operations.Add(operation);
                }
            }

            if (originalCommand != null)
            {
                // Load the orignal operations that are not managed by the gui
                var index = 0;

                // Example: the saved operations are Resize then Share, and the panels give Resize
                // then Watermark. Index 0 is not Share; at index 1 the count of 2 is above 1, so
                // Share is inserted there, giving Resize, Share, Watermark. When the index reaches
                // the count, the operation is appended instead.
                foreach (var operation in originalCommand.Operations)
                {
                    if (operation.OperationType == OperationTypes.Share)
                    {
                        if (command.Operations.Count <= index)
                        {
                            command.Operations.Add(operation);
                        }
                        else
                        {
                            command.Operations.Insert(index, operation);
                        }
                    }

                    index++;
                }
            }

            var moveRenameOptionsOutput = new OutputInfo();
            moveRenameOptionsOutput.OutputType = OutputInfo.OutputTypes.Single;

            // Each panel takes the OutputInfo returned by the one before and returns the one
            // passed to the next, starting from a new Single output.
            var moveRenameChainedSettings = moveRenameOptionsOutput;
            moveRenameChainedSettings = MoveRenameOptions.GetOutputOptions(moveRenameChainedSettings);
            moveRenameChainedSettings = QualityPropertiesOptions.GetOutputOptions(moveRenameChainedSettings);
            moveRenameChainedSettings = EventCommandsOptions.GetOutputOptions(moveRenameChainedSettings);

            command.SingleFileOutputOptions = moveRenameChainedSettings;

            var multiModeOptions = moveRenameChainedSettings.Clone();
            multiModeOptions.OutputType = OutputInfo.OutputTypes.Multiple;

            command.MultipleFileOutputOptions = multiModeOptions;

            return command;
        }

        /// <summary>
        /// Packages the current command and every supported file for processing. Files without
        /// edits are added with their initial metadata only. For an edited file, the modified
        /// fields are collected into one section. That section is added as a whole-file override
        /// only when the file has top-level metadata values, and a copy with its FrameIndex set is
        /// added for each frame in SubValues.
        /// </summary>
        private ProcessValidationInfo GetProcessValidationInfo()
        {
            var processInfo = new ProcessValidationInfo(this.GetCurrentCommand());

            foreach (var file in EditorCommonView.Files.Where(f => f.IsSupportedFile))
            {
                var fileInfo = new EngineFileMetaInfo(file.GetInitialFileMetaInfo());
                IDictionary<CommonMetaFields, String> modifiedProperties = file.GetModifiedValues();

                if (modifiedProperties != null && modifiedProperties.Count > 0)
                {
                    var section = new EngineFileMetaInfo.EngineFileMetaSectionInfo();

                    foreach (var p in modifiedProperties)
                    {
                        // The value is read back from the file rather than taken from the
                        // modified-values entry.
                        var propertyValue = file.Get(p.Key);

                        MetaCommonProperties property = MetadataReferential.GetCommonProperty(p.Key);


                        // A value that SetMetaValue rejects is traced and skipped, so the
                        // remaining fields are still applied.
                        try
                        {
                            section.SetMetaValue(property, propertyValue);
                        }
                        catch (Exception ex)
                        {
                            ErrorManager.TraceErrorAsync(new WrappedErrorException("errors-title", String.Format("liveeditor-invalid-meta", property, propertyValue), ex), ErrorGravities.Error);
                        }
                    }

                    if (fileInfo.MetaData.AllData.Values.Count > 0)
                    {
                        fileInfo.MetaDataOverrides.Add(section);
                    }

                    // A file with three sub-value frames gets three more overrides, with
                    // FrameIndex 0, 1 and 2.
                    for (int frameIndex = 0; frameIndex < fileInfo.MetaData.AllData.SubValues.Count; frameIndex++)
                    {
                        var frameSection = section.Clone<EngineFileMetaInfo.EngineFileMetaSectionInfo>();
                        frameSection.FrameIndex = frameIndex;
                        fileInfo.MetaDataOverrides.Add(frameSection);
                    }
                }

                processInfo.Files.Add(fileInfo);
            }

            return processInfo;
        }

        /// <summary>
        /// File changes affect only whether a supported file, or a modified one, is present, which
        /// the start button depends on.
        /// </summary>
        private void OnFileChanged()
        {
            this.OnPropertyChanged("IsStartButtonEnabled");
        }

        /// <summary>
        /// Recomputes CommandState. A command is built and validated only when something would run:
        /// a checked resize panel, a checked watermark panel with items, a checked share panel with
        /// a selection, or an event command before or after processing. Otherwise the state is
        /// Warning, which still lets metadata-only edits start, as IsStartButtonEnabled allows. An
        /// exception leaves CommandState at its previous value.
        /// </summary>
        private void OnCommandChanged()
        {
            try
            {
                if (ResizeOptions.IsChecked ||
                    (WatermarkOptions.IsChecked && WatermarkOptions.WatermarkSettings.Count > 0) ||
                    (ShareOptions.IsChecked && ShareOptions.ShareSettings.Any(s => s.IsSelected)) ||
                    EventCommandsOptions.PanelViewModel.IsActionBeforeProcessingChecked ||
                    EventCommandsOptions.PanelViewModel.IsActionAfterProcessingChecked)
                {
                    var command = GetCurrentCommand();

                    // The list is replaced through the out parameter and is not read afterwards.
                    IList<CommandValidationMessage> messages = new List<CommandValidationMessage>();
                    CommandState = GlobalValidator.GetCommandState(command, out messages);
                }
                else
                {
                    CommandState = CommandValidationStates.Warning;
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
