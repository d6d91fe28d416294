using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Ixviro.Cooltweak.Install.Web
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Loaded from the window resources. It runs while the view model reports IsLoading.
        /// </summary>
        private Storyboard SBMovingBackground;

        // Properties

        #region Properties

        public MainWindowVM ViewModel
        {
            get
            {
                // Null if DataContext holds anything else; handlers here use it unchecked.
                return DataContext as MainWindowVM;
            }
            // Assigned only once, in the constructor, so the handlers attached there stay on the
            // current view model.
            private set
            {
                DataContext = value;
            }
        }

        #endregion

        // Constructors

        #region Constructors

        public MainWindow()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which loads the resources; FindResource throws if
            // the key differs from the x:Key in the markup.
            SBMovingBackground = (Storyboard)FindResource("SBMovingBackground");

            // Create the view model
            this.ViewModel = new MainWindowVM();

            // Hook up to property changed
            ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);

            // Hook up to dialog result changed
            ViewModel.DialogResultChanged += new EventHandler<EventArgs<bool?>>(ViewModel_DialogResultChanged);
        }

        #endregion

        // IEvents

        #region IEvents

        /// <summary>
        /// Occurs when the dialog result changes
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The <see cref="EventArgs{Boolean}"/> describing the event arguments</param>
        private void ViewModel_DialogResultChanged(object sender, EventArgs<bool?> e)
        {
            // Setting DialogResult closes the window and raises Window_Closing, where
            // IsClosingAccepted can still cancel. WPF allows this only on windows shown with
            // ShowDialog.
            this.DialogResult = e.Value;
        }

        /// <summary>
        /// Occurs when the view model property changes
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> describing the event arguments</param>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This literal must match the name the view model raises; a mismatch silently stops
            // the animation switching.
            if (e.PropertyName == "IsLoading")
            {
                // The new value is read from the view model because the event arguments carry only
                // the property name.
                if (ViewModel.IsLoading)
                {
                    // Begin restarts the slide from X=0 and repeats forever until stopped.
                    SBMovingBackground.Begin();
                }
                else
                {
                    // Stop removes the animation, so the image returns to X=0.
                    SBMovingBackground.Stop();
                }
            }
        }

        #endregion

        // Events

        #region Events

        /// <summary>
        /// Handles the clicking of the Version button
        /// </summary>
        /// <param name="sender">The "Version" button</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> describing the event arguments</param>
        private void VersionButton_Click(object sender, RoutedEventArgs e)
        {
            // Cast the sender as a button
            var btnSender = ((Button)sender);

            // Cast the data context as a package response
            var data = btnSender.DataContext as ApiProxy.WebInstallPackageResponseData;
            // Buttons whose item is not a package response are ignored.
            if (data != null)
            {
                // Start downloading the package
                ViewModel.DownloadPackage(data);
            }
        }

        /// <summary>
        /// Handles the closing of the window
        /// </summary>
        /// <param name="sender">The main window</param>
        /// <param name="e">The <see cref="CancelEventArgs"/> describing the event arguments</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancel if closing is not accepted
            e.Cancel = !ViewModel.IsClosingAccepted();
        }

        #endregion
    }
}
