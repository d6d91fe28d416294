/*
 * Read-only results of a finished run: each file's outcome, the file count, the total bytes and
 * the elapsed time.
 */
using System;
using System.Collections.Generic;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Services
{
    public interface IProcessSummaryProvider : IWorkflowServiceProvider
    {
        IList<FileExecutionResult> ProcessedDocuments { get; }
        int ProcessedFileCount { get; }
        long ProcessedFileByteWeight { get; }
        TimeSpan ProcessingDuration { get; }
    }
}
