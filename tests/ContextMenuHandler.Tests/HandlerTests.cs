/*
 * Drives the context-menu handler's InvokeCommand as the shell would, with no Explorer. A subclass
 * sets the menu and selection by hand, a temporary configuration names a shell script as the
 * editor, and the command info is marshalled into unmanaged memory. The script writes the
 * arguments it is started with to a file, which the test then reads back. Each test instance uses
 * its own temporary folder, deleted in Dispose. The test needs /bin/sh and chmod.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.ContextMenuHandler.Interop;
using Ixviro.Cooltweak.ContextMenuHandler.v3_3_0;
using Xunit;

namespace ContextMenuHandler.Tests
{
    public class HandlerTests : IDisposable
    {
        /// <summary>
        /// A new Guid per instance, and xUnit makes one instance per test, so tests never share
        /// files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cmh-" + Guid.NewGuid().ToString("N"));

        /// <summary>The handler as QueryContextMenu leaves it: a menu shown for a selection.</summary>
        private class ShownHandler : Handler
        {
            public ShownHandler(ContextMenuInfo menu, params string[] files)
            {
                // Sets the handler's menu and selection fields directly, standing in for a call to
                // QueryContextMenu.
                contextMenu = menu;
                selectedFiles = files.ToList();
            }
        }

        public void Dispose()
        {
            // Errors are swallowed so that cleanup never fails a test, for example when the folder
            // was never created.
            try { Directory.Delete(dir, true); } catch { }
        }

        [Fact]
        public void ChosenCommandStartsTheEditorWithTheSelectionsActionFile()
        {
            Directory.CreateDirectory(dir);
            var editor = Path.Combine(dir, "editor.sh");
            var editorArguments = editor + ".args";
            // $0 is the script's own path, so the script writes its arguments, one per line, to
            // editor.sh.args, which is the path editorArguments names.
            File.WriteAllText(editor, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.args\"\n");
            // Waits for chmod to finish, so the script is executable before the handler starts it.
            Process.Start("chmod", "+x \"" + editor + "\"").WaitForExit();
            WriteConfiguration(editor);

            // The menu tree is a root (index 0) holding a separator (1) and a command (2). The
            // offsets 1 and 2 passed to Invoke are expected to reach these entries through their
            // CommandIndex.
            var commandId = Guid.NewGuid();
            var command = new ContextMenuItemInfo { CommandId = commandId, CommandIndex = 2 };
            var separator = new ContextMenuItemInfo { CommandIndex = 1 };
            separator.SetLabel("-", true);
            var root = new ContextMenuItemInfo { CommandIndex = 0 };
            root.Items.Add(separator);
            root.Items.Add(command);
            var menu = new ContextMenuInfo();
            menu.Items.Add(root);

            var files = new[] { Path.Combine(dir, "a.jpg"), Path.Combine(dir, "b.png") };
            var handler = new ShownHandler(menu, files);

            // An entry without a command (the separator) opens the editor alone.
            Invoke(handler, 1);
            // printf with no arguments still prints its format once, giving a single empty line;
            // ReadArguments drops empty lines, so the result is an empty array.
            Assert.Equal(new string[0], ReadArguments(editorArguments));

            Invoke(handler, 2);
            // Expected arguments: "-k", then the path of an action file in the working directory
            // set in WriteConfiguration, then "#0".
            var arguments = ReadArguments(editorArguments);
            Assert.Equal(3, arguments.Length);
            Assert.Equal("-k", arguments[0]);
            Assert.Equal("#0", arguments[2]);
            Assert.Equal(dir, Path.GetDirectoryName(arguments[1]));

            // The action file, read back as the editor reads it: the command and the selected files.
            var action = ActionSettings.LoadFromXml(XDocument.Load(arguments[1]));
            Assert.Equal(commandId, action.CommandId);
            // The action file keeps the selected files in their order of selection.
            Assert.Equal(files, action.Files.Select(file => file.File.FullName).ToArray());
        }

        private void WriteConfiguration(string editorPath)
        {
            var globalPath = Path.Combine(dir, "global.xml");
            var applicationPath = Path.Combine(dir, "application.xml");
            var userPath = Path.Combine(dir, "user.xml");

            // The global settings only point at the application file, which in turn names the
            // script as the editor.
            new CooltweakSettings { ApplicationConfigurationFilePath = applicationPath }.SaveToXml().Save(globalPath);

            var application = new ApplicationSettings();
            application.Application.Editor = new AppEditorInfo { EditorPath = editorPath };
            application.SaveToXml().Save(applicationPath);

            var user = new UserSettings();
            user.Preferences.WorkingDirectory = dir;
            ConfigurationManager.SaveUserSettings(user, userPath, true);

            // The event handler sends each configuration load to the three temporary files.
            // Reading Current while it is attached performs the load, and the assert checks that
            // the redirect took effect.
            EventHandler<EventArgs<ConfigurationInstance>> redirect = (sender, e) =>
            {
                e.Value.GlobalConfigFilePath = globalPath;
                e.Value.ApplicationConfigFilePath = applicationPath;
                e.Value.UserLocalConfigFilePath = userPath;
            };
            ConfigurationManager.ConfigurationInstanceLoading += redirect;
            try { Assert.Equal(userPath, ConfigurationManager.Current.UserLocalConfigFilePath); }
            finally { ConfigurationManager.ConfigurationInstanceLoading -= redirect; }
        }

        private static void Invoke(Handler handler, int menuOffset)
        {
            // The verb field carries the menu offset as an integer in place of a pointer to a verb
            // string, as the shell does for commands chosen from the menu; cbSize is the
            // marshalled size of the struct.
            var info = new CMINVOKECOMMANDINFO { cbSize = Marshal.SizeOf(typeof(CMINVOKECOMMANDINFO)), verb = new IntPtr(menuOffset) };
            var pointer = Marshal.AllocHGlobal(info.cbSize);
            try
            {
                // false because the memory comes straight from AllocHGlobal and holds no old
                // structure to free.
                Marshal.StructureToPtr(info, pointer, false);
                handler.InvokeCommand(pointer);
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>Waits for the started editor to write its arguments, one a line, and takes them.</summary>
        private static string[] ReadArguments(string path)
        {
            // Polls up to 100 times at 100 ms, about 10 seconds, because the editor runs as a
            // separate process.
            for (var i = 0; i < 100 && !File.Exists(path); i++)
                Thread.Sleep(100);
            // The file can exist before the script has finished writing it, so this gives the
            // write time to end.
            Thread.Sleep(100);
            var lines = File.ReadAllLines(path).Where(line => line.Length > 0).ToArray();
            // Deleted so that the next call waits for the arguments of the next start, not these.
            File.Delete(path);
            return lines;
        }
    }
}
