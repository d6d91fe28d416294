/*
 * Keeps one shared undo/redo history of command actions with a stack length of three. On undo,
 * each action is routed by the interface it implements: refresh actions raise CommandRefresh and
 * notify actions raise ActionUndo.
 */
using System;
using System.Linq;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.UI.Features
{
	public class UndoRedoCommandManager : UndoRedoManagerBase<CommandActionBase>
	{
		public event EventHandler<EventArgs<ICommandRefreshAction>> CommandRefresh;

		private void OnCommandRefresh(ICommandRefreshAction action)
		{
			if (CommandRefresh != null && action != null)
				CommandRefresh(this, new EventArgs<ICommandRefreshAction>(action));
		}

		public event EventHandler<EventArgs<INotifyUndoAction>> ActionUndo;

		private void OnActionUndo(INotifyUndoAction action)
		{
			if (ActionUndo != null && action != null)
				ActionUndo(this, new EventArgs<INotifyUndoAction>(action));
		}

		private static UndoRedoCommandManager _Current = new UndoRedoCommandManager(3);
		public static UndoRedoCommandManager Current
		{
			get { return _Current; }
		}

		protected UndoRedoCommandManager(int maxStackLength)
			: base(maxStackLength)
		{ }

		public CommandActionBase GetLastActionByType(CommandActionBase.CommandActions actionType)
		{
			// Returns the first matching entry in the order of Actions, or null when none matches.
			return Actions.Where(a => a.CommandAction == actionType).FirstOrDefault();
		}

		protected override void UndoActionInternal(CommandActionBase action)
		{
			// Refresh is checked before notify, so an action that implements both raises only
			// CommandRefresh.
			ICommandRefreshAction ca = action as ICommandRefreshAction;
			if (ca != null)
			{
				OnCommandRefresh(ca);
				return;
			}

			INotifyUndoAction na = action as INotifyUndoAction;
			if (na != null)
			{
				OnActionUndo(na);
				return;
			}

			// Any other action type ends in NotImplementedException.
			throw new NotImplementedException("UI.Features.UndoRedoCommandManager.UndoActionInternal");
		}
	}
}
