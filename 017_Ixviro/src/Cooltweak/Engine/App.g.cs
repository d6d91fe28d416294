#pragma warning disable 1591

namespace Ixviro.Cooltweak.Engine {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Ixviro.Cooltweak.Common.ApplicationBase, Ixviro.Cooltweak.UI.ILocalizedApplication, Ixviro.Cooltweak.UI.IUpgradableApplication {
        internal static System.Delegate CombineDelegates(System.Delegate first, System.Delegate second) {
            return System.Delegate.Combine(first, second);
        }
        
        internal static System.Delegate RemoveDelegate(System.Delegate source, System.Delegate value) {
            return System.Delegate.Remove(source, value);
        }
        
        internal static void AbortEngineProcessing(Ixviro.Cooltweak.Common.Engine.Engine engine) {
            engine.AbortProcessing();
        }
        
        internal static System.EventArgs CreateEventArgs() {
            return new System.EventArgs();
        }
        
        internal static System.Guid GetAppInstanceId(Ixviro.Cooltweak.Common.ApplicationBase application) {
            return application.AppInstanceId;
        }
        
        internal static Ixviro.Cooltweak.Configuration.PerfTraceContext StartPerfTrace(string name) {
            return Ixviro.Cooltweak.Configuration.Tracer.StartPerfTrace(name);
        }
        
        internal static string[] GetCommandLineArgs() {
            return System.Environment.GetCommandLineArgs();
        }
        
        internal static void AddDispatcherUnhandledException(System.Windows.Application application, System.Windows.Threading.DispatcherUnhandledExceptionEventHandler handler) {
            application.DispatcherUnhandledException += handler;
        }
        
        internal static void AddConfigurationInstanceLoading(System.EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.ConfigurationInstance>> handler) {
            Ixviro.Cooltweak.Configuration.ConfigurationManager.ConfigurationInstanceLoading += handler;
        }
        
        internal static System.Threading.Thread GetCurrentThread() {
            return System.Threading.Thread.CurrentThread;
        }
        
        internal static Ixviro.Cooltweak.Configuration.ConfigurationInstance GetCurrentConfiguration() {
            return Ixviro.Cooltweak.Configuration.ConfigurationManager.Current;
        }
        
        internal static Ixviro.Cooltweak.Configuration.UserSettings GetUserSettings(Ixviro.Cooltweak.Configuration.ConfigurationInstance configuration) {
            return configuration.User;
        }
        
        internal static Ixviro.Cooltweak.Configuration.UserPreferenceInfo GetPreferences(Ixviro.Cooltweak.Configuration.UserSettings settings) {
            return settings.Preferences;
        }
        
        internal static System.Globalization.CultureInfo GetPreferenceCulture(Ixviro.Cooltweak.Configuration.UserPreferenceInfo preferences) {
            return preferences.Culture;
        }
        
        internal static void SetCurrentUICulture(System.Threading.Thread thread, System.Globalization.CultureInfo culture) {
            thread.CurrentUICulture = culture;
        }
        
        internal static void SetCurrentCulture(System.Threading.Thread thread, System.Globalization.CultureInfo culture) {
            thread.CurrentCulture = culture;
        }
        
        internal static Ixviro.Cooltweak.Web.Requests.V3.StatsReportRequestDataV3 GetReportData() {
            return Ixviro.Cooltweak.Configuration.ApplicationStatistics.ReportData;
        }
        
        internal static Ixviro.Cooltweak.Web.Requests.V3.StatsApplicationCommonRequestDataV3 GetReportApplication(Ixviro.Cooltweak.Web.Requests.V3.StatsReportRequestDataV3 report) {
            return report.Application;
        }
        
        internal static long GetExecutionTime(System.Action action) {
            return Ixviro.Cooltweak.Configuration.Tools.Perf.GetExecutionTime(action);
        }
        
        internal static void SetLocalizedCultureFileLoadDuration(Ixviro.Cooltweak.Web.Requests.V3.StatsApplicationCommonRequestDataV3 target, int value) {
            target.LocalizedCultureFileLoadDuration = value;
        }
        
        internal static Ixviro.Cooltweak.UI.Windows.Engine.MainWindow CreateMainWindow(System.Guid instanceId) {
            return new Ixviro.Cooltweak.UI.Windows.Engine.MainWindow(instanceId);
        }
        
        internal static void AddMainWindowAbortProcessing(Ixviro.Cooltweak.UI.Windows.Engine.MainWindow window, System.EventHandler handler) {
            window.AbortProcessing += handler;
        }
        
        internal static Ixviro.Cooltweak.UI.Windows.NotificationWindow CreateNotificationWindow() {
            return new Ixviro.Cooltweak.UI.Windows.NotificationWindow();
        }
        
        internal static int RunApplication(System.Windows.Application application, System.Windows.Window window) {
            return application.Run(window);
        }
        
        internal static void NotifyAppConstructor() {
            Ixviro.Cooltweak.Configuration.ApplicationStatistics.NotifyAppConstructor();
        }
        
        internal static Ixviro.Cooltweak.Configuration.UserSettings CheckUserWorkspaceAvailability(Ixviro.Cooltweak.Configuration.ApplicationSettings settings, string first, string second) {
            return Ixviro.Cooltweak.Configuration.ConfigurationManager.CheckUserWorkspaceAvailablity(settings, first, second);
        }
        
