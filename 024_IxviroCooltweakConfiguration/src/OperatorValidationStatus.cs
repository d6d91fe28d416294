/*
 * Collects integer error codes from operation validation. A status is valid exactly when the list
 * is empty, so a new instance counts as valid.
 */
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Configuration
{
    public class OperatorValidationStatus
    {
        #region Init
        public OperatorValidationStatus()
        {
        }
        #endregion

        #region Properties
        public bool IsValid
        {
            get { return this.ErrorCodes.Count == 0; }
        }
        protected readonly IList<int> errorCodes = new List<int>();
        public IList<int> ErrorCodes
        {
            get { return this.errorCodes; }
        }
        #endregion
    }
}
