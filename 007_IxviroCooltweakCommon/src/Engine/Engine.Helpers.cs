using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core.Enums;
using Ixviro.Media;
using Ixviro.Media.Metadata;

namespace Ixviro.Cooltweak.Common.Engine
{
    /// <summary>
    /// The engine's small helpers: how the processing steps read and write the configuration's
    /// file, result and command objects, and how they log.
    /// </summary>
    public partial class Engine
    {
        /// <summary>Folder of a multiple-file operator: {0} the working directory, {1} the operation id.</summary>
        private const string kMultipleOperatorDirectoryFormat = @"{0}\{1}";

        /// <summary>Error codes (contexts) of the engine's logged errors.</summary>
        private const string kAsynchronousProcessing = "Engine.AsynchronousProcessing";
        private const string kProcessingFiles = "Engine.ProcessingFiles";

        /// <summary>Error code of the <see cref="Ixviro.Core.Exceptions.InvalidArgumentException"/> that cancels a run.</summary>
        private const string kEngineProcessAbortException = "Engine.ProcessAbort";

        private static ActionResult CreateActionResult()
        {
            return new ActionResult();
        }

        /// <summary>
        /// An action carries one command; it is the one the engine processes.
        /// </summary>
        private static CommandInfo GetFirstProcessableCommand(EngineActionSettings action)
        {
            return action.Command;
        }

        private static IList<OperationInfo> GetAllOperations(CommandInfo command)
        {
            return command.Operations;
        }

        private static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        private static string GetFileName(EngineFileMetaInfo file)
        {
            return file.FullName;
        }

        private static string GetFileNameWithoutExtension(EngineFileMetaInfo file)
        {
            return Path.GetFileNameWithoutExtension(file.FullName);
        }

        /// <summary>
        /// The analysis of the file on disk gives its metadata, and its format when the content
        /// was recognised; an unrecognised content keeps the format its extension gave.
        /// </summary>
        private static void SetFileMetaInfo(EngineFileMetaInfo file, FileMetaData metaData)
        {
            file.File.MetaData = metaData;

            if (metaData.FileFormat != FileFormats.Undefined)
                file.File.Format = FileFormat.Get(metaData.FileFormat);
        }

        private static void SetResultState(ExecutionResult result, ExecutionStates state)
        {
            result.ExecutionState = state;
        }

        private static void SetResultDuration(ExecutionResult result, TimeSpan duration)
        {
            result.Duration = duration;
        }

        private static void AddOperationResultError(ExecutionResult result, Exception error)
        {
            result.Error = error;
        }

        /// <summary>The files a result leaves behind (temporary folders and outputs).</summary>
        private static IList<string> GetResultingFiles(FileExecutionResult result)
        {
            return result.TemporaryFiles;
        }

        private static void AppendOperationResult(CommandResult commandResult, OperationResult operationResult)
        {
            commandResult.Operations.Add(operationResult);
        }

        private static ExecutionStates OperationOutcome_GetExecutionState(OperationResult operationResult)
        {
            return operationResult.ExecutionState;
        }

        /// <summary>
        /// One pause of the wait for the files' results. The engine program runs the engine on its
        /// UI thread: that thread's dispatcher goes on between the pauses, so the progress window
        /// shows the files' progress and its Abort reaches <see cref="AbortProcessing"/>. A thread
        /// without a dispatcher only sleeps.
        /// </summary>
        private static void WaitForFiles(int milliseconds)
        {
            Thread.Sleep(milliseconds);

            Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            if (dispatcher == null)
                return;

            // The frame ends once the dispatcher has run what it held (input, rendering, messages).
            DispatcherFrame frame = new DispatcherFrame();
            dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }

        private static void LogError(Exception error, string code, string message, ErrorGravities gravity)
        {
            ErrorManager.TraceErrorAsync(error, code, message, gravity);
        }

        private static void LogInfo(string message)
        {
            Trace.TraceInformation(message);
        }
    }
}
