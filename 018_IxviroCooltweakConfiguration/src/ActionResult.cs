using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Configuration {
    /// <summary>
    /// Encapsulates information about the result of an Action processed.
    /// </summary>
    public class ActionResult : ExecutionResult {
        /// <summary>
        /// List of command results.
        /// </summary>
        public IList<CommandResult> Commands {
            // Read-only reference. Callers add results to this list instead of replacing it.
            get { return this.commands; }
        }

        /// <summary>
        /// Result to global command event before all commands processed.
        /// </summary>
        public OperationResult EventCommandBefore { get; set; }

        /// <summary>
        /// Result to global command event after all commands processed.
        /// </summary>
        public OperationResult EventCommandAfter { get; set; }

        // List of command results.
        protected readonly IList<CommandResult> commands = new List<CommandResult>();
    }
}
