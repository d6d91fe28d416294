/*
 * Hosts the view for an OperatorFacebookPublishVM, exposing it through a ViewModel property that
 * reads and writes the control's DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
    /// <summary>
    /// Interaction logic for OperatorFacebookPublish.xaml
    /// </summary>
    public partial class OperatorFacebookPublish : UserControl
    {
        public OperatorFacebookPublishVM ViewModel
        {
            // Returns null when DataContext holds anything other than an
            // OperatorFacebookPublishVM.
            get { return DataContext as OperatorFacebookPublishVM; }
            set { DataContext = value; }
        }

        #region Methods
        public OperatorFacebookPublish()
        {
            InitializeComponent();
        }
        #endregion
    }
}
