/*
 * Shows a remote home page inside an embedded browser and falls back to an offline panel when
 * navigation fails. ReloadContents switches the view back to the browser, asks the configured
 * CooltweakProxy for the home URL, and navigates with the post data and extra headers the proxy
 * builds for that URL. Before each navigation, the proxy parses the target URL; if it names a
 * remote command, the navigation is cancelled and the command is handed to the running
 * application. On a navigation error, the browser is stopped and hidden, the offline panel
 * replaces it, and the application is asked to show its network checker.
 */
using System.Windows;
using System.Windows.Controls;

using Ixviro.Cooltweak.Editor.Base;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Web.Social.CoolTweak;


namespace Ixviro.Cooltweak.Editor.Controls
{
    public partial class WebHomePageControl : UserControl
    {
        #region Variables

        protected SHDocVw.WebBrowser_V1 ActiveXBrowserInstance { get; set; }


        #endregion
        #region Methods

        /// <summary>
        /// Restoring browser visibility first undoes the offline state left by
        /// Browser_NavigateError, so a reload after a failure shows the page again.
        /// </summary>
        public void ReloadContents()
        {
            //Activate the browser...
            this.Browser.Visible = true;
            //Show the browser container...
            this.BrowserHost.Visibility = Visibility.Visible;
            this.OfflineHome.Visibility = Visibility.Collapsed;

            //Get proxy instance...
            CooltweakProxy cooltweakProxy = ConfigurationManager.GetCooltweakProxy();

            //Get url to open...
            string webHomeUrl = cooltweakProxy.GetWebHomeUrl();

            //Build the request data for the url...
            CooltweakProxy.InternalPageRequestData requestData = cooltweakProxy.BuildInternalPageRequestData(webHomeUrl);

            //Navigate to the selected page...
            this.Browser.Navigate(requestData.Url, null, requestData.PostData, requestData.AdditionnalHeaders);
        }

        protected void Browser_BeforeNavigate(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Cancel)
        {
            //Parse URL...
            CooltweakProxy cooltweakProxy = ConfigurationManager.GetCooltweakProxy();
            CooltweakProxy.RemoteCommands remoteCommand = cooltweakProxy.ParseRemoteCommandUrl(URL);

            //Execute the resulting remote command
            if (remoteCommand != CooltweakProxy.RemoteCommands.None)
            {
                //Cancel browser navigation...
                Cancel = true;

                //Ask host application to execute the selected command...
                IHostApplication hostApp = System.Windows.Application.Current as IHostApplication;
                if (hostApp != null)
                {
                    hostApp.HandleRemoteCommand(remoteCommand);
                }
            }
        }

        #endregion
        #region Event Handlers

        private void Browser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {

        }

        private void Browser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {

        }

        private void Browser_NavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel)
        {
            this.Browser.Stop();
            this.Browser.Visible = false;

            //Hide the browser container...
            this.BrowserHost.Visibility = Visibility.Collapsed;
            this.OfflineHome.Visibility = Visibility.Visible;

            //Show network checker...
            IHostApplication hostApp = System.Windows.Application.Current as IHostApplication;
            if (hostApp != null)
            {
                hostApp.ShowModalNetworkCheckerBox();
            }
        }

        #endregion
    }
}
