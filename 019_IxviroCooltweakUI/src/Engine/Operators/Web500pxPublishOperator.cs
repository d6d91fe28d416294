/*
 * Publishes files to 500px through the album-photos workflow in a modal WorkflowWindow and reports
 * every input file, counting anything unconfirmed as failed. ProcessFilesInternal marks each file
 * Error under its FullName and starts and shows the window. Afterwards it swaps in results from
 * the first ProcessSummaryVM in the workflow items, for each processed document that matches an
 * input.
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
    public class Web500pxPublishOperator : ServicePublishingOperatorBase
    {
        public WorkflowWindow PublishWindow { get; protected set; }

        /// <summary>
        /// Narrows base Parameters to the 500px type; the as-cast gives null for any other type.
        /// </summary>
        public Web500pxPublishOperationInfo Parameters { get { return base.Parameters as Web500pxPublishOperationInfo; } }

        public Web500pxPublishOperator(Web500pxPublishOperationInfo operation)
            : base(operation)
        {
            PublishWindow = new WorkflowWindow();
        }

        protected override IList<OperationResult> ProcessFilesInternal(IList<EngineFileMetaInfo> files, EngineMultipleContext context)
        {
            // Error is the default, so a cancelled run, a missing summary or an unreported file is
            // reported as a failure.
            IDictionary<string, OperationResult> failedResults = new Dictionary<string, OperationResult>();

            foreach (var file in files)
            {
                // Two inputs with the same FullName make Add throw before the window appears.
                failedResults.Add(file.FullName, new OperationResult()
                {
                    File = file,
                    Parameters = Parameters,
                    ExecutionState = ExecutionStates.Error
                });
            }

            // display progress&cancel window
            var web500pxPublishWorkflow = WorkflowManager.GetFilesWorkflow(WorkflowManager.FilesWorkflows.Web500pxAlbumPhotosPublishing, files);
            PublishWindow.SetWorkflow(web500pxPublishWorkflow);
            PublishWindow.Start();
            PublishWindow.ShowDialog();

            // Looked up after ShowDialog returns; only the first ProcessSummaryVM is considered.
            ProcessSummaryVM summaryVM = web500pxPublishWorkflow.Items.Where(i => i is ProcessSummaryVM).FirstOrDefault() as ProcessSummaryVM;

            if (summaryVM != null && summaryVM.Provider.ProcessedDocuments != null)
            {
                foreach (var item in summaryVM.Provider.ProcessedDocuments)
                {
                    // Example: with inputs r and s and only r listed, r takes the workflow's
                    // result and s stays Error. Unknown names or missing Files are skipped.
                    if (item.File != null && item.File.File != null && failedResults.ContainsKey(item.File.FullName))
                    {
                        failedResults[item.File.FullName] = new OperationResult(item) { Parameters = Parameters };
                    }
                }
            }

            return failedResults.Values.ToList();

        }

        /// <summary>
        /// Has no body; this class publishes inside ProcessFilesInternal.
        /// </summary>
        protected override void ProcessFilesWorkerInternalAsync(object data)
        {
        }

    }
}
