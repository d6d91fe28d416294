/*
 * Code-behind that creates its own UserLicenceBoxVM and exposes it as ViewModel, read back from
 * DataContext.
 */
using System.Windows.Controls;

namespace Ixviro.Cooltweak.Editor.Controls.Dialogs
{
    /// <summary>
    /// Logique d'interaction pour UserLicenceBox.xaml
    /// </summary>
    public partial class UserLicenceBox : UserControl
    {
        public UserLicenceBoxVM ViewModel
        {
            get
            {
                return DataContext as UserLicenceBoxVM;
            }
            // Only the constructor sets this. The getter returns null if DataContext later holds
            // another type.
            private set
            {
                DataContext = value;
            }
        }

        public UserLicenceBox()
        {
            InitializeComponent();
            this.ViewModel = new UserLicenceBoxVM();
        }
    }
}
