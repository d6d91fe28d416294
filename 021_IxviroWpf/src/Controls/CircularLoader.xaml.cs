using System.Windows;
using System.Windows.Media.Animation;

namespace Ixviro.Wpf.Controls
{
    /// <summary>
    /// Busy indicator: a ring that turns while the control is visible.
    /// </summary>
    public partial class CircularLoader
    {
        public CircularLoader()
        {
            InitializeComponent();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var storyboard = (Storyboard)FindResource("spinAnimation");

            // The animation runs only while the loader is shown, so hidden loaders cost nothing.
            if ((bool)e.NewValue)
                storyboard.Begin(this, true);
            else
                storyboard.Stop(this);
        }
    }
}
