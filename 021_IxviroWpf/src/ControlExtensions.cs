using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ixviro.Wpf
{
    /// <summary>
    /// Helpers over the visual and logical trees, used by the windows and controls.
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// Returns the data context of a framework element (or content element) as T, or the
        /// default of T when the sender has none of that type.
        /// </summary>
        public static T GetControlDataContext<T>(this object control)
        {
            object dataContext = null;

            if (control is FrameworkElement element)
                dataContext = element.DataContext;
            else if (control is FrameworkContentElement contentElement)
                dataContext = contentElement.DataContext;

            return dataContext is T value ? value : default(T);
        }

        /// <summary>
        /// Returns the window that hosts the element, or null when it is not in a window.
        /// </summary>
        public static Window GetParentWindow(this DependencyObject element)
        {
            return element != null ? Window.GetWindow(element) : null;
        }

        /// <summary>
        /// Returns the element itself, then each parent up to the root. The visual parent is
        /// followed, and the logical parent where there is no visual one (content of a popup,
        /// elements of a flow document).
        /// </summary>
        public static IEnumerable<DependencyObject> GetSelfAndAncestors(this DependencyObject element)
        {
            for (var current = element; current != null; current = GetParent(current))
                yield return current;
        }

        /// <summary>
        /// Returns the nearest ancestor of type T (the element itself excluded) that satisfies the
        /// predicate, or null.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject element, Func<T, bool> predicate = null) where T : DependencyObject
        {
            return element == null
                ? null
                : element.GetSelfAndAncestors().Skip(1).OfType<T>().FirstOrDefault(p => predicate == null || predicate(p));
        }

        /// <summary>
        /// Returns the descendants of type T that satisfy the predicate, in depth-first order.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject element, Func<T, bool> predicate = null) where T : DependencyObject
        {
            if (element == null || !(element is Visual || element is System.Windows.Media.Media3D.Visual3D))
                yield break;

            var count = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);

                if (child is T typed && (predicate == null || predicate(typed)))
                    yield return typed;

                foreach (var descendant in child.FindVisualChildren(predicate))
                    yield return descendant;
            }
        }

        /// <summary>
        /// Returns the first descendant of type T, searched breadth first so the nearest one wins,
        /// or null.
        /// </summary>
        public static T GetFirstChildOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var queue = new Queue<DependencyObject>();

            if (element != null)
                queue.Enqueue(element);

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (!(current is Visual || current is System.Windows.Media.Media3D.Visual3D))
                    continue;

                var count = VisualTreeHelper.GetChildrenCount(current);
                for (var i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is T typed)
                        return typed;

                    queue.Enqueue(child);
                }
            }

            return null;
        }

        /// <summary>
        /// Scrolls the list so that the item stands in the middle of the visible area.
        /// </summary>
        public static void ScrollIntoViewCentered(this ListBox listBox, object item)
        {
            if (listBox == null || item == null)
                return;

            listBox.ScrollIntoView(item);
            listBox.UpdateLayout();

            var scrollViewer = listBox.GetFirstChildOfType<ScrollViewer>();
            if (scrollViewer == null)
                return;

            if (scrollViewer.CanContentScroll)
            {
                // Item-based scrolling: offsets count items.
                var index = listBox.Items.IndexOf(item);
                if (index >= 0)
                    scrollViewer.ScrollToVerticalOffset(Math.Max(0, index - (scrollViewer.ViewportHeight - 1) / 2));

                return;
            }

            // Pixel-based scrolling: move by the distance between the item's centre and the
            // viewport's centre.
            if (listBox.ItemContainerGenerator.ContainerFromItem(item) is FrameworkElement container)
            {
                var top = container.TransformToAncestor(scrollViewer).Transform(new Point(0, 0)).Y;
                var delta = top + container.ActualHeight / 2 - scrollViewer.ViewportHeight / 2;
                scrollViewer.ScrollToVerticalOffset(Math.Max(0, scrollViewer.VerticalOffset + delta));
            }
        }

        /// <summary>
        /// Gives the element both logical and keyboard focus.
        /// </summary>
        public static bool FocusElement(this UIElement element)
        {
            if (element == null)
                return false;

            var focused = element.Focus();
            Keyboard.Focus(element);

            return focused;
        }

        /// <summary>
        /// Returns the character that the key types with the current keyboard layout and state
        /// (shift, caps lock), or '\0' when it types none.
        /// </summary>
        public static char GetChar(this Key key)
        {
            var virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
            var keyboardState = new byte[256];

            if (!GetKeyboardState(keyboardState))
                return '\0';

            var scanCode = MapVirtualKey(virtualKey, MapVirtualKeyToScanCode);
            var buffer = new StringBuilder(2);
            var result = ToUnicode(virtualKey, scanCode, keyboardState, buffer, buffer.Capacity, 0);

            return result >= 1 ? buffer[0] : '\0';
        }

        /// <summary>
        /// Merges the resource dictionary at the given (pack) path into the application
        /// resources. Returns false when it can't be loaded.
        /// </summary>
        public static bool AddDictionaryFromPath(this Application application, string path)
        {
            if (application == null || string.IsNullOrEmpty(path))
                return false;

            try
            {
                var dictionary = new ResourceDictionary { Source = new Uri(path, UriKind.RelativeOrAbsolute) };
                application.Resources.MergedDictionaries.Add(dictionary);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = null;

            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
                parent = VisualTreeHelper.GetParent(element);

            return parent ?? LogicalTreeHelper.GetParent(element);
        }

        private const uint MapVirtualKeyToScanCode = 0;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetKeyboardState(byte[] keyState);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint code, uint mapType);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicode(uint virtualKey, uint scanCode, byte[] keyState,
            [Out, MarshalAs(UnmanagedType.LPWStr, SizeConst = 64)] StringBuilder buffer, int bufferSize, uint flags);
    }
}
