/*
 * Defines the shared contract for image operators. ProcessFile checks that the parameters,
 * context, file and format are present and supported, then times the subclass's
 * ProcessFileInternal. It copies that method's state, error and temporary files into an
 * OperationResult, stamped with the file and the duration. Subclasses supply the per-file work and
 * may use SaveEncoder to write encoded images. ProcessFilesInternalAsyncData bundles the inputs
 * and collected results of a background batch run, and its generic variant carries an extra
 * payload.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Globalization;
using System.Diagnostics;
using Ixviro.Core;
using Ixviro.Cooltweak.Configuration;

using Exc = Ixviro.Core.Exceptions;
using Ixviro.Media;

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
    /// <summary>
    /// Holds the files, context, worker and culture for a batch run. Results is a list created with
    /// each instance, and its reference cannot be replaced, so callers add to it rather than assign
    /// it.
    /// </summary>
    public class ProcessFilesInternalAsyncData
    {
        public IList<EngineFileMetaInfo> Files { get; set; }
        public EngineMultipleContext Context { get; set; }
        public BackgroundWorker Worker { get; set; }
        public CultureInfo Culture { get; set; }
        public IList<OperationResult> Results { get { return results; } }

        protected readonly IList<OperationResult> results = new List<OperationResult>();
    }

    /// <summary>
    /// The class constraint limits Data to reference types, so an unset Data is null.
    /// </summary>
    public class ProcessFilesInternalAsyncData<T> : ProcessFilesInternalAsyncData where T : class
    {
        public T Data { get; set; }
    }

    public abstract class OperatorBase : IOperator
    {
        public Guid OperationId
        {
            // These three read-only views fall back to Guid.Empty or false when Parameters is
            // null, so they can be read even on an operator that ProcessFile would reject.
            get { return (Parameters == null) ? Guid.Empty : Parameters.InternalId; }
        }
        public bool IsMultipleFileProcess
        {
            get { return (Parameters == null) ? false : Parameters.IsMultipleFileProcess; }
        }
        public bool IsExtraction
        {
            get { return (Parameters == null) ? false : Parameters.IsExtraction; }
        }

        public OperationInfo Parameters { get; private set; }

        /// <summary>
        /// Parameters may be null here, since the factory passes the result of an as cast;
        /// ProcessFile is where a null is rejected.
        /// </summary>
        protected OperatorBase(OperationInfo operationInfo)
        {
            Parameters = operationInfo;
        }


        public virtual OperationResult ProcessFile(EngineFileMetaInfo file, EngineContext context)
        {
            // The checks run in this order, and each failure throws Exc.InvalidOperationException
            // naming the argument before any timing or work starts.
            if (Parameters == null)
                throw new Exc.InvalidOperationException("operationInfo", "OperationInfo can not be null");

            if (context == null)
                throw new Exc.InvalidOperationException("context", "Processing Context can not be null");

            if ((file == null) || (file.File == null) || (file.File.File == null) || (file.Format == null))
                throw new Exc.InvalidOperationException("file", "File parameter can not be null");

            // The format check goes through the operation's own IsSupportedFormat, so each
            // operation type decides which inputs it accepts.
            if (!Parameters.IsSupportedFormat(file.Format.Format))
                throw new Exc.InvalidOperationException("file", String.Format("Format {0} is not supported", file.File.Format.Format));

            var timer = new Stopwatch();
            timer.Start();

            var result = new OperationResult() { Parameters = this.Parameters, };

            // There is no catch. An exception from ProcessFileInternal propagates to the caller
            // after the finally stops the timer, and no OperationResult is returned.
            try
            {
                var processingResult = ProcessFileInternal(file, context);

                result.ExecutionState = processingResult.ExecutionState;
                result.Error = processingResult.Error;

                foreach (var a in processingResult.TemporaryFiles)
                {
                    result.TemporaryFiles.Add(a);
                }
            }
            finally
            {
                timer.Stop();
            }

            result.File = file;
            // ElapsedMilliseconds is a whole number, so a run of 12.7 ms is recorded as 12 ms.
            result.Duration = TimeSpan.FromMilliseconds(timer.ElapsedMilliseconds);
            
            return result;
        }

        /// <summary>
        /// Implementations do the actual work and report their state, and any error, through
        /// FileProcessingResults; ProcessFile has already validated the arguments before calling
        /// it.
        /// </summary>
        protected abstract FileProcessingResults ProcessFileInternal(EngineFileMetaInfo file, EngineContext context);

        /// <summary>
        /// Encodes into memory first, so a save that throws leaves the file at path as it was.
        /// </summary>
        protected static void SaveEncoder(System.Windows.Media.Imaging.BitmapEncoder encoder, string path)
        {
            using (var buffer = new MemoryStream())
            {
                encoder.Save(buffer);
                using (var target = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    // WriteTo copies the whole buffer regardless of its current position, so no
                    // rewind is needed after Save.
                    buffer.WriteTo(target);
                }
            }
        }


        /// <summary>
        /// Internal result of one ProcessFileInternal call. Its temporary-file list starts empty
        /// and is copied item by item into the public OperationResult.
        /// </summary>
        protected class FileProcessingResults
        {
            public ExecutionStates ExecutionState { get; set; }
            public IList<string> TemporaryFiles { get { return temporaryFiles; } }
            public Exception Error { get; set; }

            private readonly IList<string> temporaryFiles = new List<string>();
        }
    }
}
