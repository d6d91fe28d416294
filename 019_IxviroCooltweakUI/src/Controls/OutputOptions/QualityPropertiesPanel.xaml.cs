/*
 * Code-behind for the quality properties panel. ViewModel reads and writes the DataContext and
 * returns null when it holds anything other than a QualityPropertiesPanelVM.
 */
using System.Windows.Controls;

namespace Ixviro.Cooltweak.UI.Controls.OutputOptions
{
    public partial class QualityPropertiesPanel : UserControl
    {
        #region Properties

        public QualityPropertiesPanelVM ViewModel
        {
            get { return DataContext as QualityPropertiesPanelVM; }
            set { DataContext = value; }
        }

        #endregion

        public QualityPropertiesPanel()
        {
            InitializeComponent();
        }
    }
}
