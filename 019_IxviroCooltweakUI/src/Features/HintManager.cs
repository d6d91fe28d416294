/*
 * Shows one hint control at a time in a panel, places it next to its target control, and removes
 * it after a set display time. ShowTooltip first hides any existing hints. It then wraps the
 * control and a DispatcherTimer in a TooltipInfo and adds that to the observable list and to
 * TooltipContainer. Adding or removing list items wires or unwires the control's Loaded and
 * SizeChanged events and the timer's Tick. Loaded makes the hint visible and starts its timer,
 * SizeChanged positions it, and Tick removes it. TooltipContainer must be assigned before
 * ShowTooltip is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Ixviro.Cooltweak.UI.Controls;
using Ixviro.Core.Exceptions;
using Ixviro.Wpf;

namespace Ixviro.Cooltweak.UI.Features
{
    public class HintManager
    {
        private static HintManager _Current;

        /// <summary>
        /// The instance is created on first access, with no locking.
        /// </summary>
        public static HintManager Current
        {
            get
            {
                if (_Current == null)
                    _Current = new HintManager();
                return _Current;
            }
        }

        public Panel TooltipContainer { get; set; }
        public Visual MainContainer { get; set; }

        private readonly object SyncLock = new object();
        private readonly ObservableCollection<TooltipInfo> hints = new ObservableCollection<TooltipInfo>();

        private HintManager()
        {
            hints.CollectionChanged += Hints_CollectionChanged;
        }

        public void ShowTooltip(HintControl tooltip)
        {
            TooltipInfo info;

            if (TooltipContainer == null)
                throw new InvalidArgumentException("TooltipContainer", "TooltipContainer is not initialized");
            if (tooltip == null)
                throw new InvalidArgumentException("tooltip", "Tooltip cannot be null");

            // The hint stays collapsed until Item_Loaded makes it visible and starts its timer.
            tooltip.Visibility = Visibility.Collapsed;
            HideAllTooltips();

            info = new TooltipInfo(tooltip);
            // DisplayDuration is read as milliseconds, so a value of 3000 gives a three-second
            // timer.
            info.Timer.Interval = TimeSpan.FromMilliseconds(tooltip.ViewModel.DisplayDuration);

            // Adding to hints raises CollectionChanged, which attaches the Loaded handler before
            // the control enters the panel below, so the Loaded event is not missed.
            lock (SyncLock)
                hints.Add(info);

            TooltipContainer.Children.Add(tooltip);
        }

        public void HideAllTooltips()
        {
            // Any exception is swallowed, including the one thrown when TooltipContainer is still
            // null.
            try
            {
                TooltipContainer.Children.Clear();

                // Items are removed one at a time so each removal raises a Remove event carrying
                // OldItems. The handler can then unhook and clear each item, which a single Clear
                // (a Reset event with no OldItems) would not allow.
                lock (SyncLock)
                    while (hints.Count > 0)
                        hints.RemoveAt(hints.Count - 1);
            }
            catch (Exception)
            {
            }
        }

        public void HideTooltipsByType(HintControlVM.TooltipContents type)
        {
            TooltipInfo info = default(TooltipInfo);

            for (int i = 0; i < hints.Count; i++)
            {
                info = hints[i];
                if (info.Control.ViewModel.TooltipContent != type)
                    continue;

                RemoveTooltip(info);
            }
        }

        /// <summary>
        /// Removing the item from hints triggers Hints_CollectionChanged, which detaches its
        /// handlers and clears it.
        /// </summary>
        private void RemoveTooltip(TooltipInfo tooltip)
        {
            try
            {
                TooltipContainer.Children.Remove(tooltip.Control);
                lock (SyncLock)
                    hints.Remove(tooltip);
            }
            catch (Exception)
            {
            }
        }

        #region Event Routers

        private void Hints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TooltipInfo h in e.OldItems)
                {
                    h.Control.Loaded -= Item_Loaded;
                    h.Control.SizeChanged -= Item_SizeChanged;
                    h.Timer.Tick -= Timer_Tick;
                    // After Clear, the record's Control and Timer are null, so a removed
                    // TooltipInfo cannot be shown again.
                    h.Clear();
                }
            }

            if (e.NewItems != null)
            {
                foreach (TooltipInfo h in e.NewItems)
                {
                    h.Control.Loaded += Item_Loaded;
                    h.Control.SizeChanged += Item_SizeChanged;
                    h.Timer.Tick += Timer_Tick;
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The timer's Tag was set to its owning TooltipInfo in the constructor.
            TooltipInfo tooltip = (sender as DispatcherTimer).Tag as TooltipInfo;
            tooltip.Control.Visibility = Visibility.Collapsed;
            TooltipContainer.Children.Remove(tooltip.Control);

            lock (SyncLock)
                hints.Remove(tooltip);
        }

        private void Item_Loaded(object sender, RoutedEventArgs e)
        {
            var hint = (sender as HintControl);
            hint.Visibility = Visibility.Visible;

            // The record is found by comparing control references.
            var toolTip = hints.Where(h => h.Control == hint).FirstOrDefault();

            toolTip.Timer.IsEnabled = true;
            toolTip.Timer.Start();
        }

        private void Item_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            HintControl hint = default(HintControl);
            Point pos = default(Point);
            HintControlVM.TooltipLocations tooltipLocation = default(HintControlVM.TooltipLocations);

            // The hint is repositioned only when its width or height changes by 10 or more. For
            // example, the first layout from 0x0 to 200x50 qualifies, while a 3-pixel change does
            // not.
            if (Math.Abs(e.NewSize.Width - e.PreviousSize.Width) >= 10 ||
                Math.Abs(e.NewSize.Height - e.PreviousSize.Height) >= 10)
            {
                hint = sender as HintControl;
                hint.HorizontalAlignment = HorizontalAlignment.Left;
                hint.VerticalAlignment = VerticalAlignment.Top;

                // If no container has been assigned, the target's window is used and kept for
                // later calls.
                if (MainContainer == null)
                    MainContainer = hint.ViewModel.TargetControl.GetParentWindow();

                // This gives the target's top-left corner in MainContainer coordinates.
                pos = hint.ViewModel.TargetControl.TransformToAncestor(MainContainer).Transform(new Point(0, 0));
                tooltipLocation = hint.ViewModel.TooltipLocation;
                switch (tooltipLocation)
                {
                    case HintControlVM.TooltipLocations.Top:
                        // This centres the hint over the target, 20 units above it. For a target
                        // at (100,300) that is 80 wide, and a hint of 200x50: X = 100 - (100 - 40)
                        // = 40 and Y = 300 - 70 = 230.
                        pos.X -= (hint.ActualWidth / 2) - (hint.ViewModel.TargetControl.ActualWidth / 2);
                        pos.Y -= 20 + hint.ActualHeight;
                        break;
                    case HintControlVM.TooltipLocations.Bottom:
                        pos.X -= (hint.ActualWidth / 2) - (hint.ViewModel.TargetControl.ActualWidth / 2);
                        pos.Y += 20 + hint.ViewModel.TargetControl.ActualHeight;
                        break;
                    case HintControlVM.TooltipLocations.Left:
                        pos.X -= 20 + hint.ActualWidth;
                        pos.Y -= (hint.ActualHeight / 2) - (hint.ViewModel.TargetControl.ActualHeight / 2);
                        break;
                    case HintControlVM.TooltipLocations.Right:
                        pos.X += 20 + hint.ViewModel.TargetControl.ActualWidth;
                        pos.Y -= (hint.ActualHeight / 2) - (hint.ViewModel.TargetControl.ActualHeight / 2);
                        break;
                    default:
                        break;
                }

                // Because of the Left/Top alignment set above, the margin acts as an offset from
                // the panel's top-left corner.
                hint.Margin = new Thickness(pos.X, pos.Y, 0, 0);
            }
        }

        #endregion

        /// <summary>
        /// Equality depends only on a per-instance Guid, so each record equals only itself. The
        /// collection's Remove relies on this comparison.
        /// </summary>
        private class TooltipInfo : IEquatable<TooltipInfo>
        {
            public HintControl Control { get; protected set; }
            public DispatcherTimer Timer { get; protected set; }
            private readonly Guid InternalId = Guid.NewGuid();

            public TooltipInfo(HintControl control)
            {
                Control = control;
                Timer = new DispatcherTimer();
                // This back-reference lets Timer_Tick find the record from the sender.
                Timer.Tag = this;
            }

            public void Clear()
            {
                Control = null;
                Timer.IsEnabled = false;
                Timer.Tag = null;
                Timer.Stop();
                Timer = null;
            }

            public bool Equals(TooltipInfo other)
            {
                if (other == null)
                    return false;

                return InternalId == other.InternalId;
            }
        }
    }
}
