/*
 * View model for a publish operation in the operator editor that has no settings of its own. The
 * constructor accepts only a TwitterPublishOperationInfo, the parameters mode is hidden, and the
 * load, validation and build hooks inherited from OperatorBaseVM do nothing.
 */
using System;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Exchange;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Workflow;
using Ixviro.Cooltweak.Pictornot.Services;
using Ixviro.Messaging.Services;
using Ixviro.Wpf.Bindings.Commands;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
	public class OperatorTwitterPublishVM : OperatorBaseVM
	{
		/// <summary>
		/// Typed view of the base operation. It is null when the base holds another operation type,
		/// which is what the constructor tests.
		/// </summary>
		protected Ixviro.Cooltweak.Configuration.TwitterPublishOperationInfo Operation
		{
			get
			{
				return base.Operation as Ixviro.Cooltweak.Configuration.TwitterPublishOperationInfo;
			}
		}

		public override bool IsParametersModeVisible
		{
			get
			{
				return false;
			}
		}

		public OperatorTwitterPublishVM (OperationInfo operation)
			:	base (operation)
		{
			// Runs after the base constructor has stored the operation. The message names the
			// actual operation type, or "null".
			if (Operation == null)
				throw new InvalidArgumentException ("OperatorTwitterPublishVM_00001", String.Format ("L'opération transmise est null ou de type invalide ({0})", ((base.Operation == null) ? "null" : base.Operation.OperationType.ToString ())));
		}

		protected override void LoadInternal ()
		{
			// Nothing to initialize internaly
		}

		protected override void OnValidationDone (OperatorValidationStatus status)
		{
			// Nothing to do
		}

		/// <summary>
		/// Returns the same instance it was given, so no settings are written onto it.
		/// </summary>
		protected override Ixviro.Cooltweak.Configuration.OperationInfo GetOperationInternal (Ixviro.Cooltweak.Configuration.OperationInfo operation)
		{
			// Nothing to do
			return operation;
		}
	}
}
