namespace Ixviro.Cooltweak.UI.Features
{
	/// <summary>
	/// An undoable action whose undo is announced to listeners (UndoRedoCommandManager.ActionUndo),
	/// which restore what it changed.
	/// </summary>
	public interface INotifyUndoAction : Ixviro.Cooltweak.Common.Features.IUndoRedoAction
	{
	}
}
