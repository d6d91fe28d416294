/*
 * View model for a Flickr publish operation that has no parameters to edit. The constructor only
 * accepts a FlickrPublishOperationInfo, loading and validation do nothing, and
 * GetOperationInternal hands back the operation it receives after the same type check.
 */
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
	public class OperatorFlickrPublishVM : OperatorBaseVM
	{
		/// <summary>
		/// The cast yields null when the base operation is of another type, which the constructor
		/// turns into an exception.
		/// </summary>
		protected FlickrPublishOperationInfo Operation { get { return base.Operation as FlickrPublishOperationInfo; } }

		public override bool IsParametersModeVisible { get { return false; } }

		public OperatorFlickrPublishVM(OperationInfo operation)
			: base(operation)
		{
			if (Operation == null)
				throw new Core.Exceptions.InvalidArgumentException("OperatorFlickrPublishVM_00001", 
					string.Format("L'opération transmise est null ou de type invalide ({0})", base.Operation == null ? "null" : base.Operation.OperationType.ToString()));
		}

		protected override void LoadInternal()
		{
		}

		protected override void OnValidationDone(OperatorValidationStatus status) { }

		protected override OperationInfo GetOperationInternal(OperationInfo operation)
		{
			// The same instance that was passed in is returned, so nothing on it is copied or
			// changed here.
			var flick = operation as FlickrPublishOperationInfo;
			if (flick == null)
				throw new Core.Exceptions.InvalidArgumentException("OperatorFlickrPublishVM_00002",
					string.Format("L'opération transmise est null ou de type invalide ({0})", operation == null ? "null" : operation.OperationType.ToString()));

			return flick;
		}

	}
}