        internal static bool IsNullOrEmpty(string value) {
            return string.IsNullOrEmpty(value);
        }
        
        internal static Ixviro.Core.Exceptions.InvalidArgumentException CreateInvalidArgumentException(string first, string second) {
            return new Ixviro.Core.Exceptions.InvalidArgumentException(first, second);
        }
        
        internal static string ConcatTwoStrings(string first, string second) {
            return string.Concat(first, second);
        }
        
        internal static bool TraceDebug(string message) {
            return Ixviro.Cooltweak.Configuration.Tracer.Dbg(message);
        }
        
        internal static bool PerfDataBind(System.Func<bool> function) {
            return Ixviro.Cooltweak.Configuration.Tools.Perf.DataBind(function);
        }
        
        internal static void AddHttpsEnabledChanged(System.EventHandler<Ixviro.Cooltweak.Web.CooltweakProxy.ProxyEventArgs<bool>> handler) {
            Ixviro.Cooltweak.Web.CooltweakProxy.IsHttpsEnabledChanged += handler;
        }
        
        internal static void SetApplicationMode(Ixviro.Cooltweak.Web.Requests.V3.StatsApplicationCommonRequestDataV3 target, int value) {
            target.Mode = value;
        }
        
        internal static string FormatOne(string format, object argument) {
            return string.Format(format, argument);
        }
        
        internal static bool TraceError(string message, System.Exception exception, bool flag) {
            return Ixviro.Cooltweak.Configuration.Tracer.Error(message, exception, flag);
        }
        
        internal static System.Windows.Application GetCurrentApplication() {
            return System.Windows.Application.Current;
        }
        
        internal static void ShutdownApplication(System.Windows.Application application, int exitCode) {
            application.Shutdown(exitCode);
        }
        
        internal static string GetCommandLineValue(Ixviro.Core.Utils.CommandLineParser parser, string name) {
            return parser[name];
        }
        
        internal static System.IO.FileInfo CreateFileInfo(string path) {
            return new System.IO.FileInfo(path);
        }
        
        internal static bool FileSystemInfoExists(System.IO.FileSystemInfo info) {
            return info.Exists;
        }
        
        internal static string GetFullName(System.IO.FileSystemInfo info) {
            return info.FullName;
        }
        
        internal static System.Xml.Linq.XDocument LoadXDocument(string path) {
            return System.Xml.Linq.XDocument.Load(path);
        }
        
        internal static Ixviro.Cooltweak.Configuration.EngineActionSettings LoadEngineActionSettings(System.Xml.Linq.XDocument document) {
            return Ixviro.Cooltweak.Configuration.EngineActionSettings.LoadFromXml(document);
        }
        
        internal static string GetSessionToken(Ixviro.Cooltweak.Configuration.EngineActionSettings settings) {
            return settings.SessionToken;
        }
        
        internal static Ixviro.Cooltweak.Configuration.EngineSessionData CreateEngineSessionData(string token) {
            return new Ixviro.Cooltweak.Configuration.EngineSessionData(token);
        }
        
        internal static int GetTimeDelta(Ixviro.Cooltweak.Configuration.EngineSessionData session) {
            return session.GetTimeDelta();
        }
        
        internal static void InitializePerf() {
            Ixviro.Cooltweak.Configuration.Tools.Perf.Initialize();
        }
        
        internal static void UpdateActionStatistics(Ixviro.Cooltweak.Configuration.EngineActionSettings settings) {
            Ixviro.Cooltweak.Configuration.ApplicationStatistics.Update(settings);
        }
        
        internal static System.Collections.Generic.IList<Ixviro.Cooltweak.Configuration.EngineFileMetaInfo> GetEngineFiles(Ixviro.Cooltweak.Configuration.EngineActionSettings settings) {
            return settings.Files;
        }
        
        internal static void UpdateFileCount(Ixviro.Cooltweak.UI.Windows.Engine.MainWindow window, int count) {
            window.UpdateFileCount(count);
        }
        
        internal static Ixviro.Cooltweak.Configuration.EngineActionSettings.EngineDisplayModes GetEngineDisplayMode(Ixviro.Cooltweak.Configuration.EngineActionSettings settings) {
            return settings.EngineDisplayMode;
        }
        
        internal static void TracePerf(Ixviro.Cooltweak.Configuration.PerfTraceContext context) {
            Ixviro.Cooltweak.Configuration.Tracer.TracePerf(context);
        }
        
        internal static Ixviro.Cooltweak.Configuration.UserSettings UpdateUserSettingsFile(System.Action<Ixviro.Cooltweak.Configuration.UserSettings> update, bool first, bool second, string path) {
            return Ixviro.Cooltweak.Configuration.ConfigurationManager.UpdateUserSettingsFile(update, first, second, path);
        }
        
        internal static Ixviro.Cooltweak.Configuration.ApplicationSettings GetApplicationSettings(Ixviro.Cooltweak.Configuration.ConfigurationInstance configuration) {
            return configuration.Application;
        }
        
        internal static Ixviro.Cooltweak.UI.Engine.Operators.OperatorFactoryWithUI CreateOperatorFactory() {
            return new Ixviro.Cooltweak.UI.Engine.Operators.OperatorFactoryWithUI();
        }
        
