/*
 * Shows a remote home page in a hosted browser and falls back to an offline panel when navigation
 * fails. ReloadContents gets the home URL and request data from the configured proxy, then
 * navigates with that post data and those headers. Before a navigation, a URL the proxy parses as
 * a remote command goes to the application and the navigation is cancelled. A navigation error
 * hides the browser, shows the offline panel and asks the application for a network check box.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Ixviro.Cooltweak.UI;
using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web.Requests;
using SHDocVw;

namespace Ixviro.Cooltweak.UI.Controls {
	/// <summary>
	/// WebHomePageControl.xaml etkileşim mantığı
	/// </summary>
	public partial class WebHomePageControl : System.Windows.Controls.UserControl {
		protected SHDocVw.WebBrowser_V1 ActiveXBrowserInstance { get; set; }

		/// <summary>
		/// Makes the browser visible again first, undoing what Browser_NavigateError hid, so a
		/// reload after an error shows the page.
		/// </summary>
		public void ReloadContents() {
			Browser.Visible = true;
			BrowserHost.Visibility = Visibility.Visible;
			OfflineHome.Visibility = Visibility.Collapsed;
			var requestData = default( InternalPageRequestData );
			var proxy = ConfigurationManager.GetCooltweakProxy();
			var url = proxy.GetWebHomeUrl();
			requestData = proxy.BuildInternalPageRequestData( url );
			Browser.Navigate( requestData.Url, null, requestData.PostData, requestData.AdditionnalHeaders );
		}

		protected void Browser_BeforeNavigate( string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Cancel ) {
			var proxy = ConfigurationManager.GetCooltweakProxy();
			
			var command = proxy.ParseRemoteCommandUrl( URL );
			if( command != RemoteCommands.Unknown ) {
				var hostApp = System.Windows.Application.Current as IHostApplication;
				hostApp?.HandleRemoteCommand( command );
				// The navigation is cancelled even when the current application is not an
				// IHostApplication and nothing handles the command.
				Cancel = true;
			}
		}

		private void Browser_Navigated( object sender, WebBrowserNavigatedEventArgs e ) { }

		private void Browser_DocumentCompleted( object sender, WebBrowserDocumentCompletedEventArgs e ) { }

		private void Browser_NavigateError( object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel ) {
			Browser.Stop();
			Browser.Visible = false;

			BrowserHost.Visibility = Visibility.Collapsed;
			OfflineHome.Visibility = Visibility.Visible;

			var hostApp = System.Windows.Application.Current as IHostApplication;
			hostApp?.ShowModalNetworkCheckerBox();
		}
	}
}
