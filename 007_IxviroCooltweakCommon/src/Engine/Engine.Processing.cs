#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;

using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Common.Messaging;

using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

using Ixviro.Media.IO;
using Ixviro.Media.IO.Parsers;
using Ixviro.Media.Metadata;

#endregion

namespace Ixviro.Cooltweak.Common.Engine
{
    public partial class Engine
    {
        /// <summary>
        /// Invoked when the user has wanted to terminate the processing.
        /// </summary>
        public void AbortProcessing()
        {
            // Only a request made after pre-processing has completed changes the state, so an
            // abort issued earlier is not recorded for CheckEngineAbortState to see.
            if (State == EngineStates.Ready)
                State = EngineStates.Aborting;

            // Inside a no-abort area the state change is left for the next CheckEngineAbortState
            // call to act on; outside it the caller is unwound right away with a
            // ProcessAbortException.
            if (!IsInNoAbortExceptionArea)
                throw new ProcessAbortException(
                    Properties.Resources.Global,
                    Properties.Resources.AbortingProcessing);
        }
        
        /// <summary>
        /// Processes a file. It may be either a single file or a directory.
        /// </summary>
        /// <param name="process">
        /// The <see cref="AsyncCommandInfo"/> instance to proceed with the
        /// command processing.
        /// </param>
        /// <returns>
        /// Returns the <see cref="CommandResult"/> instance data after the
        /// process of this file has finished.
        /// </returns>
        protected CommandResult ProcessCommandOnFile(AsyncCommandInfo process)
        {
            string tempFileName;

            OutputInfo output;
            EngineContext context;
            EngineFileMetaInfo currentEngineFile;

            var cr = new CommandResult();
            cr.File = process.File;

            var sw = new Stopwatch();
            sw.Start();

            try
            {
                Tracer.Dbg(string.Format(Properties.Resources.ProcessingFileStarted + ": \"{0}\" with command id \"{1}\"",
                    GetFileName(process.File),
                    process.CommandState.Item.Id));

                // The abort state is checked before any file access, so a file picked up after
                // cancellation is reported as Aborted and never opened.
                CheckEngineAbortState();
                // A missing source file is marked Skipped and processing ends for it without an
                // exception, so it counts as a finished result and not as an error.
                if (!File.Exists(GetFileName(process.File)))
                {
                    SetResultState(cr, ExecutionStates.Skipped);
                    process.CommandState.SetProcessingState(ProcessingStates.Skipped);
                }
                else
                {
                    #region PrepareProcess

                    // The stream is disposed before the zip extraction further down reads the same
                    // path again.
                    using (var fs = File.Open(GetFileName(process.File), FileMode.Open, FileAccess.Read))
                    {
                        FileAnalyzer fa = FileAnalyzer.GetFileAnalyzerFromStream(fs, new FileInfo(GetFileName(process.File)));

                        if(fa != null)
                            SetFileMetaInfo(process.File, FileMetaDataParser.Parse(fs, fa.PhysicalInfo));
                        else
                            SetFileMetaInfo(process.File, new UnknownFileMetaData(GetFileName(process.File)));
                    }

                    // The processable check runs on the meta info that was just set, so it must
                    // follow the analysis block above.
                    if (!IsProcessableFile(process.File, process.CommandState.Item.GetCommand()))
                    {
                        SetResultState(cr, ExecutionStates.Skipped);
                        process.CommandState.SetProcessingState(ProcessingStates.Skipped);
                    }
                    else
                    {
                        // Processing output will be appended as a random folder to the
                        // user' working directory
                        var randomFolder = Guid.NewGuid().ToString("N");
                        // Each file gets its own folder under the working directory, named from a
                        // new Guid, so files in the same batch that share a name do not collide.
                        // This path is also what gets deleted if extraction or an operator fails.
                        tempFileName = Path.Combine(UserWorkingDirectory, randomFolder, GetFileNameWithoutExtension(process.File));

                        // Determines the output
                        output = GetOutputOptions(process.CommandState.Item, process.Context.IsMultipleAction);

                        context = new EngineContext()
                        {
                            TemporaryDirectory = UserWorkingDirectory,
                            FileIndex = process.Context.FileIndex,
                            FileCount = process.Context.FileCount,
                            DestinationDirectoryPath = GetFileDestinationDirectory(process.File, process.File, output, process.Context),
                            DestinationFileName = GetFileDestinationFileName(process.File, process.File, output, process.Context)
                        };

                        #endregion

                        #region TempDirectory Check

                        // If creating the destination directory fails, the error is only logged
                        // and processing goes on; a missing directory shows up later, when the
                        // output is written.
                        try
                        {
                            if (!String.IsNullOrEmpty(context.DestinationDirectoryPath))
                            {
                                if (!Directory.Exists(context.DestinationDirectoryPath))
                                {
                                    // Create the destination path automatically
                                    Directory.CreateDirectory(context.DestinationDirectoryPath);
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            Tracer.Error("This breaks the temporary check process.", e, false);
                        }

                        #endregion

                        try
                        {
                            ZipArchiveHelper.ExtractZip(GetFileName(process.File), tempFileName, true);

                            // The extraction folder is the first resulting file, and operator
                            // outputs are added after it.
                            GetResultingFiles(cr).Add(tempFileName);

                            FileMetaInfo extractedFileMetaInfo = new FileMetaInfo();
                            extractedFileMetaInfo.File = new FileInfo(Path.Combine(tempFileName, process.File.Name));
                            extractedFileMetaInfo.Format = process.File.Format;
                            extractedFileMetaInfo.FileId = process.File.File.FileId;
                            extractedFileMetaInfo.MetaData = process.File.MetaData;

                            currentEngineFile = new EngineFileMetaInfo(extractedFileMetaInfo, process.File.MetaDataOverrides, process.File.OperationOverrides);

                            var files = new List<EngineFileMetaInfo>()
                            {
                                currentEngineFile
                            };
                            
                            // The list always holds one entry, so the read-only handling,
                            // operators and completion check each run once for each source file.
                            foreach (var file in files)
                            {
                                currentEngineFile = file;

                                #region Read-Only Flag Check

                                // The flag is kept in the shared context so that later steps know
                                // the file was read-only and that the flag was switched off here.
                                process.Context.IsReadOnlyFlag = currentEngineFile.File.File.IsReadOnly;
                                if (process.Context.IsReadOnlyFlag)
                                {
                                    // Switch off the file's read-only state
                                    currentEngineFile.File.File.IsReadOnly = false;
                                }

                                #endregion

                                foreach (IOperator op in process.CommandState.Item.Operators)
                                {
                                    OperationResult or;

                                    CheckEngineAbortState();
                                    // Extraction operators are skipped because the zip has already
                                    // been extracted above.
                                    if (op.IsExtraction)
                                        continue;

                                    // A step that throws still reports under its own parameters.
                                    or = new OperationResult { Parameters = op.Parameters };

                                    try
                                    {
                                        // Invoking the start of the operator
                                        process.OnOperatorStart(op);

                                        // The temporary directory is only assigned, never cleared,
                                        // so an operator without its own entry reuses the
                                        // directory set for an earlier operator in the same
                                        // context.
                                        if (process.Context.MultipleOperatorsDirectories.ContainsKey(op.OperationId))
                                        {
                                            context.OperatorTemporaryDirectory = process.Context.MultipleOperatorsDirectories[op.OperationId];
                                        }

                                        or = op.ProcessFile(currentEngineFile, context);

                                        // Output paths that are already in the list are skipped,
                                        // so a file two operators both return is listed once.
                                        foreach (string separateFile in GetResultingFiles(or))
                                        {
                                            if (GetResultingFiles(cr).Contains(separateFile))
                                                continue;

                                            GetResultingFiles(cr).Add(separateFile);
                                        }
                                        
                                    }
                                    catch (ThreadAbortException)
                                    {
                                        SetResultState(or, ExecutionStates.Aborted);
                                        // ThreadAbortException is rethrown so the async wrapper
                                        // can record the abort and call ResetAbort.
                                        throw;
                                    }
                                    catch (Exception e)
                                    {
                                        SetResultState(or, ExecutionStates.Error);
                                        AddOperationResultError(or, e);
                                        // The first failing operator ends the loop. The exception
                                        // goes to the outer catch, which deletes the temporary
                                        // folder and rethrows, so the Error branch of the
                                        // completion check below is not reached from here.
                                        throw;
                                    }
                                    finally
                                    {
                                        // Every operator result is appended, including failed
                                        // ones, so the completion check and the error report can
                                        // see them.
                                        AppendOperationResult(cr, or);

                                        process.OnOperatorEnd(op, or);
                                    }
                                }

                                #region Completion Check

                                // Error wins over Aborted, and Success is set only when neither
                                // appears.
                                int cancelled = cr.Operations.Count(o => OperationOutcome_GetExecutionState(o) == ExecutionStates.Aborted);

                                if (cr.Operations.Count(o => OperationOutcome_GetExecutionState(o) == ExecutionStates.Error) > 0)
                                {
                                    SetResultState(cr, ExecutionStates.Error);
                                    process.CommandState.SetProcessingState(ProcessingStates.Error);
                                }
                                else if (cancelled > 0)
                                {
                                    SetResultState(cr, ExecutionStates.Aborted);
                                    process.CommandState.SetProcessingState(ProcessingStates.Aborted);
                                }
                                else
                                {
                                    SetResultState(cr, ExecutionStates.Success);
                                    process.CommandState.SetProcessingState(ProcessingStates.Success);
                                    // The abort check sits after the state is set to Success but
                                    // before output is written. A late abort therefore skips the
                                    // output and leaves the file reported as Aborted.
                                    CheckEngineAbortState();
                                    ApplyFileOutputOptions(process.File, currentEngineFile, cr, output, process.Context);
                                }

                                #endregion
                            }
                        }
                        catch (Exception)
                        {
                            // Clear all temporary files those generated, in the error scale.
                            if (Directory.Exists(tempFileName)) Directory.Delete(tempFileName, true);
                            throw;
                        }
                    }
                }
            }
            catch (ProcessAbortException)
            {
                SetResultState(cr, ExecutionStates.Aborted);
                process.CommandState.SetProcessingState(ProcessingStates.Aborted);
            }
            catch (System.Exception e)
            {
                Tracer.Error("Processing of the file failed.", e, false);

                // The command and the file are attached to the exception's data so the error
                // report can tell which pair failed.
                WrappedErrorException wee = new WrappedErrorException("Exception occured.", "10194", e);
                wee.Data.Add("Command", process.CommandState.Item);
                wee.Data.Add("File", process.File);

                SetResultState(cr, ExecutionStates.Error);
                process.CommandState.SetProcessingState(ProcessingStates.Error);
                
                AddOperationResultError(cr, wee);
            }

            // The duration covers every outcome, including skipped, aborted and failed files.
            sw.Stop();

            SetResultDuration(cr, TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds));

            Tracer.Dbg(string.Format(Properties.Resources.ProcessingFileCompleted + ": \"{0}\" [in {1} ms] -> " + Properties.Resources.OperationsAffectedChangedState,
                GetFileName(process.File),
                sw.ElapsedMilliseconds));

            return cr;
        }

        /// <summary>
        /// Processes a file. It may be either a single file or a directory in an unmanaged way.
        /// </summary>
        /// <param name="stateInfo">
        /// The <see cref="AsyncCommandInfo"/> instance to proceed with the
        /// command processing.
        /// </param>
        /// <remarks>
        /// The invokation of this method must be in a background worker thread.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        protected void ProcessCommandOnFileAsync(object stateInfo)
        {
            int progress = 0;

            try
            {
                AsyncCommandInfo cmd = stateInfo as AsyncCommandInfo;
                // This null check runs on stateInfo itself; the "as" cast above returns null for
                // any other type.
                if (stateInfo == null)
                    throw new ArgumentNullException("stateInfo", Properties.Resources.AsyncCommandInfoNullReference);

                CommandResult cr = null;

                try
                {
                    // The thread is stored so the file's work can be aborted from outside. It is
                    // cleared in finally so a finished command no longer points at a pooled
                    // thread.
                    cmd.CurrentThread = Thread.CurrentThread;
                    cmd.CommandState.SetProcessingState(ProcessingStates.Processing);

                    Tracer.Dbg("Processing async[starting] -> " + GetFileName(cmd.File) + ": " + Thread.CurrentThread.GetHashCode());

                    // Invoke processing thread
                    cr = cmd.CurrentEngine.ProcessCommandOnFile(cmd);
                }
                catch (ThreadAbortException)
                {
                    cmd.CommandState.SetProcessingState(ProcessingStates.Aborted);

                    cr = new CommandResult();

                    SetResultState(cr, ExecutionStates.Aborted);
                    cr.File = cmd.File;
                    SetResultDuration(cr, TimeSpan.FromMilliseconds(cmd.CommandState.Duration));

                    // ResetAbort stops the thread abort from ending the worker, so the result is
                    // still recorded and progress is still sent.
                    Thread.ResetAbort();
                }
                catch (Exception e)
                {
                    cmd.CommandState.SetProcessingState(ProcessingStates.Error);

                    cr = new CommandResult();

                    SetResultState(cr, ExecutionStates.Error);
                    cr.File = cmd.File;
                    SetResultDuration(cr, TimeSpan.FromMilliseconds(cmd.CommandState.Duration));
                    AddOperationResultError(cr, e);
                }
                finally
                {
                    cmd.CurrentThread = null;

                    // Calculate progress percentage value
                    // Enlist the progress percentage
                    lock (AsyncCommandResultsLock)
                    {
                        // The lock keeps the add and the count together when several workers
                        // finish at the same time. For example, 3 results out of 8 files gives
                        // 3*100/8 = 37, because integer division rounds down. Math.Max keeps an
                        // empty file list from dividing by zero.
                        asyncCommandResults.Add(cr);
                        progress = (asyncCommandResults.Count * 100 /
                            Math.Max(1, Action.Files.Count));
                    }

                    // Invoke progress change messenger's progress completion event
                    ProcessingMessenger.SendProgressChangeMessage(progress);
                }

                // A state still at Processing means nothing else set a final state, so it
                // is reset to Undefined.
                if (cmd.CommandState.ProcessingState == ProcessingStates.Processing)
                {
                    cmd.CommandState.SetProcessingState(ProcessingStates.Undefined);
                }
            }
            catch (Exception e)
            {
                // Failures outside the per-file handling, such as a null stateInfo, are raised to
                // the application as a severe error instead of being lost on the worker thread.
                ErrorManager.TraceErrorAsync(e, 
                    Properties.Resources.Global, 
                    String.Format(Properties.Resources.ErrorInProcessingSolution, ProcessingMessenger == null ? Properties.Resources.Async : Properties.Resources.Sync), 
                    ErrorGravities.Severe);
            }
        }

        /// <summary>
        /// Validates the data based on the requirements.
        /// </summary>
        /// <remarks>
        /// This method assumes that the command may contain several file or command violations
        /// </remarks>
        /// <exception cref="PreProcessException">
        /// If the validation of the actions results in an error state.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// If the action list was empty or doesn't contain any item.
        /// </exception>
        protected void ValidateData()
        {
            // ValidatingData is set before the first processable command is chosen, so an
            // exception thrown during validation leaves the engine in this state.
            State = EngineStates.ValidatingData;

            currentCommand = GetFirstProcessableCommand(Action);

            IList<GlobalValidator.CommandValidationMessage> cmdMessages = new List<GlobalValidator.CommandValidationMessage>();
            IList<GlobalValidator.FileValidationMessage> fileMessages = new List<GlobalValidator.FileValidationMessage>();

            GlobalValidator.EnginProcessValidationStates nextMessageState =
                GlobalValidator.GetEngineActionState(currentCommand, Action.Files, out cmdMessages, out fileMessages, Action.IsInternal);

            // Every command and file message code is gathered into a single exception, so all the
            // problems are reported together.
            if (nextMessageState == GlobalValidator.EnginProcessValidationStates.Error)
            {
                List<string> errorList = new List<string>();
                if (cmdMessages.Count > 0)
                    errorList.AddRange(cmdMessages.Select(c => c.Code.ToString()));
                if (fileMessages.Count > 0)
                    errorList.AddRange(fileMessages.Select(c => c.Code.ToString()));

                throw new Ixviro.Core.Exceptions.InvalidOperationException(Properties.Resources.Global, String.Format(Properties.Resources.FatalValidationErrorKeys, String.Join(", ", errorList)));
            }
            else if (nextMessageState == GlobalValidator.EnginProcessValidationStates.Skipped)
            {
                throw new ArgumentNullException("Action", Properties.Resources.CommandCacheEmpty);
            }
        }

        /// <summary>
        /// Throws a ProcessAbortException once AbortProcessing has set the state to Aborting, and
        /// after the run has stopped on it (Stopped), so the files still being processed or queued
        /// then stop too. It is called before the file is touched, before each operator and before
        /// output options are applied, so an abort lands between steps rather than in the middle of
        /// one.
        /// </summary>
        private void CheckEngineAbortState()
        {
            if (State == EngineStates.Aborting || State == EngineStates.Stopped)
                throw new ProcessAbortException(Properties.Resources.Global, String.Format(Properties.Resources.UserCancelled, Thread.CurrentThread.GetHashCode()));
        }


    }
}
