/*
 * Wraps a Facebook-publish operation for the operator UI and accepts only a
 * FacebookPublishOperationInfo. The constructor rejects any other operation, both panel flags are
 * off, and GetOperationInternal hands back the operation it is given after the same type check.
 */
namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    public class OperatorFacebookPublishVM : OperatorBaseVM
    {
        /// <summary>
        /// Hides the base Operation with a typed view; the as cast yields null instead of throwing
        /// when the stored operation is another type.
        /// </summary>
        protected Configuration.FacebookPublishOperationInfo Operation
        {
            get
            {
                return base.Operation as Configuration.FacebookPublishOperationInfo;
            }
        }

        /// <summary>
        /// Always false, so this operator offers no parameters mode.
        /// </summary>
        public override bool IsParametersModeVisible
        {
            get
            {
                return false;
            }
        }

        public override bool IsTestSettingsPanelEnabled
        {
            get
            {
                return false;
            }
        }



    #region Constructor

        public OperatorFacebookPublishVM(Configuration.OperationInfo operation)
            : base(operation)
        {
            // Checks the typed view after the base constructor has run, so a null or wrongly typed
            // argument both throw here; the message names the type, or NULL.
            if (this.Operation == null)
            {
                throw new Core.Exceptions.InvalidArgumentException("operation", 
                    string.Format("Can not cast operationt type {0} to FacebookPublishOperationInfo.", 
                        base.Operation == null ? "NULL" : base.Operation.OperationType.ToString()));
            }
        }

    #endregion

    #region Overrides

        protected override void LoadInternal()
        {
        }

        protected override void OnValidationDone(Configuration.OperatorValidationStatus status)
        {
        }

        protected override Configuration.OperationInfo GetOperationInternal(Configuration.OperationInfo operation)
        {
            var op = operation as Configuration.FacebookPublishOperationInfo;
            // A null operation fails this test as well; otherwise the same instance comes back,
            // not a copy.
            if (!(operation is Configuration.FacebookPublishOperationInfo))
            {
                throw new Core.Exceptions.InvalidArgumentException("operation",
                    string.Format("Can not cast operationt type {0} to FacebookPublishOperationInfo.",
                        operation == null ? "NULL" : operation.OperationType.ToString()));
            }
            return op;
        }

    #endregion

    #region Event Handlers



    #endregion
    }
}
