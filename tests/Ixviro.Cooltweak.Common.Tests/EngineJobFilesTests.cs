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
    /// The engine's job reaches its files: a move folder with a space, a resize in percent and an
    /// event command with an embedded script. Jobs are built as in <see cref="EngineTests"/>.
    /// </summary>
    // One collection with OperatorPreviewTests: both set the process's current directory.
    [Collection("CurrentDirectory")]
    public class EngineJobFilesTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "job-" + Guid.NewGuid().ToString("N"));
        private readonly string source;
        private readonly string work;

        public EngineJobFilesTests()
        {
            source = Directory.CreateDirectory(Path.Combine(root, "photos")).FullName;
            work = Directory.CreateDirectory(Path.Combine(root, "work")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Under Mono the source folder is a Unix path, which the Windows path patterns do not read:
        /// a relative move folder then resolves by DirectoryPathInfo's fallback against the current
        /// directory, made the source folder here.
        /// </summary>
        [Fact]
        public void AJobWhoseMoveFolderHasASpaceRunsToItsFiles()
        {
            var output = new OutputInfo
            {
                OutputMode = OutputInfo.OutputModes.Custom,
                NewFileMoveRule = new MoveOutputRule { Target = MoveOutputRule.MoveTargets.New, DirectoryPath = "Picture Tune" }
            };
            var action = LoadJob(output, Source("a.txt"));
            var current = Environment.CurrentDirectory;
            ActionResult result;
            try
            {
                Environment.CurrentDirectory = source;
                result = Run(action);
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }

            Assert.Equal(ExecutionStates.Success, result.Commands.Single().ExecutionState);
            Assert.Equal("a.txt done", File.ReadAllText(Path.Combine(source, "Picture Tune", "a.txt")));
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(source, "a.txt")));
        }

        [Fact]
        public void AResizeInPercentTakesThePercentageOfTheSource()
        {
            var resize = new ResizeOperationInfo
            {
                Width = new DimensionInfo("Width", 50, SizeUnits.Percent),
                Height = new DimensionInfo("Height", 12.5, SizeUnits.Percent)
            };

            Assert.Equal(2000, resize.GetPixelWidth(4000));
            Assert.Equal(375, resize.GetPixelHeight(3000));
        }

        /// <summary>
        /// An embedded script is written to the working directory and run by its interpreter;
        /// PowerShell is Windows-only, so a powershell.exe on the PATH runs the file given by -File
        /// with sh.
        /// </summary>
        [Fact]
        public void AnEventCommandWithAnEmbeddedScriptRunsOnTheJobsFiles()
        {
            var bin = Directory.CreateDirectory(Path.Combine(root, "bin")).FullName;
            Executable(Path.Combine(bin, "powershell.exe"), "exec /bin/sh \"$4\"");
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            var events = Path.Combine(root, "events.txt");
            var script = new ScriptCommandOperationInfo { ScriptCommandType = ScriptCommandOperationInfo.ScriptCommandTypes.Powershell, IsEmbeddedScriptContent = true };
            script.SetActualScriptValue("printf '%s' {%FilePathes%} > '" + events + "'");
            var action = LoadJob(new OutputInfo { OutputMode = OutputInfo.OutputModes.Overwrite }, Source("a.txt"));
            // The engine takes the event commands of a job with files from its multiple file options.
            action.Command.MultipleFileOutputOptions.BeforeProcessingCommand = new OutputEventCommandInfo
            {
                OutputEvent = OutputEventCommandInfo.OutputEvents.BeforeProcessing,
                IsEnabled = true,
                Command = script
            };

            var result = Run(action);

            Assert.Equal(ExecutionStates.Success, result.EventCommandBefore.ExecutionState);
            Assert.Equal(Path.Combine(source, "a.txt"), File.ReadAllText(events));
            Assert.Equal("a.txt done", File.ReadAllText(Path.Combine(source, "a.txt")));
            Assert.Empty(Directory.GetFiles(work, "*", SearchOption.AllDirectories));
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

        private class ScriptOperatorFactory : IOperatorFactory
        {
            public OperatorBase GetOperator(OperationInfo operationInfo)
            {
                return new ScriptCommandOperator((ScriptCommandOperationInfo)operationInfo);
            }
        }

        /// <summary>
        /// The job file written and loaded back; the script operation (appending " done") and the
        /// event commands are added after loading, as in <see cref="EngineTests"/>.
        /// </summary>
        private EngineActionSettings LoadJob(OutputInfo output, params string[] files)
        {
            output.BeforeProcessingCommand = output.AfterProcessingCommand = null;
            var multiple = output.Clone();
            multiple.OutputType = OutputInfo.OutputTypes.Multiple;
            multiple.BeforeProcessingCommand = multiple.AfterProcessingCommand = null;
            var action = new EngineActionSettings { Command = new CommandInfo { SingleFileOutputOptions = output, MultipleFileOutputOptions = multiple } };
            foreach (var file in files)
                action.Files.Add(new EngineFileMetaInfo(new FileMetaInfo(file)));

            action = EngineActionSettings.LoadFromXml(action.SaveToXml());
            var scriptPath = Path.Combine(root, "script.sh");
            Executable(scriptPath, "printf ' done' >> \"$1\"");
            action.Command.Operations.Add(new ScriptCommandOperationInfo
            {
                ScriptCommandType = ScriptCommandOperationInfo.ScriptCommandTypes.Executable,
                ScriptPath = scriptPath
            });
            return action;
        }

        private static void Executable(string path, string line)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + line + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
        }

        private string Source(string name)
        {
            var path = Path.Combine(source, name);
            File.WriteAllText(path, name);
            return path;
        }
    }
}
