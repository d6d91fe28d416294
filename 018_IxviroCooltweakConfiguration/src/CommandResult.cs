#region Imports

using System.Collections.Generic;

#endregion

namespace Ixviro.Cooltweak.Configuration {
    /// <summary>
    /// Encapsulates information about the result of one files processed by command.
    /// </summary>
    public class CommandResult : FileExecutionResult {
        /// <summary>
        /// Results are added to this list in place. The list itself cannot be replaced.
        /// </summary>
        public IList<OperationResult> Operations {
            get { return this.operations; }
        }

        // list of operator results 
        protected readonly IList<OperationResult> operations = new List<OperationResult>();
    }
}
