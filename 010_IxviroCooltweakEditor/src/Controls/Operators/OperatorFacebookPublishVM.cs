/*
 * View model for a Facebook publish operator that accepts only a FacebookPublishOperationInfo and
 * hides the parameters mode. It has nothing to load and does nothing after validation. Both the
 * constructor and GetOperationInternal reject any other operation type by throwing
 * InvalidArgumentException. The exception message names the actual operation type, or "null".
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Operators.Parameters;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
    public class OperatorFacebookPublishVM : OperatorBaseVM
    {
        /// <summary>
        /// Cast of the base operation: null when the base holds another type, which the constructor
        /// turns into an exception.
        /// </summary>
        protected FacebookPublishOperationInfo Operation
        {
            get { return base.Operation as FacebookPublishOperationInfo; }
        }

        public override bool IsParametersModeVisible
        {
            get { return false; }
        }

        public OperatorFacebookPublishVM(OperationInfo operation)
            : base(operation)
        {
            if (this.Operation == null)
            {
                throw new InvalidArgumentException("OperatorFacebookPublishVM_00001", string.Format("L'opération transmise est null ou de type invalide ({0})", base.Operation == null ? "null" : base.Operation.OperationType.ToString()));
            }
        }

        #region Overrides of OperatorBaseVM

        /// <summary>
        /// Empty because this operator keeps no state of its own to fill from the operation.
        /// </summary>
        protected override void LoadInternal()
        {
        }

        protected override void OnValidationDone(OperatorValidationStatus status)
        {
        }

        protected override OperationInfo GetOperationInternal(OperationInfo operation)
        {
            var op = operation as FacebookPublishOperationInfo;
            if (op == null)
            {
                throw new InvalidArgumentException("OperatorFacebookPublishVM_00002", string.Format("L'opération transmise est null ou de type invalide ({0})", operation == null ? "null" : operation.OperationType.ToString()));
            }
            // Returned unchanged, since the view model writes no values onto the operation.
            return op;
        }

        #endregion
    }
}
