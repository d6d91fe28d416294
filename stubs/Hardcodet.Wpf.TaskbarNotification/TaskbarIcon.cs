// Stand-in for Hardcodet.Wpf.TaskbarNotification's TaskbarIcon (not served by any registry):
// the members 017's and 019's engine MainWindow use. It keeps its icon and its balloon's
// text but shows nothing in the notification area, so its events are never raised by a tray.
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
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof(Icon), typeof(TaskbarIcon), new PropertyMetadata(null));

        public static readonly RoutedEvent TrayLeftMouseUpEvent = EventManager.RegisterRoutedEvent(
            "TrayLeftMouseUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public static readonly RoutedEvent TrayBalloonTipClickedEvent = EventManager.RegisterRoutedEvent(
            "TrayBalloonTipClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public Icon Icon
        {
            get { return (Icon)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        public bool IsDisposed { get; private set; }

        public event RoutedEventHandler TrayLeftMouseUp
        {
            add { this.AddHandler(TrayLeftMouseUpEvent, value); }
            remove { this.RemoveHandler(TrayLeftMouseUpEvent, value); }
        }

        public event RoutedEventHandler TrayBalloonTipClicked
        {
            add { this.AddHandler(TrayBalloonTipClickedEvent, value); }
            remove { this.RemoveHandler(TrayBalloonTipClickedEvent, value); }
        }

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
