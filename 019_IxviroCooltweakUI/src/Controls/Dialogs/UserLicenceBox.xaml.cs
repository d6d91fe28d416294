/*
 * Hosts the licence dialog and creates its own UserLicenceBoxVM as the DataContext in the
 * constructor. The ViewModel setter is private, so outside code can read the model but cannot
 * replace it.
 */
using System.Windows;
using System.Windows.Controls;

using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for UserLicenceBox.xaml
    /// </summary>
    public partial class UserLicenceBox : UserControl
    {
        public UserLicenceBoxVM ViewModel
        {
            get { return this.DataContext as UserLicenceBoxVM; }
            private set { this.DataContext = value; }
        }

        public UserLicenceBox()
        {
            this.InitializeComponent();

            this.ViewModel = new UserLicenceBoxVM();
        }

    }
}
