namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Defines a static interface that indicates whether an operation can handle timeouts and what its process timeout information is.
    /// </summary>
    public interface ITimeoutHandlingOperationInfo
    {
        /// <summary>
        /// Gets a value indicating whether the operation handles timeouts.
        /// </summary>
        /// <value><c>true</c> if the operation handles timeouts; otherwise, <c>false</c>.</value>
        bool IsTimeoutEnabled { get; }

        /// <summary>
        /// Gets the process timeout of the operation.
        /// </summary>
        /// <value>The process timeout.</value>
        int ProcessTimeout { get; }
    }
}
