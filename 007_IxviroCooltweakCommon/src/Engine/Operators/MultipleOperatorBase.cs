using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.IO;
using Ixviro.Core;
using Ixviro.Media;
using Ixviro.Cooltweak.Web;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;
using InvalidOperationException = Ixviro.Core.Exceptions.InvalidOperationException;

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
    /// <summary>
    /// Describes the process of one or more file on a system layer.
    /// </summary>
    public abstract class MultipleOperatorBase : OperatorBase, IMultipleOperator
    {
        /// <summary>
        /// Taken while a file is copied into an operator's temporary directory under a free name.
        /// </summary>
        protected static readonly object UniqueFileCheckerLock = new object();

        /// <summary>
        /// Copies the specified file into the operator's temporary directory.
        /// </summary>
        /// <param name="file">File information for setup</param>
        /// <param name="context">Current file process context.</param>
        /// <returns>Returns the result of the operation as <see cref="OperatorBase.FileProcessingResults"/> instance.</returns>
        protected override FileProcessingResults ProcessFileInternal(EngineFileMetaInfo file, EngineContext context)
        {
            // A new result starts in its default execution state until one of the branches sets
            // it.
            FileProcessingResults result = new FileProcessingResults();

            // With no temporary directory there is nowhere to copy to, so the file is reported as
            // failed rather than throwing.
            if (string.IsNullOrEmpty(context.OperatorTemporaryDirectory))
            {
                result.ExecutionState = ExecutionStates.Error;
                return result;
            }

            // The copy keeps the source file name. When two inputs share a name, the later copy
            // gets a free one, so File.Copy, called without overwrite, does not throw; the lock
            // makes the lookup and the copy one step for files processed in parallel.
            var fileDestPath = Path.Combine(context.OperatorTemporaryDirectory, file.Name);
            lock (UniqueFileCheckerLock)
            {
                fileDestPath = Engine.GetFileUniqueName(fileDestPath);
                File.Copy(file.FullName, fileDestPath);
            }
            result.ExecutionState = ExecutionStates.Success;
            return result;
        }

        /// <summary>
        /// Execute files with current operator.
        /// </summary>
        /// <param name="files">Files for process.</param>
        /// <param name="context">Current context.</param>
        /// <returns>Returns the result of the operation as <see cref="OperationResult"/> items.</returns>
        /// <exception cref="InvalidOperationException">Thrown if <see cref="OperatorBase.Parameters"/> is equals to NULL.</exception>
        /// <exception cref="InvalidOperationException">Thrwon if <paramref name="files"/> is equals to NULL.</exception>
        /// <exception cref="InvalidOperationException">Thrown if <paramref name="files"/> contains 0 items.</exception>
        /// <exception cref="InvalidOperationException">Thrwon if <paramref name="context"/> is equals to NULL.</exception>
        public virtual IList<OperationResult> ProcessFiles(IList<EngineFileMetaInfo> files, EngineMultipleContext context)
        {
            // The checks run in this order: parameters, files null, context null, then an empty
            // list. A null list and an empty list report the same reason key.
            if (Parameters == null)
            {
                throw new InvalidOperationException(Translator.GetString("InvalidOperatorParameterNotSupplied"), Translator.GetString("InvalidOperatorParameterReason_ParametersNull"));
            }

            if (files == null)
            {
                throw new InvalidOperationException(Translator.GetString("InvalidOperatorParameterNotSupplied"), Translator.GetString("InvalidOperatorParameterReason_EmptyFileList"));
            }

            if (context == null)
            {
                throw new InvalidOperationException(Translator.GetString("InvalidOperatorParameterNotSupplied"), Translator.GetString("InvalidOperatorParameterReason_FileProcessingContextNull"));
            }

            if (files.Count == 0)
            {
                throw new InvalidOperationException(Translator.GetString("InvalidOperatorParameterNotSupplied"), Translator.GetString("InvalidOperatorParameterReason_EmptyFileList"));
            }

            var temporaryResults = new List<OperationResult>();
            List<EngineFileMetaInfo> processFileList = new List<EngineFileMetaInfo>();

            // Valid files keep their input order in the list handed to ProcessFilesInternal.
            foreach (var file in files)
            {
                // A file fails when any link in File.File is null, when it is missing on disk,
                // when it has no format, or when the parameters do not support its format. Each
                // failure still yields one result, so callers get an entry for every rejected
                // input.
                if (file.File == null || file.File.File == null || !file.File.File.Exists || file.Format == null || !Parameters.IsSupportedFormat(file.Format.Format))
                {
                    OperationResult result = new OperationResult();
                    result.File = file;
                    result.ExecutionState = ExecutionStates.Error;
                    result.Parameters = Parameters;
                    temporaryResults.Add(result);
                    continue;
                }
                else
                {
                    processFileList.Add(file);
                }

            }

            // When nothing is processable, the derived implementation is never called and only
            // failure results are returned.
            if (processFileList.Count == 0)
            {
                return temporaryResults;
            }

            // Processed results come first and failures after. Union also drops any result equal
            // to an earlier one under OperationResult's equality, so the returned count can be
            // lower than the input count.
            return this.ProcessFilesInternal(processFileList, context).Union(temporaryResults).ToList();
        }

        /// <summary>
        /// Only receives files that passed the validation in ProcessFiles, and the list is never
        /// empty.
        /// </summary>
        protected abstract IList<OperationResult> ProcessFilesInternal(IList<EngineFileMetaInfo> files, EngineMultipleContext context);

        /// <summary>
        /// Execute the files process in thread pool.
        /// </summary>
        /// <typeparam name="T">The type of the custom data.</typeparam>
        /// <param name="files">Files to process.</param>
        /// <param name="context">Current context.</param>
        /// <param name="data">Custom data takes in thread.</param>
        /// <returns>Returns the exceution results.</returns>
        protected IList<OperationResult> ProcessFilesInternalAsync<T>(IList<EngineFileMetaInfo> files, EngineMultipleContext context, T data) where T : class
        {
            // Progress reporting must be on, because start, change and end events are all
            // delivered through ProgressChanged.
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
            ProcessFilesInternalAsyncData<T> jobData = new ProcessFilesInternalAsyncData<T>()
            {
                Files = files,
                Context = context,
                Worker = worker,
                Data = data,
                Culture = Thread.CurrentThread.CurrentCulture
            };
            worker.RunWorkerAsync(jobData);
            while (worker.IsBusy)
            {
                worker.CancelAsync();
            }

            // The results are read from the shared job data object after the wait loop ends.
            return jobData.Results;
        }
        /// <summary>
        /// Runs on the background worker thread with the job data as its argument. It must fill the
        /// job data's results and report progress through the worker.
        /// </summary>
        protected abstract void ProcessFilesWorkerInternalAsync(object data);

        /// <summary>
        /// Thread insert method.
        /// </summary>
        /// <param name="sender">The worker.</param>
        /// <param name="e">Custom data.</param>
        protected void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The culture is copied only when the argument is ProcessFilesInternalAsyncData. Any
            // other argument runs with the worker thread's own culture.
            if (e.Argument is ProcessFilesInternalAsyncData)
            {
                var data = e.Argument as ProcessFilesInternalAsyncData;

                // The worker runs on a pool thread, so it does not inherit the caller's culture.
                // Setting both cultures keeps localized text and number or date formatting the
                // same as on the calling thread.
                if (data.Culture != null)
                {
                    Thread.CurrentThread.CurrentUICulture = data.Culture;
                    Thread.CurrentThread.CurrentCulture = data.Culture;
                }
            }
            // The derived worker method receives the same argument object. Anything it stores in
            // that object's Results becomes the return value of ProcessFilesInternalAsync.
            this.ProcessFilesWorkerInternalAsync(e.Argument);

        }
        /// <summary>
        /// Thread complete method.
        /// </summary>
        /// <param name="sender">The worker.</param>
        /// <param name="e">Completed arguments.</param>
        protected void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Thread progress changed method.
        /// </summary>
        /// <param name="sender">The worker.</param>
        /// <param name="e">Complete progress arguments.</param>
        protected void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The UserState type selects the event. Batch args are tested before single-file args,
            // and an unknown type is ignored without raising anything.
            var filesProcessEventArgs = e.UserState as FilesProcessEventsArgs;
            if (filesProcessEventArgs != null)
            {
                // A percentage of 0 marks a start, and any other value marks an end. Workers must
                // report the same args object type with 0 first and a non-zero value afterwards to
                // get matching start and end events.
                if (e.ProgressPercentage == 0)
                {
                    OnFilesProcessStart(filesProcessEventArgs);
                    return;
                }

                OnFilesProcessEnd(filesProcessEventArgs);
                return;
            }

            var fileProcessEventArgs = e.UserState as FileProcessEventsArgs;
            if (fileProcessEventArgs != null)
            {
                if (e.ProgressPercentage == 0)
                {
                    OnFileProcessStart(fileProcessEventArgs);
                    return;
                }

                OnFileProcessEnd(fileProcessEventArgs);
                return;
            }


            // Progress args raise the change event whatever the percentage is.
            var fileProcessProgressArgs = e.UserState as FileProcessProgressEventsArgs;
            if (fileProcessProgressArgs != null)
            {
                OnFileProcessChange(fileProcessProgressArgs);
                return;
            }


        }



        /// <summary>
        /// File process start event.
        /// </summary>
        public event EventHandler<FilesProcessEventsArgs> FilesProcessStart;

        /// <summary>
        /// Execute <see cref="FilesProcessStart"/> event.
        /// </summary>
        /// <param name="args">Custom event arguments.</param>
        protected void OnFilesProcessStart(FilesProcessEventsArgs args)
        {
            if (this.FilesProcessStart != null)
            {
                FilesProcessStart(this, args);
            }
        }



        /// <summary>
        /// Single file process start event.
        /// </summary>
        public event EventHandler<FileProcessEventsArgs> FileProcessStart;

        /// <summary>
        /// Execute <see cref="FileProcessStart"/> event.
        /// </summary>
        /// <param name="args">Custom event arguments.</param>
        protected void OnFileProcessStart(FileProcessEventsArgs args)
        {
            if (this.FileProcessStart != null)
            {
                FileProcessStart(this, args);
            }
        }

        /// <summary>
        /// Single file process progress event.
        /// </summary>
        public event EventHandler<FileProcessProgressEventsArgs> FileProcessChange;

        /// <summary>
        /// Execute <see cref="FileProcessChange"/> event.
        /// </summary>
        /// <param name="args">Custom event arguments.</param>
        protected void OnFileProcessChange(FileProcessProgressEventsArgs args)
        {
            if (this.FileProcessChange != null)
            {
                FileProcessChange(this, args);
            }
        }

        /// <summary>
        /// Single file process end event.
        /// </summary>
        public event EventHandler<FileProcessEventsArgs> FileProcessEnd;

        /// <summary>
        /// Execute <see cref="FileProcessEnd"/> event.
        /// </summary>
        /// <param name="args">Custom event arguments.</param>
        protected void OnFileProcessEnd(FileProcessEventsArgs args)
        {
            if (this.FileProcessEnd != null)
            {
                FileProcessEnd(this, args);
            }
        }

        /// <summary>
        /// File process end event.
        /// </summary>
        public event EventHandler<FilesProcessEventsArgs> FilesProcessEnd;

        /// <summary>
        /// Execute <see cref="FilesProcessEnd"/> event.
        /// </summary>
        /// <param name="args">Custom event arguments.</param>
        protected void OnFilesProcessEnd(FilesProcessEventsArgs args)
        {
            if (this.FilesProcessEnd != null)
            {
                FilesProcessEnd(this, args);
            }
        }

        protected MultipleOperatorBase(OperationInfo operationInfo)
            : base(operationInfo)
        {
            // Each event gets a handler at construction, so it is not null from the start.
            FilesProcessStart += new EventHandler<FilesProcessEventsArgs>(this.MultipleOperator_FilesProcessStart);
            FilesProcessEnd += new EventHandler<FilesProcessEventsArgs>(this.MultipleOperator_FilesProcessEnd);

            FileProcessStart += new EventHandler<FileProcessEventsArgs>(this.MultipleOperator_FileProcessStart);
            FileProcessEnd += new EventHandler<FileProcessEventsArgs>(this.MultipleOperator_FileProcessEnd);
            FileProcessChange += new EventHandler<FileProcessProgressEventsArgs>(this.MultipleOperator_FileProcessChange);
        }


        protected void MultipleOperator_FilesProcessStart(object sender, FilesProcessEventsArgs e)
        {
        }

        protected void MultipleOperator_FilesProcessEnd(object sender, FilesProcessEventsArgs e)
        {
        }

        protected void MultipleOperator_FileProcessStart(object sender, FileProcessEventsArgs e)
        {
        }

        protected void MultipleOperator_FileProcessEnd(object sender, FileProcessEventsArgs e)
        {
        }

        protected void MultipleOperator_FileProcessChange(object sender, FileProcessProgressEventsArgs e)
        {
        }
    }
}