        internal static Ixviro.Cooltweak.Common.Engine.Engine CreateEngine(Ixviro.Cooltweak.Configuration.ApplicationSettings application, Ixviro.Cooltweak.Configuration.UserSettings user, Ixviro.Cooltweak.Configuration.EngineActionSettings action, Ixviro.Cooltweak.Common.Engine.Operators.IOperatorFactory factory, System.Nullable<System.Guid> instanceId) {
            return new Ixviro.Cooltweak.Common.Engine.Engine(application, user, action, factory, instanceId);
        }
        
        internal static Ixviro.Cooltweak.Configuration.ActionResult ProcessActionAsync(Ixviro.Cooltweak.Common.Engine.Engine engine) {
            return engine.ProcessActionAsync();
        }
        
        internal static void DisposeObject(System.IDisposable disposable) {
            disposable.Dispose();
        }
        
        internal static void UpdateResultStatistics(Ixviro.Cooltweak.Configuration.ActionResult result) {
            Ixviro.Cooltweak.Configuration.ApplicationStatistics.Update(result);
        }
        
        internal static System.Security.SecureString GetFirstSecuredSetting() {
            return Ixviro.Cooltweak.Configuration.ApplicationSettings.pf576b5c72d5b732da321d24ef0ff1e36;
        }
        
        internal static string GetSecureStringValue(System.Security.SecureString value) {
            return Ixviro.Core.CryptographyUtils.GetValue(value);
        }
        
        internal static void IncrementUserSecuredEntry(string name, int increment, Ixviro.Cooltweak.Configuration.UserEntryScopes scope) {
            Ixviro.Cooltweak.Configuration.ConfigurationManager.IncrementUserSecuredEntry(name, increment, scope);
        }
        
        internal static System.Security.SecureString GetSecondSecuredSetting() {
            return Ixviro.Cooltweak.Configuration.ApplicationSettings.p8c46ca8890facba9933d989c401b5a33;
        }
        
        internal static System.Collections.Generic.IList<Ixviro.Cooltweak.Configuration.CommandResult> GetCommandResults(Ixviro.Cooltweak.Configuration.ActionResult result) {
            return result.Commands;
        }
        
        internal static bool HasFlag(System.Enum value, System.Enum flag) {
            return value.HasFlag(flag);
        }
        
        internal static Ixviro.Cooltweak.Common.Data.PingTestInfo RunPingTest() {
            return Ixviro.Cooltweak.Common.Features.PingManager.PingTest();
        }
        
        internal static Ixviro.Core.Serializers.JSonSerializeOptions GetNoMetaOptions() {
            return Ixviro.Core.Serializers.JSonSerializeOptions.NoMeta;
        }
        
        internal static string SerializeJson(object value, Ixviro.Core.Serializers.JSonSerializeOptions options) {
            return Ixviro.Core.SerializationExtensions.JSonSerialize(value, options);
        }
        
        internal static void WriteConsoleLine(string text) {
            System.Console.WriteLine(text);
        }
        
        internal static Ixviro.Cooltweak.Configuration.OutputInfo CreateOutputInfo() {
            return new Ixviro.Cooltweak.Configuration.OutputInfo();
        }
        
        internal static void SetOutputMode(Ixviro.Cooltweak.Configuration.OutputInfo target, Ixviro.Cooltweak.Configuration.OutputInfo.OutputModes value) {
            target.OutputMode = value;
        }
        
        internal static void SetOutputType(Ixviro.Cooltweak.Configuration.OutputInfo target, Ixviro.Cooltweak.Configuration.OutputInfo.OutputTypes value) {
            target.OutputType = value;
        }
        
        internal static System.Xml.Linq.XElement SaveToXmlNode(Ixviro.Cooltweak.Configuration.SettingsInfo settings, int version) {
            return settings.SaveToXmlNode(version);
        }
        
        internal static Ixviro.Cooltweak.Configuration.OutputInfo CreateOutputInfoFromXml(System.Xml.Linq.XElement element, int version) {
            return new Ixviro.Cooltweak.Configuration.OutputInfo(element, version);
        }
        
        internal static Ixviro.Cooltweak.Configuration.EngineActionSettings CreateEngineActionSettings() {
            return new Ixviro.Cooltweak.Configuration.EngineActionSettings();
        }
        
        internal static Ixviro.Cooltweak.Configuration.EngineSessionData CreateEmptyEngineSessionData() {
            return new Ixviro.Cooltweak.Configuration.EngineSessionData();
        }
        
        internal static string ObjectToString(object value) {
            return value.ToString();
        }
        
        internal static void SetSessionToken(Ixviro.Cooltweak.Configuration.EngineActionSettings target, string value) {
            target.SessionToken = value;
        }
        
        internal static Ixviro.Cooltweak.Configuration.CommandInfo CreateCommandInfo() {
            return new Ixviro.Cooltweak.Configuration.CommandInfo();
        }
        
        internal static void SetCommandLabel(Ixviro.Cooltweak.Configuration.CommandInfo target, string value) {
            target.Label = value;
        }
        
        internal static void SetMultipleFileOutputOptions(Ixviro.Cooltweak.Configuration.CommandInfo target, Ixviro.Cooltweak.Configuration.OutputInfo value) {
            target.MultipleFileOutputOptions = value;
        }
        
        internal static void SetSingleFileOutputOptions(Ixviro.Cooltweak.Configuration.CommandInfo target, Ixviro.Cooltweak.Configuration.OutputInfo value) {
            target.SingleFileOutputOptions = value;
        }
        
