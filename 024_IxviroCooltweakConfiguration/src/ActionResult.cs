using System.Collections.Generic;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// collects the result of each command run for one action; the list is created once and handed
    /// out by reference, so callers add to it directly.
    /// </summary>
    public class ActionResult : ExecutionResult
    {
        /// <summary>
        /// gets the commands so far
        /// </summary>
        protected readonly IList<CommandResult> commands = new List<CommandResult>();

        /// <summary>
        /// creates a new instance
        /// </summary>
        public ActionResult() : base() { }

        /// <summary>
        /// gets the commands so far
        /// </summary>
        public IList<CommandResult> Commands { get { return this.commands; } }

    }
}
