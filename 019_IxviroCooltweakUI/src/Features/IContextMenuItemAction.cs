/*
 * Extends the undo/redo action contract with a method returning a ContextMenuItemInfo.
 */
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Features
{
    public interface IContextMenuItemAction : Ixviro.Cooltweak.Common.Features.IUndoRedoAction
    {
		ContextMenuItemInfo GetContextMenuItemInfo();
    }
}