        internal static void SetCommand(Ixviro.Cooltweak.Configuration.EngineActionSettings target, Ixviro.Cooltweak.Configuration.CommandInfo value) {
            target.Command = value;
        }
        
        internal static Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo CreateScriptOperation() {
            return new Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo();
        }
        
        internal static void SetParameterMode(Ixviro.Cooltweak.Configuration.OperationInfo target, Ixviro.Cooltweak.Configuration.OperationParametersDefinitionModes value) {
            target.ParameterMode = value;
        }
        
        internal static void SetScriptCommandType(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo.ScriptCommandTypes value) {
            target.ScriptCommandType = value;
        }
        
        internal static void SetScriptPath(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, string value) {
            target.ScriptPath = value;
        }
        
        internal static void SetMacroPathDelimiter(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo.MacroPathDelimiters value) {
            target.MacroPathDelimiter = value;
        }
        
        internal static void SetProcessTimeout(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, int value) {
            target.ProcessTimeout = value;
        }
        
        internal static void SetExpectedOutputCode(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, int value) {
            target.ExpectedOutputCode = value;
        }
        
        internal static void SetHasExpectedOutputCode(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, bool value) {
            target.HasExpectedOutputCode = value;
        }
        
        internal static void SetIsAsyncProcess(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, bool value) {
            target.IsAsyncProcess = value;
        }
        
        internal static void SetIsErrorIgnored(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, bool value) {
            target.IsErrorIgnored = value;
        }
        
        internal static void SetFileReloadMode(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo.FileReloadModes value) {
            target.FileReloadMode = value;
        }
        
        internal static void SetIsRunAsAdminMode(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, bool value) {
            target.IsRunAsAdminMode = value;
        }
        
        internal static void SetIsStdErrOutputIgnored(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, bool value) {
            target.IsStdErrOutputIgnored = value;
        }
        
        internal static void SetScriptLabel(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, string value) {
            target.Label = value;
        }
        
        internal static void SetScriptAuthor(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, string value) {
            target.Author = value;
        }
        
        internal static void SetScriptDescription(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, string value) {
            target.Description = value;
        }
        
        internal static void SetIsLogDebugInfoAdded(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, bool value) {
            target.IsLogDebugInfoAdded = value;
        }
        
        internal static void SetIsLogFileContentAppend(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, bool value) {
            target.IsLogFileContentAppend = value;
        }
        
        internal static void SetIsLogFileEnabled(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, bool value) {
            target.IsLogFileEnabled = value;
        }
        
        internal static void SetLogFilePath(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, string value) {
            target.LogFilePath = value;
        }
        
        internal static void SetActualScriptValue(Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo target, string value) {
            target.SetActualScriptValue(value);
        }
        
        internal static Ixviro.Cooltweak.Configuration.CommandInfo GetCommand(Ixviro.Cooltweak.Configuration.EngineActionSettings settings) {
            return settings.Command;
        }
        
        internal static System.Collections.Generic.IList<Ixviro.Cooltweak.Configuration.OperationInfo> GetOperations(Ixviro.Cooltweak.Configuration.CommandInfo command) {
            return command.Operations;
        }
        
        internal static Ixviro.Cooltweak.Configuration.FileMetaInfo CreateFileMetaInfo(string path) {
            return new Ixviro.Cooltweak.Configuration.FileMetaInfo(path);
        }
        
        internal static Ixviro.Cooltweak.Configuration.EngineFileMetaInfo CreateEngineFileMetaInfo(Ixviro.Cooltweak.Configuration.FileMetaInfo file) {
            return new Ixviro.Cooltweak.Configuration.EngineFileMetaInfo(file);
        }
        
        internal static string GetTempFileName() {
            return System.IO.Path.GetTempFileName();
        }
        
        internal static System.Xml.Linq.XDocument SaveSettingsToXml(Ixviro.Cooltweak.Configuration.EngineActionSettings settings) {
            return settings.SaveToXml();
        }
        
        internal static void SaveXDocument(System.Xml.Linq.XDocument document, string path) {
            document.Save(path);
        }
        
        internal static string BuildEngineCommandLine(Ixviro.Cooltweak.UI.Data.EngineCommandArgumentNames argumentName, string first, string second) {
            return Ixviro.Cooltweak.UI.Features.EngineManager.BuildEngineCommandLine(argumentName, first, second);
        }
        
        internal static Ixviro.Core.Utils.CommandLineUtils.CommandLineInfo ParseCommandLine(string commandLine) {
            return Ixviro.Core.Utils.CommandLineUtils.ParseCommandLine(commandLine);
        }
        
        internal static System.Collections.Generic.IList<string> GetCommandLineArguments(Ixviro.Core.Utils.CommandLineUtils.CommandLineInfo info) {
            return info.Arguments;
        }
        
        internal static void ShowProgressWindow(Ixviro.Cooltweak.UI.Windows.Engine.MainWindow window) {
            window.ShowProgressWindow();
        }
        
        internal static void ShowWindow(System.Windows.Window window) {
            window.Show();
        }
        
        internal static void HideTrayIcon(Ixviro.Cooltweak.UI.Windows.Engine.MainWindow window) {
            window.HideTrayIcon();
        }
        
        internal static string Translate(string key) {
            return Ixviro.Cooltweak.Common.Translator.GetString(key);
        }
        
        internal static void ShowBalloonTooltip(Ixviro.Cooltweak.UI.Windows.Engine.MainWindow window, string title, string text) {
            window.ShowBallonTooltip(title, text);
        }
        
