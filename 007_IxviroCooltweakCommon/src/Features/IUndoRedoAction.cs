#region References

using System;

#endregion

namespace Ixviro.Cooltweak.Common.Features
{
    /// <summary>
    ///     The UndoRedoAction interface.
    /// </summary>
    public interface IUndoRedoAction : IEquatable<IUndoRedoAction>
    {
        #region Public Events

        /// <summary>
        ///     Occurs when action completed.
        /// </summary>
        event EventHandler ActionCompleted;

        /// <summary>
        ///     Occurs when action discarded.
        /// </summary>
        event EventHandler ActionDiscarded;

        /// <summary>
        ///     Occurs when action undo.
        /// </summary>
        event EventHandler ActionUndo;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the identifier.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is undo enabled.
        /// </summary>
        bool IsUndoEnabled { get; }

        /// <summary>
        ///     Gets the state of the action.
        /// </summary>
        UndoRedoActionBase.ActionStates ActionState { get; }

        /// <summary>
        ///     Gets the date creation.
        /// </summary>
        DateTime DateCreation { get; }

        /// <summary>
        ///     Gets the date commit.
        /// </summary>
        DateTime DateCommit { get; }

        /// <summary>
        ///     Gets the label.
        /// </summary>
        string Label { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Sets the registered.
        /// </summary>
        void SetRegistered();

        /// <summary>
        ///     Commits this instance.
        /// </summary>
        void Commit();

        /// <summary>
        ///     Discards this instance.
        /// </summary>
        void Discard();

        /// <summary>
        ///     Undoes the action.
        /// </summary>
        void Undo();

        /// <summary>
        ///     Clears this instance.
        /// </summary>
        void Clear();

        #endregion
    }
}
