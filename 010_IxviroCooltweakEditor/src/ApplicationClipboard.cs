/*
 * Keeps one copied context-menu item and one copied operator in static fields that the whole
 * process shares, so a paste anywhere in the editor reads what an earlier copy stored. The two
 * slots are independent: setting or clearing one leaves the other alone. Setting either one also
 * raises a statistics flag, and clearing does not reset it. ContextMenuItemData pairs the item
 * with whether it was copied or cut, so a paste can tell the two apart.
 */
using Ixviro.Cooltweak.Editor.Controls;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.Editor
{
    public static class ApplicationClipboard
    {
        private static ContextMenuItemData _ContextMenuItem = null;
        private static Controls.Operators.OperatorBaseVM _Operator = null;

        public static ContextMenuItemData GetContextMenuItem()
        {
            return _ContextMenuItem;
        }

        /// <summary>
        /// Replaces any earlier item, and the statistics flag is set even when item is null.
        /// </summary>
        public static void SetContextMenuItem(ContextMenuItemData item)
        {
            _ContextMenuItem = item;
            ApplicationStatistics.Editor.MenuIsCopied = true;
        }

        public static void ClearContextMenuItem()
        {
            _ContextMenuItem = null;
        }

        public static Controls.Operators.OperatorBaseVM GetOperator()
        {
            return _Operator;
        }

        public static void SetOperator(Controls.Operators.OperatorBaseVM item)
        {
            _Operator = item;
            ApplicationStatistics.Editor.OperationIsCopied = true;
        }

        public static void ClearOperator()
        {
            _Operator = null;
        }

        /// <summary>
        /// Setters are protected, so outside code fixes item and context at construction.
        /// </summary>
        public class ContextMenuItemData
        {
            public ContextMenuItemControlVM Item
            {
                get;
                protected set;
            }

            public Contexts Context
            {
                get;
                protected set;
            }

            public ContextMenuItemData(ContextMenuItemControlVM item, Contexts context)
            {
                Item = item;
                Context = context;
            }

            public enum Contexts
            {
                /// <summary>
                /// None is the default value of the enum.
                /// </summary>
                None,
                Copy,
                Cut
            }
        }
    }
}
