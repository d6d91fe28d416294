/*
 * Describes a drag in progress, and declares the two calls a drag source receives: one when
 * dragging starts, one after its data has been dropped.
 */
using System.Collections;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;

namespace Ixviro.Wpf.DragDrop {
    [PublicAPI]
    public interface IDragInfo {
        object Data { get; set; }

        Point DragStartPosition { get; }
        DragDropEffects Effects { get; set; }
        MouseButton MouseButton { get; }
        IEnumerable SourceCollection { get; }
        object SourceItem { get; }
        IEnumerable SourceItems { get; }
        UIElement VisualSource { get; }
        UIElement VisualSourceItem { get; }
    }

    [PublicAPI]
    [UsedImplicitly(ImplicitUseKindFlags.Access, ImplicitUseTargetFlags.WithMembers)]
    public interface IDragSource {
        void StartDrag(IDragInfo dragInfo);
        /// <summary>
        /// Takes the same IDropInfo type that IDropTarget's methods receive.
        /// </summary>
        void Dropped(IDropInfo dropInfo);
    }
}
