using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;
using Xunit;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// The editor's preview of a step (App.RunEngineOperatorSettingsAsync): an internal job whose
    /// result goes to the preview folder under a new Guid and the source's extension, the name the
    /// editor then looks for.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class OperatorPreviewTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "preview-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Under Mono the preview folder is given relative to the current directory (made the
        /// source folder), as Unix paths are not read by the Windows path patterns; the job goes
        /// without its (empty) event commands and gets its operation after loading, as in
        /// <see cref="EngineTests"/>.
        /// </summary>
        [Fact]
        public void APreviewJobWritesItsResultUnderTheNameTheEditorLooksFor()
        {
            var source = Directory.CreateDirectory(Path.Combine(root, "photos")).FullName;
            var work = Directory.CreateDirectory(Path.Combine(root, "work")).FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "a.txt");
            var script = Path.Combine(root, "script.sh");
            File.WriteAllText(script, "#!/bin/sh\nprintf ' done' >> \"$1\"\n");
            Process.Start("chmod", "+x " + script).WaitForExit();

            var outputFilename = String.Concat(Guid.NewGuid(), ".txt");
            var output = new OutputInfo
            {
                OutputMode = OutputInfo.OutputModes.Custom,
                NewFileMoveRule = new MoveOutputRule { Target = MoveOutputRule.MoveTargets.New, IsNewWindowOpened = false, DirectoryPath = "preview" },
                NewFileRenameRule = new RenameOutputRule { Target = RenameOutputRule.RenameTargets.New, Pattern = outputFilename },
                BeforeProcessingCommand = null,
                AfterProcessingCommand = null
            };
            var action = new EngineActionSettings { IsInternal = true, Command = new CommandInfo { SingleFileOutputOptions = output, MultipleFileOutputOptions = output } };
            action.Files.Add(new EngineFileMetaInfo(new FileMetaInfo(Path.Combine(source, "a.txt"))));
            action = EngineActionSettings.LoadFromXml(action.SaveToXml());
            action.Command.Operations.Add(new ScriptCommandOperationInfo { ScriptCommandType = ScriptCommandOperationInfo.ScriptCommandTypes.Executable, ScriptPath = script });

            var user = new UserSettings();
            user.Preferences.WorkingDirectory = work;
            var current = Environment.CurrentDirectory;
            ActionResult result;
            try
            {
                Environment.CurrentDirectory = source;
                using (var engine = new Engine.Engine(new ApplicationSettings(), user, action, new ScriptOperatorFactory()))
                    result = engine.ProcessActionAsync();
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }

            Assert.Equal(ExecutionStates.Success, result.Commands.Single().ExecutionState);
            Assert.Equal("a.txt done", File.ReadAllText(Path.Combine(source, "preview", outputFilename)));
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(source, "a.txt")));
        }

        private class ScriptOperatorFactory : IOperatorFactory
        {
            public OperatorBase GetOperator(OperationInfo operationInfo)
            {
                return new ScriptCommandOperator((ScriptCommandOperationInfo)operationInfo);
            }
        }
    }
}
