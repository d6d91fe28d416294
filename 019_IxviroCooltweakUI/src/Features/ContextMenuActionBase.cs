using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI.Features
{
    /// <summary>
    /// Base class for ContextMenu undo redo actions
    /// </summary>
    public abstract class ContextMenuActionBase : Common.Features.UndoRedoActionBase
    {
        /// <summary>
        /// Represets the menu action type
        /// </summary>
        public enum MenuActions
        {
            /// <summary>
            /// Some selection was done
            /// </summary>
            MenuSelect,
            /// <summary>
            /// Copy of document context menu into another location
            /// </summary>
            MenuCopy,
            /// <summary>
            /// Icon Change
            /// </summary>
            IconChange,
            /// <summary>
            /// Label Change
            /// </summary>
            LabelChange,
            /// <summary>
            /// Copy Path and Paste into List Path
            /// </summary>
            MenuCopyPaste,
            /// <summary>
            /// Cut Path and Paste into List Path
            /// </summary>
            MenuCutPaste,
            /// <summary>
            /// Move an element in the list to the top, bottom, right or left
            /// </summary>
            MenuMove,
            /// <summary>
            /// Add an element
            /// </summary>
            MenuAdd,
            /// <summary>
            /// Delete an Element
            /// </summary>
            MenuDelete,
            /// <summary>
            /// Clear all items
            /// </summary>
            MenuClear
        }

        /// <summary>
        /// Returns the menu action type
        /// </summary>
        public MenuActions MenuAction { get; private set; }

        /// <summary>
        /// Label of the change for the menu
        /// </summary>
        public override string Label
        {
            get
            {
                // The label is looked up at each read, so it follows the current language; the key
                // is the enum key with "_Done" appended.
                return Translator.GetString(Translator.GetEnumKey(MenuAction) + "_Done");
            }
        }

        /// <summary>
        /// Determines if undo is enabled - only for: add, copy paste, cut paste, move, delete and clear
        /// </summary>
        public override bool IsUndoEnabled
        {
            get
            {
                // MenuSelect, MenuCopy, IconChange and LabelChange return false here, so
                // ContextMenuNoUndoAction accepts only those four types.
                return MenuAction == MenuActions.MenuAdd
                    || MenuAction == MenuActions.MenuCopyPaste
                    || MenuAction == MenuActions.MenuDelete
                    || MenuAction == MenuActions.MenuClear
                    || MenuAction == MenuActions.MenuMove
                    || MenuAction == MenuActions.MenuCutPaste;
            }
        }

        /// <summary>
        /// ContextMenuActionBase Constructor
        /// </summary>
        /// <param name="action">MenuActions type</param>
        protected ContextMenuActionBase(MenuActions action)
        {
            // The action type is fixed at construction and cannot be changed afterwards, so Label
            // and IsUndoEnabled stay stable for the action's lifetime.
            MenuAction = action;
        }
    }
}
