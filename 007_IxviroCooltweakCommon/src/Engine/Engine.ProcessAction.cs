/*
 * Runs one action over all its files in two steps. Operators are built for the first processable
 * command, with a working directory for each one that combines files. Each file is then queued on
 * the thread pool, and the method polls the shared result list (guarded by
 * AsyncCommandResultsLock) until it holds one entry per file, aborting threads that run past their
 * limit. Each combining operator then gets the files gathered in its directory. Last, the output
 * folder may be opened. Temporary files and directories are deleted in the finally block, even on
 * abort or error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Net.NetworkInformation;
using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Localization;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media;
using Ixviro.Media.IO;
using Ixviro.Messaging;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Requests.V3;

namespace Ixviro.Cooltweak.Common.Engine
{
	public partial class Engine : IDisposable
    {
        #region Executive
        /// <summary>
        /// Thesis antithesis synthesis.
        /// </summary>
        public ActionResult ProcessActionAsync()
        {
            var engineCommandInfo = new EngineCommandInfo(GetFirstProcessableCommand(Action));
            var result = CreateActionResult();
            var multipleOperatorsDirectories = new Dictionary<Guid, String>();

            try
            {
                // The wait loop below ends when this list holds as many results as the action has
                // files, so results left over from an earlier run would end the wait too soon.
                asyncCommandResults.Clear();

                State = EngineStates.Processing;

                ValidateData();

                #region step 1: preprocess
                foreach (var operationInfo in GetAllOperations(GetFirstProcessableCommand(Action)))
                {
                    var @operator = OperatorFactory.GetOperator(operationInfo);

                    if (@operator.IsMultipleFileProcess)
                    {
                        // Each combining operation gets its own directory, named from the working
                        // directory and the operation's InternalId; step 2 reads it back by the
                        // same id.
                        var multipleOperatorDirectory = String.Format(kMultipleOperatorDirectoryFormat, UserWorkingDirectory, operationInfo.InternalId);

                        CreateDirectory(multipleOperatorDirectory);

                        // Dictionary.Add throws on a duplicate InternalId, and the catch-all below
                        // rethrows it.
                        multipleOperatorsDirectories.Add(operationInfo.InternalId, multipleOperatorDirectory);
                    }

                    engineCommandInfo.Operators.Add(@operator);
                }
                State = EngineStates.Ready;
                #endregion

                CheckEngineAbortState();
                
                // The flag stays set from queuing until the after-event and progress message are
                // done, and is cleared just before the next abort check.
                IsInNoAbortExceptionArea = true;

                DateTime asyncStart = DateTime.UtcNow;

                var processedFiles = new Dictionary<Int32, AsyncCommandInfo>();
                Int32 fileIndex = 0;

                // The before-event runs before any file is queued, and its result is kept on the
                // action result so the finally block can collect its temporary files.
                result.EventCommandBefore = OnBeforeProcessingEvent(engineCommandInfo, Action.Files);

                foreach (var actionFile in Action.Files)
                {
                    try
                    {
                        // The constructor's first argument is read before the initializer's
                        // post-increment, so both indexes match: the first file gets 0 for both,
                        // and the counter is then 1.
                        var commandInfo = new AsyncCommandInfo(fileIndex, this, engineCommandInfo, actionFile, new ActionContext
                        {
                            IsMultipleAction = Action.Files.Count > 1,
                            FileIndex = fileIndex++,
                            FileCount = Action.Files.Count,
                            MultipleOperatorsDirectories = multipleOperatorsDirectories
                        });

                        // A duplicate Id makes Add throw; the catch logs it and that file is not
                        // queued.
                        processedFiles.Add(commandInfo.Id, commandInfo);

                        ThreadPool.QueueUserWorkItem(ProcessCommandOnFileAsync, commandInfo);
                    }
                    catch (Exception ex)
                    {
                        LogError(ex, kAsynchronousProcessing, Properties.Resources.Error_FileCanNotBeProcessed, ErrorGravities.Critical);
                    }
                }

                Int32 retryCheckCount = 0;
                UInt64 totalTimeoutTime = 0;

                Exception taskAddingException = null;

                //wait until all files are processed.
                while (true)
                {
                    Int32 processedCount;

                    lock (AsyncCommandResultsLock)
                        processedCount = asyncCommandResults.Count;

                    // The count is copied under the lock and compared outside it, so the worker
                    // threads are blocked only for the read.
                    if (processedCount == Action.Files.Count)
                        break;

                    try
                    {
                        CheckEngineAbortState();

                        WaitForFiles(50);

                        // Because of the post-increment, a timeout sweep runs on the 101st pass,
                        // when the counter reads 100. It is then reset to 0, so sweeps repeat
                        // every 101 waits.
                        if (retryCheckCount++ >= 100)
                        {
                            // Only files whose state is still Processing are checked, so queued or
                            // finished ones are never aborted.
                            var timeoutedOperations = processedFiles.Where(c => c.Value.CommandState.ProcessingState == ProcessingStates.Processing)
                                .Select(c => c.Value).ToList();

                            foreach (var op in timeoutedOperations)
                            {
                                var executingOperator = op.ExecutingOperator;

                                Int64 operationCurrentTime;
                                // The default limit is 30000 ms (30 s). An operation implementing
                                // ITimeoutHandlingOperationInfo uses its own
                                // ProcessTimeout when IsTimeoutEnabled is set, and
                                // 3600000 ms (one hour) otherwise.
                                Int32 operationMaximumTime = 30000;

                                // Before an operator has started, the whole command's duration is
                                // measured; once one runs, only that operator's duration counts
                                // against the limit.
                                if (executingOperator == null)
                                    operationCurrentTime = op.CommandState.Duration;
                                else
                                {
                                    operationCurrentTime = executingOperator.Duration;

                                    var timeoutHandlingOperation = executingOperator.Item as ITimeoutHandlingOperationInfo;

                                    if (timeoutHandlingOperation != null)
                                        operationMaximumTime = timeoutHandlingOperation.IsTimeoutEnabled
                                            ? timeoutHandlingOperation.ProcessTimeout
                                            : 3600000;
                                }

                                // This is logged for every file still processing at each sweep,
                                // whether or not it is over its limit.
                                LogInfo(String.Format("Operation timed out after {0} milliseconds, but its default operation time is {1} milliseconds.", operationCurrentTime, operationMaximumTime));

                                // Example: an operator with no timeout-handling item that has run
                                // 45000 ms is over the 30000 ms default, so its thread is aborted.
                                // At 20000 ms it is left running.
                                if (operationCurrentTime > operationMaximumTime)
                                {
                                    try
                                    {
                                        if (op.CurrentThread != null)
                                        {
                                            if (op.CurrentThread.IsAlive)
                                                op.CurrentThread.Abort();
                                        }

                                        Tracer.Info(String.Concat("Abort: ", op.File.FullName, ""));
                                    }
                                    catch
                                    { }
                                }
                            }

                            retryCheckCount = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An abort must leave the loop and reach the outer handler that marks the
                        // result Aborted. Any other error is kept, the last one only, and counted,
                        // and waiting goes on.
                        if (ex is ProcessAbortException)
                            throw;

                        taskAddingException = ex;

                        totalTimeoutTime++;
                    }
                }

                // Only the last kept error is logged, together with how many errors occurred.
                if (taskAddingException != null)
                    LogError(taskAddingException, kProcessingFiles, String.Concat("Error occured while processing files. Timeout count: ", totalTimeoutTime), ErrorGravities.Critical);

                result.ExecutionState = ExecutionStates.Success;

                // The after-event gets the result files in the order they were added, which is
                // completion order, not input order.
                result.EventCommandAfter = OnAfterProcessingEvent(engineCommandInfo, asyncCommandResults.Select(c => c.File).ToList());

                // The duration runs from just before the first file was queued until after the
                // after-event.
                result.Duration = DateTime.UtcNow.Subtract(asyncStart);

                foreach (var commandResult in asyncCommandResults)
                    result.Commands.Add(commandResult);

                ProcessingMessenger.SendProgressChangeMessage(100);

                if (result.ExecutionState == ExecutionStates.Error)
                    return result;

                IsInNoAbortExceptionArea = false;

                CheckEngineAbortState();

                #region step 2: postprocess
                IList<OperationResult> operationResults = new List<OperationResult>();

                // Combining operators run in the order they were built, and each one's results are
                // handed to the next as PreviousOperationResults. An operator with no usable files
                // is skipped, and the earlier results pass on unchanged.
                foreach (var @operator in engineCommandInfo.Operators.Where(o => o.IsMultipleFileProcess))
                {
                    var multipleOperator = (IMultipleOperator)@operator;

                    CheckEngineAbortState();

                    try
                    {
                        var temporaryFiles = new List<EngineFileMetaInfo>();

                        // The lookup uses OperationId, so it must equal the InternalId the
                        // directory was stored under in step 1. A missing key throws and is caught
                        // below as an error for this operator.
                        var files = Directory.GetFiles(multipleOperatorsDirectories[multipleOperator.OperationId]);

                        foreach (var file in files)
                        {
                            var format = FileAnalyzer.GetFileFormatFormPath(file);

                            // Files whose format cannot be told from their path are left out of
                            // the combined input.
                            if (format == null)
                                continue;
                            
                            var fmi = new FileMetaInfo
                                    {
                                        FileId = Path.GetFileNameWithoutExtension(file),
                                        File = new FileInfo(file),
                                        Format = format
                                    };
                            
                            var temporaryFile = new EngineFileMetaInfo(fmi);

                            // The matching per-file result is found by the file's name: the
                            // operator's copy keeps the name of the working copy, which is the
                            // source file's, unless an earlier file took it (the copy then has a
                            // unique name and no match). Its metadata and overrides are then
                            // carried onto the combined input.
                            var oldCommandResult = result.Commands
                                .Where(c => c != null && c.File.Name == Path.GetFileName(file))
                                .FirstOrDefault();

                            if (oldCommandResult != null)
                            {
                                temporaryFile.File.MetaData = oldCommandResult.File.MetaData;
                                temporaryFile.MetaDataOverrides = oldCommandResult.File.MetaDataOverrides;
                                temporaryFile.OperationOverrides = oldCommandResult.File.OperationOverrides;
                            }

                            temporaryFiles.Add(temporaryFile);
                        }

                        if (temporaryFiles.Count == 0)
                            continue;

                        var multipleContext = new EngineMultipleContext
                        {
                            TemporaryDirectory = UserWorkingDirectory,
                            OperatorTemporaryDirectory = multipleOperatorsDirectories[multipleOperator.OperationId],
                            PreviousOperationResults = operationResults
                        };

                        // Workflow window items (the publish steps) are processed here too:
                        // their operator runs the workflow window over the files.
                        operationResults = multipleOperator.ProcessFiles(temporaryFiles, multipleContext);
                    }
                    catch (Exception ex)
                    {
                        // The failure marks the whole result as an error, but the loop goes on to
                        // the remaining combining operators.
                        result.ExecutionState = ExecutionStates.Error;
                        result.Error = ex;
                    }
                }
                #endregion

                // The output options depend on whether the action has more than one file.
                var outputOptions = GetOutputOptions(engineCommandInfo, Action.Files.Count > 1);

                if (outputOptions.OutputMode != OutputInfo.OutputModes.Custom)
                    return result;

                // Only Custom output with a move rule that names a directory goes on; every other
                // case returns the result as it stands.
                if (outputOptions.NewFileMoveRule != null && !String.IsNullOrEmpty(outputOptions.NewFileMoveRule.DirectoryPath))
                {
                    if (result.Commands.Count > 0)
                    {
                        // The folder is taken from the first result's output path only.
                        var newFilesDirectory = Path.GetDirectoryName(result.Commands[0].OutputFilePath);

                        if (Directory.Exists(newFilesDirectory) && !String.IsNullOrEmpty(result.Commands[0].OutputFilePath))
                        {
                            // Process.Start on a directory path opens it through the shell.
                            if (outputOptions.NewFileMoveRule.IsNewWindowOpened)
                                Process.Start(newFilesDirectory);
                        }
                    }
                }
                else
                    return result;
            }
            catch (ProcessAbortException)
            {
                State = EngineStates.Stopped;

                result.ExecutionState = ExecutionStates.Aborted;

                return result;
            }
            catch (InvalidArgumentException ex)
            {
                // An InvalidArgumentException with the engine's abort error code is treated as an
                // abort; any other code propagates.
                if (ex.ErrorCode == kEngineProcessAbortException)
                {
                    State = EngineStates.Stopped;

                    result.ExecutionState = ExecutionStates.Aborted;

                    return result;
                }
                else
                    throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Every per-file result's temporary paths are gathered, and the per-operation
                // directories are deleted with them, whatever way the method ends.
                var paths = new List<string>();

                if (asyncCommandResults != null)
                    foreach (var commandResult in asyncCommandResults)
                        foreach (var path in commandResult.TemporaryFiles)
                            paths.Add(path);

                // The event commands' temporary files (an embedded script) go with them.
                foreach (var eventResult in new[] { result.EventCommandBefore, result.EventCommandAfter })
                    if (eventResult != null)
                        foreach (var path in eventResult.TemporaryFiles)
                            paths.Add(path);

                DeleteTemporaryFiles(multipleOperatorsDirectories.Values.ToList(), paths);
            }

            // Reached only after the output folder step; the earlier cases return inside the try.
            return result;
        }
        #endregion
    }
}
