/*
 * Shows a dialog reporting files handled by an action, and lets the user open each file's source
 * or processed copy, or the folder that holds it. The window creates its own view model as
 * DataContext. Each link handler takes the row's ReportFileVM from the clicked element's
 * DataContext, checks that the file exists, and passes the path to Process.Start. Nothing happens
 * when the row isn't a ReportFileVM or the file is missing.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;

namespace Ixviro.Cooltweak.UI.Windows
{
    /// <summary>
    /// Interaction logic for ActionReportWindow.xaml
    /// </summary>
    public partial class ActionReportWindow : Window
    {
        public ActionReportWindowVM ViewModel
        {
            // Returns null if DataContext has been replaced with an object of another type.
            get { return this.DataContext as ActionReportWindowVM; }
            private set { this.DataContext = value; }
        }

        public ActionReportWindow()
        {
            this.InitializeComponent();
            // The private setter keeps ViewModel and DataContext the same object.
            this.ViewModel = new ActionReportWindowVM();
        }

        private void ButClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and returns true to the ShowDialog caller;
            // WPF throws if the window was not shown modally.
            this.DialogResult = true;
        }

        private void OriginalFileLink_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var currentVm = (sender as FrameworkElement).DataContext as ActionReportWindowVM.ReportFileVM;
            if (currentVm == null)
                return;

            var selectedFileInfo = new FileInfo(currentVm.File.SourceFilePath);
            if (selectedFileInfo.Exists == true)
            {
                Process.Start(selectedFileInfo.FullName);
            }
        }

        private void OriginalFolderLink_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var currentVm = (sender as FrameworkElement).DataContext as ActionReportWindowVM.ReportFileVM;
            if (currentVm == null)
                return;

            var selectedFileInfo = new FileInfo(currentVm.File.SourceFilePath);
            if (selectedFileInfo.Exists == true)
            {
                // The folder opens only while the file itself still exists, not merely its
                // directory.
                Process.Start(selectedFileInfo.Directory.FullName);
            }
        }

        private void ProcessedFileLink_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var currentVm = (sender as FrameworkElement).DataContext as ActionReportWindowVM.ReportFileVM;
            if (currentVm == null)
                return;

            // Uses the processed path, unlike the two source-path handlers above.
            var selectedFileInfo = new FileInfo(currentVm.File.ProcessedFilePath);
            if (selectedFileInfo.Exists == true)
            {
                Process.Start(selectedFileInfo.FullName);
            }
        }

        private void ProcessedFolderLink_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var currentVm = (sender as FrameworkElement).DataContext as ActionReportWindowVM.ReportFileVM;
            if (currentVm == null)
                return;

            var selectedFileInfo = new FileInfo(currentVm.File.ProcessedFilePath);
            if (selectedFileInfo.Exists == true)
            {
                Process.Start(selectedFileInfo.Directory.FullName);
            }
        }
    }
}
