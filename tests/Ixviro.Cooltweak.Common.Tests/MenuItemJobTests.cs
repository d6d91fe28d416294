using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core.Enums;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Media;
using Xunit;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// A menu item made in the menu editor from a shipped template, followed from the user's
    /// settings file through Explorer's menu, the action file and the editor's engine job to the
    /// engine's output file.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class MenuItemJobTests : EngineJobBase
    {
        [Fact]
        public void AMenuItemMadeFromTheCustomCommandTemplateWritesItsFileIntoTheDefaultOutputFolder()
        {
            // The menu editor: the tweak picker's template, cloned, its script step set, put in
            // the main menu and saved in the user's settings file.
            var application = ApplicationSettings.LoadFromXml(XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "application.conf")));
            var command = application.Templates.Commands.Single(c => c.Operations.Single().OperationType == OperationTypes.ScriptCommand).Clone(false);
            var step = (ScriptCommandOperationInfo)command.Operations.Single();
            step.ScriptCommandType = ScriptCommandOperationInfo.ScriptCommandTypes.Executable;
            step.ScriptPath = Script(AppendDone);
            step.SetActualScriptValue(ScriptCommandOperationInfo.GetPatternMarkup(ScriptCommandOperationInfo.MacroPatterns.FilePath));
            var item = new ContextMenuItemInfo { CommandId = command.Id };
            item.SetLabel("Append", false);
            var menu = new ContextMenuInfo();
            menu.Items.Add(item);
            var saved = new UserSettings();
            saved.Commands.Add(command);
            saved.ContextMenus.Add(menu);
            var settingsFile = Path.Combine(root, "user.conf");
            ConfigurationManager.SaveUserSettings(saved, settingsFile, true);

            // Explorer's menu handler: the user's settings, the menu for the selection, the chosen
            // item's action file.
            var file = Source("a.txt");
            var user = ConfigurationManager.LoadUserSettings(settingsFile, true);
            var shown = user.GetFilteredContextMenu(new List<FileFormats> { FileFormat.GetFromFileExtension(".txt").Format }).Items.Single();
            Assert.Equal("Append", shown.Label);
            var actionFile = new ActionSettings { CommandId = shown.CommandId };
            actionFile.Files.Add(new FileMetaInfo { File = new FileInfo(file) });

            // The editor's Action start: the command found by the action's id, the engine's job.
            var action = ActionSettings.LoadFromXml(actionFile.SaveToXml());
            var found = user.Commands.Single(c => c.Id == action.CommandId);
            Assert.False(found.IsLiveEditorRequired());
            var job = new EngineActionSettings { Command = found };
            job.Files.Add(new EngineFileMetaInfo(new FileMetaInfo(action.Files.Single().File.FullName)));

            var result = RunInSource(EngineActionSettings.LoadFromXml(job.SaveToXml()));

            Assert.Equal(ExecutionStates.Success, result.Commands.Single().ExecutionState);
            Assert.Equal("a.txt done", File.ReadAllText(Path.Combine(source, "Picture Tune", "a.txt")));
            Assert.Equal("a.txt", File.ReadAllText(file));
        }
    }
}
