using System.ComponentModel;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Defines an enumeration for the state of the execution.
    /// </summary>
    public enum ExecutionStates
    {
        /// <summary>
        /// The state is unknown.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// The operation has finished with success.
        /// </summary>
        [Description("Success")]
        Success,

        /// <summary>
        /// The operation was done but with some warnings.
        /// </summary>
        [Description("Done (with warnings)")]
        DoneWithWarning,

        /// <summary>
        /// There was an error while processing the operation.
        /// </summary>
        [Description("Error!")]
        Error,

        /// <summary>
        /// The operation was skipped and no work has been done.
        /// </summary>
        [Description("Skipped")]
        Skipped,

        /// <summary>
        /// The user has aborted the operation.
        /// </summary>
        [Description("Aborted")]
        Aborted,
    }
}
