/*
 * Posts files through the Twitter photos workflow in a modal WorkflowWindow and reports every
 * input file, treating anything unconfirmed as a failure. ProcessFilesInternal marks all files as
 * Error under their FullName and runs the window. When the dialog returns, it replaces those
 * entries with results from the first ProcessSummaryVM found in the workflow items. The final
 * dictionary values are returned as the list.
 */
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Publishing;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Cooltweak.UI.Windows;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Engine.Operators
{
    public class TwitterPublishOperator : ServicePublishingOperatorBase
    {
        public WorkflowWindow PublishWindow { get; protected set; }

        /// <summary>
        /// Narrows base Parameters to the Twitter type; the as-cast yields null otherwise.
        /// </summary>
        public TwitterPublishOperationInfo Parameters { get { return base.Parameters as TwitterPublishOperationInfo; } }

        public TwitterPublishOperator(TwitterPublishOperationInfo operation)
            : base(operation)
        {
            PublishWindow = new WorkflowWindow();
        }

        protected override IList<OperationResult> ProcessFilesInternal(IList<EngineFileMetaInfo> files, EngineMultipleContext context)
        {
            // Seeding every file with Error means cancelling, a missing summary or an unreported
            // file all come back as failures.
            IDictionary<string, OperationResult> failedResults = new Dictionary<string, OperationResult>();

            foreach (var file in files)
            {
                // Add throws on a repeated FullName before any window is shown.
                failedResults.Add(file.FullName, new OperationResult()
                {
                    File = file,
                    Parameters = Parameters,
                    ExecutionState = ExecutionStates.Error
                });
            }

            // display progress&cancel window
            var twitterPublishWorkflow = WorkflowManager.GetFilesWorkflow(WorkflowManager.FilesWorkflows.TwitterPhotosPublishing, files);
            PublishWindow.SetWorkflow(twitterPublishWorkflow);
            PublishWindow.Start();
            PublishWindow.ShowDialog();

            // Read after ShowDialog returns; only the first ProcessSummaryVM in the items counts.
            ProcessSummaryVM summaryVM = twitterPublishWorkflow.Items.Where(i => i is ProcessSummaryVM).FirstOrDefault() as ProcessSummaryVM;

            if (summaryVM != null && summaryVM.Provider.ProcessedDocuments != null)
            {
                foreach (var item in summaryVM.Provider.ProcessedDocuments)
                {
                    // Example: with inputs p and q and only p listed, p takes the workflow's state
                    // and q stays Error. Documents without a File, or whose FullName is not an
                    // input, change nothing.
                    if (item.File != null && item.File.File != null && failedResults.ContainsKey(item.File.FullName))
                    {
                        failedResults[item.File.FullName] = new OperationResult(item) { Parameters = Parameters };
                    }
                }
            }

            return failedResults.Values.ToList();
        }

        /// <summary>
        /// Has no body; publishing happens in ProcessFilesInternal.
        /// </summary>
        protected override void ProcessFilesWorkerInternalAsync(object data)
        {
        }

    }
}
