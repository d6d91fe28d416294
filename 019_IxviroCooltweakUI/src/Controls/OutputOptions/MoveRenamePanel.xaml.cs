/*
 * Lets the user choose where initial and processed files are moved, and links view model requests
 * to WPF actions. When the DataContext changes, the panel detaches its four request handlers from
 * the old MoveRenamePanelVM and attaches them to the new one. Browse requests from the view model
 * or the two browse buttons open a folder dialog. The chosen path is written back with a trailing
 * backslash. Focus requests find the matching rename box by its Tag and select its text. Focus
 * changes on those boxes toggle the view model's helper flags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ixviro.Wpf;
using Ixviro.Wpf.Controls;
using Ixviro.Cooltweak.Common;
using Forms = System.Windows.Forms;

namespace Ixviro.Cooltweak.UI.Controls.OutputOptions
{
    public partial class MoveRenamePanel : UserControl
    {
        /// <summary>
        /// Tag values that identify the two rename text boxes in the visual tree. They must match
        /// the Tag set on those boxes, or focus requests find nothing.
        /// </summary>
        private const string InitialFileRenameTag = "InitialFileRename";
        private const string ProcessedFileRenameTag = "ProcessedFileRename";
        /// <summary>
        /// Translator key for the text shown in the folder dialog.
        /// </summary>
        private const string BrowseDirectoryDescriptionKey = "MoveRenamePanel_BrowseDirectoryDescription";
        /// <summary>
        /// Appended to chosen folders so stored paths end with a backslash.
        /// </summary>
        private const string DirectorySeparator = "\\";

        #region Properties

        public MoveRenamePanelVM ViewModel
        {
            get { return DataContext as MoveRenamePanelVM; }
            set { DataContext = value; }
        }

        #endregion

        public MoveRenamePanel()
        {
            InitializeComponent();
        }

        #region Methods

        private void BindViewmodel(MoveRenamePanelVM vm)
        {
            // The as-casts in the DataContext handler give null for any other data context or for
            // none, and then there is nothing to attach.
            if (vm == null) return;

            vm.InitialFilesDirectoryBrowseRequest += ViewModel_InitialFilesDirectoryBrowseRequest;
            vm.InitialFilesRenameFocusRequest += ViewModel_InitialFilesRenameFocusRequest;
            vm.ProcessedFilesDirectoryBrowseRequest += ViewModel_ProcessedFilesDirectoryBrowseRequest;
            vm.ProcessedFilesRenameFocusRequest += ViewModel_ProcessedFilesRenameFocusRequest;
        }

        private void UnbindViewmodel(MoveRenamePanelVM vm)
        {
            if (vm == null) return;

            vm.InitialFilesDirectoryBrowseRequest -= ViewModel_InitialFilesDirectoryBrowseRequest;
            vm.InitialFilesRenameFocusRequest -= ViewModel_InitialFilesRenameFocusRequest;
            vm.ProcessedFilesDirectoryBrowseRequest -= ViewModel_ProcessedFilesDirectoryBrowseRequest;
            vm.ProcessedFilesRenameFocusRequest -= ViewModel_ProcessedFilesRenameFocusRequest;
        }

        private void MainControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model is detached first so that a replaced instance no longer drives
            // this panel.
            UnbindViewmodel(e.OldValue as MoveRenamePanelVM);
            BindViewmodel(e.NewValue as MoveRenamePanelVM);
        }

        private void ViewModel_InitialFilesDirectoryBrowseRequest(object sender, EventArgs e)
        {
            ShowDirectoryDialog(false);
        }

        private void ViewModel_InitialFilesRenameFocusRequest(object sender, EventArgs e)
        {
            // string.Concat turns a null Tag into an empty string, so untagged boxes are skipped
            // without error. If no box matches, the request does nothing.
            HighlightTextBox textBox = this.FindVisualChildren<HighlightTextBox>(box => string.Concat(box.Tag) == InitialFileRenameTag).FirstOrDefault();
            if (textBox == null) return;

            textBox.Focus();
            textBox.SelectAllText();
        }

        private void ViewModel_ProcessedFilesDirectoryBrowseRequest(object sender, EventArgs e)
        {
            ShowDirectoryDialog(true);
        }

        private void ViewModel_ProcessedFilesRenameFocusRequest(object sender, EventArgs e)
        {
            HighlightTextBox textBox = this.FindVisualChildren<HighlightTextBox>(box => string.Concat(box.Tag) == ProcessedFileRenameTag).FirstOrDefault();
            if (textBox == null) return;

            textBox.Focus();
            textBox.SelectAllText();
        }

        private void TBoxRenameProcessedFile_GotFocus(object sender, RoutedEventArgs e)
        {
            // The rename helper is shown only while its text box has focus.
            ViewModel.IsProcessedFileRenameHelperVisible = true;
        }

        private void TBoxRenameProcessedFile_LostFocus(object sender, RoutedEventArgs e)
        {
            ViewModel.IsProcessedFileRenameHelperVisible = false;
        }

        private void TBoxRenameInitialFile_GotFocus(object sender, RoutedEventArgs e)
        {
            ViewModel.IsInitialFileRenameHelperVisible = true;
        }

        private void TBoxRenameInitialFile_LostFocus(object sender, RoutedEventArgs e)
        {
            ViewModel.IsInitialFileRenameHelperVisible = false;
        }

        private void ButMoveNewBrowse_Click(object sender, RoutedEventArgs e)
        {
            ShowDirectoryDialog(true);
        }

        private void ButMoveInitialBrowse_Click(object sender, RoutedEventArgs e)
        {
            ShowDirectoryDialog(false);
        }

        /// <summary>
        /// isProcessedFiles selects which path is preselected and overwritten: true for
        /// MoveProcessedFilePath, false for MoveInitialFilePath.
        /// </summary>
        private void ShowDirectoryDialog(bool isProcessedFiles)
        {
            if (ViewModel == null) return;

            Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog
            {
                Description = Translator.GetString(BrowseDirectoryDescriptionKey),
                ShowNewFolderButton = true,
                SelectedPath = isProcessedFiles ? ViewModel.MoveProcessedFilePath : ViewModel.MoveInitialFilePath
            };

            // Cancelling leaves the view model path unchanged.
            if (dialog.ShowDialog() != Forms.DialogResult.OK) return;

            string path = dialog.SelectedPath;
            // For example, C:\Out becomes C:\Out\, and a drive root such as C:\ stays as it is.
            if (!path.EndsWith(DirectorySeparator))
                path = path + DirectorySeparator;

            if (isProcessedFiles)
                ViewModel.MoveProcessedFilePath = path;
            else
                ViewModel.MoveInitialFilePath = path;
        }

        #endregion
    }
}
