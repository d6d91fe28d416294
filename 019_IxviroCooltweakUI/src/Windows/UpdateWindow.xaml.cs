/*
 * Hosts an update prompt that an UpdateWindowVM, set as DataContext, drives. The view model's
 * close and browser-navigation events are forwarded to the window, and the buttons are forwarded
 * to DownloadUpdate, DeclineUpdate and CancelDownload. A close is refused unless the view model
 * reports IsWindowClosing, and an accepted close detaches all handlers. The view model's IsVisible
 * maps to a minimized or normal window, not to hiding it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.UI.Windows
{
    public partial class UpdateWindow : Window
    {
        #region Properties

        public UpdateWindowVM ViewModel
        {
            get { return this.DataContext as UpdateWindowVM; }
            protected set { this.DataContext = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// vm must not be null. UpdateVisibility at the end applies the initial IsVisible state,
        /// since no change notification has fired yet.
        /// </summary>
        public UpdateWindow(UpdateWindowVM vm)
        {
            this.ViewModel = vm;
            this.ViewModel.CloseRequest += ViewModel_CloseRequest;
            this.ViewModel.WebBrowserStartupPageChange += ViewModel_WebBrowserStartupPageChange;

            this.InitializeComponent();

            this.ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            this.UpdateVisibility();
        }

        #endregion

        #region Events

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
            {
                this.UpdateVisibility();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            if (this.ViewModel.IsWindowClosing)
            {
                // Detaching stops the view model's events from keeping this window referenced or
                // calling into it after it closes.
                this.ViewModel.CloseRequest -= this.ViewModel_CloseRequest;
                this.ViewModel.WebBrowserStartupPageChange -= this.ViewModel_WebBrowserStartupPageChange;

                this.ViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;

                return;
            }

            // Any close while IsWindowClosing is false, including the title-bar button, is
            // cancelled.
            e.Cancel = true;
        }

        private void ViewModel_WebBrowserStartupPageChange(object sender, EventArgs<InternalPageRequestData> e)
        {
            InternalPageRequestData data = e.Value;
            if (data == null)
                return;

            // A null target frame loads the page in this browser control, with the request's post
            // data and extra headers.
            this.Browser.Navigate(data.Url, null, data.PostData, data.AdditionnalHeaders);
        }

        private void ViewModel_CloseRequest(object sender, EventArgs e)
        {
            try
            {
                // Assigning DialogResult throws on a window not opened with ShowDialog, so the
                // error is swallowed and Close below is still attempted. That close only succeeds
                // if the view model has set IsWindowClosing.
                this.DialogResult = null;
            }
            catch
            { }

            this.Close();
        }

        private void ButDownload_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.DownloadUpdate();
        }

        private void ButDecline_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.DeclineUpdate();
        }

        private void ButAbortDownload_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.CancelDownload();
        }

        #endregion
        
        #region Methods

        private void UpdateVisibility()
        {
            if (this.ViewModel == null)
                return;

            if (this.ViewModel.IsVisible)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                this.ResizeMode = System.Windows.ResizeMode.NoResize;
            }
            else
            {
                // ResizeMode is switched before minimizing so that the minimize button stays
                // available while the window is minimized.
                this.ResizeMode = System.Windows.ResizeMode.CanMinimize;
                this.WindowState = System.Windows.WindowState.Minimized;
            }
        }

        #endregion
    }
}
