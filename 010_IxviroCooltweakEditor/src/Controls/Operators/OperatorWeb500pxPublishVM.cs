/*
 * Editor view model for a 500px publish operation. It treats the base operation as a
 * Web500pxPublishOperationInfo and rejects any other type both at construction and when the
 * operation is read back. It hides the parameters mode and adds no loading or validation work.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
	public class OperatorWeb500pxPublishVM : OperatorBaseVM
	{
		/// <summary>
		/// The as cast yields null for any other operation type, which is what the constructor
		/// check catches.
		/// </summary>
		protected new Web500pxPublishOperationInfo Operation
		{
			get
			{
				return base.Operation as Web500pxPublishOperationInfo;
			}
		}
		public override bool IsParametersModeVisible
		{
			get
			{
				return false;
			}
		}
		public OperatorWeb500pxPublishVM(OperationInfo operation)
			: base(operation)
		{
			if (Operation == null)
			{
				// The message reports the actual operation type, or "null" when none was passed.
				throw new InvalidArgumentException("OperatorWeb500pxPublishVM_00001", string.Format("L'opération transmise est null ou de type invalide ({0})", base.Operation == null ? "null" : base.Operation.OperationType.ToString()));
			}
		}
		protected override void LoadInternal()
		{
		}
		protected override void OnValidationDone(OperatorValidationStatus status)
		{
		}
		/// <summary>
		/// Returns the passed instance unchanged; only its type is checked.
		/// </summary>
		protected override OperationInfo GetOperationInternal(OperationInfo operation)
		{
			var operationInfo = operation as Web500pxPublishOperationInfo;
			if (operationInfo == null)
			{
				throw new InvalidArgumentException("OperatorWeb500pxPublishVM_00002", string.Format("L'opération transmise est null ou de type invalide ({0})", operation == null ? "null" : operation.OperationType.ToString()));
			}
			return operationInfo;
		}
	}
}
