/*
 * Posts files through the Twitter all-photos workflow shown in a modal WorkflowWindow, and returns
 * one OperationResult per input file, defaulting to ExecutionStates.Unknown. ProcessFilesInternal
 * seeds the results by FullName and runs the window. It then overwrites a seeded entry for each
 * document that the first ProcessSummaryVM in the workflow items reports under a known FullName.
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
    public class TwitterPublishOperator : ServicePublishingOperatorBase
    {
        public WorkflowWindow PublishWindow { get; protected set; }

        /// <summary>
        /// Narrows base Parameters to TwitterPublishOperationInfo; null for a different runtime
        /// type.
        /// </summary>
        public TwitterPublishOperationInfo Parameters { get { return base.Parameters as TwitterPublishOperationInfo; } }

        public TwitterPublishOperator(TwitterPublishOperationInfo operation)
            : base(operation)
        {
            this.PublishWindow = new WorkflowWindow();
        }

        protected override IList<OperationResult> ProcessFilesInternal(IList<EngineFileMetaInfo> files, EngineMultipleContext context)
        {
            var results = new Dictionary<string, OperationResult>();

            foreach (var fileMeta in files)
            {
                // Add throws if two inputs share a FullName, so the input paths must be unique.
                results.Add(fileMeta.FullName, new OperationResult
                {
                    File = fileMeta,
                    Parameters = this.Parameters,
                    ExecutionState = ExecutionStates.Unknown
                });
            }

            var workflow = WorkflowManager.GetFilesWorkflow(WorkflowManager.FilesWorkflows.TwitterAllPhotosPublishing, files);

            ProcessSummaryVM processSummary;
            this.PublishWindow.SetWorkflow(workflow);
            this.PublishWindow.Start();
            this.PublishWindow.ShowDialog();
            processSummary = workflow.Items.Where(i => i is ProcessSummaryVM).FirstOrDefault() as ProcessSummaryVM;
            // A missing summary or a null document list leaves every file Unknown.
            if (processSummary == null || processSummary.Provider.ProcessedDocuments == null) return results.Values.ToList();

            foreach (var fileResult in processSummary.Provider.ProcessedDocuments)
            {
                // A document is skipped when its File is null, its path is empty, or its FullName
                // was not an input. Example: two inputs with one reported give one workflow result
                // and one Unknown.
                if (fileResult.File == null || String.IsNullOrEmpty(fileResult.File.File.Path) || !results.ContainsKey(fileResult.File.FullName)) continue;
                results[fileResult.File.FullName] = new OperationResult(fileResult) { Parameters = this.Parameters };
            }

            return results.Values.ToList();
        }

        /// <summary>
        /// Has no body; the class does its work in ProcessFilesInternal.
        /// </summary>
        protected override void ProcessFilesWorkerInternalAsync(object data)
        {
        }
    }
}
