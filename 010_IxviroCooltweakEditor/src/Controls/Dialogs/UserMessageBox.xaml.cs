using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Cooltweak.Editor.Controls.Dialogs
{
    /// <summary>
    /// The control to draw the user messagebox.
    /// </summary>
    public partial class UserMessageBox : UserControl
    {
        /// <summary>
        /// Gets or sets ViewModel of the control.
        /// </summary>
        public UserMessageBoxVM ViewModel
        {
            get { return DataContext as UserMessageBoxVM; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public UserMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handle Button click event.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            Button button = sender as Button;
            // Requires the sender to be a Button whose DataContext is a DialogButtonData; the
            // button value it carries is what gets reported.
            ViewModel.OnButtonClick(((UserMessageBoxVM.DialogButtonData)button.DataContext).Button);
        }

        /// <summary>
        /// Handle MouseDown event of the control.
        /// </summary>
        /// <param name="sender">UserControl</param>
        /// <param name="e">EventArgs</param>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Only the left Ctrl and left Shift keys count. Clicking anywhere on the control with
            // both held toggles the internal error details, and a second such click hides them.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift))
                ViewModel.IsInternalErrorVisible = !ViewModel.IsInternalErrorVisible;
        }

        /// <summary>
        /// Handle MouseDown event of the error description.
        /// </summary>
        /// <param name="sender">TextBlock</param>
        /// <param name="e">EventArgs</param>
        private void ErrorDescription_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((ViewModel == null) || (ViewModel.InternalError == null))
                return;

            // The InternalError's ToString() text goes to the clipboard as plain text. Nothing is
            // copied when there is no internal error.
            Clipboard.SetData(DataFormats.Text, ViewModel.InternalError.ToString());
        }

        /// <summary>
        /// Handle click event of Yes button for preserve order messagebox.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void ButPreserveOrderYes_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            // The preserve-order buttons skip DialogButtonData and report fixed results: Yes here,
            // No below, Cancel for the Back link.
            ViewModel.OnButtonClick(UserMessageBoxVM.DialogButtons.Yes);
        }

        /// <summary>
        /// Handle click event of No button for preserve order messagebox.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void ButPreserveOrderNo_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.OnButtonClick(UserMessageBoxVM.DialogButtons.No);
        }

        /// <summary>
        /// Handle mouse down event of Back button for preserve order messagebox.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void LinkPreserveOrderBack_Click(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Back is handled on mouse down rather than on a button click, and it counts as
            // Cancel.
            ViewModel.OnButtonClick(UserMessageBoxVM.DialogButtons.Cancel);
        }
    }
}
