/*
 * Wraps a Web500pxPublishOperationInfo without exposing any editable settings: parameters mode and
 * the test settings panel are off, and loading and validation do nothing. Both the constructor and
 * GetOperationInternal only check the operation's type.
 */
using Ixviro;

using Ixviro.Cooltweak.Configuration;


namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    public class OperatorWeb500pxPublishVM : OperatorBaseVM
    {
        /// <summary>
        /// The `as` cast yields null instead of throwing for other types, which lets the
        /// constructor detect a wrong type.
        /// </summary>
        protected Web500pxPublishOperationInfo Operation 
        {
            get { return base.Operation as Web500pxPublishOperationInfo; } 
        }

        public override bool IsParametersModeVisible
        {
            get { return false; }
        }

        public override bool IsTestSettingsPanelEnabled
        {
            get { return false; }
        }

        public OperatorWeb500pxPublishVM(OperationInfo operation) : base(operation)
        {
            if (Operation == null) {
                throw new Core.Exceptions.InvalidArgumentException("operation", "Operation should be Web500pxPublishOperationInfo type. Operation: " + (base.Operation==null ? "null" : base.Operation.OperationType.ToString()));
            }
        }
        protected override void LoadInternal()
        {
        }
        protected override void OnValidationDone(OperatorValidationStatus status)
        {
        }
        /// <summary>
        /// Hands back the same instance it received, unchanged, because this view model has no
        /// fields to write into it.
        /// </summary>
        protected override OperationInfo GetOperationInternal(OperationInfo operation)
        {
            var op = operation as Web500pxPublishOperationInfo;
            if(! (operation is Web500pxPublishOperationInfo)) {
                throw new Core.Exceptions.InvalidArgumentException("operation", "Operation should be Web500pxPublishOperationInfo type. Operation: " + (operation==null ? "null" : operation.OperationType.ToString()));
            }
            return op;
        }
    }
}
