/*
 * Abstract base for the outcome of a run: a numeric return code, any exception raised, the final
 * state and the time taken. All four are plain read-write properties with no checks, set by
 * whoever runs the work.
 */
using System;

namespace Ixviro.Cooltweak.Configuration
{

    #region ExecutionResult
    public abstract class ExecutionResult
    {

        #region Fields
        private Int32 _returnCode;
        private Exception _error;
        /// <summary>
        /// Backs ExecutionState.
        /// </summary>
        private ExecutionStates _convertState;
        private TimeSpan _duration;
        #endregion

        #region Properties
        public Int32 ReturnCode { get { return _returnCode; } set { _returnCode = value; } }
        public Exception Error { get { return _error; } set { _error = value; } }
        public ExecutionStates ExecutionState { get { return _convertState; } set { _convertState = value; } }
        public TimeSpan Duration { get { return _duration; } set { _duration = value; } }
        #endregion
    }
    #endregion
}
