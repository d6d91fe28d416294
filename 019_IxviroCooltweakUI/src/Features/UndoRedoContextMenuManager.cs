/*
 * Keeps one shared undo/redo history for context menu actions, reached through Current. Undoing an
 * action does not change the menu here: if the action implements IContextMenuRefreshAction, the
 * manager raises ContextMenuRefresh with it so subscribers can rebuild the menu; any other action
 * type throws NotImplementedException.
 */
using System;
using System.Linq;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.UI.Features
{
    /// <summary>
    /// Undo Redo Manager for ContextMenu operations
    /// </summary>
    public class UndoRedoContextMenuManager : Common.Features.UndoRedoManagerBase<ContextMenuActionBase>
    {
        /// <summary>
        /// The single shared instance is created once, with 3 passed to the base as the maximum
        /// stack length.
        /// </summary>
        private static UndoRedoContextMenuManager _Current = new UndoRedoContextMenuManager(3);

        public static UndoRedoContextMenuManager Current
        {
            get { return _Current; }
        }

        public event EventHandler<EventArgs<IContextMenuRefreshAction>> ContextMenuRefresh;

        private void OnContextMenuRefresh(IContextMenuRefreshAction action)
        {
            // The event is null when nothing has subscribed, so the check avoids a
            // NullReferenceException.
            if (ContextMenuRefresh != null)
            {
                ContextMenuRefresh(this, new EventArgs<IContextMenuRefreshAction>(action));
            }
        }

        protected UndoRedoContextMenuManager(int maxStackLength)
            : base(maxStackLength)
        {
        }

        public ContextMenuActionBase GetLastActionByType(ContextMenuActionBase.MenuActions actionType)
        {
            // Takes the first match in the order Actions yields, or null when no action has that
            // type.
            return Actions.Where(a => a.MenuAction == actionType).FirstOrDefault();
        }

        protected override void UndoActionInternal(ContextMenuActionBase action)
        {
            var contextMenuRefreshAction = action as IContextMenuRefreshAction;
            if (contextMenuRefreshAction != null)
            {
                OnContextMenuRefresh(contextMenuRefreshAction);
            }
            else
            {
                throw new NotImplementedException("Undo Action Type " + action.GetType() + " not implemented.");
            }
        }
    }
}
