/*
 * Builds the application object and shows the splash screen while startup runs. A splash window is
 * created on its own STA thread, and the constructor waits up to five seconds for that thread to
 * report it is ready. It then loads the user settings and applies the preferred culture to the
 * constructing thread. It hooks the API proxy's static events to the handlers in App.Events and
 * hands several logging delegates to Perf. Finally it asks the splash window to close and spins
 * until SplashDismissed becomes true. SplashWindowMutex is held around the thread start and around
 * the later read of SplashWindow, and any exception inside the main try block is traced with high
 * gravity and not rethrown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;

using Ixviro.Bootstrap;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.UI;
using Ixviro.Cooltweak.UI.Data;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Cooltweak.UI.Windows;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;
using Ixviro.Core.Utils;
using Ixviro.Media;
using Ixviro.Web.Social.Nominatim;

using Environment = System.Environment;

namespace Ixviro.Cooltweak.Editor
{
	public partial class App : ApplicationBase, IHostApplication, ILocalizedApplication, IUpgradableApplication, ILicencedApplication
	{
		public App()
		{
			this.BootstrapLogger("App.ctor0");
			// The timing context opened here is closed only at the end of the success path; an
			// exception skips its TracePerf call.
			PerfTraceContext _ctx0 = Tracer.StartPerfTrace("App.ctor0");
			ApplicationStatistics.NotifyAppConstructor();
			try
			{
				this.BootstrapLogger("App.ctor1");
				// A fresh identifier per process run; it names the splash thread below and is
				// handed to the single-instance messenger in OnContentRendered.
				this.AppInstanceId = Guid.NewGuid();
				string[] _args = Environment.GetCommandLineArgs();
				Tracer.Dbg("App.ctor: Bootstraping has completed. Starting application...", "Args: '{0}', InstanceId: '{1}'", _args.JoinStringValues(), this.AppInstanceId);
				// Exceptions reported through ExceptionHandler go to OnTaskProcessException, which
				// traces them and may send a statistics report.
				ExceptionHandler += OnTaskProcessException;
				// OnContentRendered reads this flag before applying the Theme pre-argument.
				IsRegularStartup = true;
				Bootstraper _bootstraper = Bootstraper.Current;
				ApplicationStatistics.NotifySplashScreenShow();
				// Starts unsignalled; the splash thread sets it once its window has finished Wait,
				// and the constructor blocks on it below.
				ManualResetEvent _wait = new ManualResetEvent(false);
				lock (SplashWindowMutex)
				{
					// Everything in this delegate runs on the splash thread, not on the thread
					// that builds App.
					SplashWindowThread = new Thread(new ThreadStart(delegate
						{
							this.BootstrapLogger("App.ctor3");
							if (Tracer.Dbg("App.ctor.SplashThread", "Starting..."))
							{
								try
								{
									SplashThreadId = Thread.CurrentThread.ManagedThreadId;
									this.SplashWindow = new SplashWindow();
									if (Tracer.Dbg("App.ctor.SplashThread1", "Showing splashscreen"))
									{
										this.SplashWindow.Show();
									}

									// The order matters: Wait completes before _wait.Set lets the
									// constructor continue, and Ready runs only afterwards, so the
									// constructor may already be loading settings while Ready
									// executes.
									this.SplashWindow.Wait();
									_wait.Set();
									this.SplashWindow.Ready();
									Tracer.Dbg("App.ctor.SplashThread2", "Finished.");
									// Dispatcher.Run starts a message loop on this thread and
									// blocks until that dispatcher shuts down, which keeps the
									// splash window responsive; if anything above throws before
									// _wait.Set, the constructor waits out the full five seconds.
									System.Windows.Threading.Dispatcher.Run();
								}
								catch (Exception _ex0)
								{
									ErrorManager.TraceError(_ex0, "SplashWindowError", "There was an error trying to show the splashwindow.", ErrorGravities.Normal);
								}
							}
						}));
					// WPF windows can only be created on a single-threaded apartment thread.
					SplashWindowThread.SetApartmentState(ApartmentState.STA);
					// As a background thread it does not keep the process alive once the
					// foreground threads have ended.
					SplashWindowThread.IsBackground = true;
					// The "N" format gives the Guid as 32 hex digits with no hyphens.
					SplashWindowThread.Name = this.AppInstanceId.ToString(@"N");
					SplashWindowThread.Start();
				}

				// Returns false when the 5000 ms timeout passes without the splash thread calling
				// Set.
				bool _splashSignalled = _wait.WaitOne(5000);
				try
				{
					// The event is disposed as soon as the wait ends. On a timeout, a splash
					// thread that is still alive is aborted, and exceptions from either step are
					// ignored.
					_wait.Dispose();
					if (!_splashSignalled && SplashWindowThread.IsAlive)
					{
						SplashWindowThread.Abort();
					}
				}
				catch
				{
					// Ignore
				}

				ConfigurationInstance _configurationInstance = ConfigurationManager.Current;
				ApplicationSettings _appSettings = _configurationInstance.Application;
				string _localUserSettingsPath = _configurationInstance.UserLocalConfigFilePath;
				string _roamingUserSettingsPath = _configurationInstance.UserRoamingConfigFilePath;
				// Resolves the user's settings from the local and roaming configuration paths; the
				// culture preference read next comes from it.
				UserSettings _userSettings = ConfigurationManager.CheckUserWorkspaceAvailablity(_appSettings, _localUserSettingsPath, _roamingUserSettingsPath);
				Thread _currentThread = Thread.CurrentThread;
				CultureInfo _requestedCulture = _userSettings.Preferences.Culture;
				// Setting both cultures makes resource lookups and number/date formatting follow
				// the preference, but only on this thread.
				_currentThread.CurrentUICulture = _requestedCulture;
				_currentThread.CurrentCulture = _requestedCulture;
				// The value is read back from the thread, so it is what was actually applied that
				// gets logged and reported.
				CultureInfo _uiCulture = _currentThread.CurrentUICulture;
				Tracer.Info("App.ctor", "Current culture is set to '{0}'", _uiCulture.ToString());
				ApplicationStatistics.ReportData.Application.Culture = _uiCulture.ToString();
				// Only the list of packages is loaded here; the dictionaries for the culture are
				// loaded in OnSplashWindowShown.
				LocalizationManager.Current.LoadLocalizedPackagesList();
				// These are static proxy events; their handlers are in App.Events.
				CooltweakProxy.ActionRequested += _cooltweakProxyActionRequested;
				CooltweakProxy.LicenceStateUpdated += _cooltweakProxyLicenceStateUpdated;
				CooltweakProxy.LatestNewsIdUpdated += _cooltweakProxyLatestNewsIdUpdated;
				CooltweakProxy.IsHttpsEnabledChanged += _cooltweakProxyIsHttpsEnabledChanged;
				this.BootstrapLogger("App.ctor4");
				Perf.Initialize();
				Perf.Register(this.BootstrapLoggerPerf);
				Perf.Register(this.ConfigurationManagerLoggerPerf);
				Perf.Register(this.ToolsLoggerPerf);
				Perf.Register(delegate
					{
						PerfTraceContext _ctx1 = Tracer.StartPerfTrace("AppInfoLog");
						// Joins the splash bootstrap messages, the command-line arguments and the
						// API endpoint, separated by ":::"; messages ["a","b"] and args ["x.exe"]
						// give "a⏎b:::x.exe:::" followed by the endpoint.
						string _infos = string.Concat(App.Current.SplashWindow.BootstrapMessages.JoinStringValues(Environment.NewLine), ":::", _args.JoinStringValues(Environment.NewLine), ":::", CooltweakProxy.ApiEndpointUrl);
						Tracer.TracePerf(_ctx1);
						return Tracer.Info("App.ctor.Info", "AppInfo:: {0}", _infos);
					});
				// The delegate returns true exactly when Tracer.Warn returns true.
				Perf.DataBind(delegate
					{
						if (!Tracer.Warn("App.ctor.Hi", "Hi, it seems that you are trying to run Cooltweak publicly. Please note that this version of Cooltweak is a limited version and only intended to run for testing purposes, unpredictable runtime problems may arise or some features might have been completely disabled.{0}If you are really an excelent developer, or someone else using Cooltweak publicly, then you are most welcome to exchange your efforts with us! --Kind regards, Cooltweak Team.{0}(You can always reach us mailing, twitting, facebooking to inform us or even leaving with you feelings, dissatisfaction or anything else you like... Suggestions and critics are your rights to be happy! :) )", Environment.NewLine))
						{
							return false;
						}

						return true;
					});
				// The same lock as the thread start above, so this check cannot interleave with
				// that block.
				lock (SplashWindowMutex)
				{
					if (SplashWindow != null)
					{
						// The splash window belongs to the splash thread, and WPF objects may only
						// be used from their own thread, so closing is handed to RunOnDispatcher
						// instead of being called here.
						this.RunOnDispatcher(delegate
							{
								if (Tracer.Dbg("App.ctor.SplashClose", "Time's up. Are you happy? - Here's your editor!"))
								{
									SplashWindow window = SplashWindow;
									window.Close();
								}
							});
					}
				}

				if (SplashWindow != null)
				{
					// Polls until SplashDismissed becomes true; Sleep(0) only gives up the rest of
					// the time slice, so the constructing thread does nothing else until then.
					while (SplashDismissed == false)
					{
						#region At this point User is prompted and answer is waited.

						Thread.Sleep(0);
						#endregion
					}
				}

				// From here on the application shuts down when its MainWindow closes, or when
				// Shutdown is called.
				ShutdownMode = ShutdownMode.OnMainWindowClose;
				ApplicationStatistics.NotifyApplicationStartup();
				Tracer.TracePerf(_ctx0);
			}
			catch (Exception _ex1)
			{
				// Errors are traced and swallowed, so the App object is still created even if
				// startup failed partway.
				ErrorManager.TraceError(_ex1, "AppConstructor", "Error while initializing application constructor ", ErrorGravities.High);
			}
		}
	}
}
