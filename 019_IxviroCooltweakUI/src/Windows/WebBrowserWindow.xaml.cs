using System;
using System.Windows;
using System.Windows.Navigation;

using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web;
using Ixviro.Web.Social;

namespace Ixviro.Cooltweak.UI.Windows
{
    /// <summary>
    /// Interaction logic for WebBrowserWindow.xaml
    /// </summary>
    public partial class WebBrowserWindow : Window
    {
        public WebBrowserWindowVM ViewModel
        {
            get { return DataContext as WebBrowserWindowVM; }
            set { DataContext = value; }
        }

        public WebBrowserWindow()
        {
            InitializeComponent();

            ViewModel = new WebBrowserWindowVM();
        }

        public void StartNavigation()
        {
            // Leaves 20 pixels of the window width free; with the default width of 700 the browser
            // gets 680, and with the 100 minimum it gets 80.
            Browser.Width = ViewModel.Width - 20;

            var data = ConfigurationManager.GetCooltweakProxy().BuildInternalPageRequestData(ViewModel.StartUrl);

            // The address, posted data and extra headers all come from the proxy, so the page is
            // requested exactly as the proxy built it; passing null as the target frame loads it
            // in this browser.
            Browser.Navigate(data.Url, null, data.PostData, data.AdditionnalHeaders);
        }

        /// <summary>
        /// The page ends on its finish address (EndUrl, e.g. the survey's): the window closes there,
        /// once the browser's event is over.
        /// </summary>
        private void Browser_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.Uri != null && !string.IsNullOrEmpty(ViewModel.EndUrl)
                && e.Uri.AbsoluteUri.StartsWith(ViewModel.EndUrl, StringComparison.OrdinalIgnoreCase))
                Dispatcher.BeginInvoke(new Action(Close));
        }
    }
}
