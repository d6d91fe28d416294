/*
 * Displays a message dialog driven by a UserMessageBoxVM that the caller must assign. The
 * constructor sets no model, and every handler returns early without one. Button clicks pass the
 * clicked button's data to the model, and mouse gestures toggle or copy the internal error
 * details.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for UserMessageBox.xaml
    /// </summary>
    public partial class UserMessageBox : UserControl
    {
        public UserMessageBoxVM ViewModel
        {
            get { return this.DataContext as UserMessageBoxVM; }
            set { this.DataContext = value; }
        }

        public UserMessageBox()
        {
            this.InitializeComponent();
        }

        /*
         * Controle eventleri
         */

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null) return;
            var button = sender as Button;
            // Each button's DataContext is cast to DialogButtonData, and its Button value tells
            // the model which choice was made.
            this.ViewModel.OnButtonClick(((UserMessageBoxVM.DialogButtonData)button.DataContext).Button);
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ViewModel == null) return;
            // Shift + Ctrl = Switch
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift))
                this.ViewModel.IsInternalErrorVisible = !this.ViewModel.IsInternalErrorVisible;
        }

        private void ErrorDescription_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ViewModel == null || this.ViewModel.InternalError == null) return;
            try
            {
                // Copies the error's ToString text and confirms with a message box. Any exception
                // from either call is swallowed, so a failed copy shows nothing.
                Clipboard.SetData(DataFormats.Text, this.ViewModel.InternalError.ToString());
                MessageBox.Show("Panoda Kopyalandı");
            }
            catch { }
        }
    }
}
