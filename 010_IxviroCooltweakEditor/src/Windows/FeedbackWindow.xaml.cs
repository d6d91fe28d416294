/*
 * Feedback window code-behind. The constructor creates a FeedbackWindowVM and uses it as the
 * DataContext. When the window becomes visible without an owner, it centres itself on the first
 * visible window that is not a SaveCredentialWindow. The buttons send the message through the view
 * model or set DialogResult.
 */
using System.Windows;
using System.Windows.Input;
using Ixviro.Cooltweak.Editor.ViewModels;

namespace Ixviro.Cooltweak.Editor.Windows
{
    public partial class FeedbackWindow : Window
    {
        /// <summary>
        /// Reads the view model back from DataContext with an as-cast, so it is null if DataContext
        /// is later replaced by an object of another type.
        /// </summary>
        public FeedbackWindowVM ViewModel { get { return this.DataContext as FeedbackWindowVM; } private set { this.DataContext = value; } }

        public FeedbackWindow()
        {
            InitializeComponent();
            this.ViewModel = new FeedbackWindowVM();
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler also runs when the window is hidden, and in that case it does nothing.
            if (!this.IsVisible) { return; }

            if (this.Owner == null)
            {
                // Any exception thrown while placing the window is swallowed, and the window keeps
                // its current position.
                try
                {
                    if (Application.Current.Windows != null)
                    {
                        foreach (Window w in Application.Current.Windows)
                        {
                            if (w.IsVisible && !(w is SaveCredentialWindow))
                            {
                                // Example: with w.Left 100, w.Width 800 and ActualWidth 400, Left
                                // becomes 100 + (800 - 400) / 2 = 300.
                                this.Left = w.Left + ((w.Width - this.ActualWidth) / 2);
                                this.Top = w.Top + ((w.Height - this.ActualHeight) / 2);
                                break;
                            }
                        }
                    }
                }
                catch { }
            }
        }

        #region Event Handlers

        private void TopArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void ButValidate_Click(object sender, RoutedEventArgs e)
        {
            // The call is not awaited and the window stays open, so closing it after sending is
            // left to other code.
            this.ViewModel.SendMessageAsync();
        }

        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and false reports a
            // cancel to the caller.
            this.DialogResult = false;
        }

        private void ButClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        #endregion
    }
}
