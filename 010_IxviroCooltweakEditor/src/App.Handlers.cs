/*
 * Event handlers for notification buttons, news links, window closings, the survey and feedback
 * windows, and the proxy's credential request. Most of them end by moving the application to the
 * Free context or by driving one of the exit paths. The survey handler records
 * _hasSurveyWindowResolution, which _editorWindow_Closing reads, and then forces ExitApplication.
 * The feedback handler clears _feedbackWindow and the temporary execution path, then shuts the
 * application down with ExitProcess.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Diagnostics;
using System.Security;
using System.Windows;

using Ixviro.Bootstrap;
using Ixviro.Core;
using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.UI;
using Ixviro.Cooltweak.UI.Controls.LiveEditor;
using Ixviro.Cooltweak.UI.Controls.Menus;
using Ixviro.Cooltweak.UI.Data;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Cooltweak.UI.Windows;
using Ixviro.Cooltweak.UI.Windows.LiveEditor;
using Ixviro.Cooltweak.UI.Windows.MenuEditor;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Data;
using Ixviro.Media;
using Ixviro.Web.Social.Nominatim;

namespace Ixviro.Cooltweak.Editor
{
	public partial class App
	{
		private void AppInstallHandler(object sender, EventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.AppInstallHandler");
			// The sender must be the update-available content view model; any other sender leaves
			// _content null.
			NotificationWindowVM.AppUpdateAvailableContentVM _content = sender as NotificationWindowVM.AppUpdateAvailableContentVM;
			if (Tracer.Dbg("App.AppInstallHandler", "Install button clicked for update '{0}'", _content.Data.ToString(@"N")))
			{
				MessageBox.Show("Install clicked.");
			}

			Tracer.TracePerf(_ctx0);
		}

		private void ReadNewsClickHandler(object sender, Core.Utils.EventArgs<GetNewsListResponseData.NewsData> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.ReadNewsClickHandler");
			GetNewsListResponseData.NewsData _news = e[0];
			if (Tracer.Dbg("App.ReadNewsClickHandler", "Read news '{0}' clicked for news '{1}'", _news.Link, _news.Id.ToString()))
			{
				List<long> _unreadNewsId = new List<long>();
				// Only a news item that is still unread goes into the list, so an already-read
				// item leads to UpdateUserReadNews being called with an empty list.
				bool _isUnread = ConfigurationManager.IsUserUnreadNews(_news.Id);
				if (_isUnread)
				{
					_unreadNewsId.Add(_news.Id);
				}

				string _link = _news.Link;
				// The comparison ignores case, so links beginning with "http" or "https" in any
				// casing are opened directly by the shell; other links are treated as relative to
				// the API.
				if (_link.StartsWith(@"http", StringComparison.OrdinalIgnoreCase))
				{
					Process.Start(_link);
				}
				else
				{
					CooltweakProxy _proxy = CooltweakProxy.Current;
					// The read URL is built on the API endpoint with path news/read and query
					// items for the news id, application version, licence id, organization name
					// and a timestamp.
					UrlBuilder _ub = new UrlBuilder(_proxy.ApiEndpointUrl);
					_ub.Path = @"news/read";
					_ub.QueryItems.Add(@"n" + _news.Id.ToString());
					_ub.QueryItems.Add(@"version" + Bootstraper.Current.ActualApplicationVersion.ToString());
					_ub.QueryItems.Add(@"license" + ApplicationManager.GetLicenceId().ToString());
					_ub.QueryItems.Add(@"platform" + Bootstraper.Current.ApplicationOrganizationName);
					_ub.QueryItems.Add(@"timestamp" + LogicalUtils.GetTimestamp().ToString());
					string _url = _ub.ToString();
					// The built URL is opened only when Tracer.Warn returns true.
					if (Tracer.Warn("App.ReadNewsClickHandler.Proxy", "Using long-polling service from '{0}'", _url))
					{
						Process.Start(_url);
					}
				}

				ConfigurationManager.UpdateUserReadNews(_unreadNewsId);
				// Opening a news item also turns off news notifications in the current
				// preferences.
				App.CurrentSettings.Preferences.IsNewsNotificationEnabled = false;
				if (Tracer.Info("App.ReadNewsClickHandler.CloseWindow", "Switching context to free..."))
				{
					this.ChangeContext(ApplicationContext.Free);
				}
			}

			Tracer.TracePerf(_ctx0);
		}

		private void NotificationCloseHandler(object sender, EventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.NotificationCloseHandler");
			this.ChangeContext(ApplicationContext.Free);
			Tracer.TracePerf(_ctx0);
		}

		private void _liveEditorClosingHandler(object sender, global::System.ComponentModel.CancelEventArgs e)
		{
			// Closing the live editor runs the non-forced exit flow, including the unsaved-changes
			// check.
			ExitApplication(false);
		}

		private void _webBrowserSurveyClosedHandler(object sender, EventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App._webBrowserSurveyClosedHandler");
			// _editorWindow_Closing reads this flag to decide whether closing the editor ends the
			// process.
			this._hasSurveyWindowResolution = true;
			Tracer.Dbg("App._webBrowserSurveyClosedHandler", "Survey results are reported. Hope it's a great help to Cooltweak... Closing app");
			WebBrowserWindow _view = sender as WebBrowserWindow;
			// The handler detaches itself before the forced exit.
			_view.Closed -= this._webBrowserSurveyClosedHandler;
			this.ExitApplication(true);
			Tracer.TracePerf(_ctx0);
		}

		private void _feedbackWindowClosedHandler(object sender, EventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App._feedbackWindowClosedHandler");
			Tracer.Dbg("App._feedbackWindowClosedHandler", "Feedback sent. Thanks for your support! Closing app");
			FeedbackWindow _feedbackView = sender as FeedbackWindow;
			_feedbackView.Closed -= this._feedbackWindowClosedHandler;
			// Clearing the field matters to ExitApplication, which clears the temporary path only
			// while _feedbackWindow is null.
			this._feedbackWindow = null;
			ClearAppLastExecTempPath();
			// ExitProcess frees the context and calls Shutdown(0).
			this.ExitProcess();
			Tracer.TracePerf(_ctx0);
		}

		private void ViewModelCancelHandler(object sender, EventArgs e)
		{
			// Cancelling in the live editor forces the exit flow and skips the unsaved-changes
			// check and the survey.
			ExitApplication(true);
		}

		private bool _cooltweakProxyNominatimServiceProviderCredentialRequired(object sender, Core.Utils.EventArgs<NominatimServiceProvider> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App._cooltweakProxyCredentialRequired");
			bool _isUserPasswordChanged = false;
			CooltweakProxy _proxy = CooltweakProxy.Current;
			NominatimServiceProvider _provider = e.Value;
			// Credentials are filled only when the provider has no Key yet, so a Key that is
			// already set is left as it is.
			if (string.IsNullOrEmpty(_provider.Key))
			{
				#region Set proxy user credentials

				ApplicationSettings _settings = App.Current.AppSettings;
				ApplicationInfo _applicationInformation = _settings.Application;
				string _t = _applicationInformation.Title;
				string _uri = _proxy.ApiEndpointUrl;
				// The user name comes from the global secured entry and the password from the
				// local one; they go into the provider's Key and Token.
				SecureString _userSecuredEntry = ConfigurationManager.GetUserSecuredEntry(@"ApiAccessUser", UserEntryScopes.Global);
				string _userValue = _userSecuredEntry.GetValue();
				_provider.Key = _userValue;
				SecureString _passwordSecuredEntry = ConfigurationManager.GetUserSecuredEntry(@"ApiAccessPassword", UserEntryScopes.Local);
				string _passValue = _passwordSecuredEntry.GetValue();
				_provider.Token = _passValue;
				#endregion
			}

			Tracer.TracePerf(_ctx0);
			// No path here sets the flag, so the method returns false.
			return _isUserPasswordChanged;
		}
	}
}
