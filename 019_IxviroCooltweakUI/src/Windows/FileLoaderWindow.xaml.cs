using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Ixviro.Cooltweak.UI.Windows;
using System.Windows.Media.Animation;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf;
using Ixviro.Media.IO;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.UI.Windows
{
    /// <summary>
    /// Interaction logic for FileLoaderWindow.xaml
    /// </summary>
    public partial class FileLoaderWindow : Window
    {
        #region Properties

        /// <summary>
        /// This window's <see cref="FileLoaderWindowVM"/>
        /// </summary>
        public FileLoaderWindowVM ViewModel
        {
            // The handlers use the result without a null check, so DataContext must hold a
            // FileLoaderWindowVM from the constructor on. Before that point, or if DataContext is
            // replaced with another type, this returns null and the handlers would throw.
            get => DataContext as FileLoaderWindowVM;
            // Assigning replaces the whole DataContext, so every XAML binding moves to the new
            // instance. The IsLoadingChanged handler is attached only in the constructor, so a
            // view model assigned later would not be watched for the end of loading.
            private set => DataContext = value;
        }
        /// <summary>
        /// This flag limits the automatic confirmation to the first load that finishes. It is
        /// cleared whether or not the window closed at that point, so a load started later with the
        /// Load button never confirms on its own, even after the advanced panel is closed again.
        /// Confirming sets DialogResult, which WPF only accepts on a window opened with ShowDialog;
        /// otherwise it throws InvalidOperationException.
        /// </summary>
        private Boolean isFirstAsyncLoad = true;

        #endregion

        #region Constructors        

        /// <summary>
        /// Creates a new instance of the <see cref="FileLoaderWindow"/> class
        /// </summary>
        public FileLoaderWindow()
        {
            //Initiates the window component
            InitializeComponent();

            //Notifies the first user interaction when the user moves the mouse
            this.MouseMove += Window_MouseMove;

            //Start the background bubble animation
            (this.FindResource("floatBg") as Storyboard).Begin(this);

            //Creates a new view model
            ViewModel = new FileLoaderWindowVM();

            //Adds an event handler on the view model event that
            //indicates whether the operation is currently executing
            ViewModel.IsLoadingChanged += ViewModel_IsLoadingChanged;
        }

        #endregion

        #region Methods                

        /// <summary>
        /// Closes this window with a dialog result
        /// </summary>
        private void ValidateProcess() => this.DialogResult = true;

        /// <summary>
        /// Cancels this window with a dialog result
        /// </summary>
        private void CancelProcess() => this.DialogResult = false;

        #endregion

        #region Events Hooks

        /// <summary>
        /// Occurs when the user moves the mouse over this window
        /// for the first time
        /// </summary>
        private void Window_MouseMove(Object sender, MouseEventArgs e)
        {
            //Only the first move is notified
            this.MouseMove -= Window_MouseMove;

            //Notify a user interaction
            ApplicationStatistics.NotifyApplicationUserInteraction();
        }
        
        /// <summary>
        /// Occurs when this control has finished to load
        /// </summary>
        private void Me_Loaded(Object sender, RoutedEventArgs e) 
            => ViewModel.StartAsyncLoading();
        
        /// <summary>
        /// Occurs when this page has been resized
        /// </summary>
        private void Me_SizeChanged(Object sender, SizeChangedEventArgs e)
            => ViewModel.WidthReadOnly = e.NewSize.Width;

        /// <summary>
        /// Occurs when the user clicks on the load button
        /// </summary>
        private void ButtonLoad_Click(Object sender, RoutedEventArgs e)
            => ViewModel.StartAsyncLoading();

        /// <summary>
        /// Occurs when the user clicks on the cancel button
        /// </summary>
        private void ButtonStopLoading_Click(Object sender, RoutedEventArgs e)
            => ViewModel.StopAsyncLoading();

        /// <summary>
        /// Occurs when the user clicks on the select all button
        /// in the file system tree
        /// </summary>
        private void LinkSelectAll_MouseDown(Object sender, MouseButtonEventArgs e) 
            => ViewModel.ItemRoot.IsSelected = true;

        /// <summary>
        /// Occurs when the user clicks on the deselect all button
        /// in the file system tree
        /// </summary>
        private void LinkUnselectAll_MouseDown(Object sender, MouseButtonEventArgs e) 
            => ViewModel.ItemRoot.IsSelected = false;

        /// <summary>
        /// Occurs when the user clicks on the expand all button
        /// in the file system tree
        /// </summary>
        private void LinkExpandAll_MouseDown(Object sender, MouseButtonEventArgs e) 
            => ViewModel.ItemRoot.ExpandAll();

        /// <summary>
        /// Occurs when the user clicks on the collapse all button
        /// in the file system tree
        /// </summary>
        private void LinkCollapseAll_MouseDown(Object sender, MouseButtonEventArgs e) 
            => ViewModel.ItemRoot.CollapseAll();
        
        /// <summary>
        /// Occurs when the user hover
        /// a file entry
        /// </summary>
        private void FileEntry_MouseEnter(Object sender, MouseEventArgs e) 
        {
            //Get the view model
            var entry = sender.GetControlDataContext<FileSystemEntryVM>();

            //Checks if this is a valid request
            if (entry != null)
            {
                //Sets the current file preview
                if (entry.IsPreviewable)
                    ViewModel.CurrentFilePreview = entry.Path;
                //Sets the current message preview
                if (entry.HasMessage)
                    ViewModel.CurrentMessagePreview = entry.Message;
            }
        }

        /// <summary>
        /// Occurs when the user leaves
        /// a file entry
        /// </summary>
        private void FileEntry_MouseLeave(Object sender, MouseEventArgs e)
        {
            //Sets no current file preview
            ViewModel.CurrentMessagePreview = null;
            // Both previews are cleared on leave, even though entering an entry sets each one only
            // when the entry is previewable or has a message. Without clearing here, hovering a
            // plain entry would keep showing the image or message of the last entry that had one.
            ViewModel.CurrentFilePreview = null;
        }

        /// <summary>
        /// Occurs when the user get focus into the
        /// item count numeric textbox
        /// </summary>
        private void NBoxItemCountLimit_GotFocus(Object sender, RoutedEventArgs e)
            => ViewModel.IsItemCountLimitEnabled = true;

        /// <summary>
        /// Occurs when the user get focus into the
        /// depth limit numeric textbox
        /// </summary>
        private void NBoxDepthLimit_GotFocus(Object sender, RoutedEventArgs e)
            => ViewModel.IsDepthLimitEnabled = true;

        /// <summary>
        /// Occurs when the user tries to validate the process
        /// </summary>
        private void ButtonProcess_Click(Object sender, RoutedEventArgs e)
            => ValidateProcess();

        /// <summary>
        /// Occurs when the user tries to cancel the process
        /// </summary>
        private void ButtonCancel_Click(Object sender, RoutedEventArgs e)
            => CancelProcess();

        /// <summary>
        /// Occurs when the loading state of the viewmodel
        /// has changed
        /// </summary>
        private void ViewModel_IsLoadingChanged(object sender, EventArgs<Boolean> e)
        {
            //If the operation has finished to execute
            if (!e.Value)
            {
                //If it is the first async load
                if (this.isFirstAsyncLoad)
                {
                    //Automatically closes the window if no advanced parameters are to be configured
                    if (!ViewModel.IsAdvancedPanelOpen)
                        ValidateProcess();

                    //Doesn't execute this code anymore
                    isFirstAsyncLoad = false;
                }
            }
        }        

        /// <summary>
        /// Occurs when the user clicks on the panel button
        /// </summary>
        private void ButtonPanel_Click(Object sender, RoutedEventArgs e)
        {
            ViewModel.IsAdvancedPanelOpen = !ViewModel.IsAdvancedPanelOpen;
        }

        #endregion        
    }
}
