/*
 * Publishes files as Flickr album photos by running a workflow inside a modal WorkflowWindow, then
 * maps the workflow's report back onto the input files. ProcessFilesInternal builds a dictionary
 * of placeholder results keyed by FullName and passes the file list to the Flickr workflow. It
 * starts and shows the window, then searches the workflow items for a ProcessSummaryVM. Each
 * processed document listed there replaces the placeholder for its file, and the dictionary's
 * values are returned.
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
    public class FlickrPublishOperator : ServicePublishingOperatorBase
    {
        public WorkflowWindow PublishWindow { get; protected set; }

        /// <summary>
        /// Narrows base Parameters to FlickrPublishOperationInfo; a base object of any other type
        /// reads as null.
        /// </summary>
        public FlickrPublishOperationInfo Parameters { get { return base.Parameters as FlickrPublishOperationInfo; } }

        public FlickrPublishOperator(FlickrPublishOperationInfo operation)
            : base(operation)
        {
            this.PublishWindow = new WorkflowWindow();
        }

        /// <summary>
        /// Each file gets an Undefined result first, so files the workflow leaves out are still
        /// reported.
        /// </summary>
        protected override IList<OperationResult> ProcessFilesInternal(IList<EngineFileMetaInfo> files, EngineMultipleContext context)
        {
            var results = new Dictionary<string, OperationResult>();

            foreach (var fileMeta in files)
            {
                // A repeated FullName in files makes Add throw here, so each input path must be
                // unique.
                results.Add(fileMeta.FullName, new OperationResult
                {
                    File = fileMeta,
                    Parameters = this.Parameters,
                    ExecutionState = ExecutionStates.Undefined
                });
            }

            var workflow = WorkflowManager.GetFilesWorkflow(WorkflowManager.FilesWorkflows.FlickrAlbumPhotosPublishing, files);

            this.PublishWindow.SetWorkflow(workflow);

            ProcessSummaryVM processSummary;
            this.PublishWindow.Start();
            this.PublishWindow.ShowDialog();
            // The summary is searched for only after ShowDialog returns, and the first
            // ProcessSummaryVM among the items is used.
            processSummary = workflow.Items.Where(i => i is ProcessSummaryVM).FirstOrDefault() as ProcessSummaryVM;
            // With no summary or no processed list, every file stays Undefined.
            if (processSummary == null || processSummary.Provider.ProcessedDocuments == null) return results.Values.ToList();

            foreach (var fileResult in processSummary.Provider.ProcessedDocuments)
            {
                // Only reported files that match an input FullName replace the Undefined entry.
                if (fileResult.File == null || fileResult.File.File == null || !results.ContainsKey(fileResult.File.FullName)) continue;
                // Example: with three inputs, and two of them listed in the summary, two entries
                // take the workflow's state and one stays Undefined.
                results[fileResult.File.FullName] = new OperationResult(fileResult) { Parameters = this.Parameters };
            }

            return results.Values.ToList();
        }

        /// <summary>
        /// Left empty; all of this operator's publishing is driven from ProcessFilesInternal.
        /// </summary>
        protected override void ProcessFilesWorkerInternalAsync(object data)
        {
        }
    }
}
