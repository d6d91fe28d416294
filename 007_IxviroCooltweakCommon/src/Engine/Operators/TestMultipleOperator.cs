/*
 * Copies a file into the operator scratch folder when files are processed one at a time. For a
 * batch, it runs a worker that walks the files, pausing two seconds on each, adding a bare result
 * per file and reporting progress. The worker expects string job data, which matches the empty
 * string that ProcessFilesInternal passes. Progress goes out as a batch-start event, a start and
 * an end event for each file, and a batch-finish event, and the loop stops early when cancellation
 * is pending.
 */
namespace Ixviro.Cooltweak.Common.Engine.Operators
{
  using Ixviro.Cooltweak.Configuration;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.IO;
  using System.Linq;
  using System.Media;
  using System.Threading;

  public class TestMultipleOperator : MultipleOperatorBase
  {
    public TestMultipleOperator(OperationInfo operation)
      : base(operation)
    {
    }

    protected override FileProcessingResults ProcessFileInternal(EngineFileMetaInfo file, EngineContext context)
    {
      string temporarilySaveToFile = string.Empty;

      FileProcessingResults result = new FileProcessingResults();

      // Without an operator scratch folder there is nowhere to copy the file, so it is reported as
      // an error.
      if (string.IsNullOrEmpty(context.OperatorTemporaryDirectory))
      {
        result.ExecutionState = ExecutionStates.Error;
        return result;
      }

      temporarilySaveToFile = string.Format("{0}\\{1}", context.OperatorTemporaryDirectory, file.Name);

      // A file of the same name already in the scratch folder leaves the copy a free name.
      lock (UniqueFileCheckerLock)
      {
        temporarilySaveToFile = Engine.GetFileUniqueName(temporarilySaveToFile);
        File.Copy(file.FullName, temporarilySaveToFile);
      }

      result.ExecutionState = ExecutionStates.Success;
      return result;
    }

    protected override IList<OperationResult> ProcessFilesInternal(IList<EngineFileMetaInfo> files, EngineMultipleContext context)
    {
      // An empty string is passed as the job data and is read back as the message in the worker.
      return this.ProcessFilesInternalAsync<string>(files, context, "");
    }

    protected override void ProcessFilesWorkerInternalAsync(object data)
    {
      ProcessFilesInternalAsyncData asyncProcessData = data as ProcessFilesInternalAsyncData;
      IList<EngineFileMetaInfo> files = asyncProcessData.Files;
      // This cast must match the string type argument given in ProcessFilesInternal; any other job
      // data type would make it null and the read fail.
      string message = (asyncProcessData as ProcessFilesInternalAsyncData<string>).Data;
      BackgroundWorker worker = asyncProcessData.Worker;
      int fileCounter = 0;

      worker.ReportProgress(0, new FilesProcessEventsArgs()
      {
        IsOperationCancellable = true,
        OperatorLabel = "Test Operator",
        Title = "Preparing Test Operator",
        Description = string.Format("We have {0} files to handle..", files.Count),
        Files = files,
      });
      
      EngineFileMetaInfo currentFile;

      foreach (EngineFileMetaInfo file in files)
      {
        currentFile = file;

        worker.ReportProgress(0,
          new FileProcessEventsArgs()
          {
            Description = "Handling file",
            File = currentFile,
            Status = "Handling"
          });

        Thread.Sleep(2000);

        OperationResult operationResult = new OperationResult();
        operationResult.File = currentFile;
        // Each result carries only its file; its execution state is left at its default.
        asyncProcessData.Results.Add(operationResult);

        // The counter is read before it is increased, so the first, fourth and seventh files
        // (counter 0, 3, 6, remainder 0) take the else branch and report Milestone, while the rest
        // report "-".
        if (fileCounter++ % 3 != 0)
        {
          worker.ReportProgress(100,
            new FileProcessEventsArgs()
            {
              Description = "File Handled",
              File = currentFile,
              Status = "-"
            });
        }
        else
        {
          worker.ReportProgress(100,
            new FileProcessEventsArgs()
            {
              Description = "File Handled",
              File = currentFile,
              Status = "Milestone"
            });
        }

        // Cancellation is checked only after a file is handled, so the current file always
        // finishes and gets its result.
        if (worker.CancellationPending == true)
        {
          break;
        }
      }

      // The finishing message reports the full file count even when the loop stopped early on
      // cancellation.
      worker.ReportProgress(100, new FilesProcessEventsArgs()
      {
        IsOperationCancellable = true,
        OperatorLabel = "Test Operator Finished",
        Title = "Finishing Test Operator",
        Description = string.Format("Proccessed {0} file", files.Count),
        Files = files,
      });
    }
  }
}
