/*
 * Gathers, inside the application class, hundreds of internal static one-statement members, and
 * each one forwards a single property read or write, method call, constructor call or event
 * subscription to the framework or to the application's libraries. None of these members keeps
 * state of its own. Any ordering rules come from the forwarded APIs: window creation before
 * showing, event subscription before the action that raises the event, thread setup before thread
 * start, and lock entry before lock exit. Four private nested classes hold further forwarders,
 * grouped by command ids, the live editor, preference and news statistics, metadata-database
 * statistics and file-system entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using Ixviro.Bootstrap;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Data;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Common.MetaRepository;
using Ixviro.Cooltweak.Common.Messaging;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.UI;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.Controls.LiveEditor;
using Ixviro.Cooltweak.UI.Data;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Cooltweak.UI.Windows;
using Ixviro.Cooltweak.UI.Windows.LiveEditor;
using Ixviro.Media;
using Ixviro.Wpf;
using Ixviro.Wpf.ViewModels;
using Ixviro.Web.Social.Nominatim;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Web.Requests;
using V3 = Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;
using Ixviro.Core.Utils;
using LiveEditorWindow = Ixviro.Cooltweak.UI.Windows.LiveEditor.MainWindow;
using MenuEditorWindow = Ixviro.Cooltweak.UI.Windows.MenuEditor.MainWindow;

namespace Ixviro.Cooltweak.Editor
    {
    /// <summary>
    /// Derives from ApplicationBase and declares the host, localization, upgrade and licence
    /// interfaces. None of the members listed here has instance fields, so every call goes through
    /// static forwarders and gets its targets from parameters or from static "Current" accessors.
    /// </summary>
    public class App : ApplicationBase, IHostApplication, ILocalizedApplication, IUpgradableApplication, ILicencedApplication
        {
        /// <summary>
        /// The Guid comes from ApplicationBase. CreateInstanceMessenger takes the same Guid type
        /// and GetMessageInstanceId returns it, so the three values can be compared directly.
        /// </summary>
        internal static Guid GetAppInstanceId(ApplicationBase application)
            {
            return application.AppInstanceId;
            }

        /// <summary>
        /// The returned PerfTraceContext is the object TracePerf accepts. Start the trace before
        /// the measured work, then pass that same context to TracePerf once the work is done.
        /// </summary>
        internal static PerfTraceContext StartPerfTrace(string name)
            {
            return Tracer.StartPerfTrace(name);
            }

        /// <summary>
        /// Environment.GetCommandLineArgs puts the executable name at index 0, but GetStartupArgs
        /// returns only the arguments. For "app.exe photo.jpg" this member gives two elements and
        /// GetStartupArgs gives one.
        /// </summary>
        internal static string[] GetCommandLineArgs()
            {
            return Environment.GetCommandLineArgs();
            }

        /// <summary>
        /// Application.Run blocks the calling thread until the application shuts down, then returns
        /// the exit code. It can be called once per Application object, from the thread that
        /// created it.
        /// </summary>
        internal static int RunApplication(Application application)
            {
            return application.Run();
            }

        internal static void NotifyAppConstructor()
            {
            ApplicationStatistics.NotifyAppConstructor();
            }

        /// <summary>
        /// Each call builds a new messenger bound to the Guid passed in, so repeated calls do not
        /// share one instance.
        /// </summary>
        internal static SingleEditorInstanceMessenger CreateInstanceMessenger(Guid instanceId)
            {
            return new SingleEditorInstanceMessenger(instanceId);
            }

        /// <summary>
        /// Reads the sender's instance id from a received message, for comparison with the local
        /// GetAppInstanceId value.
        /// </summary>
        internal static Guid GetMessageInstanceId(SingleEditorInstanceMessageInfo messageInfo)
            {
            return messageInfo.InstanceId;
            }

        internal static bool IsMessageVisible(SingleEditorInstanceMessageInfo messageInfo)
            {
            return messageInfo.IsVisible;
            }

        internal static bool IsDebugEnabled(string key)
            {
            return Tracer.Dbg(key);
            }

        /// <summary>
        /// Sends this instance's visibility through the given messenger. The receiving side reads
        /// the flag back through IsMessageVisible.
        /// </summary>
        internal static void SendVisibilityStatus(SingleEditorInstanceMessenger messenger, bool isVisible)
            {
            messenger.SendVisibilityStatusMessage(isVisible);
            }

        /// <summary>
        /// WPF sets Application.MainWindow to the first window created on the application thread,
        /// so the result can be null before any window exists.
        /// </summary>
        internal static Window GetMainWindow(Application application)
            {
            return application.MainWindow;
            }

        internal static WindowState GetWindowState(Window window)
            {
            return window.WindowState;
            }

        /// <summary>
        /// Setting WindowState to Normal on a minimized window restores it, which is usually needed
        /// before ActivateWindow can bring it to the front.
        /// </summary>
        internal static void SetWindowState(Window window, WindowState state)
            {
            window.WindowState = state;
            }

        /// <summary>
        /// Window.Activate returns false when the window could not be activated, for example when
        /// it is not shown yet.
        /// </summary>
        internal static bool ActivateWindow(Window window)
            {
            return window.Activate();
            }

        /// <summary>
        /// string.Concat treats a null argument as an empty string, so Concat(null, "x") returns
        /// "x" and does not throw.
        /// </summary>
        internal static string ConcatTwoStrings(string first, string second)
            {
            return string.Concat(first, second);
            }

        /// <summary>
        /// Hands the error to ErrorManager's asynchronous path; TraceError further down takes the
        /// same four arguments and traces synchronously.
        /// </summary>
        internal static void TraceErrorAsync(Exception exception, string source, string message, ErrorGravities gravity)
            {
            ErrorManager.TraceErrorAsync(exception, source, message, gravity);
            }

        /// <summary>
        /// Returns the statistics report object that SendStatsReportData later sends.
        /// GetStatsApplication and the Set*-stats forwarders fill in its application section.
        /// </summary>
        internal static V3.StatsReportRequestDataV3 GetStatsReportData()
            {
            return ApplicationStatistics.ReportData;
            }

        internal static V3.StatsApplicationCommonRequestDataV3 GetStatsApplication(V3.StatsReportRequestDataV3 reportData)
            {
            return reportData.Application;
            }

        /// <summary>
        /// Mode is stored as a plain int, so any enum value has to be converted by the caller.
        /// </summary>
        internal static void SetStatsMode(V3.StatsApplicationCommonRequestDataV3 stats, int mode)
            {
            stats.Mode = mode;
            }

        internal static void SendPingRequestAsync()
            {
            PingManager.SendPingRequestAsync();
            }

        /// <summary>
        /// With ShutdownMode.OnExplicitShutdown the application keeps running after its last window
        /// closes, until ShutdownApplication is called. The default, OnLastWindowClose, ends it
        /// when no windows remain.
        /// </summary>
        internal static void SetShutdownMode(Application application, ShutdownMode mode)
            {
            application.ShutdownMode = mode;
            }

        /// <summary>
        /// XDocument.Load throws for a missing file or malformed XML, so callers loading action or
        /// result files must be ready for IO and XML exceptions.
        /// </summary>
        internal static XDocument LoadXDocument(string path)
            {
            return XDocument.Load(path);
            }

        /// <summary>
        /// Parses action settings from an already loaded document. The command id and file list
        /// come out through GetActionCommandId and GetActionFiles.
        /// </summary>
        internal static ActionSettings LoadActionSettings(XDocument document)
            {
            return ActionSettings.LoadFromXml(document);
            }

        internal static Guid GetActionCommandId(ActionSettings actionSettings)
            {
            return actionSettings.CommandId;
            }

        internal static CommandInfo CreateCommandInfo()
            {
            return new CommandInfo();
            }

        /// <summary>
        /// Gives the image formats the installation can process. The command and operation format
        /// forwarders take this list as the candidate set they filter.
        /// </summary>
        internal static IList<FileFormats> GetSupportedProcessingImageFileFormats()
            {
            return InstallSettings.SupportedProcessingImageFileFormats;
            }

        /// <summary>
        /// ConfigurationManager.Current is the shared configuration, and most user, preference and
        /// application-settings reads start from it.
        /// </summary>
        internal static ConfigurationInstance GetCurrentConfiguration()
            {
            return ConfigurationManager.Current;
            }

        internal static UserSettings GetUserSettings(ConfigurationInstance configuration)
            {
            return configuration.User;
            }

        internal static IList<CommandInfo> GetUserCommands(UserSettings userSettings)
            {
            return userSettings.Commands;
            }

        internal static IList<OperationInfo> GetCommandOperations(CommandInfo command)
            {
            return command.Operations;
            }

        /// <summary>
        /// The command receives the candidate formats and returns the subset it supports. Passing
        /// the installation's format list yields the formats that command can actually handle.
        /// </summary>
        internal static IList<FileFormats> GetCommandSupportedFormats(CommandInfo command, IList<FileFormats> formats)
            {
            return command.GetSupportedFormats(formats);
            }

        internal static IList<FileMetaInfo> GetActionFiles(ActionSettings actionSettings)
            {
            return actionSettings.Files;
            }

        internal static string Translate(string key)
            {
            return Translator.GetString(key);
            }

        /// <summary>
        /// MessageBox.Show blocks until the user answers, then returns the button chosen as a
        /// MessageBoxResult.
        /// </summary>
        internal static MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button, MessageBoxImage image)
            {
            return MessageBox.Show(text, caption, button, image);
            }

        internal static FileMetaInfo CreateFileMetaInfo(string path)
            {
            return new FileMetaInfo(path);
            }

        /// <summary>
        /// MoveNextItem, GetCurrentItem and DisposeItem together reproduce a foreach loop. Call
        /// MoveNextItem until it returns false, read Current after each true, and dispose the
        /// enumerator at the end when it implements IDisposable. Two items give true, true, then
        /// false.
        /// </summary>
        internal static bool MoveNextItem(IEnumerator enumerator)
            {
            return enumerator.MoveNext();
            }

        internal static void DisposeItem(IDisposable disposable)
            {
            disposable.Dispose();
            }

        /// <summary>
        /// Reads whether an operation is a workflow-window item. SetParameterMode writes the
        /// operation's parameter definition mode on the same OperationInfo type.
        /// </summary>
        internal static bool IsWorkflowWindowItem(OperationInfo operation)
            {
            return operation.IsWorkflowWindowItem;
            }

        internal static void SetParameterMode(OperationInfo operation, OperationParametersDefinitionModes mode)
            {
            operation.ParameterMode = mode;
            }

        internal static bool IsLiveEditorRequired(CommandInfo command)
            {
            return command.IsLiveEditorRequired();
            }

        internal static void SwitchReportTarget(ApplicationStatistics.AppStatTargets target)
            {
            ApplicationStatistics.SwitchReportTarget(target);
            }

        /// <summary>
        /// AutoCompletionManager.Current is shared. Its Culture is set from the current thread's UI
        /// culture through GetCurrentThread and GetCurrentUICulture.
        /// </summary>
        internal static AutoCompletionManager GetAutoCompletionManager()
            {
            return AutoCompletionManager.Current;
            }

        internal static Thread GetCurrentThread()
            {
            return Thread.CurrentThread;
            }

        internal static CultureInfo GetCurrentUICulture(Thread thread)
            {
            return thread.CurrentUICulture;
            }

        internal static void SetAutoCompletionCulture(AutoCompletionManager manager, CultureInfo culture)
            {
            manager.Culture = culture;
            }

        /// <summary>
        /// NominatimService.Current is the shared geocoding client. Email, user agent and provider
        /// list set through the following forwarders change it for every caller.
        /// </summary>
        internal static NominatimService GetNominatimService()
            {
            return NominatimService.Current;
            }

        internal static void SetNominatimEmail(NominatimService service, string email)
            {
            service.Email = email;
            }

        internal static ShortVersionInfo GetActualApplicationVersion()
            {
            return ConfigurationManager.GetActualApplicationVersion();
            }

        internal static string ConcatThreeObjects(object first, object second, object third)
            {
            return string.Concat(first, second, third);
            }

        internal static void SetNominatimUserAgent(NominatimService service, string userAgent)
            {
            service.UserAgent = userAgent;
            }

        /// <summary>
        /// The provider list is returned live, not copied here, so adding providers to it changes
        /// the service's available providers.
        /// </summary>
        internal static IList<NominatimServiceProvider> GetNominatimProviders(NominatimService service)
            {
            return service.AvailableProviders;
            }

        /// <summary>
        /// A provider is built from a name, an endpoint, a key and a SecureString secret.
        /// GetPrimaryGeocodingKey and GetSecondaryGeocodingKey supply SecureString values of that
        /// type.
        /// </summary>
        internal static NominatimServiceProvider CreateNominatimProvider(string name, string url, string key, SecureString secret)
            {
            return new NominatimServiceProvider(name, url, key, secret);
            }

        internal static SecureString GetPrimaryGeocodingKey()
            {
            return ApplicationSettings.PrimaryGeocodingKey;
            }

        internal static SecureString GetSecondaryGeocodingKey()
            {
            return ApplicationSettings.SecondaryGeocodingKey;
            }

        /// <summary>
        /// Application.Current is null when no WPF Application exists in the AppDomain.
        /// </summary>
        internal static Application GetCurrentApplication()
            {
            return Application.Current;
            }

        /// <summary>
        /// Adds a resource dictionary found at the given path to the application and returns the
        /// library's success flag.
        /// </summary>
        internal static bool AddDictionaryFromPath(Application application, string path)
            {
            return ControlExtensions.AddDictionaryFromPath(application, path);
            }

        /// <summary>
        /// Type.GetTypeFromHandle turns a RuntimeTypeHandle, as produced by typeof, into a Type.
        /// The result can serve as the forType argument of OverrideMetadata.
        /// </summary>
        internal static Type GetTypeFromHandle(RuntimeTypeHandle handle)
            {
            return Type.GetTypeFromHandle(handle);
            }

        /// <summary>
        /// The default value must be set before OverrideMetadata registers the metadata, because
        /// WPF seals metadata once registered and a later DefaultValue write throws
        /// InvalidOperationException.
        /// </summary>
        internal static FrameworkPropertyMetadata CreateFrameworkPropertyMetadata()
            {
            return new FrameworkPropertyMetadata();
            }

        internal static void SetDefaultValue(PropertyMetadata metadata, object value)
            {
            metadata.DefaultValue = value;
            }

        /// <summary>
        /// OverrideMetadata throws ArgumentException if metadata was already overridden for that
        /// type. It belongs in a path that runs once per type, before instances are used.
        /// </summary>
        internal static void OverrideMetadata(DependencyProperty property, Type forType, PropertyMetadata metadata)
            {
            property.OverrideMetadata(forType, metadata);
            }

        /// <summary>
        /// Creating the window does not show it. Subscribe ContentRendered and the view-model
        /// Cancel and Validate events first, then call ShowWindow.
        /// </summary>
        internal static LiveEditorWindow CreateLiveEditorWindow()
            {
            return new LiveEditorWindow();
            }

        internal static void AddContentRendered(Window window, EventHandler handler)
            {
            window.ContentRendered += handler;
            }

        internal static MainWindowVM GetLiveEditorViewModel(LiveEditorWindow window)
            {
            return window.ViewModel;
            }

        internal static void AddLiveEditorCancel(MainWindowVM viewModel, EventHandler handler)
            {
            viewModel.Cancel += handler;
            }

        /// <summary>
        /// Validate carries a ProcessValidationInfo. Its command and files come out through
        /// GetValidationCommand and GetValidationFiles.
        /// </summary>
        internal static void AddLiveEditorValidate(MainWindowVM viewModel, EventHandler<EventArgs<ProcessValidationInfo>> handler)
            {
            viewModel.Validate += handler;
            }

        /// <summary>
        /// Window.Show returns at once and does not wait for the window to close, unlike
        /// ShowWindowDialog.
        /// </summary>
        internal static void ShowWindow(Window window)
            {
            window.Show();
            }

        internal static EngineFileMetaInfo CreateEngineFileMetaInfo(FileMetaInfo file)
            {
            return new EngineFileMetaInfo(file);
            }

        internal static string GetExceptionMessage(Exception exception)
            {
            return exception.Message;
            }

        /// <summary>
        /// The synchronous counterpart of TraceErrorAsync: the trace is handed to
        /// ErrorManager.TraceError before the call returns.
        /// </summary>
        internal static void TraceError(Exception exception, string source, string message, ErrorGravities gravity)
            {
            ErrorManager.TraceError(exception, source, message, gravity);
            }

        /// <summary>
        /// string.Format throws FormatException when the format refers to an index past the two
        /// arguments, for example "{2}".
        /// </summary>
        internal static string FormatTwo(string format, object first, object second)
            {
            return string.Format(format, first, second);
            }

        /// <summary>
        /// Runs the ping test synchronously. The result can be serialized with
        /// GetNoMetaSerializeOptions and JSonSerialize and printed through WriteConsoleLine.
        /// </summary>
        internal static PingTestInfo RunPingTest()
            {
            return PingManager.PingTest();
            }

        internal static JSonSerializeOptions GetNoMetaSerializeOptions()
            {
            return JSonSerializeOptions.NoMeta;
            }

        internal static string JSonSerialize(object value, JSonSerializeOptions options)
            {
            return SerializationExtensions.JSonSerialize(value, options);
            }

        internal static void WriteConsoleLine(string text)
            {
            Console.WriteLine(text);
            }

        /// <summary>
        /// Parses a version string into a ShortVersionInfo. AreVersionsDifferent and
        /// IsVersionGreaterOrEqual compare those values with the type's own overloaded operators.
        /// </summary>
        internal static ShortVersionInfo ParseShortVersion(string version)
            {
            return ShortVersionInfo.FromVersion(version);
            }

        /// <summary>
        /// Records an install state for a version together with two string values in the user's
        /// configuration.
        /// </summary>
        internal static void AddUserAppInstallInfo(ShortVersionInfo version, UserAppVersionInstallInfo.InstallStates state, string first, string second)
            {
            ConfigurationManager.AddUserAppInstallInfo(version, state, first, second);
            }

        /// <summary>
        /// Wraps a loaded results document so LoadActionReport can hand it to the report window's
        /// view model.
        /// </summary>
        internal static EngineProcessResultsXmlDocumentObject CreateEngineProcessResults(XDocument document)
            {
            return new EngineProcessResultsXmlDocumentObject(document);
            }

        /// <summary>
        /// File.Delete does not throw when the file is missing, but it throws
        /// DirectoryNotFoundException when the containing directory is missing.
        /// </summary>
        internal static void DeleteFile(string path)
            {
            File.Delete(path);
            }

        /// <summary>
        /// The report window is created, its view model is given the results through
        /// LoadActionReport, and it can then be shown modally with ShowWindowDialog.
        /// </summary>
        internal static ActionReportWindow CreateActionReportWindow()
            {
            return new ActionReportWindow();
            }

        internal static ActionReportWindowVM GetActionReportViewModel(ActionReportWindow window)
            {
            return window.ViewModel;
            }

        internal static void LoadActionReport(ActionReportWindowVM viewModel, EngineProcessResultsXmlDocumentObject results)
            {
            viewModel.LoadReport(results);
            }

        /// <summary>
        /// ShowDialog blocks until the window closes and returns its DialogResult. It throws
        /// InvalidOperationException if the window is already visible.
        /// </summary>
        internal static bool? ShowWindowDialog(Window window)
            {
            return window.ShowDialog();
            }

        internal static bool AreVersionsDifferent(ShortVersionInfo first, ShortVersionInfo second)
            {
            return first != second;
            }

        /// <summary>
        /// Relies on ShortVersionInfo's &gt;= operator, so the ordering rules are the type's own.
        /// </summary>
        internal static bool IsVersionGreaterOrEqual(ShortVersionInfo first, ShortVersionInfo second)
            {
            return first >= second;
            }

        internal static string GetGlobalInstallerTemporaryPath()
            {
            return InstallSettings.GlobalInstallerTemporaryPath;
            }

        /// <summary>
        /// Directory.Exists returns false for a null, invalid or inaccessible path; it does not
        /// throw.
        /// </summary>
        internal static bool DirectoryExists(string path)
            {
            return Directory.Exists(path);
            }

        /// <summary>
        /// Directory.GetFiles lists only the top level of the folder, with full paths, and throws
        /// if the folder is missing.
        /// </summary>
        internal static string[] GetDirectoryFiles(string path)
            {
            return Directory.GetFiles(path);
            }

        /// <summary>
        /// Path.GetExtension keeps the leading period: "setup.msi" gives ".msi", and a name with no
        /// extension gives an empty string.
        /// </summary>
        internal static string GetFileExtension(string path)
            {
            return Path.GetExtension(path);
            }

        /// <summary>
        /// String == is ordinal and case-sensitive, so ".MSI" and ".msi" are not equal.
        /// </summary>
        internal static bool AreStringsEqual(string first, string second)
            {
            return first == second;
            }

        internal static string ConcatTwoObjects(object first, object second)
            {
            return string.Concat(first, second);
            }

        /// <summary>
        /// The library's InvalidOperationException is written with its full namespace, because
        /// System, which is also imported, has a type with the same name.
        /// </summary>
        internal static Ixviro.Core.Exceptions.InvalidOperationException CreateInvalidOperationException(string source, string message)
            {
            return new Ixviro.Core.Exceptions.InvalidOperationException(source, message);
            }

        /// <summary>
        /// TaskScheduler.FromCurrentSynchronizationContext throws InvalidOperationException on a
        /// thread with no synchronization context. Called on the UI thread, it gives a scheduler
        /// that runs continuations back on that thread.
        /// </summary>
        internal static TaskScheduler GetCurrentSynchronizationContextScheduler()
            {
            return TaskScheduler.FromCurrentSynchronizationContext();
            }

        internal static TaskFactory GetTaskFactory()
            {
            return Task.Factory;
            }

        /// <summary>
        /// Both message lists are passed by ref, so the validator may replace the caller's list
        /// objects as well as fill them. The returned state summarizes whether the command can run
        /// on those files.
        /// </summary>
        internal static GlobalValidator.EnginProcessValidationStates GetEngineActionState(CommandInfo command, IList<EngineFileMetaInfo> files, ref IList<GlobalValidator.CommandValidationMessage> commandMessages, ref IList<GlobalValidator.FileValidationMessage> fileMessages)
            {
            return GlobalValidator.GetEngineActionState(command, files, ref commandMessages, ref fileMessages);
            }

        internal static string ConcatFourStrings(string first, string second, string third, string fourth)
            {
            return string.Concat(first, second, third, fourth);
            }

        internal static InvalidArgumentException CreateInvalidArgumentException(string source, string message)
            {
            return new InvalidArgumentException(source, message);
            }

        /// <summary>
        /// A fresh EngineActionSettings is filled in through the setters below (origin, session
        /// token, command, display mode, internal flag) before SaveEngineSettingsToXml writes it
        /// out.
        /// </summary>
        internal static EngineActionSettings CreateEngineActionSettings()
            {
            return new EngineActionSettings();
            }

        internal static void SetActionOrigin(EngineActionSettings settings, EngineActionSettings.ActionOrigins origin)
            {
            settings.ActionOrigin = origin;
            }

        internal static EngineSessionData CreateEngineSessionData()
            {
            return new EngineSessionData();
            }

        /// <summary>
        /// value.ToString throws NullReferenceException for null, whereas ConcatObject returns an
        /// empty string for the same input.
        /// </summary>
        internal static string ObjectToString(object value)
            {
            return value.ToString();
            }

        internal static void SetSessionToken(EngineActionSettings settings, string token)
            {
            settings.SessionToken = token;
            }

        internal static void SetEngineCommand(EngineActionSettings settings, CommandInfo command)
            {
            settings.Command = command;
            }

        internal static string GetCommandLabel(CommandInfo command)
            {
            return command.Label;
            }

        internal static FileMetaInfo GetEngineFileMeta(EngineFileMetaInfo engineFile)
            {
            return engineFile.File;
            }

        /// <summary>
        /// FileMetaInfo exposes a FileInfo. GetFullName then gives its absolute path, so file
        /// metadata to path is a two-step read.
        /// </summary>
        internal static FileInfo GetFileInfo(FileMetaInfo file)
            {
            return file.File;
            }

        internal static string GetFullName(FileSystemInfo info)
            {
            return info.FullName;
            }

        internal static FileFormat GetFileFormat(FileMetaInfo file)
            {
            return file.Format;
            }

        internal static FileFormats GetFormatValue(FileFormat format)
            {
            return format.Format;
            }

        /// <summary>
        /// FileManager.LoadFileWithMeta builds a FileMetaInfo from a path, and SetEngineFileMeta
        /// can store it on an EngineFileMetaInfo.
        /// </summary>
        internal static FileMetaInfo LoadFileWithMeta(string path)
            {
            return FileManager.LoadFileWithMeta(path);
            }

        internal static void SetEngineFileMeta(EngineFileMetaInfo engineFile, FileMetaInfo file)
            {
            engineFile.File = file;
            }

        /// <summary>
        /// Directory.EnumerateFiles is lazy: files are found while the caller iterates, so access
        /// errors can surface mid-loop. With SearchOption.AllDirectories it descends into
        /// subfolders.
        /// </summary>
        internal static IEnumerable<string> EnumerateFiles(string path, string pattern, SearchOption option)
            {
            return Directory.EnumerateFiles(path, pattern, option);
            }

        /// <summary>
        /// File.GetAttributes also works on folders, so testing the FileAttributes.Directory flag
        /// tells a folder from a file. It throws when the path does not exist.
        /// </summary>
        internal static FileAttributes GetFileAttributes(string path)
            {
            return File.GetAttributes(path);
            }

        internal static IList<EngineFileMetaInfo.EngineFileMetaSectionInfo> GetMetaDataOverrides(EngineFileMetaInfo engineFile)
            {
            return engineFile.MetaDataOverrides;
            }

        internal static IList<OperationInfo> GetOperationOverrides(EngineFileMetaInfo engineFile)
            {
            return engineFile.OperationOverrides;
            }

        /// <summary>
        /// Rebuilds an engine file entry with explicit metadata and operation overrides, which
        /// GetMetaDataOverrides and GetOperationOverrides read back from an existing entry.
        /// </summary>
        internal static EngineFileMetaInfo CreateEngineFileMetaInfoWithOverrides(FileMetaInfo file, IList<EngineFileMetaInfo.EngineFileMetaSectionInfo> metaOverrides, IList<OperationInfo> operationOverrides)
            {
            return new EngineFileMetaInfo(file, metaOverrides, operationOverrides);
            }

        internal static IList<EngineFileMetaInfo> GetEngineFiles(EngineActionSettings settings)
            {
            return settings.Files;
            }

        /// <summary>
        /// Wraps an inner exception with a source and message. GetExceptionData and
        /// AddDictionaryEntry can then attach extra values to it.
        /// </summary>
        internal static WrappedErrorException CreateWrappedErrorException(string source, string message, Exception innerException)
            {
            return new WrappedErrorException(source, message, innerException);
            }

        internal static IDictionary GetExceptionData(Exception exception)
            {
            return exception.Data;
            }

        /// <summary>
        /// IDictionary.Add throws ArgumentException on a duplicate key and ArgumentNullException on
        /// a null key, so adding the same key twice to Exception.Data fails.
        /// </summary>
        internal static void AddDictionaryEntry(IDictionary dictionary, object key, object value)
            {
            dictionary.Add(key, value);
            }

        internal static string ConcatObject(object value)
            {
            return string.Concat(value);
            }

        /// <summary>
        /// Unlike TraceErrorAsync, takes a BaseException that already carries its own source and
        /// message, so only the gravity is passed.
        /// </summary>
        internal static void TraceBaseErrorAsync(BaseException exception, ErrorGravities gravity)
            {
            ErrorManager.TraceErrorAsync(exception, gravity);
            }

        internal static UserPreferenceInfo GetUserPreferences(UserSettings userSettings)
            {
            return userSettings.Preferences;
            }

        internal static EngineActionSettings.EngineDisplayModes GetEngineDisplayMode(UserPreferenceInfo preferences)
            {
            return preferences.EngineDisplayMode;
            }

        internal static bool IsUpdateCheckEnabled(UserPreferenceInfo preferences)
            {
            return preferences.IsUpdateCheckEnabled;
            }

        internal static void SetEngineDisplayMode(EngineActionSettings settings, EngineActionSettings.EngineDisplayModes mode)
            {
            settings.EngineDisplayMode = mode;
            }

        internal static string GetWorkingDirectory(UserPreferenceInfo preferences)
            {
            return preferences.WorkingDirectory;
            }

        /// <summary>
        /// The settings become an XDocument. SaveXDocument writes it with the chosen encoding and
        /// LaunchEngine starts the engine with that file path.
        /// </summary>
        internal static XDocument SaveEngineSettingsToXml(EngineActionSettings settings)
            {
            return settings.SaveToXml();
            }

        /// <summary>
        /// Encoding.Unicode is UTF-16 little-endian and writes a byte-order mark, so the saved file
        /// starts with two BOM bytes.
        /// </summary>
        internal static Encoding GetUnicodeEncoding()
            {
            return Encoding.Unicode;
            }

        internal static void SaveXDocument(XDocument document, string path, Encoding encoding)
            {
            SerializationExtensions.Save(document, path, encoding);
            }

        /// <summary>
        /// Starts the engine with one named argument and a path, and returns the Process object for
        /// the caller to track.
        /// </summary>
        internal static Process LaunchEngine(EngineCommandArgumentNames argumentName, string path)
            {
            return EngineManager.LaunchEngine(argumentName, path);
            }

        /// <summary>
        /// A ProcessStartInfo is filled through the setters below before StartProcess. Redirecting
        /// any standard stream needs UseShellExecute set to false, or Process.Start throws
        /// InvalidOperationException.
        /// </summary>
        internal static ProcessStartInfo CreateProcessStartInfo()
            {
            return new ProcessStartInfo();
            }

        internal static ApplicationSettings GetApplicationSettings(ConfigurationInstance configuration)
            {
            return configuration.Application;
            }

        internal static ApplicationInfo GetApplicationInfo(ApplicationSettings settings)
            {
            return settings.Application;
            }

        internal static AppEditorInfo GetEditorInfo(ApplicationInfo applicationInfo)
            {
            return applicationInfo.Editor;
            }

        /// <summary>
        /// The editor executable path comes from configuration through GetCurrentConfiguration,
        /// GetApplicationSettings, GetApplicationInfo, GetEditorInfo and then this read.
        /// </summary>
        internal static string GetEditorPath(AppEditorInfo editorInfo)
            {
            return editorInfo.EditorPath;
            }

        internal static void SetStartFileName(ProcessStartInfo startInfo, string fileName)
            {
            startInfo.FileName = fileName;
            }

        /// <summary>
        /// string.Concat over an object array turns null elements into empty strings, so arguments
        /// can be built from mixed values.
        /// </summary>
        internal static string ConcatObjectArray(object[] values)
            {
            return string.Concat(values);
            }

        internal static void SetStartArguments(ProcessStartInfo startInfo, string arguments)
            {
            startInfo.Arguments = arguments;
            }

        /// <summary>
        /// When a stream is redirected, the caller has to read it, or the child process can block
        /// once the pipe buffer fills.
        /// </summary>
        internal static void SetRedirectStandardError(ProcessStartInfo startInfo, bool value)
            {
            startInfo.RedirectStandardError = value;
            }

        internal static void SetRedirectStandardOutput(ProcessStartInfo startInfo, bool value)
            {
            startInfo.RedirectStandardOutput = value;
            }

        internal static void SetRedirectStandardInput(ProcessStartInfo startInfo, bool value)
            {
            startInfo.RedirectStandardInput = value;
            }

        internal static void SetUseShellExecute(ProcessStartInfo startInfo, bool value)
            {
            startInfo.UseShellExecute = value;
            }

        /// <summary>
        /// CreateNoWindow is honoured only when UseShellExecute is false.
        /// </summary>
        internal static void SetCreateNoWindow(ProcessStartInfo startInfo, bool value)
            {
            startInfo.CreateNoWindow = value;
            }

        /// <summary>
        /// Process.Start can return null when no new process is started. It throws Win32Exception
        /// when the file cannot be run.
        /// </summary>
        internal static Process StartProcess(ProcessStartInfo startInfo)
            {
            return Process.Start(startInfo);
            }

        internal static void NotifyApplicationStartup()
            {
            ApplicationStatistics.NotifyApplicationStartup();
            }

        internal static void TracePerf(PerfTraceContext context)
            {
            Tracer.TracePerf(context);
            }

        /// <summary>
        /// StartupEventArgs.Args holds only the arguments, without the executable name that
        /// GetCommandLineArgs puts first.
        /// </summary>
        internal static string[] GetStartupArgs(StartupEventArgs e)
            {
            return e.Args;
            }

        internal static void SetStatsArgs(V3.StatsApplicationCommonRequestDataV3 stats, IList<string> args)
            {
            stats.Args = args;
            }

        internal static bool RegisterPerf(Func<bool> action)
            {
            return Perf.Register(action);
            }

        /// <summary>
        /// Passes a source, an exception and a flag to Tracer.Error and returns its bool result.
        /// </summary>
        internal static bool LogError(string source, Exception exception, bool value)
            {
            return Tracer.Error(source, exception, value);
            }

        internal static bool DataBindPerf(Func<bool> action)
            {
            return Perf.DataBind(action);
            }

        /// <summary>
        /// DispatcherUnhandledException fires only for exceptions thrown on the application's
        /// dispatcher thread. A handler that sets Handled keeps the application running.
        /// </summary>
        internal static void AddDispatcherUnhandledException(Application application, DispatcherUnhandledExceptionEventHandler handler)
            {
            application.DispatcherUnhandledException += handler;
            }

        /// <summary>
        /// Both configuration events are static, so a handler stays attached, and its target stays
        /// reachable, until it is removed. Loading fires before Loaded for the same
        /// ConfigurationInstance.
        /// </summary>
        internal static void AddConfigurationInstanceLoading(EventHandler<EventArgs<ConfigurationInstance>> handler)
            {
            ConfigurationManager.ConfigurationInstanceLoading += handler;
            }

        internal static void AddConfigurationInstanceLoaded(EventHandler<EventArgs<ConfigurationInstance>> handler)
            {
            ConfigurationManager.ConfigurationInstanceLoaded += handler;
            }

        internal static string GetUserLocalConfigFilePath(ConfigurationInstance configuration)
            {
            return configuration.UserLocalConfigFilePath;
            }

        internal static string GetUserRoamingConfigFilePath(ConfigurationInstance configuration)
            {
            return configuration.UserRoamingConfigFilePath;
            }

        /// <summary>
        /// Takes the application settings and both user config file paths, read through
        /// GetUserLocalConfigFilePath and GetUserRoamingConfigFilePath, and returns the resulting
        /// UserSettings.
        /// </summary>
        internal static UserSettings CheckUserWorkspaceAvailablity(ApplicationSettings settings, string localPath, string roamingPath)
            {
            return ConfigurationManager.CheckUserWorkspaceAvailablity(settings, localPath, roamingPath);
            }

        internal static CultureInfo GetPreferredCulture(UserPreferenceInfo preferences)
            {
            return preferences.Culture;
            }

        /// <summary>
        /// CurrentUICulture selects localized resources, and CurrentCulture, set by
        /// SetCurrentCulture, controls number and date formatting. Both affect only the thread
        /// given.
        /// </summary>
        internal static void SetCurrentUICulture(Thread thread, CultureInfo culture)
            {
            thread.CurrentUICulture = culture;
            }

        internal static void SetCurrentCulture(Thread thread, CultureInfo culture)
            {
            thread.CurrentCulture = culture;
            }

        internal static void SetStatsCulture(V3.StatsApplicationCommonRequestDataV3 stats, string culture)
            {
            stats.Culture = culture;
            }

        internal static void InitializePerf()
            {
            Perf.Initialize();
            }

        /// <summary>
        /// Perf.GetExecutionTime runs the action and returns a long duration.
        /// SetLocalizedCultureFileLoadDuration stores an int, so the caller has to convert.
        /// </summary>
        internal static long GetExecutionTime(Action action)
            {
            return Perf.GetExecutionTime(action);
            }

        internal static void SetLocalizedCultureFileLoadDuration(V3.StatsApplicationCommonRequestDataV3 stats, int duration)
            {
            stats.LocalizedCultureFileLoadDuration = duration;
            }

        /// <summary>
        /// The proxy events are static: each handler added here stays referenced by the proxy type
        /// until removed, and it fires for every proxy instance's raise.
        /// </summary>
        internal static void AddActionRequested(EventHandler<CooltweakProxy.ProxyEventArgs<ApiResponseAction>> handler)
            {
            CooltweakProxy.ActionRequested += handler;
            }

        internal static void AddLicenceStateUpdated(EventHandler<CooltweakProxy.ProxyEventArgs<KeyValuePair<long, LicenceValidationStatus>>> handler)
            {
            CooltweakProxy.LicenceStateUpdated += handler;
            }

        internal static void AddLatestNewsIdUpdated(EventHandler<CooltweakProxy.ProxyEventArgs<long>> handler)
            {
            CooltweakProxy.LatestNewsIdUpdated += handler;
            }

        internal static void AddIsHttpsEnabledChanged(EventHandler<CooltweakProxy.ProxyEventArgs<bool>> handler)
            {
            CooltweakProxy.IsHttpsEnabledChanged += handler;
            }

        internal static void NotifyApplicationExit()
            {
            ApplicationStatistics.NotifyApplicationExit();
            }

        internal static bool IsStatsReportEnabled(UserPreferenceInfo preferences)
            {
            return preferences.IsStatsReportEnabled;
            }

        /// <summary>
        /// The current resolver's bindings feed three statistics: item count, total duration and
        /// total request count. The per-binding duration and request count readers are in
        /// PreferenceStatsHelper.
        /// </summary>
        internal static AssemblyResolverBase GetCurrentAssemblyResolver()
            {
            return WpfRunner.CurrentAssemblyResolver;
            }

        internal static void SetIsBootstraped(V3.StatsApplicationCommonRequestDataV3 stats, bool value)
            {
            stats.IsBootstraped = value;
            }

        internal static IList<AssemblyBindingInfo> GetAllAssemblyBindings(AssemblyResolverBase resolver)
            {
            return resolver.GetAllAssemblyBindings();
            }

        internal static void SetAssemblyResolveItemCount(V3.StatsApplicationCommonRequestDataV3 stats, int count)
            {
            stats.AssemblyResolveItemCount = count;
            }

        internal static void SetAssemblyResolveTotalDuration(V3.StatsApplicationCommonRequestDataV3 stats, long duration)
            {
            stats.AssemblyResolveTotalDuration = duration;
            }

        internal static void SetAssemblyResolveTotalRequestCount(V3.StatsApplicationCommonRequestDataV3 stats, int count)
            {
            stats.AssemblyResolveTotalRequestCount = count;
            }

        /// <summary>
        /// Gives per-action statistics for the SQLite metadata repository, keyed by action.
        /// MetaDbStatsHelper copies each entry into a request record.
        /// </summary>
        internal static IDictionary<SQLiteMetaDataRepository.RepositoryActions, RepositoryActionStats> GetRepositoryActionStats()
            {
            return SQLiteMetaDataRepository.GetRepositoryActionStats();
            }

        internal static void UpdateStatistics(UserSettings userSettings)
            {
            ApplicationStatistics.Update(userSettings);
            }

        /// <summary>
        /// Gets the configured proxy that sends statistics, news, survey and update requests.
        /// </summary>
        internal static CooltweakProxy GetCooltweakProxy()
            {
            return ConfigurationManager.GetCooltweakProxy();
            }

        /// <summary>
        /// Sends the report synchronously and returns the server response. An ApiResponseException
        /// can be checked with IsReportableErrorType.
        /// </summary>
        internal static StatsReportResponseData SendStatsReportData(CooltweakProxy proxy, V3.StatsReportRequestDataV3 reportData)
            {
            return proxy.SendStatsReportData(reportData);
            }

        internal static bool IsReportableErrorType(ApiResponseException exception)
            {
            return exception.IsReportableErrorType;
            }

        /// <summary>
        /// Reads the exit code the application is ending with, as passed to Shutdown or returned by
        /// Run.
        /// </summary>
        internal static int GetApplicationExitCode(ExitEventArgs e)
            {
            return e.ApplicationExitCode;
            }

        /// <summary>
        /// Environment.Exit ends the whole process with the given code and does not return to the
        /// caller.
        /// </summary>
        internal static void ExitEnvironment(int exitCode)
            {
            Environment.Exit(exitCode);
            }

        internal static Exception GetUnhandledException(DispatcherUnhandledExceptionEventArgs e)
            {
            return e.Exception;
            }

        internal static MessageBoxResult ShowSimpleMessageBox(string text)
            {
            return MessageBox.Show(text);
            }

        /// <summary>
        /// The action kind drives what the caller does, and GetApiActionData returns the raw
        /// payload string for that kind, such as prompt data.
        /// </summary>
        internal static ApiResponseActions GetApiAction(ApiResponseAction action)
            {
            return action.Action;
            }

        /// <summary>
        /// Perf.LogApiAction takes an int, so an ApiResponseActions value has to be cast before it
        /// is logged.
        /// </summary>
        internal static void LogApiAction(int action)
            {
            Perf.LogApiAction(action);
            }

        internal static string GetApiActionData(ApiResponseAction action)
            {
            return action.Data;
            }

        internal static string GetPromptMessage(ApiResponsePromptActionData promptData)
            {
            return promptData.Message;
            }

        internal static string GetPromptTitle(ApiResponsePromptActionData promptData)
            {
            return promptData.Title;
            }

        internal static MessageBoxResult ShowTitledMessageBox(string text, string caption)
            {
            return MessageBox.Show(text, caption);
            }

        /// <summary>
        /// The licence id is nullable and is null when ApplicationManager has none to return.
        /// </summary>
        internal static long? GetLicenceId()
            {
            return ApplicationManager.GetLicenceId();
            }

        /// <summary>
        /// Enum.ToString with "D" gives the numeric value, "G" the name and "X" hex, so an enum
        /// whose value is 3 formats as "3" with "D".
        /// </summary>
        internal static string FormatEnum(Enum value, string format)
            {
            return value.ToString(format);
            }

        internal static SecureString GetLicenceEntryKey()
            {
            return ApplicationSettings.LicenceEntryKey;
            }

        /// <summary>
        /// Turns a SecureString back into an ordinary managed string. ToSecureString goes the other
        /// way.
        /// </summary>
        internal static string GetSecureValue(SecureString value)
            {
            return CryptographyUtils.GetValue(value);
            }

        /// <summary>
        /// Reads a secured user entry by key from the given scope. SetUserSecuredEntry writes the
        /// same key and scope back.
        /// </summary>
        internal static SecureString GetUserSecuredEntry(string key, UserEntryScopes scope)
            {
            return ConfigurationManager.GetUserSecuredEntry(key, scope);
            }

        internal static bool AreStringsDifferent(string first, string second)
            {
            return first != second;
            }

        internal static SecureString ToSecureString(string value)
            {
            return CryptographyUtils.ToSecureString(value);
            }

        internal static void SetUserSecuredEntry(string key, SecureString value, UserEntryScopes scope)
            {
            ConfigurationManager.SetUserSecuredEntry(key, value, scope);
            }

        /// <summary>
        /// Tells whether the user has not yet read the news item with this id. UpdateUserReadNews
        /// records read ids.
        /// </summary>
        internal static bool IsUserUnreadNews(long newsId)
            {
            return ConfigurationManager.IsUserUnreadNews(newsId);
            }

        /// <summary>
        /// Hands a notification type and a data string to DialogManager, which starts a new
        /// notification process.
        /// </summary>
        internal static void StartNewNotificationProcess(CommonNotificationTypes type, string data)
            {
            DialogManager.StartNewNotificationProcess(type, data);
            }

        /// <summary>
        /// Reads and writes a static ConfigurationManager flag, so a change applies to every later
        /// API request.
        /// </summary>
        internal static bool IsApiHttpsEnabled()
            {
            return ConfigurationManager.IsApiHttpsEnabled;
            }

        internal static void SetApiHttpsEnabled(bool value)
            {
            ConfigurationManager.IsApiHttpsEnabled = value;
            }

        internal static CommandInfo GetValidationCommand(ProcessValidationInfo validationInfo)
            {
            return validationInfo.Command;
            }

        internal static IList<EngineFileMetaInfo> GetValidationFiles(ProcessValidationInfo validationInfo)
            {
            return validationInfo.Files;
            }

        internal static IEditorWindowVM GetEditorViewModel(IEditorWindow editorWindow)
            {
            return editorWindow.EditorViewModel;
            }

        /// <summary>
        /// A message box view model is filled through the title, text, buttons and error setters.
        /// ButtonClick must be subscribed before RequestLiveEditorDialog shows it, or the click is
        /// missed. The handler is removed afterwards, and GetClickedButton gives the answer.
        /// </summary>
        internal static UserMessageBoxVM CreateUserMessageBox(string name)
            {
            return new UserMessageBoxVM(name);
            }

        internal static void SetUserMessageTitle(UserMessageBoxVM viewModel, string title)
            {
            viewModel.Title = title;
            }

        internal static void SetUserMessageText(UserMessageBoxVM viewModel, string message)
            {
            viewModel.Message = message;
            }

        /// <summary>
        /// Buttons is an observable collection, so buttons added to it after creation still appear
        /// in the bound view.
        /// </summary>
        internal static ObservableCollection<UserMessageBoxVM.DialogButtons> GetUserMessageButtons(UserMessageBoxVM viewModel)
            {
            return viewModel.Buttons;
            }

        internal static void SetUserMessageInternalError(UserMessageBoxVM viewModel, Exception exception)
            {
            viewModel.InternalError = exception;
            }

        internal static void AddUserMessageButtonClick(UserMessageBoxVM viewModel, EventHandler<EventArgs<UserMessageBoxVM.ButtonClickInfo>> handler)
            {
            viewModel.ButtonClick += handler;
            }

        /// <summary>
        /// The live editor's view model displays the dialog. Nothing here blocks, so the result
        /// arrives only through the ButtonClick event.
        /// </summary>
        internal static void RequestLiveEditorDialog(MainWindowVM viewModel, UserMessageBoxVM dialog)
            {
            viewModel.OnDialogRequest(dialog);
            }

        internal static void RemoveUserMessageButtonClick(UserMessageBoxVM viewModel, EventHandler<EventArgs<UserMessageBoxVM.ButtonClickInfo>> handler)
            {
            viewModel.ButtonClick -= handler;
            }

        internal static UserMessageBoxVM.DialogButtons GetClickedButton(UserMessageBoxVM.ButtonClickInfo clickInfo)
            {
            return clickInfo.Button;
            }

        internal static void NotifyApplicationLoaded()
            {
            ApplicationStatistics.NotifyApplicationLoaded();
            }

        /// <summary>
        /// Colour picking in the editor window: enable alpha and set initial and selected colours
        /// on the picker's view model, switch the editor view model into modal mode with the picker
        /// visible, and subscribe Cancel and ColorSelected. Both handlers are removed again when
        /// either event fires.
        /// </summary>
        internal static ColorPickerBox GetColorPicker(IEditorWindow editorWindow)
            {
            return editorWindow.ColorPicker;
            }

        internal static ColorPickerBoxVM GetColorPickerViewModel(ColorPickerBox picker)
            {
            return picker.ViewModel;
            }

        internal static void SetAlphaEnabled(ColorPickerBoxVM viewModel, bool value)
            {
            viewModel.IsAlphaEnabled = value;
            }

        internal static void SetInitialColor(ColorPickerBoxVM viewModel, Color color)
            {
            viewModel.InitialColor = color;
            }

        internal static void SetSelectedColor(ColorPickerBoxVM viewModel, Color color)
            {
            viewModel.SelectedColor = color;
            }

        /// <summary>
        /// IsInModalMode together with one of the IsModal*Visible flags controls which overlay the
        /// editor shows. The font, tweak, preferences, network and wait overlays each have their
        /// own flag.
        /// </summary>
        internal static void SetInModalMode(IEditorWindowVM viewModel, bool value)
            {
            viewModel.IsInModalMode = value;
            }

        internal static void SetModalColorPickerVisible(IEditorWindowVM viewModel, bool value)
            {
            viewModel.IsModalColorPickerVisible = value;
            }

        internal static void AddColorPickerCancel(ColorPickerBox picker, EventHandler handler)
            {
            picker.Cancel += handler;
            }

        internal static void AddColorSelected(ColorPickerBox picker, EventHandler<EventArgs<Color>> handler)
            {
            picker.ColorSelected += handler;
            }

        internal static void RemoveColorPickerCancel(ColorPickerBox picker, EventHandler handler)
            {
            picker.Cancel -= handler;
            }

        internal static void RemoveColorSelected(ColorPickerBox picker, EventHandler<EventArgs<Color>> handler)
            {
            picker.ColorSelected -= handler;
            }

        internal static FontPickerBox GetFontPicker(IEditorWindow editorWindow)
            {
            return editorWindow.FontPicker;
            }

        /// <summary>
        /// Unlike the colour picker, the font picker's view model is assigned from outside. The
        /// chosen font comes back as that view model in FontSelected.
        /// </summary>
        internal static void SetFontPickerViewModel(FontPickerBox picker, FontPickerBoxVM viewModel)
            {
            picker.ViewModel = viewModel;
            }

        internal static void SetModalFontPickerVisible(IEditorWindowVM viewModel, bool value)
            {
            viewModel.IsModalFontPickerVisible = value;
            }

        internal static void AddFontPickerCancel(FontPickerBox picker, EventHandler handler)
            {
            picker.Cancel += handler;
            }

        internal static void AddFontSelected(FontPickerBox picker, EventHandler<EventArgs<FontPickerBoxVM>> handler)
            {
            picker.FontSelected += handler;
            }

        internal static void RemoveFontPickerCancel(FontPickerBox picker, EventHandler handler)
            {
            picker.Cancel -= handler;
            }

        internal static void RemoveFontSelected(FontPickerBox picker, EventHandler<EventArgs<FontPickerBoxVM>> handler)
            {
            picker.FontSelected -= handler;
            }

        internal static void SetModalTweakPickerVisible(IEditorWindowVM viewModel, bool value)
            {
            viewModel.IsModalTweakPickerVisible = value;
            }

        internal static TweakPickerBox GetTweakPicker(IEditorWindow editorWindow)
            {
            return editorWindow.TweakPicker;
            }

        internal static TweakPickerBoxVM GetTweakPickerViewModel(TweakPickerBox picker)
            {
            return picker.ViewModel;
            }

        /// <summary>
        /// The tweak picker's view model is initialized with a pick context before it is shown.
        /// TweakSelected returns the chosen CommandInfo.
        /// </summary>
        internal static void InitializeTweakPicker(TweakPickerBoxVM viewModel, TweakPickerBoxVM.PickContexts context)
            {
            viewModel.Initialize(context);
            }

        internal static void AddTweakPickerCancel(TweakPickerBox picker, EventHandler handler)
            {
            picker.Cancel += handler;
            }

        internal static void AddTweakSelected(TweakPickerBox picker, EventHandler<EventArgs<CommandInfo>> handler)
            {
            picker.TweakSelected += handler;
            }

        internal static void RemoveTweakPickerCancel(TweakPickerBox picker, EventHandler handler)
            {
            picker.Cancel -= handler;
            }

        internal static void RemoveTweakSelected(TweakPickerBox picker, EventHandler<EventArgs<CommandInfo>> handler)
            {
            picker.TweakSelected -= handler;
            }

        internal static UserPreferencesBox GetUserPreferencesBox(IEditorWindow editorWindow)
            {
            return editorWindow.UserPreferences;
            }

        internal static UserPreferencesBoxVM GetUserPreferencesViewModel(UserPreferencesBox box)
            {
            return box.ViewModel;
            }

        /// <summary>
        /// Fills the preferences box from the current preferences and application info. After
        /// Validate, GetEditedUserPreferences returns the edited copy to store with
        /// SetUserPreferences and SaveUserPreferences.
        /// </summary>
        internal static void InitializeUserPreferences(UserPreferencesBoxVM viewModel, UserPreferenceInfo preferences, ApplicationInfo applicationInfo)
            {
            viewModel.Initialize(preferences, applicationInfo);
            }

        internal static void SetModalUserPreferencesVisible(IEditorWindowVM viewModel, bool value)
            {
            viewModel.IsModalUserPreferencesVisible = value;
            }

        internal static void AddUserPreferencesCancel(UserPreferencesBox box, EventHandler handler)
            {
            box.Cancel += handler;
            }

        internal static void AddUserPreferencesValidate(UserPreferencesBox box, EventHandler<EventArgs<UserPreferencesBoxVM>> handler)
            {
            box.Validate += handler;
            }

        internal static void RemoveUserPreferencesCancel(UserPreferencesBox box, EventHandler handler)
            {
            box.Cancel -= handler;
            }

        internal static void RemoveUserPreferencesValidate(UserPreferencesBox box, EventHandler<EventArgs<UserPreferencesBoxVM>> handler)
            {
            box.Validate -= handler;
            }

        internal static UserPreferenceInfo GetEditedUserPreferences(UserPreferencesBoxVM viewModel)
            {
            return viewModel.GetUserPreferences();
            }

        /// <summary>
        /// Reads the tooltip preference; SetTooltipEnabled then pushes it to the editor view model
        /// so the window follows the saved setting.
        /// </summary>
        internal static bool IsTooltipEnabled(UserPreferenceInfo preferences)
            {
            return preferences.IsTooltipEnabled;
            }

        internal static void SetTooltipEnabled(IEditorWindowVM viewModel, bool value)
            {
            viewModel.IsTooltipEnabled = value;
            }

        internal static bool IsCooltweakOnlyNews(UserPreferenceInfo preferences)
            {
            return preferences.IsCooltweakOnlyNews;
            }

        /// <summary>
        /// MemoryCacheManager.Current is shared. ClearNewsList empties its cached news so the next
        /// read fetches a fresh list.
        /// </summary>
        internal static MemoryCacheManager GetMemoryCacheManager()
            {
            return MemoryCacheManager.Current;
            }

        internal static void ClearNewsList(MemoryCacheManager manager)
            {
            manager.ClearNewsList();
            }

        /// <summary>
        /// Tells whether the box's culture is overridden from outside the box, which affects how a
        /// culture change in the preferences is treated.
        /// </summary>
        internal static bool IsCultureExternalOverride(UserPreferencesBoxVM viewModel)
            {
            return viewModel.IsCultureExternalOverride;
            }

        internal static IDictionary<SizeUnits, UnitResolutionInfo> GetResolutions(UserPreferenceInfo preferences)
            {
            return preferences.Resolutions;
            }

        /// <summary>
        /// Replaces the in-memory preferences object. SaveUserPreferences is the separate step that
        /// persists preferences through the configuration instance.
        /// </summary>
        internal static void SetUserPreferences(UserSettings userSettings, UserPreferenceInfo preferences)
            {
            userSettings.Preferences = preferences;
            }

        internal static void SaveUserPreferences(ConfigurationInstance configuration, UserPreferenceInfo preferences)
            {
            configuration.SaveUserPreferences(preferences);
            }

        internal static void SetModalNetworkCheckerVisible(IEditorWindowVM viewModel, bool value)
            {
            viewModel.IsModalNetworkCheckerVisible = value;
            }

        internal static NetworkCheckerBox GetNetworkChecker(IEditorWindow editorWindow)
            {
            return editorWindow.NetworkChecker;
            }

        /// <summary>
        /// The network checker raises only Close, so one handler added and removed around its
        /// display is enough.
        /// </summary>
        internal static void AddNetworkCheckerClose(NetworkCheckerBox checker, EventHandler handler)
            {
            checker.Close += handler;
            }

        internal static void RemoveNetworkCheckerClose(NetworkCheckerBox checker, EventHandler handler)
            {
            checker.Close -= handler;
            }

        internal static WebAccountWindow CreateWebAccountWindow()
            {
            return new WebAccountWindow();
            }

        /// <summary>
        /// Closing passes a CancelEventArgs, and a handler that sets Cancel keeps the window open.
        /// It needs a matching RemoveWindowClosing to release the handler.
        /// </summary>
        internal static void AddWindowClosing(Window window, CancelEventHandler handler)
            {
            window.Closing += handler;
            }

        internal static WebAccountWindowVM GetWebAccountViewModel(WebAccountWindow window)
            {
            return window.ViewModel;
            }

        /// <summary>
        /// Sends the web-account window's view model to its startup page, typically before the
        /// window is shown.
        /// </summary>
        internal static void GoToStartupPage(WebAccountWindowVM viewModel)
            {
            viewModel.GoToStartupPage();
            }

        internal static void RemoveWindowClosing(Window window, CancelEventHandler handler)
            {
            window.Closing -= handler;
            }

        internal static string FormatOne(string format, object value)
            {
            return string.Format(format, value);
            }

        /// <summary>
        /// Shutdown raises the Exit event, so removing an Exit handler first keeps it from running
        /// on that shutdown.
        /// </summary>
        internal static void RemoveExitHandler(Application application, ExitEventHandler handler)
            {
            application.Exit -= handler;
            }

        /// <summary>
        /// Application.Shutdown must be called on the application's thread. It ends the dispatcher
        /// loop, and Run then returns this exit code.
        /// </summary>
        internal static void ShutdownApplication(Application application, int exitCode)
            {
            application.Shutdown(exitCode);
            }

        /// <summary>
        /// With recursive false, Directory.Delete throws IOException for a folder that still holds
        /// files or subfolders; with true it removes the whole tree.
        /// </summary>
        internal static void DeleteDirectory(string path, bool recursive)
            {
            Directory.Delete(path, recursive);
            }

        internal static void ClearAppExecutionTemporaryPath(ConfigurationInstance configuration)
            {
            configuration.ClearAppExecutionTemporaryPath();
            }

        /// <summary>
        /// UpdateManager.Current is shared. Subscribe UpdateFinished before StartUpdateProcess so
        /// the result is not missed.
        /// </summary>
        internal static UpdateManager GetUpdateManager()
            {
            return UpdateManager.Current;
            }

        internal static bool HasPendingUpdate(UpdateManager manager)
            {
            return manager.HasPendingUpdate;
            }

        internal static void AddUpdateFinished(UpdateManager manager, EventHandler<EventArgs<UpdateManager.UpdateProcessResults>> handler)
            {
            manager.UpdateFinished += handler;
            }

        internal static void StartUpdateProcess(UpdateManager manager, bool value)
            {
            manager.StartUpdateProcess(value);
            }

        /// <summary>
        /// Stores the exit status in the statistics record as a plain int.
        /// </summary>
        internal static void SetExitStatus(V3.StatsApplicationCommonRequestDataV3 stats, int status)
            {
            stats.ExitStatus = status;
            }

        /// <summary>
        /// Tells whether the editor has unsaved work, so it can be checked before shutdown and
        /// SaveEditorChanges called.
        /// </summary>
        internal static bool HasUnsavedChanges(IEditorWindowVM viewModel)
            {
            return viewModel.HasUnsavedChanges;
            }

        /// <summary>
        /// The wait overlay shows this text, and the abort action set through
        /// SetModalWaitMessageAbortAction runs if the user aborts. ShowHostWaitMessage and
        /// HideHostWaitMessage do the same through the host interface.
        /// </summary>
        internal static void SetModalWaitMessageText(IEditorWindowVM viewModel, string text)
            {
            viewModel.ModalWaitMessageText = text;
            }

        internal static void SetModalWaitMessageVisible(IEditorWindowVM viewModel, bool value)
            {
            viewModel.IsModalWaitMessageVisible = value;
            }

        internal static void SetModalWaitMessageAbortAction(IEditorWindowVM viewModel, Action abortAction)
            {
            viewModel.ModalWaitMessageAbortAction = abortAction;
            }

        /// <summary>
        /// Fetches survey data synchronously. Its URL, finish URL, width and height configure a
        /// WebBrowserWindow's view model before StartNavigation.
        /// </summary>
        internal static SurveyFormResponseData GetSurveyForm(CooltweakProxy proxy)
            {
            return proxy.GetSurveyForm();
            }

        internal static WebBrowserWindow CreateWebBrowserWindow()
            {
            return new WebBrowserWindow();
            }

        internal static void SetTopmost(Window window, bool value)
            {
            window.Topmost = value;
            }

        internal static void SetWindowStartupLocation(Window window, WindowStartupLocation location)
            {
            window.WindowStartupLocation = location;
            }

        internal static Window GetPhysicalWindow(IEditorWindow editorWindow)
            {
            return editorWindow.PhysicalWindow;
            }

        /// <summary>
        /// The owner must already have been shown. An owned window stays above its owner and is
        /// minimized and closed with it.
        /// </summary>
        internal static void SetWindowOwner(Window window, Window owner)
            {
            window.Owner = owner;
            }

        internal static WebBrowserWindowVM GetWebBrowserViewModel(WebBrowserWindow window)
            {
            return window.ViewModel;
            }

        internal static void SetWebBrowserTitle(WebBrowserWindowVM viewModel, string title)
            {
            viewModel.Title = title;
            }

        internal static string GetSurveyUrl(SurveyFormResponseData survey)
            {
            return survey.Url;
            }

        internal static void SetWebBrowserStartUrl(WebBrowserWindowVM viewModel, string url)
            {
            viewModel.StartUrl = url;
            }

        internal static string GetSurveyFinishUrl(SurveyFormResponseData survey)
            {
            return survey.FinishUrl;
            }

        internal static void SetWebBrowserEndUrl(WebBrowserWindowVM viewModel, string url)
            {
            viewModel.EndUrl = url;
            }

        internal static int GetSurveyFormWidth(SurveyFormResponseData survey)
            {
            return survey.FormWidth;
            }

        internal static void SetWebBrowserWidth(WebBrowserWindowVM viewModel, int width)
            {
            viewModel.Width = width;
            }

        internal static int GetSurveyFormHeight(SurveyFormResponseData survey)
            {
            return survey.FormHeight;
            }

        internal static void SetWebBrowserHeight(WebBrowserWindowVM viewModel, int height)
            {
            viewModel.Height = height;
            }

        /// <summary>
        /// Closed fires after the window has closed and cannot be cancelled, unlike Closing.
        /// </summary>
        internal static void AddWindowClosed(Window window, EventHandler handler)
            {
            window.Closed += handler;
            }

        internal static void StartNavigation(WebBrowserWindow window)
            {
            window.StartNavigation();
            }

        internal static FeedbackWindow CreateFeedbackWindow()
            {
            return new FeedbackWindow();
            }

        internal static FeedbackWindowVM GetFeedbackViewModel(FeedbackWindow window)
            {
            return window.ViewModel;
            }

        /// <summary>
        /// The feedback view model records which UI window the feedback is about and which feedback
        /// type starts selected.
        /// </summary>
        internal static void SetFeedbackUIWindow(FeedbackWindowVM viewModel, FeedbackReportRequestData.UIWindows uiWindow)
            {
            viewModel.UIWindow = uiWindow;
            }

        internal static void SetSelectedFeedbackType(FeedbackWindowVM viewModel, FeedbackReportRequestData.FeedbackTypes feedbackType)
            {
            viewModel.SelectedFeedbackType = feedbackType;
            }

        internal static AboutWindow CreateAboutWindow()
            {
            return new AboutWindow();
            }

        /// <summary>
        /// Application.Windows holds only the windows created on the application's thread.
        /// GetWindowsEnumerator and GetCurrentItem walk it item by item.
        /// </summary>
        internal static WindowCollection GetApplicationWindows(Application application)
            {
            return application.Windows;
            }

        internal static IEnumerator GetWindowsEnumerator(WindowCollection windows)
            {
            return windows.GetEnumerator();
            }

        internal static object GetCurrentItem(IEnumerator enumerator)
            {
            return enumerator.Current;
            }

        /// <summary>
        /// TwoLetterISOLanguageName gives "en" for en-US and en-GB alike, and "iv" for the
        /// invariant culture.
        /// </summary>
        internal static string GetTwoLetterLanguageName(CultureInfo culture)
            {
            return culture.TwoLetterISOLanguageName;
            }

        internal static string GetInstallDirectory(ApplicationInfo applicationInfo)
            {
            return applicationInfo.InstallDirectory;
            }

        /// <summary>
        /// The help folder name can be joined to the install directory with CombinePath, and
        /// FileExists checks the resulting file.
        /// </summary>
        internal static string GetHelpDirectoryName()
            {
            return InstallSettings.ApplicationDefaultHelpDirectoryName;
            }

        internal static bool FileExists(string path)
            {
            return File.Exists(path);
            }

        internal static string FormatThree(string format, object first, object second, object third)
            {
            return string.Format(format, first, second, third);
            }

        /// <summary>
        /// The FileStream holds the file open until disposed. A StreamReader built on it closes the
        /// stream when the reader is disposed.
        /// </summary>
        internal static FileStream OpenFileStream(string path, FileMode mode, FileAccess access)
            {
            return new FileStream(path, mode, access);
            }

        /// <summary>
        /// With detectEncoding true, StreamReader reads a byte-order mark to choose UTF-8 or UTF-16
        /// and falls back to UTF-8 when none is present.
        /// </summary>
        internal static StreamReader CreateStreamReader(Stream stream, bool detectEncoding)
            {
            return new StreamReader(stream, detectEncoding);
            }

        internal static string ReadAllText(TextReader reader)
            {
            return reader.ReadToEnd();
            }

        /// <summary>
        /// string.IsNullOrEmpty is true for null and for "", but false for whitespace such as " ".
        /// </summary>
        internal static bool IsEmptyString(string value)
            {
            return string.IsNullOrEmpty(value);
            }

        internal static string ConcatStringArray(string[] values)
            {
            return string.Concat(values);
            }

        /// <summary>
        /// The Regex is built with the given options. Matches evaluates lazily, so GetMatchCount
        /// forces the whole input to be scanned.
        /// </summary>
        internal static Regex CreateRegex(string pattern, RegexOptions options)
            {
            return new Regex(pattern, options);
            }

        internal static MatchCollection GetMatches(Regex regex, string input)
            {
            return regex.Matches(input);
            }

        internal static int GetMatchCount(MatchCollection matches)
            {
            return matches.Count;
            }

        internal static Match GetMatchAt(MatchCollection matches, int index)
            {
            return matches[index];
            }

        internal static GroupCollection GetMatchGroups(Match match)
            {
            return match.Groups;
            }

        /// <summary>
        /// Indexing groups by a name the pattern does not define returns a group with Success false
        /// and Value "", not an exception.
        /// </summary>
        internal static Group GetNamedGroup(GroupCollection groups, string name)
            {
            return groups[name];
            }

        internal static string GetCaptureValue(Capture capture)
            {
            return capture.Value;
            }

        /// <summary>
        /// string.Replace swaps every ordinal occurrence. It throws ArgumentException when oldValue
        /// is empty, and a null newValue removes the matches.
        /// </summary>
        internal static string ReplaceText(string text, string oldValue, string newValue)
            {
            return text.Replace(oldValue, newValue);
            }

        /// <summary>
        /// Asks the host to show a help panel next to an element, with the given content and pixel
        /// size.
        /// </summary>
        internal static void ShowHelpPanel(IHelpPanelHost host, UIElement element, string content, int width, int height)
            {
            host.ShowHelpPanel(element, content, width, height);
            }

        /// <summary>
        /// Returns the AppDomain's loaded assemblies that pass the predicate. The list feeds
        /// CreateUpdateCheckRequest.
        /// </summary>
        internal static IList<Assembly> GetLoadedAssemblies(Predicate<Assembly> filter)
            {
            return ApplicationManager.GetAppDomainLoadedAssemblies(filter);
            }

        internal static V3.UpdateCheckRequestDataV3 CreateUpdateCheckRequest(IEnumerable<Assembly> assemblies)
            {
            return new V3.UpdateCheckRequestDataV3(assemblies);
            }

        /// <summary>
        /// Returns without waiting. The outcome arrives through the success or error callback, and
        /// on success IsUpdateAvailable and RegisterUpdate decide whether an update process is
        /// registered.
        /// </summary>
        internal static void CheckUpdatesAsync(CooltweakProxy proxy, V3.UpdateCheckRequestDataV3 request, Func<UpdateCheckResponseDataV3, bool> onSuccess, Func<Exception, bool> onError)
            {
            proxy.CheckUpdatesAsync(request, onSuccess, onError);
            }

        internal static bool IsUpdateAvailable(UpdateCheckResponseDataV3 response)
            {
            return response.IsUpdateAvailable;
            }

        internal static UpdateProcessInfo RegisterUpdate(UpdateManager manager, UpdateCheckResponseDataV3 response)
            {
            return manager.RegisterUpdate(response);
            }

        /// <summary>
        /// After RegisterUpdate, IsEnabled says whether the update should proceed and IsUIRequired
        /// whether it needs user interaction.
        /// </summary>
        internal static bool IsUpdateEnabled(UpdateProcessInfo processInfo)
            {
            return processInfo.IsEnabled;
            }

        internal static bool IsUpdateUIRequired(UpdateProcessInfo processInfo)
            {
            return processInfo.IsUIRequired;
            }

        internal static void SaveEditorChanges(IEditorWindow editorWindow)
            {
            editorWindow.SaveChanges();
            }

        /// <summary>
        /// An operation's validity and supported formats can be checked alongside the command-level
        /// checks done by GetEngineActionState.
        /// </summary>
        internal static bool IsOperationValid(OperationInfo operation)
            {
            return operation.IsValid;
            }

        internal static IList<FileFormats> GetOperationSupportedFormats(OperationInfo operation, IList<FileFormats> formats)
            {
            return operation.GetSupportedFormats(formats);
            }

        /// <summary>
        /// Builds an open-file dialog limited to the given formats. ShowCommonDialog returns true
        /// only when the user confirms, and FileName is empty otherwise.
        /// </summary>
        internal static OpenFileDialog GetOpenFileDialog(string title, string initialDirectory, IList<FileFormats> formats)
            {
            return DialogManager.GetOpenFileDialog(title, initialDirectory, formats);
            }

        internal static bool? ShowCommonDialog(CommonDialog dialog)
            {
            return dialog.ShowDialog();
            }

        internal static string GetDialogFileName(FileDialog dialog)
            {
            return dialog.FileName;
            }

        /// <summary>
        /// Directory.CreateDirectory creates every missing parent and does nothing when the folder
        /// already exists.
        /// </summary>
        internal static DirectoryInfo CreateDirectory(string path)
            {
            return Directory.CreateDirectory(path);
            }

        internal static string[] GetFormatExtensions(FileFormat format)
            {
            return format.Extensions;
            }

        /// <summary>
        /// Path.Combine returns the second path alone when it is rooted: Combine(@"C:\out",
        /// "a.jpg") gives @"C:\out\a.jpg", while Combine(@"C:\out", @"D:\x") gives @"D:\x".
        /// </summary>
        internal static string CombinePath(string first, string second)
            {
            return Path.Combine(first, second);
            }

        /// <summary>
        /// An OutputInfo gets a move rule (target, new-window flag, folder) and a rename rule
        /// (target, pattern), plus an output mode. It is then attached as either the single-file or
        /// the multiple-file output options of a command.
        /// </summary>
        internal static OutputInfo CreateOutputInfo()
            {
            return new OutputInfo();
            }

        internal static MoveOutputRule CreateMoveOutputRule()
            {
            return new MoveOutputRule();
            }

        internal static void SetMoveTarget(MoveOutputRule rule, MoveOutputRule.MoveTargets target)
            {
            rule.Target = target;
            }

        internal static void SetNewWindowOpened(MoveOutputRule rule, bool value)
            {
            rule.IsNewWindowOpened = value;
            }

        internal static void SetMoveDirectoryPath(MoveOutputRule rule, string path)
            {
            rule.DirectoryPath = path;
            }

        internal static void SetNewFileMoveRule(OutputInfo output, MoveOutputRule rule)
            {
            output.NewFileMoveRule = rule;
            }

        internal static RenameOutputRule CreateRenameOutputRule()
            {
            return new RenameOutputRule();
            }

        internal static void SetRenameTarget(RenameOutputRule rule, RenameOutputRule.RenameTargets target)
            {
            rule.Target = target;
            }

        internal static void SetRenamePattern(RenameOutputRule rule, string pattern)
            {
            rule.Pattern = pattern;
            }

        internal static void SetNewFileRenameRule(OutputInfo output, RenameOutputRule rule)
            {
            output.NewFileRenameRule = rule;
            }

        internal static void SetOutputMode(OutputInfo output, OutputInfo.OutputModes mode)
            {
            output.OutputMode = mode;
            }

        internal static void SetIsInternal(EngineActionSettings settings, bool value)
            {
            settings.IsInternal = value;
            }

        internal static void SetMultipleFileOutputOptions(CommandInfo command, OutputInfo output)
            {
            command.MultipleFileOutputOptions = output;
            }

        internal static void SetSingleFileOutputOptions(CommandInfo command, OutputInfo output)
            {
            command.SingleFileOutputOptions = output;
            }

        /// <summary>
        /// For a script operation, enabling the log file and setting LogFilePath go together, and
        /// GetLogFilePath reads the path back after the run.
        /// </summary>
        internal static void SetLogFileEnabled(ScriptCommandOperationInfo operation, bool value)
            {
            operation.IsLogFileEnabled = value;
            }

        internal static Guid GetOperationInternalId(OperationInfo operation)
            {
            return operation.InternalId;
            }

        internal static void SetLogFilePath(ScriptCommandOperationInfo operation, string path)
            {
            operation.LogFilePath = path;
            }

        internal static string GetLogFilePath(ScriptCommandOperationInfo operation)
            {
            return operation.LogFilePath;
            }

        internal static CommandInfo GetEngineCommand(EngineActionSettings settings)
            {
            return settings.Command;
            }

        /// <summary>
        /// EngineSettingData collects the action file, output file, settings and timeout for
        /// StartAbortableEngineProcess.
        /// </summary>
        internal static EngineManager.EngineSettingData CreateEngineSettingData()
            {
            return new EngineManager.EngineSettingData();
            }

        internal static void SetActionFilePath(EngineManager.EngineSettingData data, string path)
            {
            data.ActionFilePath = path;
            }

        internal static void SetOutputFilePath(EngineManager.EngineSettingData data, string path)
            {
            data.OutputFilePath = path;
            }

        internal static void SetEngineSettings(EngineManager.EngineSettingData data, EngineActionSettings settings)
            {
            data.Settings = settings;
            }

        internal static void SetEngineTimeOut(EngineManager.EngineSettingData data, int timeOut)
            {
            data.TimeOut = timeOut;
            }

        /// <summary>
        /// Timeout-aware operations expose an enable flag and a timeout value. The timeout is
        /// applied through SetEngineTimeOut.
        /// </summary>
        internal static bool IsTimeoutEnabled(ITimeoutHandlingOperationInfo operation)
            {
            return operation.IsTimeoutEnabled;
            }

        internal static int GetProcessTimeout(ITimeoutHandlingOperationInfo operation)
            {
            return operation.ProcessTimeout;
            }

        /// <summary>
        /// The returned Guid identifies the engine run. AbortEngineProcessById takes it to stop
        /// that run, and onFinished receives the same data object when the run ends.
        /// </summary>
        internal static Guid StartAbortableEngineProcess(EngineManager.EngineSettingData data, Action<EngineManager.EngineSettingData> onFinished)
            {
            return EngineManager.StartAbortableEngineProcess(data, onFinished);
            }

        internal static void ShowHostWaitMessage(IHostApplication host, string message, Action abortAction)
            {
            host.ShowModalWaitMessage(message, abortAction);
            }

        internal static void AbortEngineProcessById(Guid processId)
            {
            EngineManager.AbortEngineProcessById(processId);
            }

        internal static void HideHostWaitMessage(IHostApplication host)
            {
            host.HideModalWaitMessage();
            }

        internal static string GetOutputFilePath(EngineManager.EngineSettingData data)
            {
            return data.OutputFilePath;
            }

        /// <summary>
        /// Process.Start with a single path uses the shell on .NET Framework, so a document path
        /// opens in its associated program.
        /// </summary>
        internal static Process StartProcessByPath(string path)
            {
            return Process.Start(path);
            }

        /// <summary>
        /// Imports a licence from an XML document and returns ApplicationManager's success flag.
        /// </summary>
        internal static bool ImportLicence(XDocument document)
            {
            return ApplicationManager.ImportLicence(document);
            }

        /// <summary>
        /// Monitor.Enter sets lockTaken to true only once the lock is held, even if an exception
        /// follows, so ExitMonitor should run only when it is true. lockTaken must be false on
        /// entry.
        /// </summary>
        internal static void EnterMonitor(object lockObject, ref bool lockTaken)
            {
            Monitor.Enter(lockObject, ref lockTaken);
            }

        /// <summary>
        /// Monitor.Exit throws SynchronizationLockException when the calling thread does not hold
        /// the lock.
        /// </summary>
        internal static void ExitMonitor(object lockObject)
            {
            Monitor.Exit(lockObject);
            }

        /// <summary>
        /// A ManualResetEvent stays signalled after SignalEvent until reset, so every thread
        /// waiting on it is released, not just one.
        /// </summary>
        internal static ManualResetEvent CreateResetEvent(bool initialState)
            {
            return new ManualResetEvent(initialState);
            }

        /// <summary>
        /// A splash thread is set up in this order: create it, SetApartmentState to STA, which WPF
        /// windows need, set IsBackground and the name, then StartThread. SetApartmentState throws
        /// once the thread has started.
        /// </summary>
        internal static Thread CreateThread(ThreadStart start)
            {
            return new Thread(start);
            }

        internal static void SetApartmentState(Thread thread, ApartmentState state)
            {
            thread.SetApartmentState(state);
            }

        /// <summary>
        /// A background thread does not keep the process alive, so the process can end while it is
        /// still running.
        /// </summary>
        internal static void SetIsBackground(Thread thread, bool value)
            {
            thread.IsBackground = value;
            }

        internal static void SetThreadName(Thread thread, string name)
            {
            thread.Name = name;
            }

        internal static void StartThread(Thread thread)
            {
            thread.Start();
            }

        internal static void NotifySplashScreenShow()
            {
            ApplicationStatistics.NotifySplashScreenShow();
            }

        internal static SplashWindow CreateSplashWindow()
            {
            return new SplashWindow();
            }

        internal static bool SignalEvent(EventWaitHandle waitHandle)
            {
            return waitHandle.Set();
            }

        /// <summary>
        /// Dispatcher.Run pumps messages for the current thread's dispatcher and returns only when
        /// that dispatcher shuts down, which is what keeps a window on a separate thread
        /// responsive.
        /// </summary>
        internal static void RunDispatcher()
            {
            System.Windows.Threading.Dispatcher.Run();
            }

        internal static void SleepThread(int milliseconds)
            {
            Thread.Sleep(milliseconds);
            }

        /// <summary>
        /// Thread.Abort raises ThreadAbortException inside the target thread, which unwinds it
        /// through its finally blocks.
        /// </summary>
        internal static void AbortThread(Thread thread)
            {
            thread.Abort();
            }

        /// <summary>
        /// Releases the wait handle's OS resources. Waiting on it afterwards throws
        /// ObjectDisposedException.
        /// </summary>
        internal static void DisposeWaitHandle(WaitHandle waitHandle)
            {
            waitHandle.Dispose();
            }

        internal static void NotifySplashScreenHide()
            {
            ApplicationStatistics.NotifySplashScreenHide();
            }

        /// <summary>
        /// Passes three flags and a version to the editor window's quick-start tour.
        /// </summary>
        internal static void ShowQuickStartTour(IEditorWindow editorWindow, bool first, bool second, bool third, ShortVersionInfo version)
            {
            editorWindow.ShowQuickStartTour(first, second, third, version);
            }

        /// <summary>
        /// A notification window gets its auto-hide delay and flag, one content view model (update
        /// available, update status, no file to process or news), and a Closed handler, and then
        /// ShowNotification displays it.
        /// </summary>
        internal static NotificationWindow CreateNotificationWindow()
            {
            return new NotificationWindow();
            }

        internal static NotificationWindowVM GetNotificationViewModel(NotificationWindow window)
            {
            return window.ViewModel;
            }

        internal static void SetAutoHideDelay(NotificationWindowVM viewModel, int delay)
            {
            viewModel.AutoHideDelay = delay;
            }

        internal static void SetAutoHideEnabled(NotificationWindowVM viewModel, bool value)
            {
            viewModel.IsAutoHideEnabled = value;
            }

        internal static NotificationWindowVM.AppUpdateAvailableContentVM CreateUpdateAvailableContent(ShortVersionInfo version)
            {
            return new NotificationWindowVM.AppUpdateAvailableContentVM(version);
            }

        /// <summary>
        /// InstallClick and ReadNewsClick have matching removers. Each handler should be removed
        /// when its notification closes, so the content does not keep it alive.
        /// </summary>
        internal static void AddInstallClick(NotificationWindowVM.AppUpdateAvailableContentVM content, EventHandler handler)
            {
            content.InstallClick += handler;
            }

        /// <summary>
        /// string.Split keeps empty entries, so "a,,b" split on ',' gives three elements, with an
        /// empty middle one.
        /// </summary>
        internal static string[] SplitText(string text, char[] separators)
            {
            return text.Split(separators);
            }

        internal static NotificationWindowVM.AppUpdateStatusContentVM CreateUpdateStatusContent(ShortVersionInfo version, bool value)
            {
            return new NotificationWindowVM.AppUpdateStatusContentVM(version, value);
            }

        internal static NotificationWindowVM.ErrorNoFileToProcessContentVM CreateNoFileToProcessContent(int count)
            {
            return new NotificationWindowVM.ErrorNoFileToProcessContentVM(count);
            }

        /// <summary>
        /// Fetches the news list synchronously. Items can be filtered by importance and by
        /// IsUserUnreadNews, and their ids passed to UpdateUserReadNews.
        /// </summary>
        internal static GetNewsListResponseData GetNewsList(CooltweakProxy proxy)
            {
            return proxy.GetNewsList();
            }

        internal static IList<GetNewsListResponseData.NewsData> GetNewsItems(GetNewsListResponseData response)
            {
            return response.NewsList;
            }

        internal static void UpdateUserReadNews(IList<long> newsIds)
            {
            ConfigurationManager.UpdateUserReadNews(newsIds);
            }

        internal static bool IsNewsNotificationEnabled(UserPreferenceInfo preferences)
            {
            return preferences.IsNewsNotificationEnabled;
            }

        internal static NewsImportances GetNewsImportance(GetNewsListResponseData.NewsData news)
            {
            return news.GetImportance();
            }

        internal static NotificationWindowVM.NewsAvailableContentVM CreateNewsAvailableContent(GetNewsListResponseData.NewsData news, int unreadCount)
            {
            return new NotificationWindowVM.NewsAvailableContentVM(news, unreadCount);
            }

        internal static void AddReadNewsClick(NotificationWindowVM.NewsAvailableContentVM content, EventHandler<EventArgs<GetNewsListResponseData.NewsData>> handler)
            {
            content.ReadNewsClick += handler;
            }

        internal static void SetNotificationContent(NotificationWindowVM viewModel, NotificationWindowVM.NotificationWindowContentBaseVM content)
            {
            viewModel.Content = content;
            }

        internal static void AddNotificationClosed(NotificationWindowVM viewModel, EventHandler handler)
            {
            viewModel.Closed += handler;
            }

        internal static void ShowNotification(NotificationWindow window, bool value)
            {
            window.ShowNotification(value);
            }

        internal static void RemoveInstallClick(NotificationWindowVM.AppUpdateAvailableContentVM content, EventHandler handler)
            {
            content.InstallClick -= handler;
            }

        internal static void SetUpdateCheckEnabled(UserPreferenceInfo preferences, bool value)
            {
            preferences.IsUpdateCheckEnabled = value;
            }

        internal static void RemoveReadNewsClick(NotificationWindowVM.NewsAvailableContentVM content, EventHandler<EventArgs<GetNewsListResponseData.NewsData>> handler)
            {
            content.ReadNewsClick -= handler;
            }

        internal static string GetNewsLink(GetNewsListResponseData.NewsData news)
            {
            return news.Link;
            }

        internal static int GetUnreadNewsCount(NotificationWindowVM.NewsAvailableContentVM content)
            {
            return content.UnreadNewsCount;
            }

        /// <summary>
        /// The news-read address comes from settings as a SecureString. Reading it with
        /// GetSecureValue gives the string CreateUrlBuilder accepts, with the news id added from
        /// GetNewsId.
        /// </summary>
        internal static SecureString GetNewsReadUrl()
            {
            return ApplicationSettings.NewsReadUrl;
            }

        internal static UrlBuilder CreateUrlBuilder(string url)
            {
            return new UrlBuilder(url);
            }

        internal static long GetNewsId(GetNewsListResponseData.NewsData news)
            {
            return news.Id;
            }

        internal static LocalizationManager GetLocalizationManager()
            {
            return LocalizationManager.Current;
            }

        /// <summary>
        /// Loads the dictionaries for a culture. UpdateEditorViewModelCulture,
        /// UpdateLocalizedViewModel and UpdateEditorCulture then refresh the view models and the
        /// window for it.
        /// </summary>
        internal static void LoadLocalizedDictionaries(LocalizationManager manager, CultureInfo culture, bool value)
            {
            manager.LoadLocalizedDictionaries(culture, value);
            }

        internal static void UpdateEditorViewModelCulture(IEditorWindowVM viewModel, CultureInfo culture)
            {
            viewModel.Update(culture);
            }

        internal static void UpdateLocalizedViewModel(BaseLocalizedVM viewModel, CultureInfo culture)
            {
            viewModel.Update(culture);
            }

        internal static void UpdateEditorCulture(IEditorWindow editorWindow, CultureInfo culture)
            {
            editorWindow.UpdateCulture(culture);
            }

        /// <summary>
        /// The file loader's view model takes the acceptable formats. After it closes,
        /// BrowseRecursive over ItemRoot visits every entry, and FileEntryHelper reads each one's
        /// selection, file flag and path.
        /// </summary>
        internal static FileLoaderWindow CreateFileLoaderWindow()
            {
            return new FileLoaderWindow();
            }

        internal static FileLoaderWindowVM GetFileLoaderViewModel(FileLoaderWindow window)
            {
            return window.ViewModel;
            }

        internal static void SetAcceptableFormats(FileLoaderWindowVM viewModel, IList<FileFormats> formats)
            {
            viewModel.AcceptableFormats = formats;
            }

        internal static ObservableCollection<string> GetSourceItems(FileLoaderWindowVM viewModel)
            {
            return viewModel.SourceItems;
            }

        internal static FileSystemEntryVM GetItemRoot(FileLoaderWindowVM viewModel)
            {
            return viewModel.ItemRoot;
            }

        internal static void BrowseRecursive(FileSystemEntryVM entry, Action<FileSystemEntryVM> action)
            {
            entry.BrowseRecursive(action);
            }

        /// <summary>
        /// Startup and Exit handlers added here run when Run starts and when the application shuts
        /// down.
        /// </summary>
        internal static void AddStartupHandler(Application application, StartupEventHandler handler)
            {
            application.Startup += handler;
            }

        internal static void AddExitHandler(Application application, ExitEventHandler handler)
            {
            application.Exit += handler;
            }

        /// <summary>
        /// UriKind.Relative suits pack-relative XAML resources. LoadComponentFromUri loads that
        /// XAML into an existing component, as InitializeComponent does.
        /// </summary>
        internal static Uri CreateUri(string uri, UriKind kind)
            {
            return new Uri(uri, kind);
            }

        internal static void LoadComponentFromUri(object component, Uri resourceLocator)
            {
            Application.LoadComponent(component, resourceLocator);
            }

        /// <summary>
        /// A fresh plain object makes a private lock target for EnterMonitor and ExitMonitor.
        /// </summary>
        internal static object CreateLockObject()
            {
            return new object();
            }

        /// <summary>
        /// CultureChanged is an instance event on ApplicationBase, so a handler must be removed
        /// with RemoveCultureChanged on the same instance.
        /// </summary>
        internal static void AddCultureChanged(ApplicationBase application, EventHandler<EventArgs<CultureInfo>> handler)
            {
            application.CultureChanged += handler;
            }

        internal static void RemoveCultureChanged(ApplicationBase application, EventHandler<EventArgs<CultureInfo>> handler)
            {
            application.CultureChanged -= handler;
            }

        internal static IDictionary<string, LocalizedPackageInfo> GetLocalizedPackages(ApplicationBase application)
            {
            return application.LocalizedPackages;
            }

        internal static MenuEditorWindow CreateMenuEditorWindow()
            {
            return new MenuEditorWindow();
            }

        internal static void AddLoadedHandler(FrameworkElement element, RoutedEventHandler handler)
            {
            element.Loaded += handler;
            }

        internal static void DisposeTask(Task task)
            {
            task.Dispose();
            }

        /// <summary>
        /// Reloads the list of localized packages, which GetLocalizedPackages then exposes from the
        /// application, keyed by string.
        /// </summary>
        internal static void LoadLocalizedPackagesList(LocalizationManager manager)
            {
            manager.LoadLocalizedPackagesList();
            }

        /// <summary>
        /// An update result says whether the update was done and whether it failed, plus a message
        /// for the user.
        /// </summary>
        internal static bool IsUpdateDone(UpdateManager.UpdateProcessResults results)
            {
            return results.IsUpdateDone;
            }

        internal static bool IsUpdateError(UpdateManager.UpdateProcessResults results)
            {
            return results.IsError;
            }

        internal static string GetUpdateResultMessage(UpdateManager.UpdateProcessResults results)
            {
            return results.Message;
            }

        /// <summary>
        /// Reads command ids either from a CommandInfo or from action settings, so the two can be
        /// compared.
        /// </summary>
        private sealed class CommandIdHelper
            {
            internal static Guid GetCommandId(CommandInfo command)
                {
                return command.Id;
                }

            internal static Guid GetActionCommandId(ActionSettings actionSettings)
                {
                return actionSettings.CommandId;
                }
            }

        /// <summary>
        /// Gives access to the live editor's view model, its common editor view and file previews,
        /// and sets its command. It repeats the configuration and preference reads so the
        /// update-check flag can be read from this group.
        /// </summary>
        private sealed class LiveEditorHelper
            {
            internal static MainWindowVM GetViewModel(LiveEditorWindow window)
                {
                return window.ViewModel;
                }

            internal static FileEditorCommonVM GetEditorCommonView(MainWindowVM viewModel)
                {
                return viewModel.EditorCommonView;
                }

            internal static ObservableCollection<FilePreviewVM> GetFiles(FileEditorCommonVM viewModel)
                {
                return viewModel.Files;
                }

            internal static FileInfo GetFileInfo(FileMetaInfo file)
                {
                return file.File;
                }

            internal static string GetFullName(FileSystemInfo info)
                {
                return info.FullName;
                }

            internal static FilePreviewVM CreateFilePreview(string path)
                {
                return new FilePreviewVM(path);
                }

            /// <summary>
            /// SetCommand hands the command to the live editor's view model; FilePreviewVM entries
            /// built from file paths fill its Files collection.
            /// </summary>
            internal static void SetCommand(MainWindowVM viewModel, CommandInfo command)
                {
                viewModel.SetCommand(command);
                }

            internal static ConfigurationInstance GetCurrentConfiguration()
                {
                return ConfigurationManager.Current;
                }

            internal static UserSettings GetUserSettings(ConfigurationInstance configuration)
                {
                return configuration.User;
                }

            internal static UserPreferenceInfo GetPreferences(UserSettings userSettings)
                {
                return userSettings.Preferences;
                }

            internal static bool IsUpdateCheckEnabled(UserPreferenceInfo preferences)
                {
                return preferences.IsUpdateCheckEnabled;
                }
            }

        /// <summary>
        /// Reads file paths, operation parameter modes, assembly binding timings, DPI resolutions
        /// and news fields for the preferences and statistics data. It also holds a sleep
        /// forwarder.
        /// </summary>
        [Serializable]
        private sealed class PreferenceStatsHelper
            {
            internal static FileInfo GetFileInfo(FileMetaInfo file)
                {
                return file.File;
                }

            internal static string GetFullName(FileSystemInfo info)
                {
                return info.FullName;
                }

            internal static OperationParametersDefinitionModes GetParameterMode(OperationInfo operation)
                {
                return operation.ParameterMode;
                }

            internal static void SleepThread(int milliseconds)
                {
                Thread.Sleep(milliseconds);
                }

            /// <summary>
            /// Each binding carries its own duration and request count. Summed over
            /// GetAllAssemblyBindings, they give the resolver totals stored on the statistics
            /// record.
            /// </summary>
            internal static long GetResolveDuration(AssemblyBindingInfo binding)
                {
                return binding.ResolveDuration;
                }

            internal static int GetResolveRequestCount(AssemblyBindingInfo binding)
                {
                return binding.ResolveRequestCount;
                }

            internal static V3.StatsPreferencesBoxRequestDataV3 GetPreferencesBox(V3.IStatsPreferencesBoxRequestDataV3 stats)
                {
                return stats.PreferencesBox;
                }

            internal static void SetCultureChanged(V3.StatsPreferencesBoxRequestDataV3 stats, bool value)
                {
                stats.IsCultureChanged = value;
                }

            internal static ConfigurationInstance GetCurrentConfiguration()
                {
                return ConfigurationManager.Current;
                }

            internal static UserSettings GetUserSettings(ConfigurationInstance configuration)
                {
                return configuration.User;
                }

            internal static UserPreferenceInfo GetPreferences(UserSettings userSettings)
                {
                return userSettings.Preferences;
                }

            internal static IDictionary<SizeUnits, UnitResolutionInfo> GetResolutions(UserPreferenceInfo preferences)
                {
                return preferences.Resolutions;
                }

            /// <summary>
            /// Reads the DPI of one resolution entry from the preferences' Resolutions dictionary,
            /// keyed by size unit.
            /// </summary>
            internal static int GetDpi(UnitResolutionInfo resolution)
                {
                return resolution.Dpi;
                }

            /// <summary>
            /// Sets whether the DPI changed on the preferences-box statistics; SetCultureChanged
            /// records the culture counterpart on the same record.
            /// </summary>
            internal static void SetDpiChanged(V3.StatsPreferencesBoxRequestDataV3 stats, bool value)
                {
                stats.IsDPIChanged = value;
                }

            internal static long GetNewsId(GetNewsListResponseData.NewsData news)
                {
                return news.Id;
                }

            internal static bool IsUserUnreadNews(long newsId)
                {
                return ConfigurationManager.IsUserUnreadNews(newsId);
                }

            internal static DateTime GetNewsDate(GetNewsListResponseData.NewsData news)
                {
                return news.Date;
                }

            internal static NewsImportances GetNewsImportance(GetNewsListResponseData.NewsData news)
                {
                return news.GetImportance();
                }
            }

        /// <summary>
        /// Turns each SQLite repository action's statistics into a request record: name, average,
        /// max and min duration, and count. The record is then added to the metadata-database
        /// section.
        /// </summary>
        private sealed class MetaDbStatsHelper
            {
            internal static V3.StatsSQLiteMetaDbRequestDataV3 GetMetaDb(V3.IStatsSQLiteMetaDbRequestDataV3 stats)
                {
                return stats.MetaDb;
                }

            internal static V3.StatsActionRequestData CreateActionStats()
                {
                return new V3.StatsActionRequestData();
                }

            internal static string ConcatObject(object value)
                {
                return string.Concat(value);
                }

            internal static void SetAction(V3.StatsActionRequestData stats, string action)
                {
                stats.Action = action;
                }

            internal static int GetAverageDuration(RepositoryActionStats stats)
                {
                return stats.AverageDuration;
                }

            internal static void SetAverageDuration(V3.StatsActionRequestData stats, int duration)
                {
                stats.AverageDuration = duration;
                }

            /// <summary>
            /// Min and max durations are read as int but stored as long, a widening conversion that
            /// cannot lose a value: 250 stays 250.
            /// </summary>
            internal static int GetMaxDuration(RepositoryActionStats stats)
                {
                return stats.MaxDuration;
                }

            internal static void SetMaxDuration(V3.StatsActionRequestData stats, long duration)
                {
                stats.MaxDuration = duration;
                }

            internal static int GetMinDuration(RepositoryActionStats stats)
                {
                return stats.MinDuration;
                }

            internal static void SetMinDuration(V3.StatsActionRequestData stats, long duration)
                {
                stats.MinDuration = duration;
                }

            internal static long GetCount(RepositoryActionStats stats)
                {
                return stats.Count;
                }

            internal static void SetTotalCount(V3.StatsActionRequestData stats, long count)
                {
                stats.TotalCount = count;
                }

            internal static void AddAction(V3.StatsSQLiteMetaDbRequestDataV3 metaDb, V3.StatsActionRequestData action)
                {
                metaDb.AddAction(action);
                }

            /// <summary>
            /// Enumerator helpers for walking the repository statistics dictionary entry by entry
            /// and disposing the enumerator afterwards.
            /// </summary>
            internal static bool MoveNextItem(IEnumerator enumerator)
                {
                return enumerator.MoveNext();
                }

            internal static void DisposeItem(IDisposable disposable)
                {
                disposable.Dispose();
                }
            }

        /// <summary>
        /// Reads the three facts a file-system entry carries: whether it is selected, whether it is
        /// a file rather than a folder, and its path.
        /// </summary>
        private sealed class FileEntryHelper
            {
            internal static bool IsSelected(FileSystemEntryVM entry)
                {
                return entry.IsSelected;
                }

            internal static bool IsFile(FileSystemEntryVM entry)
                {
                return entry.IsFile;
                }

            internal static string GetPath(FileSystemEntryVM entry)
                {
                return entry.Path;
                }
            }
        }
    }
