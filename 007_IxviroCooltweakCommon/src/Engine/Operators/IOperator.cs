#region References

using System;
using Ixviro.Cooltweak.Configuration;

#endregion

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
    /// <summary>
    ///     The Operator interface.
    /// </summary>
    public interface IOperator
    {
        #region Public Properties

        /// <summary>
        ///     Gets the operation identifier.
        /// </summary>
        Guid OperationId { get; }

        /// <summary>
        ///     Gets a value indicating whether this instance is multiple file process.
        /// </summary>
        bool IsMultipleFileProcess { get; }

        /// <summary>
        /// Read-only flag each operator supplies. The interface sets no rule tying it to
        /// IsMultipleFileProcess, so the two may be true or false in any combination.
        /// </summary>
        bool IsExtraction { get; }

        /// <summary>
        ///     Gets the parameters.
        /// </summary>
        OperationInfo Parameters { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Processes the file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="context">The context.</param>
        /// <returns>OperationResult.</returns>
        OperationResult ProcessFile(EngineFileMetaInfo file, EngineContext context);

        #endregion
    }
}
