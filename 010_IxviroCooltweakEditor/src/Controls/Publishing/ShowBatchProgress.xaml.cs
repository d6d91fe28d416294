using Ixviro.Cooltweak.Configuration;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    /// <summary>
    /// The view to show the batch progress of batch publishing..
    /// </summary>
    public partial class ShowBatchProgress : UserControl
    {
        /// <summary>
        /// Gets or sets ViewModel of the control.
        /// </summary>
        public ShowBatchProgressVM ViewModel
        {
            // The cast yields null when DataContext is unset or holds another type, so every
            // handler checks for null first.
            get { return DataContext as ShowBatchProgressVM; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ShowBatchProgress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handle click event of next button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a view model the click is ignored instead of throwing.
            if (ViewModel == null)
                return;

            ViewModel.NextStep();
        }

        /// <summary>
        /// Handle click event of cancel button
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Abort goes to the same view model as Next; the view itself keeps no batch state.
            ViewModel.Abort();
        }
    }
}