        internal static void HideProgressWindow(Ixviro.Cooltweak.UI.Windows.Engine.MainWindow window) {
            window.HideProgressWindow();
        }
        
        internal static Ixviro.Cooltweak.UI.Windows.NotificationWindowVM GetNotificationViewModel(Ixviro.Cooltweak.UI.Windows.NotificationWindow window) {
            return window.ViewModel;
        }
        
        internal static void SetAutoHideDelay(Ixviro.Cooltweak.UI.Windows.NotificationWindowVM target, int value) {
            target.AutoHideDelay = value;
        }
        
        internal static void SetIsAutoHideEnabled(Ixviro.Cooltweak.UI.Windows.NotificationWindowVM target, bool value) {
            target.IsAutoHideEnabled = value;
        }
        
        internal static Ixviro.Cooltweak.UI.Windows.NotificationWindowVM.ProcessFinishedContentVM CreateProcessFinishedContent(Ixviro.Cooltweak.Configuration.ActionResult result) {
            return new Ixviro.Cooltweak.UI.Windows.NotificationWindowVM.ProcessFinishedContentVM(result);
        }
        
        internal static void AddShowDetailsClick(Ixviro.Cooltweak.UI.Windows.NotificationWindowVM.ProcessFinishedContentVM content, System.EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.ActionResult>> handler) {
            content.ShowDetailsClick += handler;
        }
        
        internal static void SetNotificationContent(Ixviro.Cooltweak.UI.Windows.NotificationWindowVM target, Ixviro.Cooltweak.UI.Windows.NotificationWindowVM.NotificationWindowContentBaseVM value) {
            target.Content = value;
        }
        
        internal static void ShowNotification(Ixviro.Cooltweak.UI.Windows.NotificationWindow window, bool flag) {
            window.ShowNotification(flag);
        }
        
        internal static Ixviro.Web.Social.Nominatim.NominatimService GetNominatimService() {
            return Ixviro.Web.Social.Nominatim.NominatimService.Current;
        }
        
        internal static void SetNominatimEmail(Ixviro.Web.Social.Nominatim.NominatimService target, string value) {
            target.Email = value;
        }
        
        internal static Ixviro.Core.Data.ShortVersionInfo GetActualApplicationVersion() {
            return Ixviro.Cooltweak.Configuration.ConfigurationManager.GetActualApplicationVersion();
        }
        
        internal static string ConcatThreeObjects(object first, object second, object third) {
            return string.Concat(first, second, third);
        }
        
        internal static void SetNominatimUserAgent(Ixviro.Web.Social.Nominatim.NominatimService target, string value) {
            target.UserAgent = value;
        }
        
        internal static System.Collections.Generic.IList<Ixviro.Web.Social.Nominatim.NominatimServiceProvider> GetNominatimProviders(Ixviro.Web.Social.Nominatim.NominatimService service) {
            return service.AvailableProviders;
        }
        
        internal static Ixviro.Web.Social.Nominatim.NominatimServiceProvider CreateNominatimProvider(string first, string second, string third, System.Security.SecureString key) {
            return new Ixviro.Web.Social.Nominatim.NominatimServiceProvider(first, second, third, key);
        }
        
        internal static System.Security.SecureString GetThirdSecuredSetting() {
            return Ixviro.Cooltweak.Configuration.ApplicationSettings.p0559611752fc84247ff9c69fff9f9c5e;
        }
        
        internal static System.Security.SecureString GetFourthSecuredSetting() {
            return Ixviro.Cooltweak.Configuration.ApplicationSettings.p7d93ad8a79317c61fa482a6daf66e020;
        }
        
        internal static string ConcatTwoObjects(object first, object second) {
            return string.Concat(first, second);
        }
        
        internal static Ixviro.Cooltweak.UI.Features.UpdateManager GetUpdateManager() {
            return Ixviro.Cooltweak.UI.Features.UpdateManager.Current;
        }
        
        internal static bool HasPendingUpdate(Ixviro.Cooltweak.UI.Features.UpdateManager manager) {
            return manager.HasPendingUpdate;
        }
        
        internal static void StartUpdateProcess(Ixviro.Cooltweak.UI.Features.UpdateManager manager, bool flag) {
            manager.StartUpdateProcess(flag);
        }
        
        internal static void TraceErrorReport(System.Exception exception, string first, string second, Ixviro.Core.Enums.ErrorGravities gravity) {
            Ixviro.Cooltweak.Configuration.ErrorManager.TraceError(exception, first, second, gravity);
        }
        
        internal static void DeleteFile(string path) {
            System.IO.File.Delete(path);
        }
        
        internal static void ClearAppExecutionTemporaryPath(Ixviro.Cooltweak.Configuration.ConfigurationInstance configuration) {
            configuration.ClearAppExecutionTemporaryPath();
        }
        
        internal static bool IsStatsReportEnabled(Ixviro.Cooltweak.Configuration.UserPreferenceInfo preferences) {
            return preferences.IsStatsReportEnabled;
        }
        
        internal static bool IsInternalAction(Ixviro.Cooltweak.Configuration.EngineActionSettings settings) {
            return settings.IsInternal;
        }
        
        internal static Ixviro.Bootstrap.AssemblyResolverBase GetCurrentAssemblyResolver() {
            return Ixviro.Bootstrap.WpfRunner.CurrentAssemblyResolver;
        }
        
