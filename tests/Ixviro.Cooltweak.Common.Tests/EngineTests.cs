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
    /// The engine's job as the engine program runs it: the job file the editor writes is loaded
    /// back, and the engine processes its files with the command's script and output rules. Each
    /// test works in its own temporary folder; the script is a shell script (Mono on Linux).
    /// </summary>
    public class EngineTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));
        private readonly string source;
        private readonly string work;

        public EngineTests()
        {
            source = Directory.CreateDirectory(Path.Combine(root, "photos")).FullName;
            work = Directory.CreateDirectory(Path.Combine(root, "work")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void RenameRulesRenameTheOriginalAndPlaceTheProcessedFileBesideIt()
        {
            var output = new OutputInfo
            {
                OutputMode = OutputInfo.OutputModes.Custom,
                OriginalFileRenameRule = new RenameOutputRule { Pattern = "<<name>>-orig.<<extension>>" },
                NewFileRenameRule = new RenameOutputRule { Pattern = "<<name>>-<<counter>>.<<extension>>" }
            };
            var action = LoadJob(Script("printf ' done' >> \"$1\""), output, Source("a.txt"), Source("b.txt"), Path.Combine(source, "missing.txt"));

            var result = Run(action);

            Assert.Equal(ExecutionStates.Success, result.ExecutionState);
            Assert.Equal(new[] { ExecutionStates.Success, ExecutionStates.Success, ExecutionStates.Skipped },
                         result.Commands.Select(c => c.ExecutionState).OrderBy(s => s).ToArray());
            Assert.Equal(new[] { "a-0.txt", "a-orig.txt", "b-1.txt", "b-orig.txt" },
                         Directory.GetFiles(source).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(source, "a-orig.txt")));
            Assert.Equal("a.txt done", File.ReadAllText(Path.Combine(source, "a-0.txt")));
            Assert.Equal(Path.Combine(source, "b-1.txt"), result.Commands.Single(c => c.File.Name == "b.txt").OutputFilePath);
        }

        [Fact]
        public void AFailingScriptLeavesTheOriginalAndNoWorkingCopy()
        {
            var output = new OutputInfo
            {
                OutputMode = OutputInfo.OutputModes.Custom,
                NewFileRenameRule = new RenameOutputRule { Pattern = "<<name>>-new.<<extension>>" }
            };
            var action = LoadJob(Script("echo broken >&2"), output, Source("a.txt"));

            var result = Run(action);

            var command = result.Commands.Single();
            Assert.Equal(ExecutionStates.Error, command.ExecutionState);
            Assert.Equal(ExecutionStates.Error, command.Operations.Single().ExecutionState);
            Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(source).Select(Path.GetFileName));
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(source, "a.txt")));
            Assert.Empty(Directory.GetFiles(work, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void AnInvalidRenamePatternStopsTheActionBeforeAnyFileIsTouched()
        {
            var output = new OutputInfo
            {
                OutputMode = OutputInfo.OutputModes.Custom,
                // Neither <<name>> nor <<counter>>: every file would get the same name.
                NewFileRenameRule = new RenameOutputRule { Pattern = "copy.<<extension>>" }
            };
            var action = LoadJob(Script("printf ' done' >> \"$1\""), output, Source("a.txt"));

            var error = Assert.Throws<Ixviro.Core.Exceptions.InvalidOperationException>(() => Run(action));

            Assert.Contains(GlobalValidator.CommandValidationCodes.Error_InvalidRenameNewFilePattern.ToString(), error.Message);
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(source, "a.txt")));
            Assert.Single(Directory.GetFiles(source));
        }

        private ActionResult Run(EngineActionSettings action)
        {
            var user = new UserSettings();
            user.Preferences.WorkingDirectory = work;

            using (var engine = new Engine.Engine(new ApplicationSettings(), user, action, new ScriptOperatorFactory()))
            {
                return engine.ProcessActionAsync();
            }
        }

        /// <summary>
        /// The program's factories name every operation type, the WPF-typed ones among them
        /// (Color fields, PresentationCore): under Mono the script operator is made directly.
        /// </summary>
        private class ScriptOperatorFactory : IOperatorFactory
        {
            public OperatorBase GetOperator(OperationInfo operationInfo)
            {
                return new ScriptCommandOperator((ScriptCommandOperationInfo)operationInfo);
            }
        }

        /// <summary>
        /// The editor saves the job and the engine program loads it from the file. Operations are
        /// read back through OperationInfo.GetEmptyOperationInfo, which loads every operation type,
        /// WatermarkOperationInfo's Color fields (PresentationCore) among them: under Mono the
        /// script operation is therefore added to the loaded command, and the output options go
        /// without their (empty) event commands.
        /// </summary>
        private static EngineActionSettings LoadJob(string scriptPath, OutputInfo output, params string[] files)
        {
            output.BeforeProcessingCommand = output.AfterProcessingCommand = null;
            var multiple = output.Clone();
            multiple.OutputType = OutputInfo.OutputTypes.Multiple;
            multiple.BeforeProcessingCommand = multiple.AfterProcessingCommand = null;
            var action = new EngineActionSettings { Command = new CommandInfo { SingleFileOutputOptions = output, MultipleFileOutputOptions = multiple } };
            foreach (var file in files)
                action.Files.Add(new EngineFileMetaInfo(new FileMetaInfo(file)));

            action = EngineActionSettings.LoadFromXml(action.SaveToXml());
            action.Command.Operations.Add(new ScriptCommandOperationInfo
            {
                ScriptCommandType = ScriptCommandOperationInfo.ScriptCommandTypes.Executable,
                ScriptPath = scriptPath
            });
            return action;
        }

        /// <summary>
        /// An executable shell script; the engine passes it the working copy's path.
        /// </summary>
        private string Script(string line)
        {
            var path = Path.Combine(root, "script.sh");
            File.WriteAllText(path, "#!/bin/sh\n" + line + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        private string Source(string name)
        {
            var path = Path.Combine(source, name);
            File.WriteAllText(path, name);
            return path;
        }
    }
}
