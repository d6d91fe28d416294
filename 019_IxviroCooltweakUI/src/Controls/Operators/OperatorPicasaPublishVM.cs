/*
 * Wraps a Picasa-publish operation for the operator UI and requires a PicasaPublishOperationInfo.
 * The constructor rejects anything else, both panel flags are false, and GetOperationInternal
 * passes its argument through after checking that it has the right type.
 */
namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    public class OperatorPicasaPublishVM : OperatorBaseVM
    {
        /// <summary>
        /// Returns null through the as cast whenever the base operation is another type.
        /// </summary>
        protected Configuration.PicasaPublishOperationInfo Operation
        {
            get
            {
                return base.Operation as Configuration.PicasaPublishOperationInfo;
            }
        }

        /// <summary>
        /// Always false, so this operator shows no parameters mode.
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

        public OperatorPicasaPublishVM(Configuration.OperationInfo operation)
            : base(operation)
        {
            // Checked after the base constructor, so a null or wrong operation fails here;
            // OperationType is read only when the base value is not null.
            if (this.Operation == null)
            {
                throw new Core.Exceptions.InvalidArgumentException("operation", 
                    string.Format("Can not cast operationt type {0} to PicasaPublishInfo.",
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
            var op = operation as Configuration.PicasaPublishOperationInfo;
            // The same instance is returned, so callers edit the object they passed in.
            if (!(operation is Configuration.PicasaPublishOperationInfo))
            {
                throw new Core.Exceptions.InvalidArgumentException("operation",
                    string.Format("Can not cast operationt type {0} to PicasaPublishInfo.",
                        operation == null ? "NULL" : operation.OperationType.ToString()));
            }
            return op;
        }

        #endregion

        #region Event Handlers



        #endregion
    }
}
