using System;
using Ixviro.Media.Metadata;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// [LIB::] Class ExecutionResult
    /// </summary>
    /// <remarks>
    /// >> v 1.7.0.0 - Initial Release
    /// </remarks>
    public abstract class ExecutionResult
    {
        #region Proprits
        /// <summary>
        /// [*REM*::]
        /// </summary>
        public int ReturnCode { get; set; }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <value></value>
        public Exception Error { get; set; }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        public ExecutionStates ExecutionState { get; set; }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        public TimeSpan Duration { get; set; }
        #endregion
    }
}
