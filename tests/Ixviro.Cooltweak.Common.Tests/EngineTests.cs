/*
 * Checks how the engine runs a job that has been loaded back, under custom output rules. Each test
 * builds an OutputInfo and hands it to LoadJob from EngineJobBase, together with the AppendDone
 * script and the source files. It then calls Run and inspects the per-file command states and what
 * is left in the source and work folders. The assertions expect each source file to hold its own
 * name, and each processed copy to hold that name followed by " done", which tells originals from
 * outputs.
 */
using System.IO;
using System.Linq;
using Ixviro.Cooltweak.Configuration;
using Xunit;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// The engine's job as the engine program runs it: the job file the editor writes is loaded
    /// back, and the engine processes its files with the command's script and output rules.
    /// </summary>
    public class EngineTests : EngineJobBase
    {
        [Fact]
        public void RenameRulesRenameTheOriginalAndPlaceTheProcessedFileBesideIt()
        {
            var output = new OutputInfo
            {
                OutputMode = OutputInfo.OutputModes.Custom,
                OriginalFileRenameRule = new RenameOutputRule { Pattern = "<<name>>-orig.<<extension>>" },
                NewFileRenameRule = new RenameOutputRule { Pattern = "<<name>>-<<counter>>.<<extension>>" }
            };
            // missing.txt is built from the source folder path but is never created through
            // Source, so the job names a file that does not exist.
            var action = LoadJob(Script(AppendDone), output, Source("a.txt"), Source("b.txt"), Path.Combine(source, "missing.txt"));

            var result = Run(action);

            Assert.Equal(ExecutionStates.Success, result.ExecutionState);
            // Sorting by enum value makes the check ignore the order in which files were
            // processed. The nonexistent file is expected to be Skipped while the action as a
            // whole still reports Success.
            Assert.Equal(new[] { ExecutionStates.Success, ExecutionStates.Success, ExecutionStates.Skipped },
                         result.Commands.Select(c => c.ExecutionState).OrderBy(s => s).ToArray());
            // The counter numbers processed files in turn: a.txt gets 0 and b.txt gets 1. The
            // skipped file yields no output and no orig copy.
            Assert.Equal(new[] { "a-0.txt", "a-orig.txt", "b-1.txt", "b-orig.txt" },
                         Directory.GetFiles(source).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(source, "a-orig.txt")));
            Assert.Equal("a.txt done", File.ReadAllText(Path.Combine(source, "a-0.txt")));
            // OutputFilePath is expected to be the full path of the renamed processed file, not of
            // the source file.
            Assert.Equal(Path.Combine(source, "b-1.txt"), result.Commands.Single(c => c.File.Name == "b.txt").OutputFilePath);
        }

        /// <summary>
        /// Here the original's pattern rebuilds "a.txt" exactly, so renaming the original is a
        /// no-op and must not overwrite or remove it.
        /// </summary>
        [Fact]
        public void ARenamePatternGivingTheOriginalItsOwnNameKeepsIt()
        {
            var output = new OutputInfo
            {
                OutputMode = OutputInfo.OutputModes.Custom,
                OriginalFileRenameRule = new RenameOutputRule { Pattern = "<<name>>.<<extension>>" },
                NewFileRenameRule = new RenameOutputRule { Pattern = "<<name>>-new.<<extension>>" }
            };
            var action = LoadJob(Script(AppendDone), output, Source("a.txt"));

            var result = Run(action);

            Assert.Equal(ExecutionStates.Success, result.Commands.Single().ExecutionState);
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(source, "a.txt")));
            Assert.Equal("a.txt done", File.ReadAllText(Path.Combine(source, "a-new.txt")));
        }

        [Fact]
        public void AFailingScriptLeavesTheOriginalAndNoWorkingCopy()
        {
            var output = new OutputInfo
            {
                OutputMode = OutputInfo.OutputModes.Custom,
                NewFileRenameRule = new RenameOutputRule { Pattern = "<<name>>-new.<<extension>>" }
            };
            // The script writes only to standard error, and the test expects that alone to mark
            // both the step and its command as Error.
            var action = LoadJob(Script("echo broken >&2"), output, Source("a.txt"));

            var result = Run(action);

            var command = result.Commands.Single();
            Assert.Equal(ExecutionStates.Error, command.ExecutionState);
            Assert.Equal(ExecutionStates.Error, command.Operations.Single().ExecutionState);
            Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(source).Select(Path.GetFileName));
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(source, "a.txt")));
            // No file may remain anywhere under the work folder after the failure.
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
            var action = LoadJob(Script(AppendDone), output, Source("a.txt"));

            // The rule is rejected before processing starts, and the exception is Ixviro.Core's
            // InvalidOperationException, not System's. Its message carries the validation code's
            // name.
            var error = Assert.Throws<Ixviro.Core.Exceptions.InvalidOperationException>(() => Run(action));

            Assert.Contains(GlobalValidator.CommandValidationCodes.Error_InvalidRenameNewFilePattern.ToString(), error.Message);
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(source, "a.txt")));
            Assert.Single(Directory.GetFiles(source));
        }
    }
}
