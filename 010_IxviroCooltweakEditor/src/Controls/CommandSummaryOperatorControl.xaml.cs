/*
 * Shows summary boxes for operator view models and turns mouse actions on them into three events:
 * selection, removal and moving. Each event carries the OperatorBaseVM found in the DataContext of
 * the element the mouse acted on. The hover handlers recolor a box by setting the target colors of
 * storyboard animations found as resources, choosing the colors by the operator's IsValid flag,
 * and then starting them. Every handler ignores an element whose DataContext is not an
 * OperatorBaseVM.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Ixviro.Cooltweak.Editor.Controls.Operators;

namespace Ixviro.Cooltweak.Editor.Controls
{
    public partial class CommandSummaryOperatorControl : UserControl
    {
        /// <summary>
        /// Raised when an operator box is clicked; handlers get the operator from the event args.
        /// </summary>
        public event EventHandler<Ixviro.Core.Utils.EventArgs<OperatorBaseVM>> OperatorSelected;
        /// <summary>
        /// Raises OperatorSelected only when a handler is attached and op is non-null, so a null
        /// operator is silently dropped; the removing and moving raisers below follow the same
        /// pattern.
        /// </summary>
        protected void OnOperatorSelected(OperatorBaseVM op)
        {
            if (this.OperatorSelected != null && op != null)
            {
                this.OperatorSelected(this, new Ixviro.Core.Utils.EventArgs<OperatorBaseVM>(op));
            }
        }

        /// <summary>
        /// Raised from the remove button; this control removes nothing itself, so subscribers must
        /// take the operator out of its collection.
        /// </summary>
        public event EventHandler<Ixviro.Core.Utils.EventArgs<OperatorBaseVM>> OperatorRemoving;
        protected void OnOperatorRemoving(OperatorBaseVM op)
        {
            if (this.OperatorRemoving != null && op != null)
            {
                this.OperatorRemoving(this, new Ixviro.Core.Utils.EventArgs<OperatorBaseVM>(op));
            }
        }

        /// <summary>
        /// Raised as soon as the move button is pressed, not when it is released.
        /// </summary>
        public event EventHandler<Ixviro.Core.Utils.EventArgs<OperatorBaseVM>> OperatorMoving;
        protected void OnOperatorMoving(OperatorBaseVM op)
        {
            if (this.OperatorMoving != null && op != null)
            {
                this.OperatorMoving(this, new Ixviro.Core.Utils.EventArgs<OperatorBaseVM>(op));
            }
        }


        #region Methods
        public CommandSummaryOperatorControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sets the To color of the enter storyboard's first child, with one color for a valid
        /// operator and another for an invalid one, then starts it. The storyboard's first child
        /// must be a ColorAnimation.
        /// </summary>
        void OperatorBox_MouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            Storyboard sb = element.FindResource("OperatorBoxMouseEnterSB") as Storyboard;
            OperatorBaseVM operatorWhenever = element.DataContext as OperatorBaseVM;

            if (sb == null || operatorWhenever == null)
            {
                return;
            }

            ColorAnimation ca = (sb.Children[0] as ColorAnimation);
            ca.To = operatorWhenever.IsValid 
                ? System.Windows.Media.Color.FromRgb(0x33, 0xCC, 0xFF) 
                : System.Windows.Media.Color.FromRgb(0xFF, 0xB0, 0x00);
            sb.Begin();
        }

        /// <summary>
        /// Sets the To colors of the leave storyboard's first two ColorAnimation children, choosing
        /// both by IsValid, then starts it. For an invalid operator, the first target is the same
        /// color the enter handler uses.
        /// </summary>
        void OperatorBox_MouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            Storyboard sb = element.FindResource("OperatorBoxMouseLeaveSB") as Storyboard;
            OperatorBaseVM operatorWhenever = element.DataContext as OperatorBaseVM;

            if (sb == null || operatorWhenever == null)
            {
                return;
            }
            
            ColorAnimation ca1 = (sb.Children[0] as ColorAnimation);
            ColorAnimation ca2 = (sb.Children[1] as ColorAnimation);
            ca1.To = operatorWhenever.IsValid
                ? System.Windows.Media.Color.FromRgb(0x5B, 0xBA, 0xCF)
                : System.Windows.Media.Color.FromRgb(0xFF, 0xB0, 0x00);

            ca2.To = operatorWhenever.IsValid
                ? System.Windows.Media.Color.FromRgb(0xDF, 0xF2, 0xF6)
                : System.Windows.Media.Color.FromRgb(0xFF, 0xF0, 0xD0);
            sb.Begin();
        }

        /// <summary>
        /// Selection fires on mouse release. Select and remove both use PreviewMouseUp, while move
        /// uses PreviewMouseDown.
        /// </summary>
        void ButSummaryOperator_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            OperatorBaseVM operatorWhenever = element.DataContext as OperatorBaseVM;
            if (operatorWhenever == null)
            {
                return;
            }

            this.OnOperatorSelected(operatorWhenever);
        }

        void OperatorRemoveButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            OperatorBaseVM operatorWhenever = element.DataContext as OperatorBaseVM;
            if (operatorWhenever == null)
            {
                return;
            }

            this.OnOperatorRemoving(operatorWhenever);
        }

        /// <summary>
        /// Uses PreviewMouseDown rather than up, so OperatorMoving is raised at the moment of the
        /// press.
        /// </summary>
        void OperatorMoveButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            OperatorBaseVM operatorWhenever = element.DataContext as OperatorBaseVM;
            if (operatorWhenever == null)
            {
                return;
            }

            this.OnOperatorMoving(operatorWhenever);
        }
        #endregion
    }
}
