/*
 * A feedback dialog whose data and sending logic live in a FeedbackWindowVM held as its
 * DataContext. When it becomes visible without an owner, it centers itself over a visible
 * application window. The top area drags it, and the cancel and close buttons return false or true
 * as its dialog result.
 */
using Ixviro.Cooltweak.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Cooltweak.UI.Windows
{
    /// <summary>
    /// Interaction logic for FeedbackWindow.xaml
    /// </summary>
    public partial class FeedbackWindow : Window
    {
        /// <summary>
        /// The getter yields null if DataContext holds anything other than a FeedbackWindowVM.
        /// </summary>
        public FeedbackWindowVM ViewModel
        {
            get { return DataContext as FeedbackWindowVM; }
            private set { DataContext = value; }
        }

        public FeedbackWindow()
        {
            InitializeComponent();

            ViewModel = new FeedbackWindowVM();
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding also raises this event, so only the change to visible goes on to positioning.
            if (!IsVisible) return;

            if (this.Owner == null)
            {
                // Any exception while enumerating or positioning is swallowed, and the window
                // stays where it was.
                try
                {
                    if (Application.Current.Windows != null)
                    {
                        var enumerator = Application.Current.Windows.GetEnumerator();
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                var win = (System.Windows.Window)enumerator.Current;
                                // SaveCredentialWindow instances are never used as anchors. For
                                // example, an anchor at Left 100 with Width 800 and this
                                // ActualWidth 400 gives Left = 100 + (800 - 400) / 2 = 300.
                                if (win.IsVisible && !(win is SaveCredentialWindow))
                                {
                                    Left = win.Left + (win.Width - this.ActualWidth) / 2;
                                    Top = win.Top + (win.Height - this.ActualHeight) / 2;
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            if (enumerator is IDisposable)
                                (enumerator as IDisposable).Dispose();
                        }
                    }
                }
                catch { }
            }
        }

        private void TopArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void ButValidate_Click(object sender, RoutedEventArgs e)
        {
            // The send is started without awaiting it, so the click handler returns at once.
            ViewModel.SendMessageAsync();
        }

        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and hands this value
            // back to its caller.
            this.DialogResult = false;
        }

        private void ButClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }


    }
}
