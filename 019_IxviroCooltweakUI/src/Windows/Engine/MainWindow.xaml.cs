#region Using Directives

using System;
using System.Windows;
using Ixviro.Core.Utils;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Controls;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web;

#endregion // Using Directives

namespace Ixviro.Cooltweak.UI.Windows.Engine
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {

        #region Delegates

        public event EventHandler AbortProcessing;

        #endregion // Delegates

        #region Fields

        /// <summary>
        /// Used to hold a reference to the taskbar icon to propagate the
        /// notifications toward the user
        /// </summary>
        private TaskbarIcon TrayIcon;

        /// <summary>
        /// Used to hold the popup data of the taskbar icon inside tray
        /// </summary>
        private NotificationWindow ProgressWindow;

        #endregion

        #region Events

        public void OnAbortProcessing()
        {
            if (AbortProcessing != null)
            {
                // Raised with null event args, so subscribers must not rely on e.
                AbortProcessing(this, null);
            }
        }

        #endregion

        #region Constructor

        public MainWindow(Guid processingId)
        {
            this.InitializeComponent();
            this.Loaded += this.Window_Loaded;

			// Create and initialze tray icon locally
            // This has to be executed after the window is completely been
            // initialized otherwise an exception of not initialized CLR error
            // appears on the screen.
            try
            {
                // Create Resource from Icon
                this.TrayIcon = new TaskbarIcon();
                // Any failure while building the icon is swallowed by the empty catch, so TrayIcon
                // may stay null or be left partly set up. The members below check for null before
                // touching it, except ShowBallonTooltip, which relies on its own catch.
                this.TrayIcon.Icon = Configuration.Resources.ResourceManager.LoadEmbededImage<System.Drawing.Icon>("Ixviro.Cooltweak.UI.Resources.Master.System.Tray.ico");
                this.TrayIcon.TrayBalloonTipClicked += this.TrayIcon_TrayBalloonTipClicked;
                this.TrayIcon.TrayLeftMouseUp += this.TrayIcon_TrayLeftMouseUp;
                // The icon is hosted in the grid so it becomes part of this window's visual tree.
                this.MyGrid.Children.Add(this.TrayIcon);
            }
            catch
            {

            }


            // Create progress window
            this.ProgressWindow = new NotificationWindow();
            // Auto-hide is off so the progress popup stays up until ProcessingFinished or Dispose
            // hides or closes it.
            this.ProgressWindow.ViewModel.IsAutoHideEnabled = false;

            // The content is tied to this processing id. Dispose casts Content back to this type,
            // so replacing it with another type would make those casts return null and throw.
            // The window is made before the job is read, so the file count is not known yet: 0 gives
            // the plain title.
            var content = new NotificationWindowVM.ProcessInProgressContentVM(processingId, 0);
            content.AbortClick += this.ProgressWindow_Abort;
            content.ProcessingFinished += this.ProgressWindow_ProcessingFinished;
            this.ProgressWindow.ViewModel.Content = content;

            // Re-assign visibility event
            this.ProgressWindow.ViewModel.VisibilityChanged += this.TrayPopup_VisibilityChanged;
        }

        #endregion // Constructor


        #region Housekeeping

        /// <summary>
        /// Tolerates being called twice, because both fields are set to null once released.
        /// Handlers are detached before disposal so no tray or popup events reach this window
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (this.TrayIcon != null)
            {
                // An icon disposed elsewhere is skipped, but the grid is still cleared and the
                // reference dropped.
                if (!this.TrayIcon.IsDisposed)
                {
                    // Detach event handling from tray icon
                    this.TrayIcon.TrayBalloonTipClicked -= this.TrayIcon_TrayBalloonTipClicked;
                    this.TrayIcon.TrayLeftMouseUp -= this.TrayIcon_TrayLeftMouseUp;

                    // Hide icon and dispose
                    this.TrayIcon.HideBalloonTip();
                    this.TrayIcon.Dispose();
                }

                // Clear the grid
                this.MyGrid.Children.Clear();

                this.TrayIcon = null;
            }

            if (this.ProgressWindow != null)
            {
                // The popup is closed before its handlers are detached. Close may raise
                // VisibilityChanged, and the empty handler is still attached at that point.
                this.ProgressWindow.Close();

                // Detach event handling
                this.ProgressWindow.ViewModel.VisibilityChanged -= this.TrayPopup_VisibilityChanged;
                (this.ProgressWindow.ViewModel.Content as NotificationWindowVM.ProcessInProgressContentVM).AbortClick -= this.ProgressWindow_Abort;
                (this.ProgressWindow.ViewModel.Content as NotificationWindowVM.ProcessInProgressContentVM).ProcessingFinished -= this.ProgressWindow_ProcessingFinished;
                (this.ProgressWindow.ViewModel.Content as NotificationWindowVM.ProcessInProgressContentVM).DetachMessaging();

                this.ProgressWindow = null;
            }
        }

        #endregion // Housekeeping


        #region Events

        /// <summary>
        /// Called when main graphical components is completely loaded
        /// </summary>
        /// <param name="sender">The original sender</param>
        /// <param name="e">Event arguments</param>
        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            // Only a host application that implements IHostApplication is told that loading
            // finished. Any other host is ignored.
            var application = System.Windows.Application.Current as IHostApplication;
            if (application != null)
            {
                application.OnApplicationLoaded();
            }
        }

        /// <summary>
        /// Called when user clicks on the tray icon
        /// </summary>
        /// <param name="sender">The original sender</param>
        /// <param name="e">Event arguments</param>
        private void TrayIcon_TrayLeftMouseUp(Object sender, RoutedEventArgs e)
        {
            // The click is recorded in the usage statistics before the popup is shown.
            Configuration.ApplicationStatistics.Update<Web.Requests.V3.IStatsEngineRequestDataV3>(report => report.Engine.IsTrayClick = true);
            this.ShowProgressWindow();
        }

        /// <summary>
        /// Called when user aborts the processing in progress
        /// </summary>
        /// <param name="sender">The object the originaly send the event call</param>
        /// <param name="e">Event arguments</param>
        private void ProgressWindow_Abort(Object sender, EventArgs e)
        {
            // The abort click is recorded before subscribers of AbortProcessing are told, so it is
            // counted even if a subscriber throws.
            Configuration.ApplicationStatistics.Update<Web.Requests.V3.IStatsEngineRequestDataV3>(report => report.Engine.IsAbortClick = true);
            this.OnAbortProcessing();
        }

        /// <summary>
        /// Called when the visibility of the progress window changes
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">Event arguments</param>
        private void TrayPopup_VisibilityChanged(Object sender, EventArgs<Boolean> e)
        {

        }

        /// <summary>
        /// Called when user clicks on the tray balloon tip icon
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">Event arguments</param>
        private void TrayIcon_TrayBalloonTipClicked(Object sender, RoutedEventArgs e)
        {
            Configuration.ApplicationStatistics.Update<Web.Requests.V3.IStatsEngineRequestDataV3>(report => report.Engine.IsTrayBallonClick = true);
            this.ShowProgressWindow();
        }

        /// <summary>
        /// Called when the processing is done (ether with success
        /// or cancelled)
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">Event arguments</param>
        private void ProgressWindow_ProcessingFinished(Object sender, EventArgs e)
        {
            // The popup is only hidden here, not closed, so ShowProgressWindow can bring it back
            // later.
            this.HideProgressWindow();
        }


        #endregion // Events

        #region Events Handlers

        /// <summary>
        /// Shows how many files is going to be processed over
        /// the progress window
        /// </summary>
        /// <param name="fileCount">Number of files</param>
        public void UpdateFileCount(Int32 fileCount)
        {
            (this.ProgressWindow.ViewModel.Content as NotificationWindowVM.ProcessInProgressContentVM).TotalFileCount = fileCount;
        }

        /// <summary>
        /// Used to show the progress window
        /// </summary>
        public void ShowProgressWindow()
        {
            this.ProgressWindow.ShowNotification(false);
        }

        /// <summary>
        /// Used to hide the progress window
        /// </summary>
        public void HideProgressWindow()
        {
            this.ProgressWindow.HideNotification();
        }

        /// <summary>
        /// Used to hide the tray icon from the tray
        /// </summary>
        public void HideTrayIcon()
        {
            if (this.TrayIcon != null)
            {
                this.TrayIcon.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Used to hide all of the visual notifications of the running program
        /// </summary>
        public void HideAllNotifications()
        {
            if (this.TrayIcon != null)
            {
                this.TrayIcon.HideBalloonTip();
                this.HideTrayIcon();
            }

            // Unlike the tray icon, ProgressWindow is not null-checked here, so calling this after
            // Dispose throws.
            this.ProgressWindow.Close();
        }

        /// <summary>
        /// Shows a blloon tooltip located right over the tray icon
        /// </summary>
        /// <param name="title">Title of the message</param>
        /// <param name="message">The actual message</param>
        public void ShowBallonTooltip(String title, String message)
        {
            try
            {
                // Throws NullReferenceException if tray icon creation failed. The catch turns that
                // into a traced error instead of letting it reach the caller.
                this.TrayIcon.ShowBalloonTip(title, message, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
            }
            catch (Exception exc)
            {
                Configuration.Tracer.Error("Cannot show the ballon tooltip, details following:", exc, false);
            }
        }

        #endregion // Events Handlers

    }
}
