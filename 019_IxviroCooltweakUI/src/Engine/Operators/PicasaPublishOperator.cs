/*
 * Publishes files as Picasa album photos through a modal workflow window and reports every input
 * file. Any file the workflow does not confirm is reported as failed. ProcessFilesInternal marks
 * each file as Error by FullName and runs the Picasa workflow in PublishWindow. Once the dialog
 * returns, it copies in results from the first ProcessSummaryVM among the workflow items, one for
 * each processed document that matches an input.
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
    public class PicasaPublishOperator : ServicePublishingOperatorBase
    {
        public WorkflowWindow PublishWindow { get; protected set; }

        /// <summary>
        /// Narrows base Parameters to PicasaPublishOperationInfo; the as-cast gives null for any
        /// other type.
        /// </summary>
        public PicasaPublishOperationInfo Parameters { get { return base.Parameters as PicasaPublishOperationInfo; } }

        public PicasaPublishOperator(PicasaPublishOperationInfo operation)
            : base(operation)
        {
            PublishWindow = new WorkflowWindow();
        }

        protected override IList<OperationResult> ProcessFilesInternal(IList<EngineFileMetaInfo> files, EngineMultipleContext context)
        {
            // Every file starts as Error, so a missing summary, a null document list or an
            // unreported file all end up counted as failures.
            IDictionary<string, OperationResult> failedResults = new Dictionary<string, OperationResult>();

            foreach (var file in files)
            {
                // A duplicate FullName among the inputs makes Add throw before the window opens.
                failedResults.Add(file.FullName, new OperationResult()
                {
                    File = file,
                    Parameters = Parameters,
                    ExecutionState = ExecutionStates.Error
                });
            }

            // display progress&cancel window
            var picasaPublishWorkflow = WorkflowManager.GetFilesWorkflow(WorkflowManager.FilesWorkflows.PicasaAlbumPhotosPublishing, files);
            PublishWindow.SetWorkflow(picasaPublishWorkflow);
            PublishWindow.Start();
            PublishWindow.ShowDialog();

            // Only the first ProcessSummaryVM is used, and it is looked up after ShowDialog
            // returns.
            ProcessSummaryVM summaryVM = picasaPublishWorkflow.Items.Where(i => i is ProcessSummaryVM).FirstOrDefault() as ProcessSummaryVM;

            if (summaryVM != null && summaryVM.Provider.ProcessedDocuments != null)
            {
                foreach (var item in summaryVM.Provider.ProcessedDocuments)
                {
                    // Example: with inputs a and b and only a listed, a takes the workflow's state
                    // and b stays Error. Listed files that are not inputs, or that lack a File,
                    // are ignored.
                    if (item.File != null && item.File.File != null && failedResults.ContainsKey(item.File.FullName))
                    {
                        failedResults[item.File.FullName] = new OperationResult(item) { Parameters = Parameters };
                    }
                }
            }

            return failedResults.Values.ToList();
        }

        /// <summary>
        /// Has no body; all work is done in ProcessFilesInternal.
        /// </summary>
        protected override void ProcessFilesWorkerInternalAsync(object data)
        {
        }
    }
}
