/*
 * Shows a randomly picked file from a fixed folder inside a zoom box, with a view model set as the
 * DataContext in the constructor. The ZoomBox's own view model is handed to the window's view
 * model once Loaded fires, the button picks a new file, and viewport size changes move the zoom
 * panel.
 */
#region Using Directives

using System;
using System.IO;
using System.Linq;
using System.Windows;

#endregion // Using Directives


namespace Ixviro.Cooltweak.UI.Windows
{
    /// <summary>
    /// Interaction logic for ZoomWindow.xaml
    /// </summary>
    public partial class ZoomWindow : Window
    {

        #region Properties

        public ZoomWindowVM ViewModel
        {
            // Returns null when DataContext holds any other type.
            get { return DataContext as ZoomWindowVM; }
            private set { DataContext = value; }
        }

        #endregion // Properties



        #region Constructor

        public ZoomWindow()
        {
            this.InitializeComponent();

            this.ViewModel = new ZoomWindowVM();
            // The first random file is chosen below, before this handler has set ImageBox.
            this.Loaded += new RoutedEventHandler(ZoomWindow_Loaded);

            // Load Random Image
            this.LoadRandomFile();
        }

        #endregion // Constructor



        #region Events


        private void ZoomWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Inject image box dependency
            this.ViewModel.ImageBox = this.ZoomBox.ViewModel;
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.LoadRandomFile();
        }


        private void ZoomBox_ViewportSizeChanged(object sender, Core.Utils.EventArgs<Size> e)
        {
            // Puts the panel 2 units from the left, with its top margin taken from the viewport
            // height. Example: a viewport height of 400 and a panel height of 40 give a top margin
            // of 358.
            this.ViewModel.ZoomPanelMargin = new Thickness(2, e.Value.Height - this.ZoomPanel.ActualHeight - 2, 0, 0);
        }

        #endregion // Events


        void LoadRandomFile()
        {
            var random = new Random();
            // A missing or empty folder leaves the shown file as it is.
            var folder = new DirectoryInfo(@"C:\Backup\Silent Abbey  35-39");
            // Only files directly in the folder are listed, of any extension.
            var files = (folder.Exists ? folder.EnumerateFiles() : Enumerable.Empty<FileInfo>()).Select(f => f.FullName).ToList();
            // Next(Count) yields an index from 0 to Count-1.
            if (files.Count > 0)
                this.ViewModel.SelectedFilePath = files[random.Next(files.Count)];
        }
    }
}
