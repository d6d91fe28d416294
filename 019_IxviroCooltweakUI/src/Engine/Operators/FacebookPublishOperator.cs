/*
 * Publishes files as Facebook album photos through a modal workflow window, and reports one
 * OperationResult per input file. ProcessFilesInternal first seeds a result for each file, keyed
 * by FullName. It then hands the files to a workflow from WorkflowManager, starts and shows the
 * window, and looks for a ProcessSummaryVM among the workflow's items. Each document that summary
 * lists overwrites the seeded result for the same file.
 */
using System.Collections.Generic;
using System.Linq;
using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Publishing;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.UI.Windows;

namespace Ixviro.Cooltweak.UI.Engine.Operators
{
    public class FacebookPublishOperator : ServicePublishingOperatorBase
    {
        public WorkflowWindow PublishWindow { get; protected set; }

        /// <summary>
        /// Narrows the base Parameters to the Facebook type; the as-cast yields null if the base
        /// holds another type.
        /// </summary>
        public FacebookPublishOperationInfo Parameters { get { return base.Parameters as FacebookPublishOperationInfo; } }

        public FacebookPublishOperator(FacebookPublishOperationInfo operation)
            : base(operation)
        {
            this.PublishWindow = new WorkflowWindow();
        }

        /// <summary>
        /// Every file starts as Undefined, so files the workflow never reports still get a result.
        /// </summary>
        protected override IList<OperationResult> ProcessFilesInternal(IList<EngineFileMetaInfo> files, EngineMultipleContext context)
        {
            var results = new Dictionary<string, OperationResult>();

            foreach (var fileMeta in files)
            {
                // Dictionary.Add throws if two input files share a FullName, and it does so before
                // any window is shown.
                results.Add(fileMeta.FullName, new OperationResult
                {
                    File = fileMeta,
                    Parameters = this.Parameters,
                    ExecutionState = ExecutionStates.Undefined
                });
            }

            var workflow = WorkflowManager.GetFilesWorkflow(WorkflowManager.FilesWorkflows.FacebookAlbumPhotosPublishing, files);

            this.PublishWindow.SetWorkflow(workflow);

            ProcessSummaryVM processSummary;
            this.PublishWindow.Start();
            this.PublishWindow.ShowDialog();
            // This is read after ShowDialog returns, so it reflects whatever the workflow recorded
            // while the window was open.
            processSummary = workflow.Items.Where(i => i is ProcessSummaryVM).FirstOrDefault() as ProcessSummaryVM;
            // A missing summary or a null document list returns all files as Undefined.
            if (processSummary == null || processSummary.Provider.ProcessedDocuments == null) return results.Values.ToList();

            foreach (var fileResult in processSummary.Provider.ProcessedDocuments)
            {
                // Example: with inputs a.jpg and b.jpg and a summary listing only a.jpg, a.jpg
                // gets the workflow's result and b.jpg stays Undefined. Reported files that are
                // not among the inputs are dropped.
                if (fileResult.File == null || fileResult.File.File == null || !results.ContainsKey(fileResult.File.FullName)) continue;
                results[fileResult.File.FullName] = new OperationResult(fileResult) { Parameters = this.Parameters };
            }

            return results.Values.ToList();
        }

        /// <summary>
        /// Has no body; this class does its publishing work in ProcessFilesInternal.
        /// </summary>
        protected override void ProcessFilesWorkerInternalAsync(object data)
        {
        }
    }
}
