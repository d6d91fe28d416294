/*
 * Extends the undo/redo action contract with methods returning a ContextMenuInfo and a CommandInfo
 * list.
 */
using System.Collections.Generic;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Features
{
    public interface IContextMenuRefreshAction : Ixviro.Cooltweak.Common.Features.IUndoRedoAction
    {
		ContextMenuInfo GetContextMenuInfo();
		IList<CommandInfo> GetCommands();
    }
}
