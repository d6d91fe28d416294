/*
 * Publishes files to a 500px gallery through a workflow hosted in a modal WorkflowWindow,
 * returning one OperationResult per input file that defaults to ExecutionStates.Unknown.
 * ProcessFilesInternal seeds results by FullName and runs the gallery workflow. Each processed
 * document that the first ProcessSummaryVM in the workflow items lists for a known file replaces
 * that file's seeded entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Publishing;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Cooltweak.UI.Windows;

namespace Ixviro.Cooltweak.UI.Engine.Operators
{
    public class Web500pxPublishOperator : ServicePublishingOperatorBase
    {
        public WorkflowWindow PublishWindow { get; protected set; }

        /// <summary>
        /// Narrows base Parameters to Web500pxPublishOperationInfo; null if the base holds another
        /// type.
        /// </summary>
        public Web500pxPublishOperationInfo Parameters { get { return base.Parameters as Web500pxPublishOperationInfo; } }

        public Web500pxPublishOperator(Web500pxPublishOperationInfo operation)
            : base(operation)
        {
            this.PublishWindow = new WorkflowWindow();
        }

        protected override IList<OperationResult> ProcessFilesInternal(IList<EngineFileMetaInfo> files, EngineMultipleContext context)
        {
            var results = new Dictionary<string, OperationResult>();

            foreach (var fileMeta in files)
            {
                // A repeated FullName among the files makes Add throw, so the input paths must be
                // unique.
                results.Add(fileMeta.FullName, new OperationResult
                {
                    File = fileMeta,
                    Parameters = this.Parameters,
                    ExecutionState = ExecutionStates.Unknown
                });
            }

            var workflow = WorkflowManager.GetFilesWorkflow(WorkflowManager.FilesWorkflows.Web500pxGalleryPhotosPublishing, files);

            this.PublishWindow.SetWorkflow(workflow);

            ProcessSummaryVM processSummary;
            this.PublishWindow.Start();
            this.PublishWindow.ShowDialog();
            processSummary = workflow.Items.Where(i => i is ProcessSummaryVM).FirstOrDefault() as ProcessSummaryVM;
            // Without a summary or its document list, every file is returned as Unknown.
            if (processSummary == null || processSummary.Provider.ProcessedDocuments == null) return results.Values.ToList();

            foreach (var fileResult in processSummary.Provider.ProcessedDocuments)
            {
                // A document is ignored if it has no File, an empty path, or an unknown FullName.
                // Example: inputs m and n with only m reported give m the workflow's state and
                // leave n Unknown.
                if (fileResult.File == null || String.IsNullOrEmpty(fileResult.File.File.Path) || !results.ContainsKey(fileResult.File.FullName)) continue;
                results[fileResult.File.FullName] = new OperationResult(fileResult) { Parameters = this.Parameters };
            }
            return results.Values.ToList();
        }

        /// <summary>
        /// Has no body; all work runs in ProcessFilesInternal.
        /// </summary>
        protected override void ProcessFilesWorkerInternalAsync(object data)
        {
        }
    }
}
