/*
 * Records a command on one watermark operation as an undo/redo action, keeping the operation and a
 * settable index, and drops the operation reference in ClearInternal.
 */
using System;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Features;

namespace Ixviro.Cooltweak.UI.Windows.LiveEditor
{
	public class WatermarkItemAction : CommandActionBase, IEquatable<IUndoRedoAction>, INotifyUndoAction, IUndoRedoAction
	{
		public WatermarkOperationInfo Operation { get; private set; }

		public int OperationIndex { get; set; }

		public WatermarkItemAction(CommandActions action, WatermarkOperationInfo operation) : base(action)
		{
			Operation = operation;
		}

		protected override void ClearInternal()
		{
			Operation = null;
		}
	}
}
