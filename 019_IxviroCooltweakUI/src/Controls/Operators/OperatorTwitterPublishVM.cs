/*
 * Wraps a Twitter publish operation for the operator editor. It has no editable fields, so it
 * hides parameters mode and disables the test settings panel. The constructor rejects any
 * operation that is not a TwitterPublishOperationInfo. The load and validation hooks are empty,
 * and the get-operation hook returns the operation unchanged.
 */
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    public class OperatorTwitterPublishVM : OperatorBaseVM
    {
        //=================================
        // Properties
        //=================================

        protected TwitterPublishOperationInfo Operation
        {
            // Null when the base operation is missing or is of another type.
            get { return base.Operation as TwitterPublishOperationInfo; }
        }

        public override bool IsParametersModeVisible
        {
            get { return false; }
        }
        public override bool IsTestSettingsPanelEnabled
        {
            get { return false; }
        }

        //=================================
        // Constructors
        //=================================

        public OperatorTwitterPublishVM(OperationInfo operation)
            : base(operation)
        {
            // The message names the actual operation type, or "(NULL)" when there is none.
            if (Operation == null)
                throw new InvalidArgumentException("operation", string.Format("Operation type is not valid. ({0})",
                                                                              (base.Operation != null
                                                                                   ? base.Operation.OperationType.
                                                                                         ToString()
                                                                                   : "(NULL)")));
        }

        //----------------------------------
        // Methods
        //----------------------------------

        protected override void LoadInternal()
        {
        }
        protected override void OnValidationDone(OperatorValidationStatus status)
        {
        }
        /// <summary>
        /// Returns the given instance untouched, since this view model holds no values to write
        /// back.
        /// </summary>
        protected override OperationInfo GetOperationInternal(OperationInfo operation)
        {
            return operation;
        }
    }
}
