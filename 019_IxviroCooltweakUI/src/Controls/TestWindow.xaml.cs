namespace Ixviro.Cooltweak.UI.Controls
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : Window
    {
        /// <summary>
        /// Blank window with no behaviour beyond loading its XAML.
        /// </summary>
        public TestWindow()
        {
            InitializeComponent();
        }
    }
}
