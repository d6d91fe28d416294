/*
 * Shows the progress of a file-processing run through a tray icon and a notification window, both
 * built in the constructor. The notification's content view model reports progress, and its events
 * drive the window: an abort quits the application, and a finished run hides the notification.
 * Clicking the tray icon or its balloon brings the notification back. Dispose detaches every
 * handler and nulls both fields, so the public methods that use those fields must not be called
 * after it.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Resources;
using Ixviro.Cooltweak.Editor.Windows;
using Ixviro.Cooltweak.Engine.Windows.ViewModel;
using Ixviro.Core.Utils;
using Hardcodet.Wpf.TaskbarNotification;
using TaskbarIcon = Hardcodet.Wpf.TaskbarNotification.TaskbarIcon;

namespace Ixviro.Cooltweak.Engine.Windows
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public sealed partial class MainWindow : Window, IDisposable
		{
		#region Fields (2) 

		/// <summary>
		/// Built in the constructor and placed in MainGrid; Dispose clears the grid and sets this
		/// field to null.
		/// </summary>
		private TaskbarIcon taskbarIcon;
		/// <summary>
		/// Its content is always a ProcessInProgressContentVM; SetTotalFileCount and Dispose cast
		/// to that type and would throw if the content were replaced with another type.
		/// </summary>
		private NotificationWindow notificationWindow;
		#endregion Fields 

		#region Constructors (1) 

	    /// <summary>
	    /// Initializes a new instance of the <see cref="MainWindow"/> class.
	    /// </summary>
	    public MainWindow()
        {
            InitializeComponent();
            this.taskbarIcon = new TaskbarIcon();
            this.taskbarIcon.Icon =
                ResourceManager.LoadEmbededImage<Icon>(NativeResx.Embeded_Images_TrayIcon);
            this.taskbarIcon.TrayBalloonTipClicked += this.taskbarIcon_TrayBalloonTipClicked;
            this.taskbarIcon.TrayLeftMouseUp += this.taskbarIcon_TrayLeftMouseUp;
            // Adding the icon to the grid puts it in the window's visual tree; Dispose later
            // removes it with Children.Clear.
            this.MainGrid.Children.Add(this.taskbarIcon);

            this.notificationWindow = new NotificationWindow();
            // Auto-hide is switched off here, and the notification is hidden through HideTrayIcon
            // when processing finishes.
            this.notificationWindow.ViewModel.IsAutoHideEnabled = false;
            var content = new NotificationWindowVM.ProcessInProgressContentVM(
                this.CurrentApp.GetApplicationSettings(), 0);
            content.AbortClick += this.ContentOnAbortClick;
            content.ProcessingFinished += this.ContentOnProcessingFinished;
            this.notificationWindow.ViewModel.Content = content;
            this.notificationWindow.ViewModel.VisibilityChanged +=
                this.OnNotificationWindowVisibilityChanged;
        }

	    #endregion Constructors 

		#region Properties (1) 

	    /// <summary>
	    /// Gets the CurrentApp.
	    /// </summary>
	    /// <value>The CurrentApp.</value>
	    public App CurrentApp
        {
            // Uses "as", so this returns null rather than throwing when the current application is
            // not an App.
            get { return Application.Current as App; }
        }

	    #endregion Properties 

		#region Methods (12) 

	    // Public Methods (7) 

	    /// <summary>
	    /// Performs application-defined tasks associated with
	    /// freeing, releasing, or resetting unmanaged resources.
	    /// </summary>
	    public void Dispose()
        {
            if (this.taskbarIcon != null)
            {
                // An already disposed icon is not unhooked again, but the grid is still cleared
                // and the field still nulled.
                if (!this.taskbarIcon.IsDisposed)
                {
                    this.taskbarIcon.TrayBalloonTipClicked -= this.taskbarIcon_TrayBalloonTipClicked;
                    this.taskbarIcon.TrayLeftMouseUp -= this.taskbarIcon_TrayLeftMouseUp;
                    this.taskbarIcon.HideBalloonTip();
                    this.taskbarIcon.Dispose();
                }
                this.MainGrid.Children.Clear();
                this.taskbarIcon = null;
            }
            if(this.notificationWindow != null)
            	{
                // The window is closed first, then its view model's handlers are removed and
                // messaging detached.
                this.notificationWindow.Close();
                this.notificationWindow.ViewModel.VisibilityChanged -=
                    this.OnNotificationWindowVisibilityChanged;
                var viewModel = (NotificationWindowVM.ProcessInProgressContentVM)
                    this.notificationWindow.ViewModel.Content;
                viewModel.AbortClick -= this.ContentOnAbortClick;
                viewModel.ProcessingFinished -= this.ContentOnProcessingFinished;
                viewModel.DetachMessaging();
                this.notificationWindow = null;
            	}
        }

	    /// <summary>
	    /// Sets the total file count.
	    /// </summary>
	    /// <param name="totalFileCount">The total file count.</param>
	    public void SetTotalFileCount(int totalFileCount)
        {
            // Throws NullReferenceException once Dispose has nulled the notification window.
            var viewModel = (NotificationWindowVM.ProcessInProgressContentVM)
                this.notificationWindow.ViewModel.Content;
            viewModel.TotalFileCount = totalFileCount;
        }

	    /// <summary>
	    /// Displays the tray icon.
	    /// </summary>
	    public void ShowTrayIcon()
        {
            // Despite the name, this shows the notification window; false is passed through
            // unchanged.
            this.notificationWindow.ShowNotification(false);
        }

	    /// <summary>
	    /// Hides the tray icon.
	    /// </summary>
	    public void HideTrayIcon()
        {
            this.notificationWindow.HideNotification();
        }

	    /// <summary>
	    /// Hides the tray icon silently.
	    /// </summary>
	    public void HideTrayIconSilently()
        {
            // Only collapses the icon; the notification window is left as it is.
            this.taskbarIcon.Visibility = Visibility.Collapsed;
        }

	    /// <summary>
	    /// Hides the window.
	    /// </summary>
	    public void HideWindow()
        {
            // Unlike Dispose, this keeps both fields and all event handlers, so the icon can be
            // made visible again later.
            this.taskbarIcon.HideBalloonTip();
            this.HideTrayIconSilently();
            this.notificationWindow.Close();
        }

	    /// <summary>
	    /// Shows the balloon.
	    /// </summary>
	    /// <param name="title">The title.</param>
	    /// <param name="message">The message.</param>
	    public void ShowBalloon(
            string title,
            string message)
        {
            // Any exception from showing the balloon is traced and swallowed, so callers never see
            // it.
            try
            {
                this.taskbarIcon.ShowBalloonTip(
                    title,
                    message,
                    BalloonIcon.Info);
            }
            catch (Exception exc)
            {
                Tracer.Error("ShowBalloon ", exc, false);
            }
        }

	    // Private Methods (5) 

	    private void OnNotificationWindowVisibilityChanged(object sender, EventArgs<bool> e)
        {
        }

        /// <summary>
        /// A click on the balloon reopens the progress notification.
        /// </summary>
        private void taskbarIcon_TrayBalloonTipClicked(object sender, RoutedEventArgs e)
        {
            this.ShowTrayIcon();
        }

        /// <summary>
        /// A left click on the tray icon also reopens the progress notification.
        /// </summary>
        private void taskbarIcon_TrayLeftMouseUp(object sender, RoutedEventArgs e)
        {
            this.ShowTrayIcon();
        }

        /// <summary>
        /// Aborting quits the whole application, not just the current run.
        /// </summary>
        private void ContentOnAbortClick(object sender, EventArgs e)
        {
            ((App)Application.Current).QuitApplication();
        }

        /// <summary>
        /// Fired by the content view model once processing is done; it hides the notification
        /// window.
        /// </summary>
        private void ContentOnProcessingFinished(object sender, EventArgs e)
        {
            this.HideTrayIcon();
        }
    #endregion Methods 
	}
}
