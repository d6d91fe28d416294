/*
 * Routines behind updates, saving and exiting. CheckUnsavedChanges returns true when the user
 * cancels, and ExitApplication and _editorWindow_Closing use that result to stop the exit. The
 * non-forced exit flow creates the account window, fetches a survey form and shows a feedback
 * window; the survey and feedback closed handlers then finish the shutdown. The update path runs
 * from CheckUpdates through UpdateManager to OnUpdateFinished, which restarts the process or falls
 * back to ShowMainMenu. ShowModalWaitMessage, ShowMainMenu and ShowLiveEditorView move the shared
 * ApplicationContext between Busy and Free.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows;

using Ixviro.Bootstrap;
using Ixviro.Core;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Common.MetaRepository;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.Data;
using Ixviro.Cooltweak.UI;
using Ixviro.Cooltweak.UI.Data;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Cooltweak.UI.Windows;
using Ixviro.Cooltweak.UI.Windows.LiveEditor;
using Ixviro.Cooltweak.UI.Windows.MenuEditor;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Media;

namespace Ixviro.Cooltweak.Editor
{
	public partial class App
	{
		private void ShowUpdaterAppMenu()
		{
			// The flag is reset first; OnUpdateFinished sets it again only after a completed
			// update.
			this.HasPendingUpdate = false;
			UpdateManager _manager = UpdateManager.Current;
			if (_manager.HasPendingUpdate)
			{
				// Subscribing before StartUpdateProcess ensures the finish notification is not
				// missed.
				_manager.UpdateFinished += OnUpdateFinished;
				_manager.StartUpdateProcess(false);
			}
			else
			{
				this.ShowMainMenu();
			}
		}

		public void SaveChanges()
		{
			if (this.CurrentWindow is IEditorWindow)
			{
				IEditorWindow _window = this.CurrentWindow as IEditorWindow;
				_window.SaveChanges();
				// Only the Unknown context also clears the temporary execution path after saving.
				switch (this._applicationContext)
				{
					case ApplicationContext.Unknown:
						ConfigurationInstance _instance = ConfigurationManager.Current;
						_instance.ClearAppExecutionTemporaryPath();
						break;
					default:
						break;
				}
			}
			else
			{
				// Saving from anything other than an editor window throws, with the window's type
				// name as the first argument.
				throw new Core.Exceptions.InvalidOperationException(this.CurrentWindow.GetType().FullName, Exceptions.NotYetImplemented.CastToString());
			}
		}

		protected bool CheckUnsavedChanges()
		{
			if (this._currentWindow is IEditorWindow)
			{
				IEditorWindowVM _vm = (this._currentWindow as IEditorWindow).EditorViewModel;
				bool _response = _vm.HasUnsavedChanges;
				if (_response)
				{
					// The context is switched to Prompt before the dialog; the Cancel and No
					// outcomes return without freeing it.
					this.ChangeContext(ApplicationContext.Prompt);
					MessageBoxResult _dialogResult = DialogManager.ShowDialog(CommonDialogTypes.SaveChanges);
					switch (_dialogResult)
					{
						case MessageBoxResult.Cancel:
							// True means "stop": callers cancel the close or the exit.
							return true;
						case MessageBoxResult.No:
							return false;
						case MessageBoxResult.Yes:
							// The wait text is shown around SaveChanges, which runs synchronously
							// on the calling thread.
							_vm.IsModalWaitMessageVisible = true;
							_vm.ModalWaitMessageText = @"Saving your changes, please wait...";
							this.SaveChanges();
							_vm.IsModalWaitMessageVisible = false;
							return false;
						default:
							throw new ApplicationException(Exceptions.UndefinedType.CastToString());
					}
				}
				else
				{
					// When there are no unsaved changes, the temporary execution path is cleared
					// and the caller may continue.
					ConfigurationInstance _instance = ConfigurationManager.Current;
					_instance.ClearAppExecutionTemporaryPath();
					return false;
				}
			}
			else
			{
				throw new Core.Exceptions.InvalidOperationException(Exceptions.InvalidLogic.CastToString(), @"Current window is not a file editor window.");
			}
		}

		protected void ExitApplication(bool forceExit)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.ExitApplication");
			bool _cancelExit = false;
			// A forced exit skips the unsaved-changes check, the account window and the survey,
			// and goes straight to the feedback window.
			if (!forceExit)
			{
				if (this.CurrentWindow is IEditorWindow)
				{
					if (this.CheckUnsavedChanges())
					{
						// The user cancelled, so the method returns before its TracePerf call.
						return;
					}
					else
					{
						// This stops _editorWindow_Closing from asking again when the editor then
						// closes.
						this._isUnsavedChangesChecked = true;
					}
				}

				WebAccountWindow _webAccount = new WebAccountWindow();
				_webAccount.Closing += delegate
					{
						this._accountWindow.ViewModel.GoToStartupPage();
					};
				// Storing the window makes _editorWindow_Closing take its account-window branch on
				// later closes.
				this._accountWindow = _webAccount;
				SurveyFormResponseData _response = ConfigurationManager.GetCooltweakProxy().GetSurveyForm();
				if (_response != null)
				{
					WebBrowserWindow _browser = new WebBrowserWindow();
					_browser.Title = @"CoolWeb Browser";
					_browser.Topmost = true;
					_browser.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					_browser.Owner = this.PhysicalWindow;
					_browser.ViewModel.StartUrl = _response.Url;
					_browser.ViewModel.EndUrl = _response.FinishUrl;
					_browser.ViewModel.Width = _response.FormWidth;
					_browser.ViewModel.Height = _response.FormHeight;
					// A width or height of 0 from the server falls back to 1024 or 640
					// respectively.
					if (_browser.ViewModel.Width == 0)
					{
						_browser.ViewModel.Width = 1024;
					}

					if (_browser.ViewModel.Height == 0)
					{
						_browser.ViewModel.Height = 640;
					}

					_browser.ViewModel.Title = _response.Title;
					// Closing the survey browser calls _webBrowserSurveyClosedHandler, which
					// forces another ExitApplication.
					_browser.Closed += this._webBrowserSurveyClosedHandler;
					_browser.StartNavigation();
				}
				else
				{
					// Without a survey, no feedback window is shown and the exit stops here.
					_cancelExit = true;
				}
			}

			if (!_cancelExit)
			{
				// The feedback window is shown modelessly; its closed handler clears the temporary
				// path and shuts the application down.
				this.ChangeContext(ApplicationContext.Prompt);
				FeedbackWindow _feedbackWindow = new FeedbackWindow();
				_feedbackWindow.ViewModel.UIWindow = FeedbackReportRequestData.UIWindows.EditorWindow;
				_feedbackWindow.ViewModel.SelectedFeedbackType = FeedbackReportRequestData.FeedbackTypes.Overall;
				_feedbackWindow.Owner = Application.Current.MainWindow;
				_feedbackWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				_feedbackWindow.Closed += this._feedbackWindowClosedHandler;
				this._feedbackWindow = _feedbackWindow;
				this._feedbackWindow.Show();
			}
			else if (this._feedbackWindow == null)
			{
				// When the exit was cancelled, the temporary path is cleared only if no feedback
				// window is open and no AboutWindow is among the open windows.
				if (App.Current.Windows.Cast<Window>().Any(w => w is AboutWindow) == false)
				{
					ClearAppLastExecTempPath();
				}
			}

			Tracer.TracePerf(_ctx0);
		}

		protected void ClearAppLastExecTempPath()
		{
			ConfigurationInstance _instance = ConfigurationManager.Current;
			_instance.ClearAppExecutionTemporaryPath();
		}

		/// <summary>
		/// Unsubscribes after a completed update, before restarting, and after an error, which
		/// then shows the main menu.
		/// </summary>
		private void OnUpdateFinished(object sender, Core.Utils.EventArgs<UpdateManager.UpdateProcessResults> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.OnUpdateFinished");
			UpdateManager.UpdateProcessResults _result = e.Value;
			if (_result.IsUpdateDone)
			{
				UpdateManager _manager = sender as UpdateManager;
				_manager.UpdateFinished -= OnUpdateFinished;
				Tracer.Info("App.OnUpdateFinished", "Update process seems finished on bootstrap phase. Restarting the application...");
				this.HasPendingUpdate = true;
				BootstrapProcess.Current.Restart();
			}
			else if (_result.IsError)
			{
				Tracer.Warn("App.OnUpdateFinished", "Update process seems failed with message '{0}'. Returning back to the launch screen.", _result.Message);
				UpdateManager _failedManager = sender as UpdateManager;
				_failedManager.UpdateFinished -= OnUpdateFinished;
				this.ShowMainMenu();
			}
			else
			{
				// Neither done nor error: the handler stays subscribed and the main menu is shown.
				Tracer.Info("App.OnUpdateFinished", "You do not require updates, Nothing to update!");
				this.ShowMainMenu();
			}

			Tracer.TracePerf(_ctx0);
		}

		protected void CheckUpdates()
		{
			// The filter accepts every assembly, so all assemblies loaded in the AppDomain go into
			// the update request.
			IEnumerable<Assembly> _assemblies = ApplicationManager.GetAppDomainLoadedAssemblies(delegate
				{
					return true;
				});
			UpdateCheckRequestDataV3 _requestData = new UpdateCheckRequestDataV3(_assemblies);
			CooltweakProxy _proxy = CooltweakProxy.Current;
			// The first callback handles the response and the second handles a failure by
			// returning Tracer.Error's result; what their return values cause is up to
			// CheckUpdatesAsync.
			_proxy.CheckUpdatesAsync(_requestData, delegate(UpdateCheckResponseDataV3 _response)
				{
					if (_response.IsUpdateAvailable)
					{
						// The update is registered first, and its IsEnabled and IsUIRequired flags
						// then choose the path.
						UpdateProcessInfo _process = UpdateManager.Current.RegisterUpdate(_response);
						if (_process.IsEnabled)
						{
							if (Tracer.Dbg("App.CheckUpdates", "Runtime is Up to date."))
							{
								// When UI is required the user is notified; otherwise the update
								// starts automatically if Tracer.Dbg returns true. Both paths then
								// show the main menu.
								if (_process.IsUIRequired)
								{
									DialogManager.StartNewNotificationProcess(CommonNotificationTypes.AppUpdateAvailable, null);
								}
								else
								{
									if (Tracer.Dbg("App.CheckUpdates", "Updates are required. Performing auto-upgrade..."))
									{
										UpdateManager.Current.StartUpdateProcess(false);
									}
								}

								this.ShowMainMenu();
								return true;
							}
							else if (Tracer.Warn("App.CheckUpdatesHandles", "Handled from editor."))
							{
								// Handled fom editor.
								return true;
							}
							else if (Tracer.Warn("App.CheckUpdatesOnHold", "Update is on hold by user."))
							{
								this.ShowMainMenu();
								return false;
							}
							else
							{
								Tracer.Warn("App.CheckUpdatesOnHold", "Update will be postponed by user to later.");
								return true;
							}
						}
						else
						{
							// A registered update that is not enabled, or a response with no
							// update available, ends in the main menu and a false return.
							this.ShowMainMenu();
						}
					}
					else
					{
						this.ShowMainMenu();
					}

					return false;
				}, delegate(Exception _ex)
				{
					return Tracer.Error("App.CheckUpdates", _ex, false);
				});
		}

		internal Thread GetThreadSafeCurrentThread()
		{
			Thread _currentThread = Thread.CurrentThread;
			return _currentThread;
		}

		void IHostApplication.ShowModalWaitMessage(string text)
		{
			this.ChangeContext(ApplicationContext.Busy);
			// Requires an editor window; the text is set before the message is made visible.
			IEditorWindow _currentWindow = this.CurrentWindow as IEditorWindow;
			IEditorWindowVM _currentViewModel = _currentWindow.EditorViewModel;
			_currentViewModel.ModalWaitMessageText = text;
			_currentViewModel.IsModalWaitMessageVisible = true;
		}

		private void ShowMainMenu()
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.ShowMainMenu");
			if (Tracer.Dbg("App.ShowMainMenu", "Showing mailMenu"))
			{
				// Nothing is shown while PhysicalWindow is null.
				if (this.PhysicalWindow != null)
				{
					// The menu editor colour contexts are reset before a new maximized live editor
					// becomes the current window.
					MenuEditorColorManager.ResetContexts();
					UI.Windows.LiveEditor.MainWindow _main = new UI.Windows.LiveEditor.MainWindow();
					_main.WindowState = WindowState.Maximized;
					_main.ContentRendered += delegate
						{
						};
					this._currentWindow = _main;
					_main.Show();
					this.ChangeContext(ApplicationContext.Free);
				}
			}

			Tracer.TracePerf(_ctx0);
		}

		public void ShowNotificationView()
		{
			DialogManager.StartNewNotificationProcess(CommonNotificationTypes.NewsAvailable, null);
		}

		public void ShowLiveEditorView()
		{
			#region App.ShowLiveEditorView

			DialogManager.ClosePopupParts();
			this.ChangeContext(ApplicationContext.Busy);
			UI.Windows.LiveEditor.MainWindow _liveEditor = new UI.Windows.LiveEditor.MainWindow();
			// Cancel forces the exit flow, and Validate runs the processing below.
			_liveEditor.ViewModel.Cancel += this.ViewModelCancelHandler;
			_liveEditor.ViewModel.Validate += this.ViewModelValidateHandler;
			ConfigurationInstance _configuration = ConfigurationManager.Current;
			UserSettings _user = _configuration.User;
			UserPreferenceInfo _preferences = _user.Preferences;
			bool _isUpdateCheckEnabled = _preferences.IsUpdateCheckEnabled;
			if (_isUpdateCheckEnabled)
			{
				MessageBox.Show(@"There will be an update check before closing application.", @"Cooltweak Live Editor");
			}

			this._liveEditor = _liveEditor;
			// The live editor is shown modelessly, so the context is freed right after it opens.
			this._liveEditor.Show();
			this.ChangeContext(ApplicationContext.Free);
			#endregion
		}

		private void ViewModelValidateHandler(object sender, Core.Utils.EventArgs<ProcessValidationInfo> e)
		{
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.ViewModelValidateHandler");
			ConfigurationInstance _configuration = ConfigurationManager.Current;
			UserSettings _user = _configuration.User;
			UserPreferenceInfo _preferences = _user.Preferences;
			bool _isUpdateCheckEnabled = _preferences.IsUpdateCheckEnabled;
			if (_isUpdateCheckEnabled)
			{
				Tracer.Dbg("App.ViewModelValidateHandler", "UpdateCheck during live-editor.");
				// Detaching first keeps _liveEditorClosingHandler, if it is attached, from
				// starting the non-forced exit flow when the window is closed for the update
				// check.
				this._liveEditor.Closing -= this._liveEditorClosingHandler;
				this._liveEditor.Close();
				this.CheckUpdates();
			}

			ProcessValidationInfo _processInfo = e.Value;
			CommandInfo _command = _processInfo.Command;
			IList<EngineFileMetaInfo> _files = _processInfo.Files;
			IList<GlobalValidator.CommandValidationMessage> _cmdValidations = null;
			IList<GlobalValidator.FileValidationMessage> _fileValidations = null;
			// The validator fills both message lists through ref; the non-valid branch then reads
			// their Count, so both lists must be non-null.
			if (GlobalValidator.GetEngineActionState(_command, _files, ref _cmdValidations, ref _fileValidations) == GlobalValidator.EnginProcessValidationStates.Valid)
			{
				// Only the first file is processed, so a valid request must contain at least one
				// file.
				EngineManager.EngineProcessFile(_processInfo.Files[0].File.File.FullName);
			}
			else if ((_cmdValidations.Count > 0) || (_fileValidations.Count > 0))
			{
				List<string> _messages = new List<string>();
				if (_cmdValidations.Count > 0)
				{
					_messages.AddRange(_cmdValidations.Select(x => x.Message));
				}

				if (_fileValidations.Count > 0)
				{
					_messages.AddRange(_fileValidations.Select(x => x.Message));
				}

				// The messages are joined with no separator, command messages first.
				string _str = string.Concat(_messages.ToArray());
				MessageBox.Show(_str);
			}

			Tracer.TracePerf(_ctx0);
		}
	}
}
