using System;
using System.IO;
using System.Linq;
using Ixviro.Cooltweak.Configuration;
using Xunit;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// The engine's job reaches its files: a move folder with a space, a resize in percent and an
    /// event command with an embedded script. Jobs are built by <see cref="EngineJobBase"/>.
    /// </summary>
    // One collection with the other classes that set the process's current directory or its PATH.
    [Collection("CurrentDirectory")]
    public class EngineJobFilesTests : EngineJobBase
    {
        /// <summary>
        /// The relative move folder resolves against the source folder (see
        /// <see cref="EngineJobBase.RunInSource"/>).
        /// </summary>
        [Fact]
        public void AJobWhoseMoveFolderHasASpaceRunsToItsFiles()
        {
            var output = new OutputInfo
            {
                OutputMode = OutputInfo.OutputModes.Custom,
                NewFileMoveRule = new MoveOutputRule { Target = MoveOutputRule.MoveTargets.New, DirectoryPath = "Picture Tune" }
            };
            var action = LoadJob(Script(AppendDone), output, Source("a.txt"));

            var result = RunInSource(action);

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
            OnPath("powershell.exe", "exec /bin/sh \"$4\"");
            var events = Path.Combine(root, "events.txt");
            var script = new ScriptCommandOperationInfo { ScriptCommandType = ScriptCommandOperationInfo.ScriptCommandTypes.Powershell, IsEmbeddedScriptContent = true };
            script.SetActualScriptValue("printf '%s' {%FilePathes%} > '" + events + "'");
            var action = LoadJob(Script(AppendDone), new OutputInfo { OutputMode = OutputInfo.OutputModes.Overwrite }, Source("a.txt"));
            // A one-file job takes its event commands from its single file options.
            action.Command.SingleFileOutputOptions.BeforeProcessingCommand = new OutputEventCommandInfo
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
    }
}
