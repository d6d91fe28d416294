/*
 * Keeps a bounded stack of undoable actions, newest at index 0, and turns each action's own events
 * into changes to that stack. AddAction subscribes to an action, pushes it and drops the oldest
 * entry once the limit is exceeded. UndoAction runs the subclass's UndoActionInternal, then pops
 * the undone action together with every newer one. An action's undo event routes back into
 * UndoAction, and its discard event removes it. Its completion event only reports whether it is
 * the top entry. RemoveAction is where all removals go through: it detaches the handlers, clears
 * the action and raises ActionRemoved.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixviro.Cooltweak.Editor
{
    public abstract class UndoRedoManagerBase<T>
        where T : UndoRedoActionBase
    {
        #region Constructeurs

        public UndoRedoManagerBase(int maxStackLength)
        {
            MaxStackLength = maxStackLength;
        }

        #endregion

        #region Events

        public event EventHandler<Ixviro.Core.Utils.EventArgs<T>> ActionAdded;
        /// <summary>
        /// Raises the event only when there is a subscriber and the action is non-null; the other
        /// three raisers below follow the same rule.
        /// </summary>
        private void OnActionAdded(T action)
        {
            if (ActionAdded != null && action != null)
            {
                ActionAdded(this, new Ixviro.Core.Utils.EventArgs<T>(action));
            }
        }

        public event EventHandler<Ixviro.Core.Utils.EventArgs<T>> ActionRemoved;
        private void OnActionRemoved(T action)
        {
            if (ActionRemoved != null && action != null)
            {
                ActionRemoved(this, new Ixviro.Core.Utils.EventArgs<T>(action));
            }
        }

        public event EventHandler<Ixviro.Core.Utils.EventArgs<T>> LastActionCommitted;
        private void OnLastActionCommitted(T action)
        {
            if (LastActionCommitted != null && action != null)
            {
                LastActionCommitted(this, new Ixviro.Core.Utils.EventArgs<T>(action));
            }
        }

        public event EventHandler<Ixviro.Core.Utils.EventArgs<T>> LastActionDiscarded;
        private void OnLastActionDiscarded(T action)
        {
            if (LastActionDiscarded != null && action != null)
            {
                LastActionDiscarded(this, new Ixviro.Core.Utils.EventArgs<T>(action));
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Upper bound on Actions.Count after each AddAction; the constructor's argument replaces
        /// this initializer. With a limit of 3, adding a fourth action removes the oldest one.
        /// </summary>
        private readonly int MaxStackLength = 3;
        private readonly IList<T> actions = new List<T>();
        protected IList<T> Actions
        {
            get { return actions; }
        }

        #endregion

        #region Méthodes abstraites/virtuelles

        protected abstract void UndoActionInternal(T action);

        #endregion

        #region Méthodes publiques

        public T GetActionById(Guid actionId)
        {
            return Actions.Where(a => a.Id == actionId).FirstOrDefault();
        }

        /// <summary>
        /// A null action is ignored. With a limit of 0 or less, the new action is added and
        /// reported as added, then removed at once, because it is also the last entry.
        /// </summary>
        public void AddAction(T action)
        {
            if (action == null) return;

            // association des évènements
            action.ActionCompleted += Action_ActionCompleted;
            action.ActionDiscarded += Action_ActionDiscarded;
            action.ActionUndo += Action_ActionUndo;

            // on ajoute l'action en haut de la pile
            Actions.Insert(0, action);

            // lock
            action.SetRegistered();

            OnActionAdded(action);

            // on limite le nombre d'undo possibles
            if (Actions.Count > MaxStackLength)
            {
                // The last entry is the oldest, since new actions are always inserted at index 0.
                RemoveAction(Actions[Actions.Count - 1]);
            }
        }

        public bool UndoAction(T action = null)
        {
            if (action == null)
            {
                action = Actions.FirstOrDefault();
            }
            else
            {
                // Only an action still held by this manager can be undone; one that was already
                // removed yields false.
                action = Actions.Where(a => a.Equals(action)).FirstOrDefault();
            }

            if (action == null || !action.IsUndoEnabled) return false;

            // undo
            UndoActionInternal(action);

            // The index counts how many newer actions sit above the undone one. Example: with [C,
            // B, A] and B undone, position is 1, so the loop removes C and then B, leaving [A].
            var position = Actions.IndexOf(action);

            // on retire tous les undos jusqu'à l'action en cours
            // bien sûr on l'a retire aussi
            for (int i = 0; i < position + 1; i++)
            {
                RemoveAction(Actions[0]);
            }

            return true;
        }

        #endregion

        #region Méthodes protected

        protected void RemoveAction(T action)
        {
            // dé-association des évènements
            action.ActionCompleted -= Action_ActionCompleted;
            action.ActionDiscarded -= Action_ActionDiscarded;
            action.ActionUndo -= Action_ActionUndo;

            // clear
            action.Clear();

            // on retire l'action de la pile
            Actions.Remove(action);

            OnActionRemoved(action);
        }

        #endregion

        #region Méthodes évènement

        void Action_ActionUndo(object sender, EventArgs e)
        {
            // Undo requested by the action itself goes through the same lookup and IsUndoEnabled
            // check as an undo called directly.
            UndoAction((T)sender);
        }

        void Action_ActionDiscarded(object sender, EventArgs e)
        {
            var action = sender as T;

            if (action == null) return;

            // on éjecte l'action si elle est la première de la pile
            if (Actions.IndexOf(action) == 0)
            {
                OnLastActionDiscarded(action);
            }

            RemoveAction(action);
        }

        /// <summary>
        /// A completed action stays on the stack; only the top entry raises LastActionCommitted.
        /// </summary>
        void Action_ActionCompleted(object sender, EventArgs e)
        {
            var action = sender as T;

            if (action == null) return;

            // on ajoute l'action positionnée en haut de l'empilement, uniquemnet si elle est la première
            if (Actions.IndexOf(action) == 0)
            {
                OnLastActionCommitted(action);
            }
        }

        #endregion
    }
}
