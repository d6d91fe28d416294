/*
 * Loads the splash window's XAML while holding the application-wide lock, then starts its two
 * storyboard resources so the background and labels animate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Ixviro.Cooltweak.Editor.Windows
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            // Holding App.LockAppLoadComponent means this load never runs at the same time as
            // other code that takes that lock. The storyboards are looked up only after loading.
            lock (App.LockAppLoadComponent)
            {
                InitializeComponent();
            }

            Storyboard storyboard = (Storyboard)this.FindResource("SBMovingBackground");
            storyboard.Begin();

            Storyboard storyboardLabels = (Storyboard)this.FindResource("SBMovingLabels");
            storyboardLabels.Begin();
        }
    }
}
