/*
 * Code-behind for a dialog that shows a processing report. The constructor sets a fresh
 * ActionReportWindowVM as the DataContext, and a caller fills it through ViewModel.LoadReport.
 * Four mouse-up handlers read the ReportFileVM bound to the clicked element. Each passes the
 * source path or the processed path, or that file's folder, to Process.Start, and does nothing
 * when the file no longer exists.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Diagnostics;

namespace Ixviro.Cooltweak.Editor.Windows
{
    public partial class ActionReportWindow : Window
    {
        /// <summary>
        /// This is only a typed view of DataContext, so if DataContext is replaced with another
        /// type, the getter returns null.
        /// </summary>
        public ActionReportWindowVM ViewModel
        {
            get
            {
                return DataContext as ActionReportWindowVM;
            }
            private set
            {
                DataContext = value;
            }
        }

        public ActionReportWindow()
        {
            InitializeComponent();

            ViewModel = new ActionReportWindowVM();
        }

        private void ButClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and becomes the return value of ShowDialog.
            DialogResult = true;
        }

        private void OriginalFileLink_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The element's DataContext is the row's ReportFileVM; any other data context yields
            // null and the click is ignored.
            var vm = (sender as FrameworkElement).DataContext as ActionReportWindowVM.ReportFileVM;
            if (vm == null)
            {
                return;
            }

            var file = new FileInfo(vm.File.SourceFilePath);
            // The check keeps a moved or deleted file from reaching Process.Start.
            if (file.Exists)
            {
                Process.Start(file.FullName);
            }
        }

        private void OriginalFolderLink_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var vm = (sender as FrameworkElement).DataContext as ActionReportWindowVM.ReportFileVM;
            if (vm == null)
            {
                return;
            }

            var file = new FileInfo(vm.File.SourceFilePath);
            // The file itself must still exist before its folder is opened; a folder whose file
            // was removed is not opened.
            if (file.Exists)
            {
                Process.Start(file.Directory.FullName);
            }
        }

        private void ProcessedFileLink_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var vm = (sender as FrameworkElement).DataContext as ActionReportWindowVM.ReportFileVM;
            if (vm == null)
            {
                return;
            }

            var file = new FileInfo(vm.File.ProcessedFilePath);
            if (file.Exists)
            {
                Process.Start(file.FullName);
            }
        }

        private void ProcessedFolderLink_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var vm = (sender as FrameworkElement).DataContext as ActionReportWindowVM.ReportFileVM;
            if (vm == null)
            {
                return;
            }

            var file = new FileInfo(vm.File.ProcessedFilePath);
            if (file.Exists)
            {
                Process.Start(file.Directory.FullName);
            }
        }
    }
}
