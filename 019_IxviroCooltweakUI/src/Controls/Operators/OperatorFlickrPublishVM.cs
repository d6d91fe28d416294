/*
 * Wraps a Flickr-publish operation for the operator UI and only works with a
 * FlickrPublishOperationInfo. The constructor refuses other operation types, the parameters mode
 * and test settings panel are both off, and GetOperationInternal returns its argument unchanged
 * once the type check passes.
 */
namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    public class OperatorFlickrPublishVM : OperatorBaseVM
    {
        /// <summary>
        /// A typed view of the base Operation that is null when the stored operation is not a
        /// FlickrPublishOperationInfo.
        /// </summary>
        protected Configuration.FlickrPublishOperationInfo Operation
        {
            get
            {
                return base.Operation as Configuration.FlickrPublishOperationInfo;
            }
        }

        public override bool IsParametersModeVisible
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always false, so the test settings panel stays disabled for this operator.
        /// </summary>
        public override bool IsTestSettingsPanelEnabled
        {
            get
            {
                return false;
            }
        }



        #region Constructor

        public OperatorFlickrPublishVM(Configuration.OperationInfo operation)
            : base(operation)
        {
            // Runs once the base constructor is done; a null argument and a mismatched type both
            // end in this exception.
            if (this.Operation == null)
            {
                throw new Core.Exceptions.InvalidArgumentException("operation",
                    string.Format("Can not cast operationt type {0} to FlickrPublishOperationInfo.",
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
            var op = operation as Configuration.FlickrPublishOperationInfo;
            // Null fails the is test, so the message prints NULL in place of a type.
            if(!(operation is Configuration.FlickrPublishOperationInfo))
            {
                throw new Core.Exceptions.InvalidArgumentException("operation",
                    string.Format("Can not cast operationt type {0} to FlickrPublishOperationInfo.",
                        operation == null ? "NULL" : operation.OperationType.ToString()));
            }
            return op;
        }

        #endregion

        #region Event Handlers



        #endregion
    }
}
