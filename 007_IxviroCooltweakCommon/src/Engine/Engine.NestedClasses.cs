using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixviro.Core.Enums;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Common.Engine
{
    /// <summary>
    /// Represents an Cooltweak Common Engine.
    /// </summary>
    public partial class Engine : IDisposable
    {
        /// <summary>
        /// Represents a processing unit for parallel processing of files.
        /// </summary>
        [Serializable]
        public class EngineCommandInfo
        {
            protected CommandInfo command;

            /// <summary>
            /// Delegates to the wrapped command, so it always matches it.
            /// </summary>
            public Guid Id => command.Id;

            /// <summary>
            /// Operators are not written when this object is serialized; only the command data is.
            /// </summary>
            [NonSerialized]
            protected readonly IList<IOperator> operators = new List<IOperator>();

            public IList<IOperator> Operators => operators;

            public OutputInfo SingleFileOutputOptions => command.SingleFileOutputOptions;

            public OutputInfo MultipleFileOutputOptions => command.MultipleFileOutputOptions;

            ///  <summary>
            /// <param name="command">Command info.</param> 
            /// </summary>
            public EngineCommandInfo(CommandInfo command)
            {
                // A command is required, since Id and both output options read straight from it.
                if (command == null)
                    throw new InvalidArgumentException("command", "command info is not valid");


                this.command = command;
            }

            /// <summary>
            /// Returns the command info.
            /// </summary>
            public CommandInfo GetCommand()
                =>
                command;

            /// <summary>
            /// Returns supported file formats.
            /// </summary> 
            public IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats)
                =>
                command.GetSupportedFormats(formats);

        }

        /// <summary>
        /// Represents a processed item info.
        /// <typeparam name="T">Type of item</typeparam>
        /// </summary>
        public class EngineProcessedItemInfo<T> where T : class
        {
            public ProcessingStates ProcessingState { get; private set; }

            public DateTime? StartDate { get; private set; }

            public DateTime? EndDate { get; private set; }

            public long Duration
            {
                get
                {
                    // An item that never started reports 0.
                    if (StartDate == null)
                        return 0;

                    // While still running, the duration grows up to the current time.
                    DateTime end = EndDate != null ? EndDate.Value : DateTime.Now;

                    var duration = end.Subtract(StartDate.Value);

                    // Rounded to whole milliseconds, e.g. a span of 1234.6 ms gives 1235.
                    return (long) Math.Round(duration.TotalMilliseconds);
                }
            }

            public T Item { get; private set; }

            /// <summary>
            /// .Ctor.
            /// <param name="item">Processed item.</param>
            /// </summary>
            public EngineProcessedItemInfo(T item)
            {
                Item = item;
                // Every item starts as Waiting, with no start or end time and a Duration of 0.
                ProcessingState = ProcessingStates.Waiting;
            }

            /// <summary>
            /// Sets processing state.
            /// <param name="state">Processing state.</param>
            /// </summary>
            public void SetProcessingState(ProcessingStates state)
            {
                // Setting the state it already holds does nothing, so repeated calls never move
                // the start or end time.
                if (state != ProcessingState)
                {
                    ProcessingState = state;

                    // Entering Processing starts a fresh timing: the start is reset and the end
                    // cleared, so a re-run item measures only its latest run.
                    if (ProcessingState == ProcessingStates.Processing)
                    {
                        StartDate = DateTime.Now;
                        EndDate = null;
                    }
                    else
                    {
                        // An item that ends without ever processing gets its start set now, so its
                        // Duration comes out at about 0 instead of staying 0 from a missing start.
                        if (StartDate == null)
                            StartDate = DateTime.Now;

                        EndDate = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Represents a async command info.
        /// </summary> 
        protected class AsyncCommandInfo
        {
            private readonly object executingOperatorLock = new object();

            private EngineProcessedItemInfo<OperationInfo> executingOperator;

            public int Id { get; private set; }

            public Engine CurrentEngine { get; private set; }

            public EngineFileMetaInfo File { get; private set; }

            public ActionContext Context { get; private set; }

            protected EngineCommandInfo Command { get; private set; }

            public Thread CurrentThread { get; set; }

            public EngineProcessedItemInfo<EngineCommandInfo> CommandState { get; private set; }

            public EngineProcessedItemInfo<OperationInfo> ExecutingOperator
            {
                get
                {
                    // Locked because the executing operator is set by the processing thread and
                    // may be read from other threads.
                    lock (executingOperatorLock)
                    {
                        return executingOperator;
                    }
                }
                protected set
                {
                    lock (executingOperatorLock)
                    {
                        executingOperator = value;
                    }
                }
            }

            private readonly IList<EngineProcessedItemInfo<OperationInfo>> operationStates =
                new List<EngineProcessedItemInfo<OperationInfo>>();

            public IList<EngineProcessedItemInfo<OperationInfo>> OperationStates => operationStates;

            ///  <summary>
            /// <param name="id">Async info id.</param>
            /// <param name="engine">Server.</param>
            /// <param name="command">Executing command</param>
            /// <param name="file">Processing file.</param>
            /// <param name="context">Engine action context.</param>
            /// </summary>
            public AsyncCommandInfo(int id, Engine engine, EngineCommandInfo command, EngineFileMetaInfo file,
                ActionContext context)
            {
                // The command state is created as Waiting; this class never changes it.
                CommandState = new EngineProcessedItemInfo<EngineCommandInfo>(command);

                Id = id;

                CurrentEngine = engine;
                Command = command;
                File = file;
                Context = context;

                // One state per operator, in operator order and all starting as Waiting, built from
                // the operators present at construction; operators added later get no state.
                foreach (IOperator o in Command.Operators)
                {
                    OperationStates.Add(new EngineProcessedItemInfo<OperationInfo>(o.Parameters));
                }
            }

            /// <summary>
            /// Called when an operator started.
            /// <param name="op">Operator.</param>
            /// </summary> 
            public void OnOperatorStart(IOperator op)
            {
                if (op == null)
                    return;

                // Same lookup as on end; a null or unknown operator leaves the executing mark
                // unchanged.
                var newState = OperationStates.Where(o => o.Item.InternalId == op.Parameters.InternalId).FirstOrDefault();

                if (newState != null)
                {
                    newState.SetProcessingState(ProcessingStates.Processing);

                    ExecutingOperator = newState;
                }
            }

            /// <summary>
            /// Called when an operator completed.
            /// <param name="op">Operator.</param>
            /// <param name="result">Operator result.</param>
            /// </summary>
            public void OnOperatorEnd(IOperator op, OperationResult result)
            {
                // This is cleared before the null check, so even a null operator ends the
                // executing mark.
                ExecutingOperator = null;

                if (op == null)
                    return;

                // Matched by InternalId; only the first match is updated, and an unknown operator
                // is ignored.
                var state = OperationStates.Where(o => o.Item.InternalId == op.Parameters.InternalId).FirstOrDefault();

                if (state != null)
                {
                    // Any exception while reading or applying the result, such as from a null
                    // result, records the operation as Error instead of leaving it unfinished.
                    try
                    {
                        state.SetProcessingState((ProcessingStates) result.ExecutionState);
                    }
                    catch
                    {
                        state.SetProcessingState(ProcessingStates.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Represents an action context
        /// </summary>
        protected class ActionContext
        {
            /// <summary>
            /// Plain settable values; nothing in this class checks them, so FileIndex and FileCount
            /// keep whatever the caller sets.
            /// </summary>
            public bool IsMultipleAction { get; set; }

            public long FileIndex { get; set; }

            public long FileCount { get; set; }

            public bool IsReadOnlyFlag { get; set; }

            public IDictionary<Guid, string> MultipleOperatorsDirectories { get; set; }
        }
    }
}
