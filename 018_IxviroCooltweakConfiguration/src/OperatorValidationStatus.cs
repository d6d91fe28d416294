/*
 * Gathers validation errors keyed by integer; the status counts as valid exactly when no error has
 * been added.
 */
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Configuration {
    public class OperatorValidationStatus {
        public bool IsValid {
            get { return this.Errors.Count == 0; }
        }

        public IDictionary<int, string> Errors {
            get { return this.errors; }
        }

        // Validation error list
        protected readonly IDictionary<int, string> errors = new Dictionary<int, string>();
    }
}
