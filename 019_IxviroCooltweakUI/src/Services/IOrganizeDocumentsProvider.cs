/*
 * Contract for the workflow step that gathers and orders documents within a context, plus the set
 * of per-file error kinds.
 */
using System.Collections.Generic;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Publishing;

namespace Ixviro.Cooltweak.UI.Services
{
    public interface IOrganizeDocumentsProvider : IWorkflowServiceProvider
    {
        /// <summary>
        /// Accepted documents are returned, and the ones turned away come back through the out
        /// list.
        /// </summary>
        IList<UserDocumentVM> GetDocuments(OrganizeDocumentContext context, out IList<RejectedDocumentVM> rejectedFiles);
        /// <summary>
        /// Takes an existing document list and the context and returns the refreshed list.
        /// </summary>
        IList<UserDocumentVM> RefreshDocuments(IList<UserDocumentVM> documents,OrganizeDocumentContext context);
        IList<UserDocumentVM> GetSelectedDocuments();
        void SetSelectedDocuments(IList<UserDocumentVM> documents);
        OrganizeDocumentContext GetContext();
    }

    /// <summary>
    /// None marks a file without error; the other members name why a file was refused.
    /// </summary>
    public enum OrganizeDocumentsFileErrors
    {
        None,
        InvalidImageFile,
        UnsupportedFormat,
        WeightTooLarge,
        DimensionsTooLarge,
    }
}
