/*
 * Code-behind for the home page control. It creates its own view model as the data context. On
 * load, it pings the service through the proxy from ConfigurationManager and then asks the view
 * model to load the news list. A failed ping that arrives as an ApiResponseException may be traced
 * and opens the host application's network checker box. Network access state changes from
 * ConfigurationManager set the error panel fields on the view model. The remaining handlers open
 * external pages, start the quick start tour on the parent editor window, raise NewMenuRequest, or
 * open a news item's link.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Core.Enums;
using Ixviro.Core;

namespace Ixviro.Cooltweak.UI.Controls 
{
    /// <summary>
    /// HomePageControl.xaml'in etkileşim mantığı
    /// </summary>
    public partial class HomePageControl : UserControl 
    {
        /// <summary>
        /// Raised when the create-menu link is clicked; this control does not build the menu
        /// itself.
        /// </summary>
        public event EventHandler NewMenuRequest;
        protected void OnNewMenuRequest() 
        {
            // The event is null when no handler is attached, and invoking it then would throw.
            if (NewMenuRequest != null)
                NewMenuRequest(this, new EventArgs());
        }

        public HomePageControlVM ViewModel 
        {
            get { return DataContext as HomePageControlVM; }
            // The setter is private, so the view model is owned by this control and assigned once
            // in the constructor.
            private set { DataContext = value; }
        }
        public HomePageControl() 
        {
            InitializeComponent();
            ViewModel = new HomePageControlVM();
            Loaded += HomePageControl_Loaded;
            // This event is static, so the handler checks ViewModel for null, which is the case
            // when the data context holds no HomePageControlVM.
            ConfigurationManager.NetworkAccessStateChanged += ConfigurationManager_NetworkAccessStateChanged;
        }

        /// <summary>
        /// WPF can raise Loaded again when the control re-enters the visual tree, and each time the
        /// ping and the news load are repeated.
        /// </summary>
        private void HomePageControl_Loaded(object sender, RoutedEventArgs e) {
            CooltweakProxy proxy = ConfigurationManager.GetCooltweakProxy();
            try
            {
                // PingAsync_Error is the only callback passed. An exception thrown by the call
                // itself is swallowed, so LoadNewsList still runs.
                proxy.PingAsync(null, PingAsync_Error);
            }
            catch { }
            ViewModel.LoadNewsList();
        }
        private bool PingAsync_Error(Exception error)
        {
            // Errors of any other type are ignored without tracing or showing any box.
            ApiResponseException ex = error as ApiResponseException;
            if (ex != null)
            {
                // Only error types marked reportable are traced; the network checker box is shown
                // either way.
                if (ex.IsReportableErrorType)
                    ErrorManager.TraceErrorAsync(ex, this.ToString(), "PingAsync_Error", ErrorGravities.Critical);

                // This is null when the running Application does not implement IHostApplication,
                // and then no box is shown.
                IHostApplication hostApp = (Application.Current as IHostApplication);
                if (hostApp != null)
                    hostApp.ShowModalNetworkCheckerBox();
            }
            // The result is false for every error.
            return false;
        }

        void ConfigurationManager_NetworkAccessStateChanged(object sender, Core.Utils.EventArgs<NetworkAccessStates> e) 
        {
            if (ViewModel == null)
                return;

            NetworkAccessStates state = e.Value;
            // Ok hides the error panel and its test link. NetworkAccessDenied leaves both unchanged.
            // Any other state shows them with the state in the text.
            if(state == NetworkAccessStates.Ok)
            {
                ViewModel.IsErrorPanelOpened = false;
                ViewModel.IsErrorPanelNetworkTestLinkVisible = false;
            }
            else if (state == NetworkAccessStates.NetworkAccessDenied)
            {
            }
            else
            {
                ViewModel.IsErrorPanelOpened = true;
                ViewModel.IsErrorPanelNetworkTestLinkVisible = true;
                // string.Format renders the enum by its member name, so a {0} placeholder in
                // either resource text receives the state's name.
                ViewModel.ErrorPanelTitle = string.Format(Ixviro.Cooltweak.Resources.CooltweakStrings.ErrorNetworkAccessState, state);
                ViewModel.ErrorPanelDescription = string.Format(Ixviro.Cooltweak.Resources.CooltweakStrings.ErrorNetworkAccessStateDetail, state);
            }
        }

        protected void TranslateLink_MouseDown(object sender, MouseButtonEventArgs e) 
        {
            // Uygulamanın yerelleştirmesinin yapıldığı link
            string url = ApplicationSettings.TranslateProjectPageUrl;
            // Adds sl=en and the two-letter UI language, e.g. culture tr-TR gives "?sl=en&tl=tr".
            // This expects the URL to have no query string yet.
            Process.Start(url + "?sl=en&tl=" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }

        private void DonateLink_MouseDown(object sender, MouseButtonEventArgs e) 
        {
            Process.Start(ApplicationSettings.DonationPageUrl);
        }

        private void LnkCoolTweak_Click(object sender, RoutedEventArgs e) {
            // Uses the same culture suffix as the translate link, e.g. "?lang=tr" for a Turkish
            // UI.
            Process.Start(ApplicationSettings.ProductSiteUrl + "?lang=" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }
        private void LnkFacebook_Click(object sender, RoutedEventArgs e) 
        {
            Process.Start(ApplicationSettings.FacebookPageUrl);
        }
        private void LnkTwitter_Click(object sender, RoutedEventArgs e) 
        {
            Process.Start(ApplicationSettings.TwitterPageUrl);
        }
        private void LnkTumblr_Click(object sender, RoutedEventArgs e) 
        {
            Process.Start(ApplicationSettings.TumblrPageUrl);
        }
        private void LnkViewTutorial_Click(object sender, RoutedEventArgs e) {
            // Walks up to the containing window; nothing happens unless that window implements
            // IEditorWindow.
            IEditorWindow editor = ControlExtensions.GetParentWindow(this) as IEditorWindow;
            if(editor != null)
            {
                editor.ShowQuickStartTour(false, false, false, null);
            }
        }

        private void LnkCreateMenu_Click(object sender, RoutedEventArgs e) 
        {
            // Only forwards the request to NewMenuRequest subscribers.
            OnNewMenuRequest();
        }

        private void LnkFeedback_Click(object sender, RoutedEventArgs e) {
            (Application.Current as IHostApplication).ShowModalFeedback();
        }

        private void LnkTranslate_Click(object sender, RoutedEventArgs e) {
            string url = ApplicationSettings.TranslateProjectPageUrl;
            // Builds the same URL as TranslateLink_MouseDown.
            Process.Start(url + "?sl=en&tl=" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }
        private void LnkDonate_Click(object sender, RoutedEventArgs e) {
            Process.Start(ApplicationSettings.DonationPageUrl);
        }

        private void LnkAppSite_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            string url = ApplicationSettings.ProductSiteUrl;
            // Builds the same URL as LnkCoolTweak_Click.
            Process.Start(url + "?lang=" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }

        private void LnkTestNetwork_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            (Application.Current as IHostApplication).ShowModalNetworkCheckerBox();
        }

        private void LnkNewsBox_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            if(sender is FrameworkElement)
            {
                // The clicked element's DataContext is the news item its template was bound to.
                HomePageControlVM.NewsInfoVM item = (sender as FrameworkElement).DataContext as HomePageControlVM.NewsInfoVM;
                if(item == null)
                    return;
                if(String.IsNullOrEmpty(item.LinkUrl))
                    return;
                Uri linkUri;
                // Empty or relative links, or text that is not a URI, stop here.
                if(!Uri.TryCreate(item.LinkUrl, UriKind.Absolute, out linkUri))
                    return;
                // Only http and https links reach Process.Start, so other schemes such as file
                // paths are not opened.
                if(linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps)
                    return;
                Process.Start(linkUri.AbsoluteUri);
            }
        }

    }
}
