using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.UI.Features
{
    /// <summary>
    /// A undoredo action of a context menu change that does not provide parent menu info. That means the action cannot be undone, so the undo redo manager does not add it to the stack.
    /// </summary>
    public class ContextMenuNoUndoAction : ContextMenuActionBase
    {
        /// <summary>
        /// ContextMenuNoUndoAction Constructor
        /// </summary>
        /// <param name="action">Context menu action type</param>
        public ContextMenuNoUndoAction(MenuActions action)
            : base(action)
        {
            // This class is only for actions that cannot be undone, so any type that enables undo
            // is rejected at construction.
            if (IsUndoEnabled) throw new InvalidArgumentException("(IsUndoEnabled)", string.Format("Undo should not be enabled for this type of manager. Menu action = {0}", action));
        }

        /// <summary>
        /// Clears all contents, freeing up memory
        /// </summary>
        protected override void ClearInternal()
        {
        }
    }
}
