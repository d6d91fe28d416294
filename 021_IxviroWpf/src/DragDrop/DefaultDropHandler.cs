using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Ixviro.Wpf.DragDrop {
    /// <summary>
    /// Drop handler that moves (within one list) or copies (from another list) the dragged items
    /// into the target list at the insert index.
    /// </summary>
    public class DefaultDropHandler : IDropTarget {
        /// <summary>
        /// True when the target list can take the dragged items: it is a writable IList, and each
        /// item fits its element type.
        /// </summary>
        public static bool CanAcceptData(IDropInfo dropInfo) {
            if (dropInfo == null || dropInfo.Data == null)
                return false;

            var target = dropInfo.TargetCollection as IList;
            if (target == null || target.IsReadOnly || target.IsFixedSize)
                return false;

            // Within one list the items come from it, so they fit.
            if (IsSameCollection(dropInfo))
                return true;

            var elementType = GetElementType(target);
            return ExtractData(dropInfo.Data).All(item => item == null ? !elementType.IsValueType : elementType.IsInstanceOfType(item));
        }

        public virtual void DragOver(IDropInfo dropInfo) {
            if (!CanAcceptData(dropInfo)) {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            dropInfo.Effects = IsSameCollection(dropInfo) ? DragDropEffects.Move : DragDropEffects.Copy;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
        }

        public virtual void Drop(IDropInfo dropInfo) {
            if (!CanAcceptData(dropInfo))
                return;

            var target = (IList)dropInfo.TargetCollection;
            var items = ExtractData(dropInfo.Data).ToList();
            var insertIndex = Math.Max(0, Math.Min(dropInfo.InsertIndex, target.Count));

            if (IsSameCollection(dropInfo)) {
                foreach (var item in items) {
                    var index = target.IndexOf(item);
                    if (index < 0)
                        continue;

                    target.RemoveAt(index);
                    // Removing an item before the insert point shifts that point down by one.
                    if (index < insertIndex)
                        insertIndex--;
                }
            }

            foreach (var item in items)
                target.Insert(insertIndex++, item);
        }

        private static bool IsSameCollection(IDropInfo dropInfo) {
            return dropInfo.DragInfo != null && ReferenceEquals(dropInfo.DragInfo.SourceCollection, dropInfo.TargetCollection);
        }

        private static IEnumerable<object> ExtractData(object data) {
            if (data is IEnumerable enumerable && !(data is string))
                return enumerable.Cast<object>();

            return new[] { data };
        }

        private static Type GetElementType(IList list) {
            var listInterface = list.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));

            return listInterface != null ? listInterface.GetGenericArguments()[0] : typeof(object);
        }
    }
}
