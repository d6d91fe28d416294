/*
 * A command action that cannot be undone and has no state to clear.
 */
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common.Features;

namespace Ixviro.Cooltweak.UI.Features
{
	public class CommandNoUndoAction
		: CommandActionBase
	{
		public CommandNoUndoAction(CommandActions action)
			: base(action)
		{
			// Rejects add, copy-paste and delete, the kinds the base reports as undoable.
			if (IsUndoEnabled)
				throw new InvalidArgumentException("action", "Similar constructor should be called for '" + action + "'.");
		}

		protected override void ClearInternal()
		{ }
	}
}
