using System;
using System.Collections.Generic;
using System.Linq;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.Common.Features
{
    /// <summary>
    /// Provides built-in undo and redo content management in a strongly typed manner.
    /// </summary>
    /// <typeparam name="T">Type representing the actions to manage</typeparam>
    public abstract class UndoRedoManagerBase<T> where T : UndoRedoActionBase
    {
        #region Local Fields

        /// <summary>
        /// Default of 3 is always overwritten by the constructor argument.
        /// </summary>
        private readonly int MaxStackLength = 3;
        /// <summary>
        /// Newest action is at index 0 and the oldest at the end.
        /// </summary>
        private readonly IList<T> actions = new List<T>();

        #endregion

        #region Events

        public event EventHandler<EventArgs<T>> ActionAdded;

        private void OnActionAdded(T action) 
        {
            if (ActionAdded != null && action != null)
                ActionAdded(this, new EventArgs<T>(action));
        }

        public event EventHandler<EventArgs<T>> ActionRemoved;

        private void OnActionRemoved(T action)
        {
            if (ActionRemoved != null && action != null)
                ActionRemoved(this, new EventArgs<T>(action));
        }

        public event EventHandler<EventArgs<T>> LastActionCommitted;

        private void OnLastActionCommitted(T action) 
        {
            if (LastActionCommitted != null && action != null)
                LastActionCommitted(this, new EventArgs<T>(action));
        }

        public event EventHandler<EventArgs<T>> LastActionDiscarded;

        private void OnLastActionDiscarded(T action)
        {
            if (LastActionDiscarded != null && action != null)
                LastActionDiscarded(this, new EventArgs<T>(action));
        }

        #endregion

        #region Properties

        protected IList<T> Actions 
        {
            get { return actions; }
        }

        #endregion

        #region Constructor

        public UndoRedoManagerBase(int maxStackLength)
        {
            this.MaxStackLength = maxStackLength;
        }

        #endregion

        #region Methods

        protected abstract void UndoActionInternal(T action);

        public T GetActionById(Guid actionId) 
        {
            return Actions.Where(a => a.Id == actionId).FirstOrDefault();
        }

        /// <summary>
        /// Adds new Undo Action to manager, which needs undo and redo.
        /// </summary>
        /// <param name="action">Action to be added</param>
        public void AddAction(T action) 
        {
            if (action == null)
                return;

            action.ActionCompleted += Action_ActionCompleted;

            // Inserting at the front keeps the newest action on top; when over the limit the
            // oldest, last entry is removed and its ActionRemoved raised before ActionAdded for
            // the new one.
            Actions.Insert(0, action);

            if (Actions.Count > MaxStackLength)
                RemoveAction(Actions[Actions.Count - 1]);

            // Important! Set action as registered after new action is incrementally added to manager depending on user's undable operation
            action.SetRegistered();

            // Discard and undo handlers are attached only after SetRegistered, while
            // ActionCompleted is attached before it.
            action.ActionDiscarded += Action_ActionDiscarded;
            action.ActionUndo += Action_ActionUndo;

            OnActionAdded(action);
        }

        /// <summary>
        /// Forces action to undo its performed operation. For an instance <see cref="TransactionalPropertyPreviewAction"/> class, snapshot is applied to target meta property owner.
        /// </summary>
        /// <param name="action">The target action which should be undone. Old actions also get undone if they lie between current top action and target action.</param>
        /// <returns>True if undo succeeded; otherwise, false</returns>
        public bool UndoAction(T action = null)
        {
            if (action == null)
                action = Actions.FirstOrDefault(); // pick topmost action when no target action specified
            else
                action = Actions.Where(a => a.Equals(action)).FirstOrDefault();

            if (action == null)
                return false;

            if (!action.IsUndoEnabled)
                return false;

            // Only the target action is undone through UndoActionInternal; newer actions above it
            // are removed without their own undo call.
            this.UndoActionInternal(action);

            // Example: target at index 2 removes indexes 0, 1 and 2, three removals, each taking
            // the current top.
            int actionIndex = Actions.IndexOf(action);

            int undoneActionCount = 0;
            while (undoneActionCount < actionIndex + 1)
            {
                RemoveAction(Actions[0]);

                undoneActionCount++;
            }

            return true;
        }


        /// <summary>
        /// Removes target action from the list
        /// </summary>
        /// <param name="action">Action to be removed</param>
        protected void RemoveAction(T action)
        {
            action.ActionCompleted -= Action_ActionCompleted;
            action.ActionDiscarded -= Action_ActionDiscarded;
            action.ActionUndo -= Action_ActionUndo;

            // Handlers are detached before Clear so events raised while clearing do not reach this
            // manager.
            action.Clear();

            this.Actions.Remove(action);

            OnActionRemoved(action);
        }

        #endregion

        #region Action Event Delegates

        void Action_ActionUndo(object sender, EventArgs e)
        {
            // An action asking for its own undo goes through UndoAction, which also drops every
            // newer action above it.
            this.UndoAction((T)sender);
        }

        void Action_ActionDiscarded(object sender, EventArgs e)
        {
            T action = sender as T;
            if (action == null)
                return;

            // LastActionDiscarded is raised only for the topmost action, and before removal so its
            // index is still 0.
            if (Actions.IndexOf(action) == 0)
                OnLastActionDiscarded(action);

            RemoveAction(action);
        }

        void Action_ActionCompleted(object sender, EventArgs e)
        {
            T action = sender as T;
            if (action == null)
                return;

            // LastActionCommitted is raised only when the completed action is the topmost one; the
            // action stays in the list.
            if (Actions.IndexOf(action) == 0)
                OnLastActionCommitted(action);
        }

        #endregion
    }
}
