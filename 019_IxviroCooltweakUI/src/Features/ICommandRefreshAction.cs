/*
 * Extends the undo/redo action contract with a method returning a CommandInfo.
 */
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Features
{
	public interface ICommandRefreshAction : Ixviro.Cooltweak.Common.Features.IUndoRedoAction
	{
		CommandInfo GetCommandInfo();
	}
}
