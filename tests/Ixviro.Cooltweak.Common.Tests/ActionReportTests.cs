using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Core;
using Xunit;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// The engine's end report: the engine program writes the action's result for the editor's
    /// ViewActionReport mode, which reads it back.
    /// </summary>
    public class ActionReportTests : IDisposable
    {
        private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void EndReportIsReadBackWithItsFiles()
        {
            var file = Path.Combine(root, "a.txt");
            File.WriteAllText(file, "a");
            var script = Path.Combine(root, "script.sh");
            EngineJobBase.Executable(script, "exit 0");
            var command = new CommandInfo { SingleFileOutputOptions = new OutputInfo { OutputMode = OutputInfo.OutputModes.Custom, NewFileRenameRule = new RenameOutputRule { Pattern = "<<name>>-new.<<extension>>" } } };
            command.Operations.Add(new ScriptCommandOperationInfo { ScriptCommandType = ScriptCommandOperationInfo.ScriptCommandTypes.Executable, ScriptPath = script });
            var action = new EngineActionSettings { Command = command };
            action.Files.Add(new EngineFileMetaInfo(new FileMetaInfo(file)));
            var user = new UserSettings();
            user.Preferences.WorkingDirectory = Directory.CreateDirectory(Path.Combine(root, "work")).FullName;
            ActionResult result;
            using (var engine = new Engine.Engine(new ApplicationSettings(), user, action, new OperatorFactoryWithoutUI()))
                result = engine.ProcessActionAsync();
            var path = Path.Combine(root, "report_PDT.data");

            // The engine's details click, then the editor's ViewActionReport.
            new EngineProcessResultsXmlDocumentObject(result).SaveToXmlDocument().Save(path, Encoding.Unicode);
            var report = new EngineProcessResultsXmlDocumentObject(XDocument.Load(path));

            Assert.Equal(ExecutionStates.Success, report.ExecutionState);
            var fileResult = Assert.Single(report.Results);
            Assert.Equal(file, fileResult.SourceFilePath);
            Assert.Equal(ExecutionStates.Success, fileResult.ExecutionState);
            Assert.Equal(Path.Combine(root, "a-new.txt"), fileResult.ProcessedFilePath);
            Assert.Equal(OperationTypes.ScriptCommand, Assert.Single(fileResult.Operations).OperationType);
        }
    }
}
