/*
 * Implements a shell context-menu extension for files, folders and folder backgrounds, registered
 * and unregistered through the COM registration hooks. The shell calls Initialize first, which
 * reads the selected paths from the data object into selectedFiles. QueryContextMenu then builds a
 * menu tree from those paths and the loaded settings, inserts it into the shell menu and keeps it
 * in contextMenu. GetCommandString and InvokeCommand find the chosen entry in that tree by its
 * command index. Both configuration properties read through static caches shared by every
 * instance, and those caches reload only when the settings file's write time changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Enums;
using Ixviro.Core.Data;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Resources.Localization;
using Ixviro.Cooltweak.ContextMenuHandler.Interop;
using Ixviro.Media;
using Microsoft.Win32;
using System.Security.Principal;

namespace Ixviro.Cooltweak.ContextMenuHandler.v3_3_0
{
    /// <summary>
    /// File and folders context menu extension class.
    /// </summary>
    [Guid("33E12C16-0003-0003-0000-FF4694A6914B")]
    [ComVisible(true)]
    public class Handler : IShellExtInit, IContextMenu
    {
        #region Members

        /// <summary>
        /// Represents the currently selected files list.
        /// </summary>
        protected IList<string> selectedFiles = new List<string>();

        /// <summary>
        /// Represents the cached application configrations.
        /// </summary>
        static readonly IDictionary<string, ApplicationSettings> applicationConfigurations;

        /// <summary>
        /// Represents the cached serialized user configrations.
        /// </summary>
        static readonly IDictionary<string, UserSettings> userConfigurations;

        /// <summary>
        /// Represents the current context menu.
        /// </summary>
        protected ContextMenuInfo contextMenu;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Runs once per application domain, so every Handler instance the shell creates shares the
        /// same two caches.
        /// </summary>
        static Handler()
        {
            applicationConfigurations = new Dictionary<string, ApplicationSettings>();
            userConfigurations = new Dictionary<string, UserSettings>();
        }

        #endregion Constructors
        
        #region Properties

        #region Configurations

        /// <summary>
        /// Driven application configuration.
        /// </summary>
        public ApplicationSettings ApplicationConfiguration
        {
            // Looks up the configuration file path and, if the file exists, returns the cached
            // settings for its current write time, parsing the XML only on a cache miss. Every
            // call checks the file again, so an edited file is picked up on the next read.
            get
            {
                Exception exception = null;

                try
                {
                    var applicationConfigurationFilePath = ConfigurationManager.Current.ApplicationConfigFilePath;

                    if (!string.IsNullOrEmpty(applicationConfigurationFilePath))
                    {
                        var fileInfo = new FileInfo(applicationConfigurationFilePath);

                        if (fileInfo.Exists)
                        {
                            // The key is the write time as a 16-digit string, accurate to
                            // hundredths of a second, so rewriting the file produces a new key and
                            // forces a reload.
                            var applicationConfigCacheKey = string.Format("{0:yyyyMMddHHmmssff}", fileInfo.LastWriteTime);

                            if (!applicationConfigurations.ContainsKey(applicationConfigCacheKey))
                            {
                                // Clearing before adding keeps at most one entry, so settings from
                                // an older write time are dropped and not kept alongside the new
                                // ones.
                                applicationConfigurations.Clear();

                                Tracer.Dbg(string.Format("Loading configuration {0} from: {1}...", applicationConfigCacheKey, applicationConfigurationFilePath));
                                applicationConfigurations.Add(applicationConfigCacheKey, ApplicationSettings.LoadFromXml(XDocument.Load(applicationConfigurationFilePath)));
                                Tracer.Dbg("Loading configuration: done");
                            }

                            return applicationConfigurations[applicationConfigCacheKey];
                        }
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                // Reached when the path is empty, the file is missing or loading threw; in the
                // first two cases the logged exception is null.
                Tracer.Error("Unable to load the application configuration.", exception, false);

                return null;
            }
        }

        /// <summary>
        /// Driven user configuration.
        /// </summary>
        public UserSettings UserConfiguration
        {
            // Same caching scheme as ApplicationConfiguration, but for the per-user settings file.
            get
            {
                Exception exception = null;

                try
                {
                    var userConfigrationFilePath = ConfigurationManager.Current.UserLocalConfigFilePath;

                    if (!string.IsNullOrEmpty(userConfigrationFilePath))
                    {
                        var fileInfo = new FileInfo(userConfigrationFilePath);

                        if (fileInfo.Exists)
                        {
                            // The current Windows account name is part of the key, so a different
                            // user produces a miss even when the write times match.
                            var userConfigurationCacheKey = string.Format("{0}-{1:yyyyMMddHHmmssff}", WindowsIdentity.GetCurrent().Name, fileInfo.LastWriteTime);

                            if (!userConfigurations.ContainsKey(userConfigurationCacheKey))
                            {
                                userConfigurations.Clear();

                                Tracer.Dbg(string.Format("Loading configuration {0} from: {1}...", userConfigurationCacheKey, userConfigrationFilePath));
                                userConfigurations.Add(userConfigurationCacheKey, ConfigurationManager.LoadUserSettings(userConfigrationFilePath, true));
                                Tracer.Dbg("Loading configuration: done");
                            }

                            return userConfigurations[userConfigurationCacheKey];
                        }
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                Tracer.Error("Unable to load the user configuration", exception, false);

                return null;
            }
        }

        #endregion Configurations

        /// <summary>
        /// Gets if the configuration is succesfully loaded.
        /// </summary>
        public bool IsConfigurationLoaded
        {
            get
            {
                // Each property read goes through its getter again, so this checks the files on
                // every call but parses only on a cache miss. Callers rely on a true result before
                // they touch Application, Preferences or Editor.
                return ApplicationConfiguration != null && ApplicationConfiguration.Application != null && UserConfiguration != null;
            }
        }

        /// <summary>
        /// Gets the user working directory.
        /// </summary>
        public string UserWorkingDirectory
        {
            get
            {
                // A null or empty user preference falls back to the application's default working
                // directory. Both configurations must be non-null here, or this throws.
                if (string.IsNullOrEmpty(UserConfiguration.Preferences.WorkingDirectory))
                    return ApplicationConfiguration.DefaultPreferences.WorkingDirectory;

                return UserConfiguration.Preferences.WorkingDirectory;
            }
        }

        #endregion Properties

        #region Class inplementation

        #region Registering

        /// <summary>
        /// Register the extension to the host computer.
        /// </summary>
        /// <param name="t">Register type.</param>
        [ComRegisterFunction]
        public static void RegisterServer(Type t)
        {
            Tracer.Dbg(string.Concat("Registering ", t));

#pragma warning disable 1591
            // The three keys attach the handler to folders, to folder backgrounds and to every
            // file type. The key name includes the installed version, so each version registers
            // under its own name.
            var keyPath1 = string.Format(@"Directory\shellex\ContextMenuHandlers\{0}-{1}", InstallSettings.ProductName, ConfigurationManager.GetInstalledApplicationVersion());
            var keyPath2 = string.Format(@"Directory\Background\shellex\ContextMenuHandlers\{0}-{1}", InstallSettings.ProductName, ConfigurationManager.GetInstalledApplicationVersion());
            var keyPath3 = string.Format(@"*\shellex\ContextMenuHandlers\{0}-{1}", InstallSettings.ProductName, ConfigurationManager.GetInstalledApplicationVersion());
            var toolbarKeyPath = @"Software\Microsoft\Internet Explorer\Toolbar";
#pragma warning restore 1591

            Tracer.Dbg("Root: " + keyPath1);

            // Each registry write has its own try block, so a failure on one key is logged and the
            // remaining keys are still written.
            try
            {
                // The key's default value is the handler's CLSID in braced form ("B" format),
                // which points the shell at this COM class.
                RegistryManager.ReplaceEntryKeyValue(Registry.ClassesRoot, keyPath1, "", InstallSettings.ShellHandlerId.ToString("B"));
            }
            catch (Exception ex)
            {
                Tracer.Error(string.Format(@"Unable to write LocalMachine\{0}", keyPath1), ex);
            }

            Tracer.Dbg("Root: " + keyPath2);

            try
            {
                RegistryManager.ReplaceEntryKeyValue(Registry.ClassesRoot, keyPath2, "", InstallSettings.ShellHandlerId.ToString("B"));
            }
            catch (Exception ex)
            {
                Tracer.Error(string.Format("Unable to write LocalMachine\\{0}", keyPath2), ex);
            }

            Tracer.Dbg("Root: " + keyPath3);

            try
            {
                RegistryManager.ReplaceEntryKeyValue(Registry.ClassesRoot, keyPath3, "", InstallSettings.ShellHandlerId.ToString("B"));
            }
            catch (Exception ex)
            {
                Tracer.Error(string.Format("Unable to write LocalMachine\\{0}", keyPath3), ex);
            }

            Tracer.Dbg(@"Root: " + toolbarKeyPath + @"\" + InstallSettings.ShellHandlerId.ToString("B"));

            try
            {
                // Writes a value named after the braced CLSID whose data is the product name
                // followed by the installed version.
                RegistryManager.ReplaceEntryKeyValue(Registry.LocalMachine, toolbarKeyPath, InstallSettings.ShellHandlerId.ToString("B"), string.Format("{0} {1}", InstallSettings.ProductName, ConfigurationManager.GetInstalledApplicationVersion()));
            }
            catch (Exception ex)
            {
                Tracer.Error(string.Format("Unable to write LocalMachine\\{0}", toolbarKeyPath), ex);
            }
        }

        /// <summary>
        /// Unregister the extension to the host computer.
        /// </summary>
        /// <param name="t">Unregister type.</param>
        [ComUnregisterFunction]
        public static void UnregisterServer(Type t)
        {
            Tracer.Dbg(string.Concat("Unregistering ", t));

#pragma warning disable 1591
            // The key names are rebuilt exactly as in RegisterServer, so unregistering removes the
            // keys that registration created for the installed version.
            var keyPath1 = string.Format(@"Directory\shellex\ContextMenuHandlers\{0}-{1}", InstallSettings.ProductName, ConfigurationManager.GetInstalledApplicationVersion());
            var keyPath2 = string.Format(@"Directory\Background\shellex\ContextMenuHandlers\{0}-{1}", InstallSettings.ProductName, ConfigurationManager.GetInstalledApplicationVersion());
            var keyPath3 = string.Format(@"*\shellex\ContextMenuHandlers\{0}-{1}", InstallSettings.ProductName, ConfigurationManager.GetInstalledApplicationVersion());
            var toolbarKeyPath = "Software\\Microsoft\\Internet Explorer\\Toolbar";
#pragma warning restore 1591

            Tracer.Dbg("Root: " + keyPath1);

            try
            {
                // DeleteSubKeyTree throws when the key does not exist; that case is logged here
                // and does not stop the remaining deletions.
                Registry.ClassesRoot.DeleteSubKeyTree(keyPath1);
            }
            catch (Exception ex)
            {
                Tracer.Error(string.Format("Unable to delete LocalMachine\\{0}", keyPath1), ex);
            }

            Tracer.Dbg("Root: " + keyPath2);

            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(keyPath2);
            }
            catch (Exception ex)
            {
                Tracer.Error(string.Format("Unable to delete LocalMachine\\{0}", keyPath2), ex);
            }

            Tracer.Dbg("Root: " + keyPath3);

            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(keyPath3);
            }
            catch (Exception ex)
            {
                Tracer.Error(string.Format("Unable to delete LocalMachine\\{0}", keyPath3), ex);
            }

            Tracer.Dbg(@"Root: " + toolbarKeyPath + @"\" + InstallSettings.ShellHandlerId.ToString("B"));

            try
            {
                // Only the CLSID-named value is removed; the toolbar key itself stays.
                RegistryManager.DeleteEntryValue(Registry.LocalMachine, toolbarKeyPath, InstallSettings.ShellHandlerId.ToString("B"));
            }
            catch (Exception ex)
            {
                Tracer.Error(string.Format("Unable to delete LocalMachine\\{0}", toolbarKeyPath + @"\" + InstallSettings.ShellHandlerId.ToString("B")), ex);
            }
        }

        #endregion Registering

        #region IShellExtInit implementation

        /// <summary>
        /// Initializes the shell extension for the current input data.
        /// </summary>
        /// <param name="pidlFolder">Object identifier list before navigation.</param>
        /// <param name="pDataObj">IDataObject, which represents the item or items on which the shortcut menu invoked. Can be null.</param>
        /// <param name="hKeyProgID">The handle of the programmatic identifier (ProgID) key.</param>
        public void Initialize(IntPtr pidlFolder, IntPtr pDataObj, IntPtr hKeyProgID)
        {
            Tracer.Dbg("Shell {Interop=" + InstallSettings.ShellHandlerId.ToString("B") + ", Version=" + ConfigurationManager.GetInstalledApplicationVersion());

            // Declared outside the try so the finally block can release it on every path,
            // including early returns and exceptions.
            var medium = new STGMEDIUM();
            var perfTrace = Tracer.StartPerfTrace("Initializing settings");

            try
            {
                var applicationSettings = this.ApplicationConfiguration;

                Tracer.Dbg("Checking if user configuration is available");
                ConfigurationManager.CheckUserWorkspaceAvailablity(applicationSettings, null, null);

                Tracer.Dbg("Configuration loaded: " + IsConfigurationLoaded);

                // These early returns happen before selectedFiles is assigned, so a selection that
                // was never read leaves QueryContextMenu with nothing to add when the list is
                // empty.
                if (!IsConfigurationLoaded)
                    return;

                if (pDataObj == IntPtr.Zero)
                    return;

                // The user's preferred culture is applied to this thread so that labels built
                // later on it come out in that language.
                var culture = ConfigurationManager.GetSupportedCulture(this.UserConfiguration.Preferences.Culture, true);

                Thread.CurrentThread.CurrentUICulture = culture;
                Thread.CurrentThread.CurrentCulture = culture;

                var dataObject = (IDataObject)Marshal.GetObjectForIUnknown(pDataObj);
                var format = new FORMATETC();

                // Requests the selection as a drop list in global memory, the form DragQueryFile
                // expects.
                format.cfFormat = (short)CLIPBOARD_FORMAT.CF_HDROP;
                format.ptd = IntPtr.Zero;
                format.dwAspect = DVASPECT.DVASPECT_CONTENT;
                format.lindex = -1;
                format.tymed = TYMED.TYMED_HGLOBAL;

                // GetData fills medium, and the drop handle arrives in its union member; the
                // finally block releases it.
                dataObject.GetData(ref format, out medium);

                var hDrop = medium.unionmember;

                if (hDrop == IntPtr.Zero)
                    throw new ArgumentException("The data object does not provide a drop handle.");

                // Index 0xFFFFFFFF with a null buffer makes DragQueryFile return the number of
                // dropped paths instead of copying one.
                var count = DllImports.DragQueryFile(hDrop, 0xFFFFFFFF, null, 0);

                Tracer.Dbg(string.Format("Selected file(s) count: {0}", count));
                selectedFiles = GetSelectedFiles(hDrop, count);
                Tracer.Dbg("Selected file(s): " + string.Join("; ", selectedFiles.ToArray()));
            }
            catch (Exception ex)
            {
                Tracer.Error("Unable to initialize the handler", ex);
                // Any failure is logged, then reported to the shell as E_FAIL.
                Marshal.ThrowExceptionForHR(unchecked((int)0x80004005));
            }
            finally
            {
                try
                {
                    // On an early return this releases the still-default medium; a failure to
                    // release is only logged.
                    DllImports.ReleaseStgMedium(ref medium);
                }
                catch (Exception ex)
                {
                    Tracer.Error("Unable to release medium", ex);
                }
            }

            // Recorded only when the method runs to its end; early returns and the rethrown
            // failure skip it.
            Tracer.TracePerf(perfTrace);
        }

        #endregion IShellExtInit implementation

        #region IContextMenu implementation

        /// <summary>
        /// Adds commands to a shortcut menu.
        /// </summary>
        /// <param name="hmenu">The handle to the shortcut menu.</param> 
        /// <param name="iMenu">The zero-based position at which to insert the first new menu item.</param>
        /// <param name="idCmdFirst">The minimum value that the handler can specify for a menu item identifier.</param>
        /// <param name="idCmdLast">The maximum value that the handler can specify for a menu item identifier.</param>
        /// <param name="uFlags">Optional flags that specify how the shortcut menu can be changed.</param>
        /// <returns>Returns the number of added commands as a success HRESULT, or 0 when nothing was added.</returns>
        public int QueryContextMenu(IntPtr hmenu, uint iMenu, uint idCmdFirst, uint idCmdLast, uint uFlags)
        {
            Tracer.Dbg(string.Format("XtremeShell Explorer context menu query: hmenu({0}), iMenu({1}), idCmdFirst({2}), idCmdLast({3}), uFlags({4})", hmenu, iMenu, idCmdFirst, idCmdLast, uFlags));

            // Returning 0 tells the shell that no items were added.
            if (!IsConfigurationLoaded)
                return 0;

            if (selectedFiles.Count == 0)
                return 0;

            var perfTrace = Tracer.StartPerfTrace("Querying context menu");

            try
            {
                // The tree has one top-level application entry. Its first child is a separator,
                // followed optionally by Customize and then the user's filtered items.
                var root = new ContextMenuInfo();

                var applicationMenuItem = new ContextMenuItemInfo();
                // An empty command id marks an item that InvokeCommand treats as "open the
                // editor".
                applicationMenuItem.CommandId = Guid.Empty;
                applicationMenuItem.InternalIconPath = InstallSettings.DefaultApplicationIcon;
                applicationMenuItem.SetLabel(CoreTranslator.TryGetString("ContextMenuRootLabel"), false);

                var separatorMenuItem = new ContextMenuItemInfo();
                separatorMenuItem.CommandId = Guid.Empty;
                separatorMenuItem.SetLabel("-", true);

                applicationMenuItem.Items.Add(separatorMenuItem);

                var formats = new List<FileFormats>();

                foreach (var selectedFile in selectedFiles)
                {
                    try
                    {
                        // If any selected path is a directory, the list is reset to Folder alone
                        // and scanning stops. For example, two images plus a folder yield only
                        // Folder.
                        if ((File.GetAttributes(selectedFile) & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            formats.Clear();
                            formats.Add(FileFormats.Folder);
                            break;
                        }

                        // Files map to formats by extension and each format is kept once, so two
                        // files with the same extension add a single entry.
                        var fileFormat = FileFormat.GetFromFileExtension(new FileInfo(selectedFile).Extension);

                        if (!formats.Contains(fileFormat.Format))
                            formats.Add(fileFormat.Format);
                    }
                    catch (Exception)
                    {
                    }
                }

                Tracer.Dbg("Selection implies formats: " + string.Join("; ", formats.Select(format => format.ToString()).ToArray()));

                // Customize is offered only if at least one selected format is in the supported
                // processing set.
                if (formats != null && formats.Count > 0 && InstallSettings.SupportedProcessingImageFileFormats.Intersect(formats).Count() > 0)
                {
                    var customizeMenuItem = new ContextMenuItemInfo();
                    customizeMenuItem.CommandId = InstallSettings.LiveEditorCommandId;
                    customizeMenuItem.SetLabel("Customize", true);

                    applicationMenuItem.Items.Add(customizeMenuItem);
                }
                else
                {
                    Tracer.Dbg("Selection does not contain any supported processing format");
                }

                // The user's menu is filtered by the selection's formats; a null result adds
                // nothing beyond the separator and Customize.
                var filteredContextMenu = UserConfiguration.GetFilteredContextMenu(formats);

                if (filteredContextMenu != null)
                {
                    foreach (var item in filteredContextMenu.Items)
                    {
                        applicationMenuItem.Items.Add(item);
                        TraceContextMenuRecursive(item, 0);
                    }
                }

                root.Items.Add(applicationMenuItem);

                // The builder inserts the tree into the shell menu within the given id range and
                // returns how many commands it created.
                var cmdCount = new ContextMenuBuilder(this, root).BuildContextMenu(hmenu, iMenu, idCmdFirst, idCmdLast, uFlags);

                // Assigned only after a successful build, so InvokeCommand and GetCommandString
                // see the tree from the last successful query.
                contextMenu = root;

                // A success HRESULT with severity 0 and facility 0 whose code is the command
                // count; for example, 5 commands return 5.
                return COMCodes.MakeHRESULT(0, 0, cmdCount);
            }
            catch (Exception ex)
            {
                Tracer.Error("Unable to build the context menu", ex);
                // A failed build reports zero items and leaves contextMenu as it was.
                return 0;
            }
            finally
            {
                Tracer.TracePerf(perfTrace);
            }
        }

        /// <summary>
        /// Invokes the command specified by the lpVerb member.
        /// </summary>
        /// <param name="pici">A pointer to a CMINVOKECOMMANDINFO or CMINVOKECOMMANDINFOEX structure that contains information about the command.</param>
        public void InvokeCommand(IntPtr pici)
        {
            bool unicodeMode = false;
            string verb = null;
            ContextMenuItemInfo target = null;

            Tracer.Dbg("XtremeShell Explorer invoke command");

            // Without a tree from a successful QueryContextMenu there is nothing to look up, so
            // the call does nothing.
            if (contextMenu == null)
                return;

            // The basic structure is read first because its cbSize tells whether the caller passed
            // the larger extended structure.
            var invokeCommandInfo = (CMINVOKECOMMANDINFO)Marshal.PtrToStructure(pici, typeof(CMINVOKECOMMANDINFO));
            var invokeCommandExInfo = new CMINVOKECOMMANDINFOEX();

            // The extended structure and its wide verb are used only when both the size matches
            // and the Unicode flag is set; otherwise the ANSI fields apply.
            if (invokeCommandInfo.cbSize == Marshal.SizeOf(typeof(CMINVOKECOMMANDINFOEX)) && (invokeCommandInfo.fMask & CMIC.CMIC_MASK_UNICODE) != 0)
            {
                unicodeMode = true;
                invokeCommandExInfo = (CMINVOKECOMMANDINFOEX)Marshal.PtrToStructure(pici, typeof(CMINVOKECOMMANDINFOEX));
            }

            if (unicodeMode)
            {
                // A verb pointer with nothing above its low word carries a command offset rather
                // than a string pointer, so only a pointer with higher bits set is read as text.
                if ((invokeCommandExInfo.verbW.ToInt64() >> 16) != 0)
                {
                    verb = Marshal.PtrToStringUni(invokeCommandExInfo.verbW);
                    Tracer.Dbg(string.Format("Unicode verb received: {0}", verb));
                }
            }
            else
            {
                if ((invokeCommandInfo.verb.ToInt64() >> 16) != 0)
                {
                    verb = Marshal.PtrToStringAnsi(invokeCommandInfo.verb);
                    Tracer.Dbg(string.Format("Ansi verb received: {0}", verb));
                }
            }

            // A text verb is passed straight to the shell for each selected path, bypassing the
            // menu tree.
            if (!string.IsNullOrEmpty(verb))
            {
                Tracer.Dbg(string.Format("Invoke command info: verb({0}), parameters({1}), directory({2})", invokeCommandInfo.verb.ToInt64() != 0 ? Marshal.PtrToStringAnsi(invokeCommandInfo.verb) : "null", invokeCommandInfo.parameters, invokeCommandInfo.directory));
                Tracer.Dbg(string.Format("Invoke command extended info: verbW({0}), parameters({1}), directory({2}), title({3}), parametersW({4}), directoryW({5}), titleW({6})", invokeCommandExInfo.verbW.ToInt64() != 0 ? Marshal.PtrToStringUni(invokeCommandExInfo.verbW) : "null", invokeCommandExInfo.parameters, invokeCommandExInfo.directory, invokeCommandExInfo.title, invokeCommandExInfo.parametersW, invokeCommandExInfo.directoryW, invokeCommandExInfo.titleW));
                Tracer.Dbg("Current context menu item label: " + verb);

                // Each path is started separately, so a failure on one is logged and the rest
                // still run.
                foreach (var selectedFile in selectedFiles)
                {
                    try
                    {
                        var startInfo = new ProcessStartInfo()
                                        {
                                            FileName = selectedFile,
                                            Arguments = unicodeMode ? invokeCommandExInfo.parameters : invokeCommandInfo.parameters,
                                            Verb = verb,
                                            RedirectStandardInput = false,
                                            RedirectStandardError = false,
                                            RedirectStandardOutput = false,
                                            CreateNoWindow = true,
                                            ErrorDialog = false,
                                            UseShellExecute = true
                                        };

                        Tracer.Dbg(string.Format("Executing verb: {0} {1} ({2})", startInfo.FileName, startInfo.Arguments, startInfo.Verb));
                        Process.Start(startInfo);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Error(string.Format("Unable to execute the verb on {0}", selectedFile), ex, false);
                    }
                }

                return;
            }

            // With no text verb, the pointer value itself is the command offset; it is always
            // taken from the basic structure's verb field.
            var commandIndex = (int)invokeCommandInfo.verb;

            Tracer.Dbg(string.Format("Sending index {0}", commandIndex));

            // The search starts at the application entry, the only top-level item QueryContextMenu
            // adds.
            target = BrowseTreeByPredicateRecursive(contextMenu.Items[0], delegate(ContextMenuItemInfo context)
            {
                return context.CommandIndex == commandIndex;
            });

            var perfTrace = Tracer.StartPerfTrace("Invoking target");

            Tracer.Dbg(string.Format("Target to invoke: {0}", target == null ? "null" : target.InternalLabel));

            // No matching item, or an item without a command id such as the root or a separator,
            // just starts the editor with no arguments.
            if (target == null || target.CommandId == Guid.Empty)
            {
                Tracer.Dbg(string.Format("Lauching editor: {0}", ApplicationConfiguration.Application.Editor.EditorPath));
                Process.Start(ApplicationConfiguration.Application.Editor.EditorPath);
            }
            else
            {
                // Builds the action settings from the chosen command and one entry for each
                // selected path.
                var configuration = new ActionSettings()
                                    {
                                        CommandId = target.CommandId
                                    };

                foreach (var selectedFile in selectedFiles)
                {
                    configuration.Files.Add(new FileMetaInfo()
                    {
                        File = new FileInfo(selectedFile),
                    });
                }

                // The name is a tilde plus the current tick count in hex, with backslashes turned
                // into forward slashes. For example, a working directory of C:\Work gives
                // C:/Work/~<hex ticks>.xml.
                var temporaryConfigurationFullName = string.Format(@"{0}\~{1:x}.xml", UserWorkingDirectory, DateTime.Now.Ticks).Replace("\\", "/");

                try
                {
                    Tracer.Dbg("Temporary configuration path: " + temporaryConfigurationFullName);
                    // Saved as UTF-16. On success the file is left in place for the editor to
                    // read.
                    configuration.SaveToXml().Save(temporaryConfigurationFullName, Encoding.Unicode);
                }
                catch (Exception ex)
                {
                    ErrorManager.TraceErrorAsync(new WrappedErrorException("Fails to serialize configuration.", "Unable to serialize a valid configuration using the Xml serializer.", ex), ErrorGravities.Error);

                    try
                    {
                        // A partly written file is removed, and any failure to remove it is
                        // ignored so that the original error stays the one reported.
                        if (File.Exists(temporaryConfigurationFullName))
                            File.Delete(temporaryConfigurationFullName);
                    }
                    catch
                    {
                    }

                    // Returning here skips the performance trace at the end of the method.
                    return;
                }

                try
                {
                    // The editor gets the quoted settings path after -k, followed by a literal #0.
                    var busyArguments = string.Format(@"-k ""{0}"" #0", temporaryConfigurationFullName);

                    Tracer.Dbg(string.Format("Start process: {0} {1}", ApplicationConfiguration.Application.Editor.EditorPath, busyArguments));
                    Process.Start(ApplicationConfiguration.Application.Editor.EditorPath, busyArguments);
                }
                catch (Exception ex)
                {
                    ErrorManager.TraceErrorAsync(new WrappedErrorException("Unable to run editor as a busy process.", "Unable to start the editor with the current configuration.", ex)
                    {
                        Data = {{"editorFullName", ApplicationConfiguration.Application.Editor.EditorPath}, {"temporaryConfigurationFullName", temporaryConfigurationFullName}}
                    }, ErrorGravities.Error);

                    try
                    {
                        // If the editor cannot start, the settings file would never be read, so it
                        // is deleted here.
                        if (File.Exists(temporaryConfigurationFullName))
                            File.Delete(temporaryConfigurationFullName);
                    }
                    catch
                    {
                    }
                }
            }

            Tracer.TracePerf(perfTrace);
        }

        /// <summary>
        /// Gets command information from the control panel for the specified context menu entry.
        /// </summary>
        /// <param name="idCmd">Context menu entry index.</param>
        /// <param name="uFlags">Remainder unused (see API description).</param>
        /// <param name="pwReserved">Remainder unused (see API description).</param>
        /// <param name="pszName">The label to display for the context menu entry.</param>
        /// <param name="cchMax">Remainder unused (see API description).</param>
        public void GetCommandString(UIntPtr idCmd, uint uFlags, IntPtr pwReserved, StringBuilder pszName, uint cchMax)
        {
            Tracer.Dbg(string.Format("GetCommandString: idCmd({0}), uFlags({1}), pwReserved({2}), pszName({3}), cchMax({4})", idCmd, uFlags, pwReserved, pszName, cchMax));

            // Looks up the item whose assigned index equals idCmd within the tree from the last
            // successful query.
            ContextMenuItemInfo target = BrowseTreeByPredicateRecursive(contextMenu.Items[0], delegate (ContextMenuItemInfo context)
            {
                return context.CommandIndex == (int)idCmd.ToUInt32();
            });

            if (target == null)
            {
                Tracer.Dbg("Retrieving string for command id: " + idCmd.ToUInt32());
                // An index outside the tree still gets a placeholder string rather than an error.
                pszName.Clear().Append("Unknown command");
                return;
            }

            // VERBW and HELPTEXTW both return the item's label; any other flag leaves pszName
            // untouched.
            Tracer.Dbg("Flags: " + (GCS)uFlags);

            switch ((GCS)uFlags)
            {
                case GCS.VERBW:
                    {
                        // One character is kept for the terminator. For example, a 10-character
                        // label with cchMax 10 gives 10 > 9, so it fails with the
                        // insufficient-buffer HRESULT.
                        if (target.InternalLabel.Length > cchMax - 1)
                        {
                            Marshal.ThrowExceptionForHR(unchecked((int)0x8007007A));
                            return;
                        }

                        pszName.Clear().Append(target.InternalLabel);
                        Tracer.Dbg("GetCommandString: " + target.InternalLabel);

                        return;
                    }

                case GCS.HELPTEXTW:
                    {
                        if (target.InternalLabel.Length > cchMax - 1)
                        {
                            Marshal.ThrowExceptionForHR(unchecked((int)0x8007007A));
                            return;
                        }

                        pszName.Clear().Append(target.InternalLabel);
                        Tracer.Dbg("GetHelpText: " + target.InternalLabel);

                        return;
                    }
            }
        }

        #endregion IContextMenu implementation

        #region IHandler implementation

        /// <summary>
        /// Recursivelly browse the whole context menu tree to found the selected context.
        /// </summary>
        /// <param name="item">Item candidate.</param>
        /// <param name="predicate">Predicate to valide</param>
        /// <returns>Returns the menu item matching the <paramref name="predicate"/> or <c>null</c> if not found.</returns>
        protected ContextMenuItemInfo BrowseTreeByPredicateRecursive(ContextMenuItemInfo item, Predicate<ContextMenuItemInfo> predicate)
        {
            // Depth-first, pre-order search: a node is tested before its children, and the first
            // match found is returned.
            if (item == null)
                return null;

            if (predicate(item))
                return item;

            foreach (var itemCandidate in item.Items)
            {
                // A match found deep in an earlier child branch wins over any later sibling.
                var answer = BrowseTreeByPredicateRecursive(itemCandidate, predicate);

                if (answer != null)
                    return answer;
            }

            return null;
        }

        /// <summary>
        /// Traces recursively the current context menu.
        /// </summary>
        /// <param name="item">Item candidate.</param>
        /// <param name="depth">Recursivity step count.</param>
        protected void TraceContextMenuRecursive(ContextMenuItemInfo item, int depth)
        {
            if (item == null)
                return;

            // Builds one space of indentation per depth level; depth 2 gives two spaces.
            var spaces = "";
            var i = 0;

            while (i < depth)
            {
                spaces = string.Concat(spaces, " ");

                i++;
            }

            // Logs each item as its indentation, command id, " => " and label.
            Tracer.Dbg(string.Format(@"{2}{0} => {1}", item.CommandId, item.InternalLabel, spaces));

            foreach (var subItem in item.Items)
            {
                TraceContextMenuRecursive(subItem, depth + 1);
            }
        }

        #endregion IHandler implementation

        #endregion Class inplementation

        #region Helpers

        /// <summary>
        /// Builds the selected files list.
        /// </summary>
        /// <param name="hDrop">Drap an drop handle.</param>
        /// <param name="fileCount">Selected file count.</param>
        /// <returns>Returns the selected file list.</returns>
        protected IList<string> GetSelectedFiles(IntPtr hDrop, uint fileCount)
        {
            // An empty list is returned for a null handle, so callers can use the result without a
            // null check.
            var answer = new List<string>();

            if (hDrop == IntPtr.Zero)
                return answer;

            // The count is capped by the configured maximum. For example, 12 selected with a
            // maximum of 10 reads only indices 0 to 9.
            var maxElements    = Math.Min(fileCount, ApplicationConfiguration.Application.ShellHandler.MaxFileCount);
            uint currentElement = 0;

            while (currentElement < maxElements)
            {
                try
                {
                    // 260 characters is the classic Windows path limit.
                    var fileNameBuffer        = new StringBuilder(260);
                    var result                = DllImports.DragQueryFile(hDrop, currentElement, fileNameBuffer, fileNameBuffer.Capacity);

                    // DragQueryFile returns the number of characters copied, so 0 means nothing
                    // was read and the index is skipped.
                    if (result > 0)
                    {
                        // An empty name after a successful read ends the scan early, returning the
                        // paths collected so far.
                        if (String.IsNullOrEmpty(fileNameBuffer.ToString()))
                            return answer;

                        answer.Add(fileNameBuffer.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one index is logged and the loop continues with the next.
                    Tracer.Error("Unable to get selected item", ex, false);
                }

                currentElement++;
            }

            return answer;
        }

        #endregion Helpers
    }
}
