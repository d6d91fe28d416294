/*
 * Turns mouse gestures on operator items into three events that carry the item's OperatorBaseVM,
 * and animates item colours on hover depending on whether that operator is valid. Every handler
 * reads the view model from the sender's DataContext and does nothing when it is not an
 * OperatorBaseVM. The hover handlers overwrite the To colour of storyboard children before calling
 * Begin, so those storyboards must hold ColorAnimations at the indexed positions.
 */
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.UI.Controls.Operators;

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Ixviro.Cooltweak.UI.Controls
{
    public partial class CommandSummaryOperatorControl
    {
        public event EventHandler<EventArgs<OperatorBaseVM>> OperatorSelected;

        /// <summary>
        /// Raises the event only when it has a subscriber and op is non-null; the mouse handlers
        /// already filter out null, so the null check matters only for other callers.
        /// </summary>
        protected void OnOperatorSelected(OperatorBaseVM op)
        {
            if(OperatorSelected != null)
            {
                if(op != null)
                {
                    OperatorSelected(this, new EventArgs<OperatorBaseVM>(op));
                }
            }
        }

        public event EventHandler<EventArgs<OperatorBaseVM>> OperatorRemoving;

        protected void OnOperatorRemoving(OperatorBaseVM op)
        {
            if (OperatorRemoving != null)
            {
                if (op != null)
                {
                    OperatorRemoving(this, new EventArgs<OperatorBaseVM>(op));
                }
            }
        }

        public event EventHandler<EventArgs<OperatorBaseVM>> OperatorMoving;

        protected void OnOperatorMoving(OperatorBaseVM op)
        {
            if (OperatorMoving != null)
            {
                if (op != null)
                {
                    OperatorMoving(this, new EventArgs<OperatorBaseVM>(op));
                }
            }
        }

        public CommandSummaryOperatorControl()
        {
            this.InitializeComponent();
        }

        private void OperatorBox_MouseEnter(object sender, MouseEventArgs e)
        {
            var elem = sender as FrameworkElement;
            // FindResource searches this element and its ancestors for the key; the as-cast leaves
            // storyboard null if the resource is not a Storyboard, which skips the animation.
            var storyboard = elem.FindResource("OperatorMouseEnterStoryboard") as Storyboard;
            var oper = elem.DataContext as OperatorBaseVM;

            // The target colour is reassigned on every enter, so the highlight follows the
            // operator's current IsValid rather than its value when the storyboard was created.
            if(storyboard != null && oper != null)
            {
                ((ColorAnimation)storyboard.Children[0]).To = oper.IsValid ? Color.FromRgb(0x33, 0xCC, 0xFF) : Color.FromRgb(0xFF, 0xB0, 0x00);
                storyboard.Begin();
            }
        }

        private void OperatorBox_MouseLeave(object sender, MouseEventArgs e)
        {
            var elem = sender as FrameworkElement;
            var storyboard = elem.FindResource("OperatorMouseLeaveStoryboard") as Storyboard;
            var oper = elem.DataContext as OperatorBaseVM;

            // Needs at least two ColorAnimation children, with valid and invalid operators getting
            // different targets for each of them.
            if (storyboard != null && oper != null)
            {
                ((ColorAnimation)storyboard.Children[1]).To = oper.IsValid ? Color.FromRgb(0xDF, 0xF2, 0xF6) : Color.FromRgb(0xFF, 0xF0, 0xD0);
                ((ColorAnimation)storyboard.Children[0]).To = oper.IsValid ? Color.FromRgb(0x5B, 0xBA, 0xCF) : Color.FromRgb(0xFF, 0xB0, 0x00);
                storyboard.Begin();
            }
        }

        /// <summary>
        /// Selection fires on button release, handled on the tunnelling preview event.
        /// </summary>
        private void ButSummaryOperator_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            OperatorBaseVM script = (sender as FrameworkElement).DataContext as OperatorBaseVM;

            if(script == null) return;

            OnOperatorSelected(script);
        }

        private void OperatorRemoveButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            OperatorBaseVM script = (sender as FrameworkElement).DataContext as OperatorBaseVM;

            if (script == null) return;

            OnOperatorRemoving(script);
        }

        /// <summary>
        /// Moving fires on press, unlike selection and removal, which wait for release.
        /// </summary>
        private void OperatorMoveButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            OperatorBaseVM script = (sender as FrameworkElement).DataContext as OperatorBaseVM;

            if (script == null) return;

            OnOperatorMoving(script);
        }
    }
}
