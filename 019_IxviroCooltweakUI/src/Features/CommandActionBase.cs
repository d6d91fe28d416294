/*
 * Ties an undo/redo action to a command action kind. The kind decides the action's translated
 * label and whether it can be undone.
 */
using System.Text;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI.Features
{
	public abstract class CommandActionBase
		: UndoRedoActionBase
	{
		public enum CommandActions
		{
			CommandSelect,
			OperatorAdd,
			OperatorCopyPaste,
			OperatorDelete,
			OperatorMove
		}

		public CommandActions CommandAction { get; private set; }

		public override string Label
		{
			// The label key is the enum key plus "_Done", so each kind needs its own translation
			// entry.
			get { return Translator.GetString(Translator.GetEnumKey(CommandAction) + "_Done"); }
		}

		public override bool IsUndoEnabled
		{
			// Only add, copy-paste and delete are undoable. Select and move are not.
			get { return (CommandAction == CommandActions.OperatorAdd || CommandAction == CommandActions.OperatorCopyPaste || CommandAction == CommandActions.OperatorDelete); }
		}

		protected CommandActionBase(CommandActions action)
		{
			CommandAction = action;
		}
	}
}
