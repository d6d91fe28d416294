// Stand-in for Hardcodet.Wpf.TaskbarNotification's TaskbarIcon (not served by any registry):
// the members 019's engine MainWindow uses. It keeps its icon but shows nothing in the
// notification area, so its balloon is not shown and its events are never raised by a tray.
using System;
using System.Drawing;
using System.Windows;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>The icon shown beside a balloon's text.</summary>
    public enum BalloonIcon
    {
        Info
    }

    /// <summary>A notification-area icon, placed in a window's tree like any element.</summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public Icon Icon { get; set; }

        public bool IsDisposed { get; private set; }

        public event RoutedEventHandler TrayLeftMouseUp;

        public event RoutedEventHandler TrayBalloonTipClicked;

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            // No notification area here: the balloon is not shown.
            if (this.IsDisposed) throw new ObjectDisposedException(nameof(TaskbarIcon));
        }

        public void HideBalloonTip()
        {
        }

        public void Dispose()
        {
            this.IsDisposed = true;
        }
    }
}
