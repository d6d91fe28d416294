using System;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.Editor.Windows
{
    /// <summary>
    /// Logique d'interaction pour HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow
            : Window
    {
        public HelpWindowVM ViewModel
        {
            get { return DataContext as HelpWindowVM; }
            private set { DataContext = value; }
        }

        #region CONSTRUCTORS
        /// <summary>
        /// Creates an instance of HelpWindow
        /// </summary>
        public HelpWindow()
        {
            InitializeComponent();

            // The view model is the DataContext. Its Html changes drive the browser, and every
            // navigation is screened below.
            ViewModel = new HelpWindowVM();
            ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
            Browser.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(Browser_Navigating);
        }
        #endregion

        #region EVENT HANDLERS
        
        /// <summary>
        /// Handles view model property changed event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Each new Html value is loaded into the browser as a string.
                case "Html": Browser.NavigateToString(ViewModel.Html); break;
            }
        }
        /// <summary>
        /// Handles close event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled and the view model is marked hidden, so this window instance
            // stays alive and can be shown again.
            e.Cancel = true;
            ViewModel.IsVisible = false;
        }
        #endregion

        private void Browser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Navigations without a Uri, such as content loaded from a string, go ahead unchanged.
            if (ViewModel == null || e.Uri == null)
                return;

            switch ((e.Uri.Scheme ?? "").ToLowerInvariant()) 
	        {
                // help links with a path are handed to the view model as internal page requests.
                case "help":
                    if (string.IsNullOrEmpty(e.Uri.LocalPath))
                        break;
                    ViewModel.OnInternalLinkRequest(e.Uri.LocalPath);
                    break;
                // external links open outside this window through the default handler: the privacy
                // policy URL from the proxy, or the licence file for the current UI culture.
                case "external":
                    switch ((e.Uri.LocalPath ?? "").ToLowerInvariant())
                    {
                        case "privacy_policy":

                            var proxy = ConfigurationManager.GetCooltweakProxy();
                            Process.Start(proxy.GetWebPrivacyUrl());
                            
                            break;
                        case "terms_of_use":
                            var path = ConfigurationManager.Current.Application.GetEulaFilePath(Thread.CurrentThread.CurrentUICulture);
                            Process.Start(path);
                            break;      
                        default: break;
                    }
                    break;
                default: break;
            }
            // Every navigation, including handled help and external links and unknown schemes, is
            // cancelled, so the browser only shows what the view model supplies.
            e.Cancel = true;
        }
    }
}
