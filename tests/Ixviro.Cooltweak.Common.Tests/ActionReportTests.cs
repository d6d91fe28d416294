using System.IO;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core;
using Xunit;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// The engine's end report: the engine program writes the action's result for the editor's
    /// ViewActionReport mode, which reads it back.
    /// </summary>
    public class ActionReportTests : EngineJobBase
    {
        [Fact]
        public void EndReportIsReadBackWithItsFiles()
        {
            var file = Source("a.txt");
            var output = new OutputInfo { OutputMode = OutputInfo.OutputModes.Custom, NewFileRenameRule = new RenameOutputRule { Pattern = "<<name>>-new.<<extension>>" } };
            var report = ReadBackReport(Run(LoadJob(Script("exit 0"), output, file)));

            Assert.Equal(ExecutionStates.Success, report.ExecutionState);
            var fileResult = Assert.Single(report.Results);
            Assert.Equal(file, fileResult.SourceFilePath);
            Assert.Equal(ExecutionStates.Success, fileResult.ExecutionState);
            Assert.Equal(Path.Combine(source, "a-new.txt"), fileResult.ProcessedFilePath);
            Assert.Equal(OperationTypes.ScriptCommand, Assert.Single(fileResult.Operations).OperationType);
        }
    }
}
