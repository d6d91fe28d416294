/*
 * Application-level operations on the current editor window: the modal wait message, file
 * processing on a background worker, splash-screen hand-off, culture refresh, theme selection and
 * the modal menu editor. Most of these steps move the shared ApplicationContext between Busy and
 * Free around the work. Several members cast CurrentWindow or _currentWindow to IEditorWindow
 * without a check, so they require an editor window to be current. ShowMenuEditorView wires the
 * editor's picker dialogs to the handlers in App.RoutedEvents for exactly as long as its modal
 * ShowDialog call runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using System.ComponentModel;
using System.Windows;

using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Common.Messaging;
using Ixviro.Cooltweak.Configuration;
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
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Wpf.ViewModels;
using Ixviro.Web.Social.Nominatim;

namespace Ixviro.Cooltweak.Editor
{
	public partial class App
	{
		private void ExitProcess()
		{
			// The context is freed before Shutdown(0) ends the application with exit code 0.
			this.ChangeContext(ApplicationContext.Free);
			this.Shutdown(0);
		}

		void IHostApplication.HideModalWaitMessage()
		{
			this.ChangeContext(ApplicationContext.Free);
			// This cast requires CurrentWindow to be an IEditorWindow; this is the counterpart of
			// ShowModalWaitMessage in App.ToolRoutines.
			IEditorWindow _currentWindow = this.CurrentWindow as IEditorWindow;
			IEditorWindowVM _currentViewModel = _currentWindow.EditorViewModel;
			_currentViewModel.IsModalWaitMessageVisible = false;
		}

		private void OnEditorFileOpened(object sender, Core.Utils.EventArgs<string> e)
		{
			string _param = e[0];
			EngineManager.EngineProcessFile(_param);
		}

		private void ProcessWorker(object sender, DoWorkEventArgs e)
		{
			object _argument = e.Argument;
			// This runs on the BackgroundWorker thread, and the argument must be a file path
			// string.
			EngineManager.EngineProcessFile((string)_argument);
			e.Result = null;
		}

		private void ProcessWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			object _resultObject = e.Result;
			((IHostApplication)this).HideModalWaitMessage();
		}

		protected override void OnSplashWindowShown()
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.OnSplashWindowShown");
			if (this.SplashWindow != null)
			{
				// The splash window is hidden rather than closed.
				this.SplashWindow.IsVisible = false;
			}

			// The localized dictionaries for the current culture are loaded, and the open windows
			// are then refreshed through UpdateContext.
			LocalizationManager.Current.LoadLocalizedDictionaries(App.Culture, true);
			ApplicationStatistics.ReportData.Application.Culture = App.Culture.ToString();
			this.UpdateContext(App.Culture);
			ApplicationStatistics.NotifySplashScreenHide();
			Tracer.TracePerf(_ctx0);
		}

		private void UpdateContext(CultureInfo culture)
		{
			// Editor windows are refreshed through their editor view model, other windows only
			// when their DataContext is a BaseLocalizedVM, and all remaining windows are skipped;
			// each receives ApplicationBase.Culture.
			foreach (Window _loadedWindow in Application.Current.Windows)
			{
				if (_loadedWindow is IEditorWindow)
				{
					IEditorWindow _ipe = _loadedWindow as IEditorWindow;
					IEditorWindowVM _vmp = _ipe.EditorViewModel;
					_vmp.Update(ApplicationBase.Culture);
				}
				else if (_loadedWindow.DataContext is BaseLocalizedVM)
				{
					BaseLocalizedVM _vm = (BaseLocalizedVM)_loadedWindow.DataContext;
					_vm.Update(ApplicationBase.Culture);
				}
			}
		}

		public void ShowLicenceView()
		{
			Tracer.Warn("App.ShowLicenceView", "Nothing to do for this product.");
		}

		public void ShowQuickStartTour(bool isFileEditor, bool closeAfterTour, bool standalone)
		{
			// Requires _currentWindow to be an editor window.
			IEditorWindow _window = this._currentWindow as IEditorWindow;
			_window.ShowQuickStartTour(isFileEditor, closeAfterTour, standalone);
		}

		protected override void OnContentRendered(EventArgs e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.OnContentRendered");
			// The pre-argument is converted with Convert.ToBoolean; if the value is a string, only
			// "True" or "False" in any case parse, and anything else throws FormatException.
			if (this._bootstrapper.PreArgs.ContainsKey("AutoCheckUpdates") && Convert.ToBoolean(this._bootstrapper.PreArgs[@"AutoCheckUpdates"]))
			{
				App.CurrentSettings.Preferences.IsUpdateCheckEnabled = true;
			}

			SingleEditorInstanceMessenger _messenger = new SingleEditorInstanceMessenger(this.AppInstanceId);
			// Announces through the instance messenger, keyed by AppInstanceId, that this
			// instance's visibility status is false.
			_messenger.SendVisibilityStatusMessage(false);
			if (this.IsRegularStartup)
			{
				string[] _args = Environment.GetCommandLineArgs();
				Tracer.Dbg("App.OnContentRendered", "RegularStartup sequence, args: '{0}'", _args.JoinStringValues());
				if (this._bootstrapper.PreArgs.ContainsKey(@"Theme"))
				{
					string _theme = this._bootstrapper.PreArgs[@"Theme"].ToString();
					// The match is case-sensitive: "Basic", "Dark" and "Light" each pick a colour
					// dictionary, and any other value leaves the resources unchanged.
					switch (_theme)
					{
						case "Basic":
							// Setting Source replaces the application's resource dictionary with
							// the one loaded from the relative URI.
							Application.Current.Resources.Source = new Uri(@"Cooltweak.Editor.UI.Theme.BasicColorDictionary.xaml", UriKind.Relative);
							break;
						case "Dark":
							Application.Current.Resources.Source = new Uri(@"Cooltweak.Editor.UI.Theme.DarkSilverColorDictionary.xaml", UriKind.Relative);
							break;
						case "Light":
							Application.Current.Resources.Source = new Uri(@"Cooltweak.Editor.UI.Theme.LightColorDictionary.xaml", UriKind.Relative);
							break;
						default:
							break;
					}
				}
			}

			Tracer.TracePerf(_ctx0);
		}

		protected override void OnLocalizedPackageLoaded(object sender, Core.Utils.EventArgs<KeyValuePair<string, Dictionary<string, string>>> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.OnLocalizedPackageLoaded");
			XamlLocalizationManager _localizer = XamlLocalizationManager.Current;
			// The loaded packages are registered for the current culture, and the same localizer
			// is then shared with the business-entity translation provider.
			_localizer.SetCultureLocalizationProvider(ApplicationBase.Culture, this.LocalizedPackages);
			#region Common busines entity localization

			BaseEntityTranslationProvider.Localization = _localizer;
			#endregion
			Tracer.TracePerf(_ctx0);
		}

		public void ShowMenuEditorView(bool readOnly, string filePath)
		{
			// The context stays Busy until the modal editor closes.
			this.ChangeContext(ApplicationContext.Busy);
			UI.Windows.MenuEditor.MainWindow _menuEditor = new UI.Windows.MenuEditor.MainWindow();
			if (readOnly)
			{
				_menuEditor.Loaded += OnEditorWindowLoaded;
			}

			// Setting DialogResult to true closes a window that was opened with ShowDialog.
			_menuEditor.ViewModel.Validate += delegate
				{
					ApplicationStatistics.NotifyApplicationExit();
					_menuEditor.DialogResult = true;
				};
			this._editorWindow = _menuEditor;
			this._currentWindow = this._editorWindow;
			// The handlers are attached before ShowDialog, which blocks until the window closes,
			// and are detached right after it, so the dialogs call back into App only while the
			// editor is open.
			this._editorWindow.Closing += this._editorWindow_Closing;
			this._editorWindow.ColorPicker.Cancel += this.EditorColorPickerCancelHandler;
			this._editorWindow.ColorPicker.ColorSelected += this.EditorColorPickerColorSelectedHandler;
			this._editorWindow.FontPicker.Cancel += this.EditorFontPickerCancelHandler;
			this._editorWindow.FontPicker.FontSelected += this.EditorFontPickerFontSelectedHandler;
			this._editorWindow.TweakPicker.Cancel += this.EditorTweakPickerCancelHandler;
			this._editorWindow.TweakPicker.TweakSelected += this.EditorTweakPickerTweakSelectedHandler;
			this._editorWindow.UserPreferences.Cancel += this.EditorUserPreferencesCancelHandler;
			this._editorWindow.UserPreferences.Validate += this.EditorUserPreferencesValidateHandler;
			this._editorWindow.NetworkChecker.Close += this.EditorNetworkCheckerCloseHandler;
			_menuEditor.ShowDialog();
			this._editorWindow.Closing -= this._editorWindow_Closing;
			this._editorWindow.ColorPicker.Cancel -= this.EditorColorPickerCancelHandler;
			this._editorWindow.ColorPicker.ColorSelected -= this.EditorColorPickerColorSelectedHandler;
			this._editorWindow.FontPicker.Cancel -= this.EditorFontPickerCancelHandler;
			this._editorWindow.FontPicker.FontSelected -= this.EditorFontPickerFontSelectedHandler;
			this._editorWindow.TweakPicker.Cancel -= this.EditorTweakPickerCancelHandler;
			this._editorWindow.TweakPicker.TweakSelected -= this.EditorTweakPickerTweakSelectedHandler;
			this._editorWindow.UserPreferences.Cancel -= this.EditorUserPreferencesCancelHandler;
			this._editorWindow.UserPreferences.Validate -= this.EditorUserPreferencesValidateHandler;
			this._editorWindow.NetworkChecker.Close -= this.EditorNetworkCheckerCloseHandler;
			this.ChangeContext(ApplicationContext.Free);
		}
	}
}
