/*
 * Code-behind for a batch-progress control that forwards next and abort clicks to the view model
 * found in DataContext. It also keeps the view model's selected document scrolled to the centre of
 * the list.
 */
using System.Windows;
using System.Windows.Controls;
using Ixviro.Wpf;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public partial class ShowBatchProgress : UserControl
    {
        public ShowBatchProgressVM ViewModel
        {
            get { return this.DataContext as ShowBatchProgressVM; }
            set { this.DataContext = value; }
        }

        public ShowBatchProgress()
        {
            InitializeComponent();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.NextStep();
        }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Stopping the batch is left to the view model.
            ViewModel.Abort();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel == null)
                return;

            // The document to scroll to comes from the view model, not from the event arguments. A
            // null selection skips scrolling.
            if (ViewModel.SelectedDocument != null)
                (sender as ListBox).ScrollIntoViewCentered(ViewModel.SelectedDocument);
        }
    }
}
