/*
 * Code-behind for a user control that only loads its markup and exposes its data context as a
 * typed view model.
 */
namespace Ixviro.Cooltweak.UI.Controls
{
    /// <summary>
    /// EncoderOptionsPanel.xaml'in etkileşim mantığı
    /// </summary>
    public partial class EncoderOptionsPanel : System.Windows.Controls.UserControl 
    {
        public EncoderOptionsPanelVM ViewModel
        {
            // Returns null when DataContext holds anything other than an EncoderOptionsPanelVM.
            get { return DataContext as EncoderOptionsPanelVM; }
            set { DataContext = value; }
        }

        public EncoderOptionsPanel() 
        {
            InitializeComponent();
        }
    }
}
