namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Defines possible states of a file processing.
    /// </summary>
    public enum ProcessingStates
    {
        /// <summary>
        /// The state
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// The processing as successfully finished.
        /// </summary>
        Success,

        /// <summary>
        /// The processing was done but something of importance was not 100% correct.
        /// </summary>
        DoneWithWarning,

        /// <summary>
        /// There was an error during processing.
        /// </summary>
        Error,

        /// <summary>
        /// The processing was skipped. This can happen if the user aborted it or it was a second execution of a policy.
        /// </summary>
        Skipped,

        /// <summary>
        /// The processing was aborted.
        /// </summary>
        Aborted,

        /// <summary>
        /// The processing has been done or is not yeat started and is waiting.
        /// </summary>
        Waiting = 10,

        /// <summary>
        /// The processing is currently ongoing.
        /// </summary>
        Processing,
    }
}
