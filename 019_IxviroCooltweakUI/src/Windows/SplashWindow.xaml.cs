/*
 * Splash screen that builds its visual tree under the shared application-initialization lock,
 * timing that step with a perf trace, then starts two looping background storyboards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Windows
{
    public partial class SplashWindow : Window
    {
        #region Constructors

        public SplashWindow()
        {
            // Make sure no other thread (including the main thread) is running ApplicationBase
            // initialization routines.

            lock (Ixviro.Cooltweak.Common.ApplicationBase.AppInitializerSyncLock)
            {
                PerfTraceContext context = Tracer.StartPerfTrace("SplashWindow init");
                this.InitializeComponent();
                Tracer.TracePerf(context);
            }
                                    
            // FindResource throws if either key is missing; the animations start only after the
            // lock is released.
            Storyboard board = (Storyboard)this.FindResource("AnimMovingBackground");
            board.Begin();

            board = (Storyboard)this.FindResource("AnimSecondMovingBackground");
            board.Begin();
        }

        #endregion
    }
}
