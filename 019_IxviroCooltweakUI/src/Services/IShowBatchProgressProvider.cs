/*
 * Contract for the batch processing step: a title, the batch documents, a busy flag, an ordering
 * switch, and starting or aborting processing.
 */
using System.Collections.Generic;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Publishing;

namespace Ixviro.Cooltweak.UI.Services
{
    public interface IShowBatchProgressProvider : IWorkflowServiceProvider
    {
        string ProcessingTitle { get; }
        IList<BatchDocumentVM> GetBatchDocuments();
        bool IsBatchProcessing { get; }
        bool IsBatchOrderingEnabled { get; set; }
        void ProcessDocuments(IList<BatchDocumentVM> documents);
        void AbortProcessing();
    }
}
