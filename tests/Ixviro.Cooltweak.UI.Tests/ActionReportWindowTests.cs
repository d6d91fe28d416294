/*
 * Builds an engine results document of five files, each with a Resize and a Conversion operation.
 * It loads that document into the report window's view model and checks how the files are counted,
 * flagged and numbered.
 */
using System.Linq;
using System.Xml.Linq;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Cooltweak.UI.Windows;
using Xunit;

namespace Ixviro.Cooltweak.UI.Tests
{
    public class ActionReportWindowTests
    {
        // The report window over the engine's end report: a file done with warnings counts as
        // processed; file rows are numbered from 0 (renumbered on change), operations from 1.
        [Fact]
        public void ReportCountsItsFilesByStateAndNumbersItsRows()
        {
            var results = new XElement("CommandResults");
            foreach (var state in new[] { "Success", "DoneWithWarning", "Skipped", "Error", "Error" })
                results.Add(new XElement("result", new XElement("DurationMs", new XAttribute("LastExecutionState", state)),
                    new XElement("operations", new XElement("operation", new XElement("type", "Resize")), new XElement("operation", new XElement("type", "Conversion")))));
            var vm = new ActionReportWindowVM();
            vm.LoadReport(new EngineProcessResultsXmlDocumentObject(new XDocument(new XElement("EngineProcessResults", new XAttribute("Version", 1), results))));
            var report = vm.Report;

            // Worked counts from the five states: Success and DoneWithWarning make 2 processed,
            // one Skipped, two Error, 5 in all. Rows keep input order, so Files[2] is the skipped
            // file and Files[3] the first error.
            Assert.Equal(new[] { 5, 2, 1, 2 }, new[] { report.TotalFileCount, report.ProcessedFileCount, report.SkippedFileCount, report.ErrorFileCount });
            Assert.True(report.IsSkippedLineVisible && report.IsErrorLineVisible && report.Files[3].IsError && report.Files[2].IsSkipped);
            Assert.Equal(new[] { 1, 2 }, report.Files[0].Operations.Select(o => o.Index));

            // Removing the first row leaves four rows, which are numbered 0 to 3 again. The new
            // first row, with index 0, is even.
            report.Files.RemoveAt(0);
            Assert.Equal(new[] { 0, 1, 2, 3 }, report.Files.Select(f => f.Index));
            Assert.True(report.Files[0].IsEven);
        }
    }
}
