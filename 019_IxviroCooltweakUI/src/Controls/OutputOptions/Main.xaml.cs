/*
 * Code-behind for the output options view that exposes its DataContext as a typed MainVM; the
 * getter returns null for any other context.
 */
using System.Windows.Controls;

namespace Ixviro.Cooltweak.UI.Controls.OutputOptions
{
    public partial class Main : UserControl
    {
        #region Properties

        public MainVM ViewModel
        {
            get { return DataContext as MainVM; }
            set { DataContext = value; }
        }

        #endregion

        public Main()
        {
            InitializeComponent();
        }
    }
}
