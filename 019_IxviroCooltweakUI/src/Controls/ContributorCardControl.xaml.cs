/*
 * Code-behind for a contributor card, exposing its view model as a typed view over DataContext, so
 * setting either one replaces the other.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.UI.Controls
{
    /// <summary>
    /// Interaction logic for ContributorCardControl.xaml
    /// </summary>
    public partial class ContributorCardControl : UserControl
    {
        public ContributorCardControlVM ViewModel 
        {
            get
            {
                // This returns null when DataContext holds any other type.
                return DataContext as ContributorCardControlVM;
            }
            set
            {
                DataContext = value;
            }
        }

        public ContributorCardControl()
        {
            InitializeComponent();
        }
    }
}
