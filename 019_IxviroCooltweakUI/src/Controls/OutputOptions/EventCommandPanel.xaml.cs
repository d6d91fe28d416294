/*
 * Code-behind for a user control that exposes its DataContext as a typed EventCommandPanelVM.
 */
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using System.Windows;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.UI.Controls.OutputOptions
{
    /// <summary>
    /// Interaction logic for EventCommandPanel.xaml
    /// </summary>
    public partial class EventCommandPanel : UserControl
    {

        /// <summary>
        /// Because the getter uses as, it returns null when DataContext is unset or holds another
        /// type.
        /// </summary>
        public EventCommandPanelVM ViewModel
        {
            get { return DataContext as EventCommandPanelVM; }
            set { DataContext = value; }
        }

        public EventCommandPanel()
        {
            InitializeComponent();
        }
    }
}
