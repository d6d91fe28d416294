/*
 * Holds at most one copied context menu item and one copied operator in static fields shared
 * across the application, so something copied in one place can be read back anywhere else. Each
 * setter replaces the previous value and adds one to a counter in the menu editor statistics
 * report. Getters return the stored value, or null when nothing is stored. The clear methods reset
 * a value without changing the statistics.
 */
using Ixviro.Cooltweak.UI.Controls;
using Ixviro.Cooltweak.UI.Controls.Operators;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web.Requests.V3;

namespace Ixviro.Cooltweak.UI.Features
{
    /// <summary>
    /// This class is a place holder for the clipboard functionality in the application.
    /// </summary>
    public static class ApplicationClipboard
    {
        public class ContextMenuItemData
        {
            /// <summary>
            /// Context records how the item was taken (copy or cut); None means neither.
            /// </summary>
            public enum Contexts { None, Copy, Cut }
            public ContextMenuItemControlVM Item { get; protected set; }
            public ContextMenuItemData.Contexts Context { get; protected set; }
            public ContextMenuItemData(ContextMenuItemControlVM item, ContextMenuItemData.Contexts context)
            {
                Item = item;
                Context = context;
            }
        }

        private static ContextMenuItemData _ContextMenuItem;
        public static ContextMenuItemData GetContextMenuItem() { return _ContextMenuItem; }
        public static void SetContextMenuItem(ContextMenuItemData item)
        {
            _ContextMenuItem = item;
            // Every call counts as one menu copy, whether Context is Copy or Cut, and a call with
            // null is counted too.
            ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
            {
                report.MenuEditor.MenuCopyCount = report.MenuEditor.MenuCopyCount + 1;
            });
        }
        public static void ClearContextMenuItem() { _ContextMenuItem = null; }

        private static OperatorBaseVM _Operator;
        public static OperatorBaseVM GetOperator() { return _Operator; }
        public static void SetOperator(OperatorBaseVM item)
        {
            _Operator = item;
            ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
            {
                // Operators are counted in their own counter, in the same way as menu items,
                // including a null argument.
                report.MenuEditor.OperationCopyCount = report.MenuEditor.OperationCopyCount + 1;
            });
        }
        public static void ClearOperator() { _Operator = null; }
    }
}
