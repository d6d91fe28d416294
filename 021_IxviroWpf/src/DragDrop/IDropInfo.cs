using System.Collections;
using System.Windows;
using JetBrains.Annotations;

namespace Ixviro.Wpf.DragDrop {
    /// <summary>
    /// What an IDropTarget is told about a drag in progress over it: the dragged data, where it
    /// would land, and the effect and adorner the target chooses.
    /// </summary>
    [PublicAPI]
    public interface IDropInfo {
        /// <summary>The dragged data: one item, or an enumerable of items.</summary>
        object Data { get; }

        /// <summary>The drag as its source started it; null when it comes from another application.</summary>
        IDragInfo DragInfo { get; }

        /// <summary>Items source of the control under the pointer.</summary>
        IEnumerable TargetCollection { get; }

        /// <summary>Item under the pointer, or null.</summary>
        object TargetItem { get; }

        /// <summary>Index in TargetCollection at which the data would be inserted.</summary>
        int InsertIndex { get; }

        UIElement VisualTarget { get; }

        /// <summary>Set by the target: the effect the drop would have.</summary>
        DragDropEffects Effects { get; set; }

        /// <summary>Set by the target: how the drop position is shown.</summary>
        DropTargetAdorners DropTargetAdorner { get; set; }
    }

    /// <summary>
    /// How a drop target shows where the data would land.
    /// </summary>
    public enum DropTargetAdorners {
        None,
        Insert
    }
}
