/*
 * Extends FileExecutionResult with an ordered list of per-operation OperationResult entries. The
 * list is created once, is readonly, and is filled by callers through Operations.
 */
using System.Collections.Generic;
using Ixviro.Core;
using Ixviro.Media.Operations;

using Ixviro.Core.Notifications;
using Ixviro.Core.Exceptions;
using Ixviro.Media.FileTypeServices;
using Ixviro.Core.Enums;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Command work result
    /// </summary>
    public class CommandResult : FileExecutionResult
    {
        protected readonly IList<OperationResult> operations = new List<OperationResult>();

        public CommandResult() { }

        public IList<OperationResult> Operations { get { return operations; } }
    }
}
