/*
 * Provides the home page: once loaded, it pings the remote API and asks its view model to load the
 * news list, and it keeps the view model's error panel in step with the network state changes
 * reported by ConfigurationManager. Most other handlers open external pages in the default browser
 * through Process.Start, some adding the current UI culture's two-letter code as a lng query
 * parameter. The rest hand off to the host application or to the parent editor window. The view
 * model is simply the DataContext, so ViewModel returns null whenever the DataContext holds any
 * other type.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core.Utils;
using Ixviro.Web.Social.CoolTweak;
using Ixviro.Cooltweak.Localization;
using Ixviro.Core.Enums;
using Ixviro.Core.Extensions;
using Ixviro.Web.Net;
using Ixviro.Core.Managers;
using Ixviro.Wpf;
using Ixviro.Wpf.Controls;

namespace Ixviro.Cooltweak.Editor.Controls
{
    /// <summary>
    /// Quick Start page of the CoolTweak application.
    /// </summary>
    public partial class HomePageControl : UserControl
    {
        #region Events

        /// <summary>
        /// Occurs when the new menu request.
        /// </summary>
        public event EventHandler NewMenuRequest;
        /// <summary>
        /// Raises the <see cref="E:NewMenuRequest" /> event.
        /// </summary>
        protected void OnNewMenuRequest()
        {
            // An event with no subscribers is null, and invoking it would throw, hence the check.
            if (NewMenuRequest != null)
                NewMenuRequest(this, new EventArgs());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public HomePageControlVM ViewModel
        {
            get
            {
                // Using as rather than a cast yields null instead of throwing when the DataContext
                // has been replaced, which is why the network handler tests for null.
                return this.DataContext as HomePageControlVM;
            }
            private set
            {
                this.DataContext = value;
            }
        }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="HomePageControl"/> class.
        /// </summary>
        public HomePageControl()
        {
            InitializeComponent();

            // Assigned after InitializeComponent so the XAML bindings resolve against this new
            // view model.
            ViewModel = new HomePageControlVM();
            this.Loaded += new RoutedEventHandler(HomePageControl_Loaded);

            // A static event, so a network state change raised anywhere in the application updates
            // this page's error panel.
            ConfigurationManager.NetworkAccessStateChanged += new EventHandler<EventArgs<NetworkAccessStates>>(ConfigurationManager_NetworkAccessStateChanged);
        } 

        #endregion

        #region Event Handlers

        private void HomePageControl_Loaded(object sender, RoutedEventArgs e)
        {
            CooltweakProxy proxy = ConfigurationManager.GetCooltweakProxy();
            // Only an error handler is supplied, so a failed ping leads to PingAsync_Error.
            proxy.PingAsync(null, PingAsync_Error);
            // Called right after starting the ping, without waiting for its outcome, so the news
            // list loads whether or not the API answers.
            ViewModel.LoadNewsList();
        }

        private bool PingAsync_Error(Exception error)
        {
            CooltweakProxy.ApiResponseException apiError = error as CooltweakProxy.ApiResponseException;
            // Only API response errors flagged as reportable are traced, at Info gravity. Any
            // other exception still goes on to show the network checker box.
            if (apiError != null && apiError.IsReportableErrorType)
                ErrorManager.TraceErrorAsync(apiError, "HomePageControl_00001", "Erreur lors du ping de l'API (API)", ErrorGravities.Info);

            IHostApplication currentApp = Application.Current as IHostApplication;
            // If the running application does not implement IHostApplication, no box is shown.
            if (currentApp != null)
                currentApp.ShowModalNetworkCheckerBox();

            return false;
        }

        private void ConfigurationManager_NetworkAccessStateChanged(object sender, EventArgs<NetworkAccessStates> e)
        {
            // Guards against a DataContext that is no longer a HomePageControlVM.
            if (ViewModel == null)
                return;

            switch (e.Value)
            {
                case NetworkAccessStates.NetworkError:
                case NetworkAccessStates.NerworkUnavailable:                    
                    ViewModel.IsErrorPanelOpened = true;
                    ViewModel.IsErrorPanelNetworkTestLinkVisible = true;
                    // The title and description receive key names built from the enum value, not
                    // finished text. For example, NetworkError gives
                    // "NetworkAccessStates_NetworkError_Title".
                    ViewModel.ErrorPanelTitle = String.Format("NetworkAccessStates_{0}_Title", e.Value);
                    ViewModel.ErrorPanelDescription = String.Format("NetworkAccessStates_{0}_LongDescription", e.Value);
                    break;
                // Every other state closes the panel and hides the test link, but leaves the last
                // title and description in place.
                default:
                    ViewModel.IsErrorPanelOpened = false;
                    ViewModel.IsErrorPanelNetworkTestLinkVisible = false;
                    break;
            }
        }

        protected void TranslateLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // With a French UI culture, for example, "?lng=fr" is appended to the translation
            // link.
            Process.Start(ApplicationSettings.TranslationLink + "?lng=" + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }

        private void DonateLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(ApplicationSettings.DonateLink);
        }

        private void LnkCoolTweak_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ApplicationSettings.CooltweakLink + "?lng=" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }

        private void LnkFacebook_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ApplicationSettings.FacebookLink);
        }

        private void LnkTwitter_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ApplicationSettings.TwitterLink);
        }

        private void LnkTumblr_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ApplicationSettings.TumblrLink);
        }

        private void LnkViewTutorial_Click(object sender, RoutedEventArgs e)
        {
            // If the parent window is not an IEditorWindow, the click does nothing.
            IEditorWindow editorWindow = this.GetParentWindow() as IEditorWindow;

            if (editorWindow != null)
                editorWindow.ShowQuickStartTour(false, false, false);
        }

        private void LnkCreateMenu_Click(object sender, RoutedEventArgs e)
        {
            OnNewMenuRequest();
        }

        private void LnkFeedback_Click(object sender, RoutedEventArgs e)
        {
            IHostApplication currentApp = Application.Current as IHostApplication;
            currentApp.ShowModalFeedback();
        }

        private void LnkTranslate_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ApplicationSettings.TranslationLink + "?lng=" + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }

        private void LnkDonate_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ApplicationSettings.DonateLink);
        }

        private void LnkAppSite_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the same localized site address as LnkCoolTweak_Click, but on mouse press
            // rather than on click.
            Process.Start(ApplicationSettings.CooltweakLink + "?lng=" + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }

        private void LnkTestNetwork_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            IHostApplication currentApp = Application.Current as IHostApplication;
            // Opens the same network checker box that a failed ping shows.
            currentApp.ShowModalNetworkCheckerBox();
        }

        private void LnkNewsBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The sender is the news item's element, and its DataContext carries the item.
            FrameworkElement nBox = sender as FrameworkElement;
            if (nBox == null)
                return;

            HomePageControlVM.NewsInfoVM newsInfo = nBox.DataContext as HomePageControlVM.NewsInfoVM;
            if (newsInfo == null || String.IsNullOrEmpty(newsInfo.LinkUrl))
                return;

            Uri linkUri;
            // Only absolute http or https addresses are opened. Relative links and other schemes,
            // such as a file path, are ignored, so Process.Start is never handed anything else
            // from a news item.
            if (!Uri.TryCreate(newsInfo.LinkUrl, UriKind.Absolute, out linkUri)
                || (linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps))
                return;

            Process.Start(newsInfo.LinkUrl);
        }

        #endregion
    }
}
