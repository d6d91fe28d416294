/*
 * Lets an implementer respond while a drag passes over it and when the drop happens.
 */
using JetBrains.Annotations;

namespace Ixviro.Wpf.DragDrop {
    [PublicAPI]
    public interface IDropTarget {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }
}
