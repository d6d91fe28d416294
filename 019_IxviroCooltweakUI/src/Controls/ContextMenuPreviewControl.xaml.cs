using System.Windows;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.UI.Controls
{
    /// <summary>
    /// Shows the context menu being edited as Explorer would show it; the menu editor sets the
    /// menu through ViewModel.CurrentMenu.
    /// </summary>
    public partial class ContextMenuPreviewControl : UserControl
    {
        public ContextMenuPreviewControlVM ViewModel
        {
            get { return Root.DataContext as ContextMenuPreviewControlVM; }
        }

        public ContextMenuPreviewControl()
        {
            InitializeComponent();
            Root.DataContext = new ContextMenuPreviewControlVM();
        }

        private void Root_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ViewModel.UpdateSize(e.NewSize, e.NewSize);
        }
    }
}
