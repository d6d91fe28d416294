/*
 * Runs one engine job or a ping test as a short-lived WPF process and ends it with an exit code.
 * Main hooks Startup and Exit, then StartApplication sets the culture, builds the windows and
 * calls Run. Run raises Startup, and AppStartup reads the mode from the first argument. In Action
 * mode it loads the XML job file, shows the progress and tray UI, runs the engine, updates
 * counters, shows a finish notification and shuts down. Every path ends in Shutdown, whose Exit
 * event runs AppExit and then CleanUpApplicationResources. That cleanup uses the shared _appMode,
 * _jobFilePath and action settings to delete the job file and send stats.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.UI;
using Ixviro.Cooltweak.UI.Engine.Operators;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Cooltweak.UI.Windows;
using static Ixviro.Cooltweak.UI.Windows.NotificationWindowVM;
using Ixviro.Cooltweak.UI.Windows.Engine;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Wpf;
using ConfigurationInstance = Ixviro.Cooltweak.Configuration.ConfigurationInstance;
using EngineCommandArgumentNames = Ixviro.Cooltweak.UI.Data.EngineCommandArgumentNames;
using EditorCommandArgumentNames = Ixviro.Cooltweak.UI.Data.EditorCommandArgumentNames;
using CommonNotificationTypes = Ixviro.Cooltweak.UI.Data.CommonNotificationTypes;
using EngineDisplayModes = Ixviro.Cooltweak.Configuration.EngineActionSettings.EngineDisplayModes;

namespace Ixviro.Cooltweak.Engine
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class App : ILocalizedApplication, IUpgradableApplication
    {
        /// <summary>
        /// Backing delegate for the culture-changed event. It is only changed through the
        /// compare-and-swap loops below, so concurrent adds and removes do not overwrite each
        /// other.
        /// </summary>
        private EventHandler _cultureChanged;

        /// <summary>
        /// This is set only in Action mode. Cleanup deletes the file at this path.
        /// </summary>
        private string _jobFilePath;

        private MainWindow _mainWindow;
        /// <summary>
        /// Set by AppDispatcherUnhandledException. AppStartup checks it after the engine returns
        /// and stops there, so a run the handler already ended gets no stats update or finish
        /// notification.
        /// </summary>
        private bool _isAppDispatcherExceptionHandled;

        private NotificationWindow _notifyWindow;
        /// <summary>
        /// Stays at its default until AppStartup parses the first argument. Cleanup reads it to
        /// skip the stats report for Ping runs.
        /// </summary>
        private EngineCommandArgumentNames _appMode;

        private readonly IList<string> _selectedPackages = new List<string>();

        /// <summary>
        /// Created once per App instance and returned unchanged by GetAppGuid for the life of the
        /// process.
        /// </summary>
        private Guid _guid = Guid.NewGuid();

        private bool _isClosed;

        /// <summary>
        /// Null until the update-check callback stores a response. Readers treat null as "no update
        /// available".
        /// </summary>
        private UpdateCheckResponseDataV3 _updatesResponse;

        /// <summary>
        /// Null until an Action job file is parsed. Cleanup uses a null value to skip the stats
        /// report when no job was loaded.
        /// </summary>
        private EngineActionSettings _engineActionSettings;

        /// <summary>
        /// The engine of the running job; the main window's abort request is handed to it.
        /// </summary>
        private Ixviro.Cooltweak.Common.Engine.Engine _demeaner;

        public App()
            : base(ApplicationStatistics.AppStatTargets.Engine)
        {
        }

        /// <summary>
        /// Lock-free add. Each pass combines the handler with the delegate it last read and stores
        /// the result only if the field still holds that delegate. Two threads adding at once
        /// therefore both succeed: the one whose CompareExchange returns a newer delegate loops and
        /// recombines with it.
        /// </summary>
        public void AddCultureChangedEventHandler(EventHandler eventHandler)
        {
            EventHandler original, current;
            original = _cultureChanged;
            do
            {
                current = original;
                EventHandler value = (EventHandler)Delegate.Combine(current, eventHandler);
                original = Interlocked.CompareExchange(ref _cultureChanged, value, current);
            } while (original != current);
        }

        /// <summary>
        /// Same compare-and-swap loop as AddCultureChangedEventHandler, using Delegate.Remove.
        /// Removing a handler that was never added leaves the list unchanged and ends after one
        /// pass.
        /// </summary>
        public void RemoveCultureChangedEventHandler(EventHandler eventHandler)
        {
            EventHandler original, current;
            original = _cultureChanged;
            do
            {
                current = original;
                EventHandler value = (EventHandler)Delegate.Remove(current, eventHandler);
                original = Interlocked.CompareExchange(ref _cultureChanged, value, current);
            } while (original != current);
        }

        /// <summary>
        /// Raises the event with this as sender and null event args. It does nothing when no
        /// handler is registered.
        /// </summary>
        public void OnCultureChanged()
        {
            if (_cultureChanged != null)
            {
                _cultureChanged(this, null);
            }
        }

        public Guid GetAppGuid()
        {
            return _guid;
        }

        public 
            UpdateCheckResponseDataV3 GetUpdateRepsonse()
        {
 	        return _updatesResponse;
        }

        private 
            void SetUpdateResponse(UpdateCheckResponseDataV3 updatesResponse)
        {
            _updatesResponse = updatesResponse;
        }

        public string GetApplicationName()
        {
            return InstallSettings.ProductName;
        }

        public EngineActionSettings GetEngineActionSettings()
        {
            return _engineActionSettings;
        }

        protected void SetEngineActionSettings(EngineActionSettings value)
        {
            _engineActionSettings = value;
        }

        /// <summary>
        /// Returns the field's list itself rather than a copy, so changes made by callers are seen
        /// by every other user of this instance.
        /// </summary>
        protected IList<string> GetSelectedPackagesList()
        {
            return _selectedPackages;
        }

        /// <summary>
        /// Runs the startup sequence and returns the code Run gives back, which is the code passed
        /// to Shutdown.
        /// </summary>
        int StartApplication()
        {
            // Registered before Run, so exceptions that escape AppStartup's own catch or come from
            // later dispatcher work still reach the handler.
            DispatcherUnhandledException += AppDispatcherUnhandledException;

            ConfigurationManager.ConfigurationInstanceLoading += ConfigurationManagerConfigurationInstanceLoading;

            // The culture comes from user preferences and must be set before the dictionaries
            // load, because LoadLocalizedDictionaries is given CurrentUICulture.
            Thread.CurrentThread.CurrentUICulture = ConfigurationManager.Current.User.Preferences.Culture;
            Thread.CurrentThread.CurrentCulture = ConfigurationManager.Current.User.Preferences.Culture;

            LocalizationManager.Current.LoadLocalizedPackagesList();
            LocalizationManager.Current.LoadLocalizedDictionaries(Thread.CurrentThread.CurrentUICulture, false);

            // Both windows must exist before Run, because Run raises Startup and AppStartup uses
            // them. The window's progress view listens to the engine under this instance id.
            _mainWindow = new MainWindow(AppInstanceId);
            _mainWindow.AbortProcessing += MainWindowAbortProcessing;

            _notifyWindow = new NotificationWindow();

            return Run(_mainWindow);
        }

        protected void ConfigurationManagerConfigurationInstanceLoading(object sender, EventArgs<ConfigurationInstance> args)
        {
            ConfigurationInstance configurationInstance = args.Value; 
        }

        void AppStartup(object sender, StartupEventArgs e)
        {
            FileInfo jobFile = null;

            try
            {
                ConfigurationManager.CheckUserWorkspaceAvailablity();

                // A missing or empty first argument throws. The outer catch turns this into exit
                // code 1.
                if (e.Args == null || e.Args.Length < 1 || String.IsNullOrEmpty(e.Args[0]))
                {
                    throw new InvalidArgumentException("Argument Error", "Invalid parameters supplied for Tordalor Engine");
                }

                // If the conversion below fails, _appMode keeps this default and the switch
                // decides the outcome. Any mode other than Action or Ping reaches the default
                // branch, which throws and ends in exit code 1.
                _appMode = default(EngineCommandArgumentNames);

                Tracer.Dbg("[Engine] command-line: " + e.Args[0]);

                // Convert cmdarg to AppMode
                try
                {
                    _appMode = e.Args[0].ConvertTo<EngineCommandArgumentNames>();
                }
                catch
                {
                }

                // Runs once here, before the mode switch, so it applies to both Action and Ping.
                LoadApplicationResources();

                ApplicationStatistics.ReportData.Application.Mode = (int)_appMode;

                switch (_appMode)
                {
                    case EngineCommandArgumentNames.Action:

                        // Action needs exactly two arguments. For example, the mode plus a job
                        // path passes, but adding a third argument throws.
                        if (e.Args.Length != 2 || String.IsNullOrEmpty(e.Args[1]))
                        {
                            throw new InvalidArgumentException("Argument Error", "Invalid parameters supplied for Tordalor Engine");
                        }

                        // The path is stored before the file is checked. Cleanup can then delete
                        // the job file even if loading or processing fails later.
                        _jobFilePath = e.Args[1];

                        jobFile = new FileInfo(_jobFilePath);

                        if (!jobFile.Exists)
                        {
                            throw new InvalidArgumentException("Bad Job File Error", "Bad job file supplied for Tordalor Engine (Couldn't find the given job file).");
                        }

                        // A malformed XML file throws here and is handled by the outer catch as
                        // exit code 1.
                        XDocument jobXmlDoc = XDocument.Load(jobFile.FullName);

                        SetEngineActionSettings(EngineActionSettings.LoadFromXml(jobXmlDoc));

                        // A job with no operations exits with code 3 before any update check,
                        // progress UI or engine work, unless its files carry metadata edited in
                        // the live editor: the engine then only writes those.
                        if (GetEngineActionSettings().Command.Operations.Count == 0 && !GetEngineActionSettings().Files.Any(f => f.MetaDataOverrides.Count > 0))
                        {
                            Application.Current.Shutdown(3);
                            return;
                        }

                        Perf.Initialize();

                        ApplicationStatistics.Update<IStatsEngineRequestDataV3>(report => report.Engine.EngineDisplayMode = (int)GetEngineActionSettings().EngineDisplayMode);
                        ApplicationStatistics.Update(GetEngineActionSettings());

                        // The check runs in the background and its callback stores the response.
                        // If it has not arrived by the time the response is read below,
                        // GetUpdateRepsonse returns null and no update prompt happens.
                        if (!GetEngineActionSettings().EngineDisplayMode.HasFlag(EngineDisplayModes.NoUpdateWindow))
                        {
                            CheckForUpdatesAsync();
                        }

                        ActionResult operationResult = null;

                        // The file count is passed before the window is shown. Show is called even
                        // when the progress view is suppressed.
                        _mainWindow.UpdateFileCount(GetEngineActionSettings().Files.Count);
                        if (!GetEngineActionSettings().EngineDisplayMode.HasFlag(EngineDisplayModes.NoProgress))
                        {
                            _mainWindow.ShowProgressWindow();
                        }
                        _mainWindow.Show();

                        // NoTrayIcon takes precedence over NoTrayBalloon.
                        if (GetEngineActionSettings().EngineDisplayMode.HasFlag(EngineDisplayModes.NoTrayIcon))
                        {
                            _mainWindow.HideTrayIcon();
                        }
                        else if (!GetEngineActionSettings().EngineDisplayMode.HasFlag(EngineDisplayModes.NoTrayBalloon))
                        {
                            _mainWindow.ShowBallonTooltip(Translator.GetString("TORDALOR_demeanerProcessDescTitle"), String.Format(Translator.GetString("TORDALOR_demeanerProcessDescDesc"), GetEngineActionSettings().Files.Count));
                        }
                            
                        // The engine is disposed as soon as ProcessActionAsync returns its result.
                        // The field is assigned inside the using statement so
                        // MainWindowAbortProcessing can reach the engine while it runs.
                        using (_demeaner = new Ixviro.Cooltweak.Common.Engine.Engine(ConfigurationManager.Current.Application, ConfigurationManager.Current.User, GetEngineActionSettings(), new OperatorFactoryWithUI(), AppInstanceId))
                        {
                            operationResult = _demeaner.ProcessActionAsync();
                        }


                        if (_isAppDispatcherExceptionHandled)
                        {
                            //Got exception before but not ended up handling it. Leave the stage
                            return;
                        }

                        ApplicationStatistics.Update(operationResult);

                        ConfigurationManager.IncrementUserSecuredEntry(CryptographyUtils.GetValue(ApplicationSettings.pf576b5c72d5b732da321d24ef0ff1e36), 1);
                        // Tweaks grow by 1 per run. Operations count only commands that ended as
                        // Success or DoneWithWarning, so a result of 3 Success, 1 DoneWithWarning
                        // and 2 failed adds 4.
                        ConfigurationManager.IncrementUserSecuredEntry(CryptographyUtils.GetValue(ApplicationSettings.p8c46ca8890facba9933d989c401b5a33), operationResult.Commands.Count(r => r.ExecutionState == ExecutionStates.Success || r.ExecutionState == ExecutionStates.DoneWithWarning));


                        if (!GetEngineActionSettings().EngineDisplayMode.HasFlag(EngineDisplayModes.NoEndNotification))
                        {
                            _mainWindow.HideProgressWindow();

                            // The finish notification is set to hide itself after AutoHideDelay.
                            // Its content holds the result so the details click can save it later.
                            _notifyWindow.ViewModel.AutoHideDelay = 6000;
                            _notifyWindow.ViewModel.IsAutoHideEnabled = true;
                            
                            ProcessFinishedContentVM content = new ProcessFinishedContentVM(operationResult);
                            content.ShowDetailsClick += ProcessFinishedContentVM_ShowDetailsClick;
                            _notifyWindow.ViewModel.Content = content;

                            // The update prompt runs before Shutdown(0). A modal update dialog
                            // therefore delays the exit until it closes.
                            _notifyWindow.ShowNotification(true);
                            ProcessResponseAndPromptToUpdateNeedsToUserAsyncIfNeeded(GetUpdateRepsonse());

                            Application.Current.Shutdown(0);

                        }
                        else
                        {
                            Application.Current.Shutdown(0);
                        }
                        break;

                    case EngineCommandArgumentNames.Ping:
                        
                        // Writes the ping result as JSON to standard output. No job file or action
                        // settings exist in this mode, so cleanup sends no stats.
                        Console.WriteLine(PingManager.PingTest().JSonSerialize(JSonSerializeOptions.NoMeta));

                        Application.Current.Shutdown(0);

                        break;

                    default:
                        throw new InvalidArgumentException("Argument Error", String.Format("Invalid application mode. Given mode is {0}", _appMode));
                }

            }
            catch(Exception ex)
            {
                // Even a failed run offers any update already received. When the failure happened
                // before the response arrived, the response is null and nothing is shown.
                ProcessResponseAndPromptToUpdateNeedsToUserAsyncIfNeeded(GetUpdateRepsonse());
                
                Tracer.Error("", ex, false);

                // Application.Current can be null when no application is running. Shutdown is only
                // called when it exists.
                if(Application.Current != null)
                {
                    Application.Current.Shutdown(1);
                }
            }
        }

        private void MainWindowAbortProcessing(object sender, EventArgs e)
        {
            // The engine answers with a ProcessAbortException, which AppDispatcherUnhandledException
            // turns into a normal exit with code 0.
            if (_demeaner != null)
            {
                _demeaner.AbortProcessing();
            }
        }

        void AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Set first so AppStartup, if it is still waiting on the engine, sees the run as
            // already ended.
            _isAppDispatcherExceptionHandled = true;

            // Handled, so the dispatcher does not throw the exception on and the shutdown below
            // ends the run with its exit code.
            e.Handled = true;

            // An abort ends the run as a normal exit. When no application exists, cleanup is
            // called directly so the job file is still deleted and stats still sent.
            if(e.Exception is ProcessAbortException)
            {
                if(Application.Current != null)
                {
                    Application.Current.Shutdown(0);
                }
                else
                {
                    CleanUpApplicationResources();
                }
                return;
            }

            // Marks the current engine workflow as failed in the stats report. This happens before
            // tracing and shutdown, so the report sent at cleanup carries the failed state.
            ApplicationStatistics.Update<IStatsEngineRequestDataV3>(report => report.Engine.UpdateCurrentWorkflow(engineWorkflow =>
            {
                engineWorkflow.WorkflowStatus = (int)WorkflowStates.Failed;
            }));

            ErrorManager.TraceError(e.Exception, "Host application terminated unexpectedly.", "", ErrorGravities.Error);

            if(Application.Current != null)
            {
                Application.Current.Shutdown(2);
            }
            else
            {
                CleanUpApplicationResources();
            }
        }

        private void AppExit(object sender, ExitEventArgs e)
        {
            // The exit code is stored before cleanup because cleanup sends
            // ApplicationStatistics.ReportData. The codes used are 0 for a finished run, 1 for a
            // startup failure, 2 for an unhandled dispatcher exception and 3 for an empty job.
            ApplicationStatistics.ReportData.Application.ExitStatus = e.ApplicationExitCode;

            CleanUpApplicationResources();
        }

        /// <summary>
        /// Saves the run's results to a uniquely named file in the user's working directory and
        /// opens it in the editor's action-report view.
        /// </summary>
        private void ProcessFinishedContentVM_ShowDetailsClick(object sender, EventArgs<ActionResult> e)
        {
            ProcessFinishedContentVM contentVm = sender as ProcessFinishedContentVM;
            if (contentVm == null)
            {
                return;
            }

            // Unsubscribes first, so a second click on the same notification does nothing.
            contentVm.ShowDetailsClick -= ProcessFinishedContentVM_ShowDetailsClick;

            EngineProcessResultsXmlDocumentObject processDetails = new EngineProcessResultsXmlDocumentObject(e.Value);
            XDocument processDetailsDoc = processDetails.SaveToXmlDocument();
            String processDetailsFile = String.Format("{0}\\{1}_PDT.data", ConfigurationManager.Current.User.Preferences.WorkingDirectory, Guid.NewGuid());
            // Encoding.Unicode writes the file as UTF-16 little-endian.
            processDetailsDoc.Save(processDetailsFile, Encoding.Unicode);

            // The path is wrapped in quotes so a working directory containing spaces stays one
            // argument. The editor is started without waiting for it.
            var psi = new ProcessStartInfo
            {
                FileName = ConfigurationManager.Current.Application.Application.Editor.EditorPath,
                Arguments = String.Format("{0} \"{1}\"", EditorCommandArgumentNames.ViewActionReport,
                    processDetailsFile),
                RedirectStandardError = false,
                RedirectStandardOutput = false,
                RedirectStandardInput = false,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            Process.Start(psi);                                    
        }

        /// <summary>
        /// Runs once per normal exit through AppExit, or directly from the dispatcher handler when
        /// no application exists.
        /// </summary>
        private void CleanUpApplicationResources()
        {
            // _jobFilePath is only set in Action mode, so Ping runs and argument errors delete
            // nothing.
            if (!String.IsNullOrEmpty(_jobFilePath))
            {
                FileInfo jobFileInfo = new FileInfo(_jobFilePath);

                if (jobFileInfo != null && jobFileInfo.Exists)
                {
                    File.Delete(jobFileInfo.FullName);
                }
            }

            // Stats go out only when the user enabled them, the run is not Ping, a job was loaded
            // and the job is not marked internal. An empty job that exited with code 3 still
            // qualifies.
            if (ConfigurationManager.Current.User.Preferences.IsStatsReportEnabled &&
                _appMode != EngineCommandArgumentNames.Ping && GetEngineActionSettings() != null
                && !GetEngineActionSettings().IsInternal)
            {
                try
                {
                    CooltweakProxy proxy = ConfigurationManager.GetCooltweakProxy();

                    proxy.SendStatsReportData(ApplicationStatistics.ReportData);
                }
                catch(ApiResponseException apiResponseEx)
                {
                    // API errors are traced only when the exception marks itself reportable. Any
                    // other sending error is swallowed so cleanup always reaches the window
                    // disposal.
                    if (apiResponseEx.IsReportableErrorType)
                    {
                        ErrorManager.TraceErrorAsync(apiResponseEx, "There has been a problem while transmitting Engine stats.", "",
                                                      ErrorGravities.Warning);
                    }

                }
                catch
                {
                }
            }

            // Disposal errors are ignored, so the exit path cannot throw from here.
            try { _mainWindow.Dispose(); }catch { }
        }

        protected void LoadApplicationResources()
        {
            String packedStyleResourcesPath = "Ixviro.Cooltweak.Engine;component/Resources/Engine.xaml";
            packedStyleResourcesPath = String.Format(packedStyleResourcesPath, "Light");

            this.AddDictionaryFromPath(packedStyleResourcesPath);
        }

        /// <summary>
        /// Reloads only the dictionaries. Unlike StartApplication, it does not change the thread
        /// cultures.
        /// </summary>
        public void UpdateUiCulture(CultureInfo culture, bool isForcedRefresh = false)
        {
            LocalizationManager.Current.LoadLocalizedDictionaries(culture, isForcedRefresh);            
        }

        /// <summary>
        /// Sends the list of loaded assemblies that pass the product filter. The callbacks below
        /// store the response or trace the failure.
        /// </summary>
        public void CheckForUpdatesAsync()
        {
            CooltweakProxy proxy = ConfigurationManager.GetCooltweakProxy();

            proxy.CheckUpdatesAsync(new UpdateCheckRequestDataV3(ApplicationManager.GetAppDomainLoadedAssemblies(ApplicationManager.OnlyCoolTweakAssembliesFilter)), TordalorProxyCheckUpdatesResponseAction, TordalorProxyUpdatesResponseExceptionHandler);
        }

        private bool TordalorProxyCheckUpdatesResponseAction(UpdateCheckResponseDataV3 updateResponse)
        {
            SetUpdateResponse(updateResponse);

            return true;
        }

        /// <summary>
        /// API errors are traced only when marked reportable. Any other exception is always traced.
        /// </summary>
        private bool TordalorProxyUpdatesResponseExceptionHandler(Exception ex)
        {
            ApiResponseException apiResponseEx = ex as ApiResponseException;

            if (apiResponseEx != null)
            {
                if (apiResponseEx.IsReportableErrorType)
                {
                    ErrorManager.TraceErrorAsync(apiResponseEx, "Tordalor.com connection failed because of an unexpected app data response.", "",
                                                  ErrorGravities.Warning);
                }
            }
            else
            {
                ErrorManager.TraceErrorAsync(ex);
            }
            return true;
        }

        /// <summary>
        /// Returns silently on an empty path or a missing file. Otherwise it starts msiexec without
        /// waiting for it: /i installs the quoted package, /qb shows basic UI, and
        /// REBOOT=ReallySuppress prevents an automatic restart.
        /// </summary>
        public void InstallUpdate(string installFileLocation)
        {
            if(String.IsNullOrEmpty(installFileLocation) || !File.Exists(installFileLocation))
            {
                return;
            }

            var psi = new ProcessStartInfo
            {
                FileName = "msiexec.exe",
                Arguments = String.Format(@"/i ""{0}"" /qb REBOOT=ReallySuppress", installFileLocation),
                UseShellExecute = false,
                CreateNoWindow = true
            };

            Process.Start(psi);
        }

        /// <summary>
        /// Checks run in this order: no response or no update means nothing happens, an ignored
        /// version means nothing happens, disabled auto-install hands off to the editor, and
        /// otherwise the update manager registers and starts the update.
        /// </summary>
        private void ProcessResponseAndPromptToUpdateNeedsToUserAsyncIfNeeded(UpdateCheckResponseDataV3 updateResponse)
        {
            if(updateResponse != null && updateResponse.IsUpdateAvailable)
            {
                if(ConfigurationManager.Current.User.UserApplicationUpgrades.IsIgnoredUpgradeVersion(ShortVersionInfo.FromVersion(updateResponse.LatestVersion)))
                {
                    return;
                }

                if(!ConfigurationManager.Current.User.Preferences.IsAutoUpdateInstallEnabled)
                {
                    ProcessMyManualUpdateRequestAsync(updateResponse);
                    return;
                }

                try
                {
                    // The update manager's window is modal and owned by the main window, so this
                    // call blocks until the update dialog closes.
                    if (UpdateManager.Current.RegisterUpdate(updateResponse).IsEnabled)
                    {
                        UpdateManager.Current.StartUpdateProcess(true);
                    }
                }
                catch(Exception ex)
                {
                    ErrorManager.TraceErrorAsync(ex, "An unexpected error has been occured while updating Tordalor app.", "", ErrorGravities.Warning);

                    // A bad file format is traced but not recorded as a failed install. Every
                    // other error records the latest version as InstallError.
                    if(ex is InvalidFileFormatException)
                    {
                        return;
                    }
                    ConfigurationManager.AddUserAppInstallInfo(ShortVersionInfo.FromVersion(updateResponse.LatestVersion), UserAppVersionInstallInfo.InstallStates.InstallError, "Installation Error", ex.ToString());
                }
            }
        }

        private void ProcessMyManualUpdateRequestAsync(UpdateCheckResponseDataV3 updateResponse)
        {
            // Quotes and backslashes are removed so the version cannot end the quoted argument
            // early. A null response or version sends an empty quoted string instead.
            String latestVersion = updateResponse != null && updateResponse.LatestVersion != null
                ? updateResponse.LatestVersion.Replace("\"", String.Empty).Replace("\\", String.Empty)
                : String.Empty;

            var psi = new ProcessStartInfo
            {
                FileName = ConfigurationManager.Current.Application.Application.Editor.EditorPath,
                Arguments = String.Format("{0} {1} \"{2}\"", EditorCommandArgumentNames.Notification, 
                    CommonNotificationTypes.ApplicationUpgrade, latestVersion),
                RedirectStandardError = false,
                RedirectStandardOutput = false,
                RedirectStandardInput = false,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            Process.Start(psi);
        }
    }
}
