/*
 * Publishes files as Picasa album photos through a workflow window, and returns one
 * OperationResult per input file, defaulting each to ExecutionStates.Unknown. ProcessFilesInternal
 * seeds the results by FullName and runs the Picasa workflow window modally. It then lets the
 * first ProcessSummaryVM found in the workflow items replace the seeded entry for each file it
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.UI.Windows;
using Ixviro.Cooltweak.UI.Controls.Publishing;

namespace Ixviro.Cooltweak.UI.Engine.Operators
{
    public class PicasaPublishOperator : ServicePublishingOperatorBase
    {
        public WorkflowWindow PublishWindow { get; protected set; }

        /// <summary>
        /// Narrows base Parameters to the Picasa type; null if the base holds another type.
        /// </summary>
        public PicasaPublishOperationInfo Parameters { get { return base.Parameters as PicasaPublishOperationInfo; } }

        public PicasaPublishOperator(PicasaPublishOperationInfo operation)
            : base(operation)
        {
            this.PublishWindow = new WorkflowWindow();
        }

        protected override IList<OperationResult> ProcessFilesInternal(IList<EngineFileMetaInfo> files, EngineMultipleContext context)
        {
            var results = new Dictionary<string, OperationResult>();

            foreach (var fileMeta in files)
            {
                // Add throws on a duplicate FullName, so the input files must have distinct paths.
                results.Add(fileMeta.FullName, new OperationResult
                {
                    File = fileMeta,
                    Parameters = this.Parameters,
                    ExecutionState = ExecutionStates.Unknown
                });
            }

            var workflow = WorkflowManager.GetFilesWorkflow(WorkflowManager.FilesWorkflows.PicasaAlbumPhotosPublishing, files);

            this.PublishWindow.SetWorkflow(workflow);

            ProcessSummaryVM processSummary;
            this.PublishWindow.Start();
            this.PublishWindow.ShowDialog();
            processSummary = workflow.Items.Where(i => i is ProcessSummaryVM).FirstOrDefault() as ProcessSummaryVM;
            // With no summary, or a summary whose document list is null, every file is returned as
            // Unknown.
            if (processSummary == null || processSummary.Provider.ProcessedDocuments == null) return results.Values.ToList();

            foreach (var fileResult in processSummary.Provider.ProcessedDocuments)
            {
                // A document is skipped if it has no File, has an empty path, or has a FullName
                // that is not among the inputs. Example: inputs x and y with only x reported give
                // x the workflow's result, while y stays Unknown.
                if (fileResult.File == null || String.IsNullOrEmpty(fileResult.File.File.Path) || !results.ContainsKey(fileResult.File.FullName)) continue;
                results[fileResult.File.FullName] = new OperationResult(fileResult) { Parameters = this.Parameters };
            }

            return results.Values.ToList();
        }

        /// <summary>
        /// Has no body; publishing happens in ProcessFilesInternal through the window.
        /// </summary>
        protected override void ProcessFilesWorkerInternalAsync(object data)
        {
        }
    }
}