        internal static void SetIsBootstraped(Ixviro.Cooltweak.Web.Requests.V3.StatsApplicationCommonRequestDataV3 target, bool value) {
            target.IsBootstraped = value;
        }
        
        internal static System.Collections.Generic.IList<Ixviro.Bootstrap.AssemblyBindingInfo> GetAllAssemblyBindings(Ixviro.Bootstrap.AssemblyResolverBase resolver) {
            return resolver.GetAllAssemblyBindings();
        }
        
        internal static void SetAssemblyResolveItemCount(Ixviro.Cooltweak.Web.Requests.V3.StatsApplicationCommonRequestDataV3 target, int value) {
            target.AssemblyResolveItemCount = value;
        }
        
        internal static void SetAssemblyResolveTotalDuration(Ixviro.Cooltweak.Web.Requests.V3.StatsApplicationCommonRequestDataV3 target, long value) {
            target.AssemblyResolveTotalDuration = value;
        }
        
        internal static void SetAssemblyResolveTotalRequestCount(Ixviro.Cooltweak.Web.Requests.V3.StatsApplicationCommonRequestDataV3 target, int value) {
            target.AssemblyResolveTotalRequestCount = value;
        }
        
        internal static System.Globalization.CultureInfo GetCurrentUICulture(System.Threading.Thread thread) {
            return thread.CurrentUICulture;
        }
        
        internal static void SetReportCulture(Ixviro.Cooltweak.Web.Requests.V3.StatsApplicationCommonRequestDataV3 target, string value) {
            target.Culture = value;
        }
        
        internal static void UpdateUserStatistics(Ixviro.Cooltweak.Configuration.UserSettings settings) {
            Ixviro.Cooltweak.Configuration.ApplicationStatistics.Update(settings);
        }
        
        internal static Ixviro.Cooltweak.Web.CooltweakProxy GetCooltweakProxy() {
            return Ixviro.Cooltweak.Configuration.ConfigurationManager.GetCooltweakProxy();
        }
        
        internal static Ixviro.Cooltweak.Web.Responses.StatsReportResponseData SendStatsReportData(Ixviro.Cooltweak.Web.CooltweakProxy proxy, Ixviro.Cooltweak.Web.Requests.V3.StatsReportRequestDataV3 report) {
            return proxy.SendStatsReportData(report);
        }
        
        internal static bool IsReportableErrorType(Ixviro.Cooltweak.Web.Responses.ApiResponseException exception) {
            return exception.IsReportableErrorType;
        }
        
        internal static void TraceErrorReportAsync(System.Exception exception, string first, string second, Ixviro.Core.Enums.ErrorGravities gravity) {
            Ixviro.Cooltweak.Configuration.ErrorManager.TraceErrorAsync(exception, first, second, gravity);
        }
        
        internal static void DisposeMainWindow(Ixviro.Cooltweak.UI.Windows.Engine.MainWindow window) {
            window.Dispose();
        }
        
        internal static void NotifyApplicationStartup() {
            Ixviro.Cooltweak.Configuration.ApplicationStatistics.NotifyApplicationStartup();
        }
        
        internal static string[] GetStartupArgs(System.Windows.StartupEventArgs args) {
            return args.Args;
        }
        
        internal static void SetReportArgs(Ixviro.Cooltweak.Web.Requests.V3.StatsApplicationCommonRequestDataV3 target, System.Collections.Generic.IList<string> value) {
            target.Args = value;
        }
        
        internal static System.Exception GetUnhandledException(System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args) {
            return args.Exception;
        }
        
        internal static void NotifyApplicationExit() {
            Ixviro.Cooltweak.Configuration.ApplicationStatistics.NotifyApplicationExit();
        }
        
        internal static int GetApplicationExitCode(System.Windows.ExitEventArgs args) {
            return args.ApplicationExitCode;
        }
        
        internal static void SetExitStatus(Ixviro.Cooltweak.Web.Requests.V3.StatsApplicationCommonRequestDataV3 target, int value) {
            target.ExitStatus = value;
        }
        
        internal static void RemoveShowDetailsClick(Ixviro.Cooltweak.UI.Windows.NotificationWindowVM.ProcessFinishedContentVM content, System.EventHandler<Ixviro.Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.ActionResult>> handler) {
            content.ShowDetailsClick -= handler;
        }
        
        internal static Ixviro.Cooltweak.Configuration.Files.EngineProcessResultsXmlDocumentObject CreateProcessResultsDocument(Ixviro.Cooltweak.Configuration.ActionResult result) {
            return new Ixviro.Cooltweak.Configuration.Files.EngineProcessResultsXmlDocumentObject(result);
        }
        
        internal static System.Xml.Linq.XDocument SaveToXmlDocument(Ixviro.Cooltweak.Configuration.BaseXmlDocumentObject document) {
            return document.SaveToXmlDocument();
        }
        
        internal static string GetWorkingDirectory(Ixviro.Cooltweak.Configuration.UserPreferenceInfo preferences) {
            return preferences.WorkingDirectory;
        }
        
        internal static string FormatTwo(string format, object first, object second) {
            return string.Format(format, first, second);
        }
        
        internal static System.Text.Encoding GetUnicodeEncoding() {
            return System.Text.Encoding.Unicode;
        }
        
        internal static void SaveXDocumentWithEncoding(System.Xml.Linq.XDocument document, string path, System.Text.Encoding encoding) {
            Ixviro.Core.SerializationExtensions.Save(document, path, encoding);
        }
        
