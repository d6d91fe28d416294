using System;
using System.IO;
using System.Linq;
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
    public class OperatorPreviewTests : EngineJobBase
    {
        /// <summary>
        /// The preview folder is given relative to the source folder (see
        /// <see cref="EngineJobBase.RunInSource"/>).
        /// </summary>
        [Fact]
        public void APreviewJobWritesItsResultUnderTheNameTheEditorLooksFor()
        {
            var outputFilename = String.Concat(Guid.NewGuid(), ".txt");
            var output = new OutputInfo
            {
                OutputMode = OutputInfo.OutputModes.Custom,
                NewFileMoveRule = new MoveOutputRule { Target = MoveOutputRule.MoveTargets.New, IsNewWindowOpened = false, DirectoryPath = "preview" },
                NewFileRenameRule = new RenameOutputRule { Target = RenameOutputRule.RenameTargets.New, Pattern = outputFilename }
            };
            var action = LoadJob(new EngineActionSettings { IsInternal = true, Command = new CommandInfo { SingleFileOutputOptions = output, MultipleFileOutputOptions = output } },
                                 Script(AppendDone), Source("a.txt"));

            var result = RunInSource(action);

            Assert.Equal(ExecutionStates.Success, result.Commands.Single().ExecutionState);
            Assert.Equal("a.txt done", File.ReadAllText(Path.Combine(source, "preview", outputFilename)));
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(source, "a.txt")));
        }
    }
}
