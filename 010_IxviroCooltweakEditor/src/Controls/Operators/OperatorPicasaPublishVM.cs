/*
 * View model for a PicasaPublishOperationInfo operation that has no parameters to edit, so the
 * parameters mode is hidden and loading and validation do nothing. The operation type is checked
 * both at construction and when the operation is read back; a wrong type throws
 * InvalidArgumentException with a coded message.
 */
using System;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
  public class OperatorPicasaPublishVM : OperatorBaseVM
  {
    protected PicasaPublishOperationInfo Operation
    {
      get { return base.Operation as PicasaPublishOperationInfo; }
    }

    public override bool IsParametersModeVisible
    {
      get { return false; }
    }

    public OperatorPicasaPublishVM(OperationInfo operation)
      : base(operation)
    {
      // Operation casts base.Operation, so it is null for a missing operation and for one of
      // another type; the message then shows null or the type given.
      if (Operation == null)
        throw new InvalidArgumentException("OperatorPicasaPublishVM_00001", String.Format("L'opération transmise est null ou de type invalide ({0})", base.Operation == null ? "null" : base.Operation.OperationType.ToString()));
    }

    protected override void LoadInternal()
    {
    }

    protected override void OnValidationDone(OperatorValidationStatus status)
    {      
    }

    protected override OperationInfo GetOperationInternal(Configuration.OperationInfo operation)
    {
      PicasaPublishOperationInfo picasaOperation = operation as PicasaPublishOperationInfo;
      if (picasaOperation == null)
        throw new InvalidArgumentException("OperatorPicasaPublishVM_00002", String.Format("L'opération transmise est null ou de type invalide ({0})", operation == null ? "null" : operation.OperationType.ToString()));
      
      // The same instance is returned unchanged, since there are no fields to write back.
      return picasaOperation;
    }
  }
}