        internal static System.Diagnostics.ProcessStartInfo CreateProcessStartInfo() {
            return new System.Diagnostics.ProcessStartInfo();
        }
        
        internal static Ixviro.Cooltweak.Configuration.ApplicationInfo GetApplicationInfo(Ixviro.Cooltweak.Configuration.ApplicationSettings settings) {
            return settings.Application;
        }
        
        internal static Ixviro.Cooltweak.Configuration.AppEditorInfo GetEditorInfo(Ixviro.Cooltweak.Configuration.ApplicationInfo info) {
            return info.Editor;
        }
        
        internal static string GetEditorPath(Ixviro.Cooltweak.Configuration.AppEditorInfo editor) {
            return editor.EditorPath;
        }
        
        internal static void SetStartFileName(System.Diagnostics.ProcessStartInfo target, string value) {
            target.FileName = value;
        }
        
        internal static void SetStartArguments(System.Diagnostics.ProcessStartInfo target, string value) {
            target.Arguments = value;
        }
        
        internal static void SetRedirectStandardError(System.Diagnostics.ProcessStartInfo target, bool value) {
            target.RedirectStandardError = value;
        }
        
        internal static void SetRedirectStandardOutput(System.Diagnostics.ProcessStartInfo target, bool value) {
            target.RedirectStandardOutput = value;
        }
        
        internal static void SetRedirectStandardInput(System.Diagnostics.ProcessStartInfo target, bool value) {
            target.RedirectStandardInput = value;
        }
        
        internal static void SetUseShellExecute(System.Diagnostics.ProcessStartInfo target, bool value) {
            target.UseShellExecute = value;
        }
        
        internal static void SetCreateNoWindow(System.Diagnostics.ProcessStartInfo target, bool value) {
            target.CreateNoWindow = value;
        }
        
        internal static System.Diagnostics.Process StartProcessWithInfo(System.Diagnostics.ProcessStartInfo startInfo) {
            return System.Diagnostics.Process.Start(startInfo);
        }
        
        internal static bool IsApiHttpsEnabled() {
            return Ixviro.Cooltweak.Configuration.ConfigurationManager.IsApiHttpsEnabled;
        }
        
        internal static string ConcatFourStrings(string first, string second, string third, string fourth) {
            return string.Concat(first, second, third, fourth);
        }
        
        internal static void SetApiHttpsEnabled(bool value) {
            Ixviro.Cooltweak.Configuration.ConfigurationManager.IsApiHttpsEnabled = value;
        }
        
        internal static Ixviro.Cooltweak.Common.Features.LocalizationManager GetLocalizationManager() {
            return Ixviro.Cooltweak.Common.Features.LocalizationManager.Current;
        }
        
        internal static void LoadLocalizedDictionaries(Ixviro.Cooltweak.Common.Features.LocalizationManager manager, System.Globalization.CultureInfo culture, bool flag) {
            manager.LoadLocalizedDictionaries(culture, flag);
        }
        
        internal static System.Collections.Generic.IList<System.Reflection.Assembly> GetAppDomainLoadedAssemblies(System.Predicate<System.Reflection.Assembly> filter) {
            return Ixviro.Cooltweak.Configuration.Tools.ApplicationManager.GetAppDomainLoadedAssemblies(filter);
        }
        
        internal static Ixviro.Cooltweak.Web.Requests.V3.UpdateCheckRequestDataV3 CreateUpdateCheckRequest(System.Collections.Generic.IEnumerable<System.Reflection.Assembly> assemblies) {
            return new Ixviro.Cooltweak.Web.Requests.V3.UpdateCheckRequestDataV3(assemblies);
        }
        
        internal static void CheckUpdatesAsync(Ixviro.Cooltweak.Web.CooltweakProxy proxy, Ixviro.Cooltweak.Web.Requests.V3.UpdateCheckRequestDataV3 request, System.Func<Ixviro.Cooltweak.Web.Responses.UpdateCheckResponseDataV3, bool> onSuccess, System.Func<System.Exception, bool> onError) {
            proxy.CheckUpdatesAsync(request, onSuccess, onError);
        }
        
        internal static bool IsUpdateAvailable(Ixviro.Cooltweak.Web.Responses.UpdateCheckResponseDataV3 response) {
            return response.IsUpdateAvailable;
        }
        
        internal static Ixviro.Cooltweak.UI.Features.UpdateProcessInfo RegisterUpdate(Ixviro.Cooltweak.UI.Features.UpdateManager manager, Ixviro.Cooltweak.Web.Responses.UpdateCheckResponseDataV3 response) {
            return manager.RegisterUpdate(response);
        }
        
        internal static bool IsUIRequired(Ixviro.Cooltweak.UI.Features.UpdateProcessInfo info) {
            return info.IsUIRequired;
        }
        
        internal static void ClearUpdate(Ixviro.Cooltweak.UI.Features.UpdateManager manager) {
            manager.ClearUpdate();
        }
        
        internal static void AddStartup(System.Windows.Application application, System.Windows.StartupEventHandler handler) {
            application.Startup += handler;
        }
        
        internal static void AddExit(System.Windows.Application application, System.Windows.ExitEventHandler handler) {
            application.Exit += handler;
        }
        
        internal static System.Uri CreateUri(string uri, System.UriKind kind) {
            return new System.Uri(uri, kind);
        }
        
