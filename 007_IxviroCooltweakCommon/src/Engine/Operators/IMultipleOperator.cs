#region References

using System;
using System.Collections.Generic;
using Ixviro.Cooltweak.Configuration;

#endregion

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
    /// <summary>
    ///     The MultipleOperator interface.
    /// </summary>
    public interface IMultipleOperator : IOperator
    {
        #region Public Events

        /// <summary>
        ///     Occurs when files process start.
        /// </summary>
        event EventHandler<FilesProcessEventsArgs> FilesProcessStart;

        /// <summary>
        ///     Occurs when file process start.
        /// </summary>
        event EventHandler<FileProcessEventsArgs> FileProcessStart;

        /// <summary>
        ///     Occurs when file process change.
        /// </summary>
        event EventHandler<FileProcessProgressEventsArgs> FileProcessChange;

        /// <summary>
        ///     Occurs when file process end.
        /// </summary>
        event EventHandler<FileProcessEventsArgs> FileProcessEnd;

        /// <summary>
        ///     Occurs when files process end.
        /// </summary>
        event EventHandler<FilesProcessEventsArgs> FilesProcessEnd;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Processes the files.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="context">The context.</param>
        /// <returns>OperationResult.</returns>
        IList<OperationResult> ProcessFiles(IList<EngineFileMetaInfo> files, EngineMultipleContext context);

        #endregion
    }
}
