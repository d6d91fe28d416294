/*
 * Replaces a ListBox's built-in mouse-wheel scrolling with line or page steps on its inner
 * ScrollViewer. Attaching subscribes to PreviewMouseWheel and detaching removes that subscription.
 * On each wheel notch the handler reads ScrollStep, uses the vertical axis when its scrollbar is
 * visible, and otherwise uses the horizontal one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Ixviro.Wpf;

namespace Ixviro.Cooltweak.UI.Behaviors
{
    public class ListBoxMouseWheelScrollBehavior : Behavior<ListBox>
    {
        public enum ScrollSteps
        {
            ByItem,
            ByPage
        }

        /// <summary>
        /// No metadata is given at registration, so this defaults to ByItem, the enum's zero value.
        /// </summary>
        public ScrollSteps ScrollStep
        {
            get { return (ScrollSteps)GetValue(ScrollStepProperty); }
            set { SetValue(ScrollStepProperty, value); }
        }

        public static readonly DependencyProperty ScrollStepProperty =
            DependencyProperty.Register(
                "ScrollStep",
                typeof(ScrollSteps),
                typeof(ScrollViewerScrollBindBehavior));

        #region Overrides

        protected override void OnAttached()
        {
            base.OnAttached();
            // PreviewMouseWheel tunnels, so this handler runs before the inner ScrollViewer
            // handles MouseWheel and can stop its default pixel scroll.
            this.AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
        }

        #endregion

        #region Event Handling

        private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            //Find ScrollViewer
            var listbox = sender as ListBox;
            if (listbox == null) return;
            // If no ScrollViewer is found, for example before the template is applied, the event
            // is left unhandled and default scrolling goes ahead.
            var scrollViewer = listbox.GetFirstChildOfType<ScrollViewer>();
            // Past this point the event is marked handled even when neither scrollbar is visible
            // and nothing scrolls.
            if (scrollViewer == null) return;
            //Prevent real scrool --> we always scroll the whole item!
            e.Handled = true;

            //Scroll ByPage
            if (ScrollStep == ScrollSteps.ByPage)
            {
                //Scroll vertically
                if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    // A negative Delta means the wheel turned toward the user. A Delta of 0
                    // scrolls nothing, but the event stays handled.
                    if (e.Delta < 0)
                        scrollViewer.PageDown();
                    else if (e.Delta > 0)
                        scrollViewer.PageUp();

                    // The event is already marked handled, so the wheel event stops routing
                    // after this step.
                    return;
                }

                //Scroll horizontally
                if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                {
                    // Only reached when the vertical scrollbar is hidden, so a list that scrolls
                    // both ways always pages vertically.
                    if (e.Delta < 0)
                        scrollViewer.PageRight();
                    else if (e.Delta > 0)
                        scrollViewer.PageLeft();

                    return;
                }
            }

            //Scroll ByItem
            else if (ScrollStep == ScrollSteps.ByItem)
            {
                //Scroll Vertically
                if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    // For example, with ByItem, a visible vertical bar and a Delta of -120,
                    // LineDown runs once for that notch.
                    if (e.Delta < 0)
                        scrollViewer.LineDown();

                    else if (e.Delta > 0)
                        scrollViewer.LineUp();

                    return;
                }

                //Scroll Horizontally
                if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                {
                    if (e.Delta < 0)
                        scrollViewer.LineLeft();

                    else if (e.Delta > 0)
                        scrollViewer.LineRight();

                    return;
                }
            }
        }

        #endregion
    }
}
