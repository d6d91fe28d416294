/*
 * Handlers for the menu editor's dialogs and for its window events. Each dialog handler returns
 * the shared ApplicationContext to Free, so every dialog outcome leaves the application free.
 * Validating user preferences also saves them, reloads the dictionaries, may start an update check
 * and refreshes the news list. _editorWindow_Closing uses _isUnsavedChangesChecked, _accountWindow
 * and _browser to decide whether a close is cancelled, replaced by a new editor, or ends the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Threading;

using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Common.Messaging;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI;
using Ixviro.Cooltweak.UI.Windows;
using Ixviro.Cooltweak.UI.Windows.MenuEditor;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Web.Responses;

namespace Ixviro.Cooltweak.Editor
{
	public partial class App
	{
		private void EditorUserPreferencesCancelHandler(object sender, EventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.EditorUserPreferencesCancelHandler");
			#region Switch context to modal-free

			this.ChangeContext(ApplicationContext.Free);
			#endregion
			Tracer.TracePerf(_ctx0);
		}

		private void EditorUserPreferencesValidateHandler(object sender, Core.Utils.EventArgs<UI.Controls.Dialogs.UserPreferencesBoxVM> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.EditorUserPreferencesValidateHandler");
			UI.Controls.Dialogs.UserPreferencesBoxVM _vm = e.Value;
			ConfigurationInstance _configInstance = ConfigurationManager.Current;
			UserSettings _user = _configInstance.User;
			// The preferences from the dialog replace the in-memory user settings and are also
			// saved to the configuration.
			UserPreferenceInfo _userPreferences = _vm.GetUserPreferences();
			_user.Preferences = _userPreferences;
			_configInstance.SaveUserPreferences(_userPreferences);
			if (_vm.IsCultureExternalOverride)
			{
				// The flag is only ever set to true here, never reset.
				App.CurrentSettings.Preferences.IsCultureChanged = true;
			}

			LocalizationManager.Current.LoadLocalizedDictionaries(App.Culture, true);
			bool _isUpdateCheckEnabled = _userPreferences.IsUpdateCheckEnabled;
			if (_isUpdateCheckEnabled)
			{
				Tracer.Dbg("App.EditorUserPreferencesValidateHandler", "UpdateCheck from editor.");
				this.CheckUpdates();
			}

			if (_userPreferences.IsNewsNotificationEnabled)
			{
				MemoryCacheManager _cachManager = MemoryCacheManager.Current;
				// The cached news list is cleared before the list is fetched again.
				_cachManager.ClearNewsList();
				CooltweakProxy _proxy = ConfigurationManager.GetCooltweakProxy();
				GetNewsListResponseData _response = _proxy.GetNewsList();
				IList<GetNewsListResponseData.NewsData> _news = _response.NewsList;
				GetNewsListResponseData.NewsData _first = _news.FirstOrDefault();
				// An empty news list skips the whole scan.
				if (_first != null)
				{
					global::System.DateTime _latestTime = _first.Date;
					foreach (GetNewsListResponseData.NewsData _data in _response.NewsList)
					{
						// Each unread item is loaded into the news view model in list order.
						if (ConfigurationManager.IsUserUnreadNews(_data.Id))
						{
							ItemNewsWebContentControlVM.CurrentInstance.Load(_data);
							if (_data.GetImportance() == NewsImportances.High)
							{
								IEditorWindow _editorWindow = this._currentWindow as IEditorWindow;
								Window _mainWindow = _editorWindow.PhysicalWindow;
								// The notification is shown only while the main window does not
								// have focus.
								if (_mainWindow.IsFocused == false)
								{
									Dispatcher _dispatcher = _mainWindow.Dispatcher;
									GetNewsListResponseData.NewsData _item = _data;
									// The content is set through the main window's
									// Dispatcher.Invoke, which runs synchronously on that window's
									// thread; _item is the copy captured by the lambda.
									_dispatcher.Invoke(new System.Action(() => App.CurrentNotificationWindow.ViewModel.Content = new NotificationWindowVM.NewsAvailableContentVM(_item, 0)));
									this._editorWindow.ShowNotificationView();
								}

								// The loop stops at the first unread high-importance item, whether
								// or not a notification was shown.
								break;
							}
						}
					}
				}
			}

			#region Switch context to modal-free

			this.ChangeContext(ApplicationContext.Free);
			#endregion
			Tracer.TracePerf(_ctx0);
		}

		private void EditorNetworkCheckerCloseHandler(object sender, EventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.EditorNetworkCheckerCloseHandler");
			#region Switch context to modal-free

			this.ChangeContext(ApplicationContext.Free);
			#endregion
			Tracer.TracePerf(_ctx0);
		}

		private void EditorTweakPickerTweakSelectedHandler(object sender, Core.Utils.EventArgs<CommandInfo> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.EditorTweakPickerTweakSelectedHandler");
			CommandInfo _tweak = e.Value;
			// The chosen command is passed to the editor before the context is freed.
			this._editorWindow.SetCommand(_tweak);
			#region Switch context to modal-free

			this.ChangeContext(ApplicationContext.Free);
			#endregion
			Tracer.TracePerf(_ctx0);
		}

		private void EditorTweakPickerCancelHandler(object sender, EventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.EditorTweakPickerCancelHandler");
			#region Switch context to modal-free

			this.ChangeContext(ApplicationContext.Free);
			#endregion
			Tracer.TracePerf(_ctx0);
		}

		private void EditorFontPickerFontSelectedHandler(object sender, Core.Utils.EventArgs<UI.Controls.Dialogs.FontPickerBoxVM> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.EditorFontPickerFontSelectedHandler");
			#region Switch context to modal-free

			this.ChangeContext(ApplicationContext.Free);
			#endregion
			Tracer.TracePerf(_ctx0);
		}

		private void EditorFontPickerCancelHandler(object sender, EventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.EditorFontPickerCancelHandler");
			#region Switch context to modal-free

			this.ChangeContext(ApplicationContext.Free);
			#endregion
			Tracer.TracePerf(_ctx0);
		}

		private void EditorColorPickerColorSelectedHandler(object sender, Core.Utils.EventArgs<System.Windows.Media.Color> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.EditorColorPickerColorSelectedHandler");
			#region Switch context to modal-free

			this.ChangeContext(ApplicationContext.Free);
			#endregion
			Tracer.TracePerf(_ctx0);
		}

		private void EditorColorPickerCancelHandler(object sender, EventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.EditorColorPickerCancelHandler");
			#region Switch context to modal-free

			this.ChangeContext(ApplicationContext.Free);
			#endregion
			Tracer.TracePerf(_ctx0);
		}

		private void _editorWindow_Closing(object sender, global::System.ComponentModel.CancelEventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App._editorWindow_Closing");
			// The first close asks about unsaved changes: Cancel keeps the window open, and
			// otherwise the flag is set and a new menu editor is opened. Later closes skip this
			// branch.
			if (this._isUnsavedChangesChecked == false)
			{
				#region Developer-Notes: Call unsaved changes only once...

				if (this.CheckUnsavedChanges())
				{
					e.Cancel = true;
				}
				else
				{
					this._isUnsavedChangesChecked = true;
					this.ShowMenuEditorView(false, null);
				}

				#endregion
			}
			else if (this._accountWindow != null)
			{
				this._accountWindow.Closing -= this._editorWindow_Closing;
				// Once the account window exists, the process ends only if that window recorded
				// changes.
				if (this._hasAccountWindowChanges != false)
				{
					this.ExitProcess();
				}
			}
			else
			{
				if (this._browser != null)
				{
					this._browser.Closed -= this._webBrowserSurveyClosedHandler;
					// With a survey browser present, the process ends only after the survey closed
					// handler has set _hasSurveyWindowResolution.
					if (this._hasSurveyWindowResolution)
					{
						this.ExitProcess();
					}
				}
			}

			Tracer.TracePerf(_ctx0);
		}

		private void OnEditorWindowLoaded(object sender, RoutedEventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.OnEditorWindowLoaded");
			Tracer.Warn("App.OnEditorWindowLoaded", "Skipping this since product does not use this editor.");
			Tracer.TracePerf(_ctx0);
		}
	}
}