        internal static void LoadComponentFromUri(object component, System.Uri locator) {
            System.Windows.Application.LoadComponent(component, locator);
        }
        
        internal static void AddCultureChanged(Ixviro.Cooltweak.Common.ApplicationBase application, System.EventHandler<Ixviro.Core.Utils.EventArgs<System.Globalization.CultureInfo>> handler) {
            application.CultureChanged += handler;
        }
        
        internal static void RemoveCultureChanged(Ixviro.Cooltweak.Common.ApplicationBase application, System.EventHandler<Ixviro.Core.Utils.EventArgs<System.Globalization.CultureInfo>> handler) {
            application.CultureChanged -= handler;
        }
        
        internal static System.Collections.Generic.IDictionary<string, Ixviro.Cooltweak.Common.Data.LocalizedPackageInfo> GetLocalizedPackages(Ixviro.Cooltweak.Common.ApplicationBase application) {
            return application.LocalizedPackages;
        }
        
        internal static Ixviro.Cooltweak.Web.Requests.V3.StatsEngineRequestDataV3 GetStatsEngine(Ixviro.Cooltweak.Web.Requests.V3.IStatsEngineRequestDataV3 report) {
            return report.Engine;
        }
        
        internal static void SetStatsEngineDisplayMode(Ixviro.Cooltweak.Web.Requests.V3.StatsEngineRequestDataV3 target, int value) {
            target.EngineDisplayMode = value;
        }
        
        internal static Ixviro.Cooltweak.Configuration.EngineActionSettings.ActionOrigins GetActionOrigin(Ixviro.Cooltweak.Configuration.EngineActionSettings settings) {
            return settings.ActionOrigin;
        }
        
        internal static void SetStatsActionOrigin(Ixviro.Cooltweak.Web.Requests.V3.StatsEngineRequestDataV3 target, int value) {
            target.ActionOrigin = value;
        }
        
        internal static System.Security.SecureString GetFifthSecuredSetting() {
            return Ixviro.Cooltweak.Configuration.ApplicationSettings.p7d6bea235e698c9d07a471594eb019d4;
        }
        
        internal static System.Windows.MessageBoxResult ShowMessageBox(string text) {
            return System.Windows.MessageBox.Show(text);
        }
        
        internal static bool StartsWith(string value, string prefix) {
            return value.StartsWith(prefix);
        }
        
        internal static System.Diagnostics.Process StartProcess(string fileName) {
            return System.Diagnostics.Process.Start(fileName);
        }
        
        [global::System.Serializable()]
        private sealed class NestedCalls {
            internal static Ixviro.Cooltweak.Common.Features.LocalizationManager GetLocalizationManager() {
                return Ixviro.Cooltweak.Common.Features.LocalizationManager.Current;
            }
            
            internal static void LoadLocalizedPackagesList(Ixviro.Cooltweak.Common.Features.LocalizationManager manager) {
                manager.LoadLocalizedPackagesList();
            }
            
            internal static System.Threading.Thread GetCurrentThread() {
                return System.Threading.Thread.CurrentThread;
            }
            
            internal static System.Globalization.CultureInfo GetCurrentUICulture(System.Threading.Thread thread) {
                return thread.CurrentUICulture;
            }
            
            internal static void LoadLocalizedDictionaries(Ixviro.Cooltweak.Common.Features.LocalizationManager manager, System.Globalization.CultureInfo culture, bool flag) {
                manager.LoadLocalizedDictionaries(culture, flag);
            }
            
            internal static Ixviro.Cooltweak.Configuration.UserApplicationInfo GetUserApplication(Ixviro.Cooltweak.Configuration.UserSettings settings) {
                return settings.UserApplication;
            }
            
            internal static void SetEngineLastUseDate(Ixviro.Cooltweak.Configuration.UserApplicationInfo target, System.Nullable<System.DateTime> value) {
                target.EngineLastUseDate = value;
            }
            
            internal static Ixviro.Cooltweak.Configuration.ExecutionStates GetExecutionState(Ixviro.Cooltweak.Configuration.ExecutionResult result) {
                return result.ExecutionState;
            }
            
            internal static long GetResolveDuration(Ixviro.Bootstrap.AssemblyBindingInfo binding) {
                return binding.ResolveDuration;
            }
            
            internal static int GetResolveRequestCount(Ixviro.Bootstrap.AssemblyBindingInfo binding) {
                return binding.ResolveRequestCount;
            }
            
            internal static Ixviro.Cooltweak.Web.Requests.V3.StatsEngineRequestDataV3 GetStatsEngine(Ixviro.Cooltweak.Web.Requests.V3.IStatsEngineRequestDataV3 report) {
                return report.Engine;
            }
            
            internal static void UpdateCurrentWorkflow(Ixviro.Cooltweak.Web.Requests.V3.StatsEngineRequestDataV3 target, System.Action<Ixviro.Cooltweak.Web.Requests.V3.StatsWorkflowRequestDataV3> update) {
                target.UpdateCurrentWorkflow(update);
            }
            
            internal static void SetWorkflowStatus(Ixviro.Cooltweak.Web.Requests.V3.StatsWorkflowRequestDataV3 target, int value) {
                target.WorkflowStatus = value;
            }
            
            internal static void SetIsReportClick(Ixviro.Cooltweak.Web.Requests.V3.StatsEngineRequestDataV3 target, bool value) {
                target.IsReportClick = value;
            }
        }
    }
}
