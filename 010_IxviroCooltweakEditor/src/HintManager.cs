/*
 * Shows hint controls in a WPF panel, one at a time, and removes each one once its display
 * duration has passed. ShowTooltip clears any current hints, wraps the control and a
 * DispatcherTimer in a TooltipInfo, and adds it to both the hints collection and TooltipContainer.
 * Hints_CollectionChanged attaches or detaches the Loaded, SizeChanged and Tick handlers whenever
 * items enter or leave hints. Loaded shows the hint and starts its timer, SizeChanged places it
 * beside its target control, and Tick removes it. The single instance comes from Current.
 */
using Ixviro.Core.AsyncManager;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Logger;
using Ixviro.Cooltweak.Editor.Controls;
using Ixviro.Cooltweak.Editor.Controls.Operators;
using Ixviro.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Ixviro.Cooltweak.Editor
{
	public class HintManager
	{
		#region > Propriétés non statiques

		public System.Windows.Controls.Panel TooltipContainer { get; set; }

		public Visual MainContainer { get; set; }

		#endregion

		#region > Propriétés privées

		private readonly object SyncLock = new object();

		/// <summary>
		/// Each add or remove here wires or unwires a hint's event handlers through
		/// Hints_CollectionChanged.
		/// </summary>
		private readonly ObservableCollection<TooltipInfo> hints = new ObservableCollection<TooltipInfo>();

		#endregion

		#region > Constructeurs non publics

		private HintManager()
		{
			hints.CollectionChanged += Hints_CollectionChanged;
		}

		#endregion

		#region > Méthodes publiques

		public void ShowTooltip(HintControl tooltip)
		{
			if (TooltipContainer == null)
				throw new InvalidArgumentException("HintManager_00001", "Aucun conteneur des tooltips n'est défini, ajout impossible");

			if (tooltip == null)
				throw new InvalidArgumentException("HintManager_00002", "Aucun tooltip n'a été transmis");

			// The hint stays hidden until Item_Loaded makes it visible and starts its timer.
			tooltip.Visibility = Visibility.Hidden;
			// Any previous hints are removed first, so only one hint is on screen at a time.
			HideAllTooltips();

			var info = new TooltipInfo(tooltip);
			// DisplayDuration is read as milliseconds, so 3000 keeps the hint for three seconds.
			info.Timer.Interval = TimeSpan.FromMilliseconds(tooltip.ViewModel.DisplayDuration);

			lock (SyncLock)
			{
				// The hint is added to the collection before its control enters the panel, so its
				// Loaded and SizeChanged handlers are already attached when WPF raises those
				// events.
				hints.Add(info);
			}

			TooltipContainer.Children.Add(tooltip);
		}

		public void HideAllTooltips()
		{
			// Any exception is swallowed, including the one raised when TooltipContainer is null.
			try
			{
				TooltipContainer.Children.Clear();
				lock (SyncLock)
				{
					// Items are removed one by one so that each removal raises CollectionChanged
					// with OldItems set, which detaches the handlers and stops the timer; Clear
					// would raise Reset, which carries no OldItems.
					while (hints.Count > 0)
						hints.RemoveAt(hints.Count - 1);
				}
			}
			catch (Exception)
			{
			}
		}

		public void HideTooltipsByType(HintControlVM.TooltipContents type)
		{
			for (int i = 0; i < hints.Count; i++)
			{
				var ht = hints[i];
				if (ht.Control.ViewModel.TooltipContent == type)
					RemoveTooltip(ht);
			}
		}

		#endregion

		#region > Méthodes privées

		private void RemoveTooltip(TooltipInfo tooltip)
		{
			try
			{
				TooltipContainer.Children.Remove(tooltip.Control);
				lock (SyncLock)
				{
					hints.Remove(tooltip);
				}
			}
			catch (Exception)
			{
			}
		}

		private void Hints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (TooltipInfo ti in e.OldItems)
				{
					ti.Control.Loaded -= Item_Loaded;
					ti.Control.SizeChanged -= Item_SizeChanged;
					ti.Timer.Tick -= Timer_Tick;
					ti.Clear();
				}
			}
			if (e.NewItems != null)
			{
				foreach (TooltipInfo ti in e.NewItems)
				{
					ti.Control.Loaded += Item_Loaded;
					ti.Control.SizeChanged += Item_SizeChanged;
					ti.Timer.Tick += Timer_Tick;
				}
			}
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			// The Tag set in the TooltipInfo constructor leads back to the hint this timer belongs
			// to.
			var ht = ((DispatcherTimer)sender).Tag as TooltipInfo;

			ht.Control.Visibility = Visibility.Hidden;
			TooltipContainer.Children.Remove(ht.Control);

			lock (SyncLock)
			{
				// Removing the hint from the collection also stops its timer and detaches its
				// handlers, so each hint expires only once.
				hints.Remove(ht);
			}
		}

		private void Item_Loaded(object sender, RoutedEventArgs e)
		{
			var hint = sender as HintControl;

			hint.Visibility = Visibility.Visible;

			// The TooltipInfo is found by comparing the control reference.
			var info = hints.Where(h => h.Control == hint).FirstOrDefault();
			info.Timer.IsEnabled = true;
			info.Timer.Start();
		}

		private void Item_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The hint is moved only when its width or height changes by 10 or more, so a change
			// from 100 to 105 wide is ignored.
			if (Math.Abs(e.NewSize.Width - e.PreviousSize.Width) >= 10 ||
				Math.Abs(e.NewSize.Height - e.PreviousSize.Height) >= 10)
			{
				var hint = sender as HintControl;

				hint.HorizontalAlignment = HorizontalAlignment.Left;
				hint.VerticalAlignment = VerticalAlignment.Top;

				// When no container is set, the window holding the target control is used and kept
				// for every later hint.
				if (MainContainer == null)
					MainContainer = ControlExtensions.GetParentWindow(hint.ViewModel.TargetControl);

				// This gives the top-left corner of the target control in MainContainer
				// coordinates.
				var targetControlPosition = hint.ViewModel.TargetControl.TransformToAncestor(MainContainer).Transform(new Point(0, 0));

				// For example, a Right hint 40 high, beside a 100x30 target at (50, 80), gets X =
				// 50+20+100 = 170 and Y = 80-20+15 = 75, which centres it vertically with a
				// 20-pixel gap.
				switch (hint.ViewModel.TooltipLocation)
				{
					case HintControlVM.TooltipLocations.Right:
						targetControlPosition.X = targetControlPosition.X + 20d + hint.ViewModel.TargetControl.ActualWidth;		
						targetControlPosition.Y = targetControlPosition.Y - hint.ActualHeight / 2d + hint.ViewModel.TargetControl.ActualHeight / 2d;
						break;
					case HintControlVM.TooltipLocations.Left:
						targetControlPosition.X = targetControlPosition.X - 20d - hint.ActualWidth;
						targetControlPosition.Y = targetControlPosition.Y - hint.ActualHeight / 2d + hint.ViewModel.TargetControl.ActualHeight / 2d;
						break;
					case HintControlVM.TooltipLocations.Top:
						targetControlPosition.X = targetControlPosition.X - hint.ActualWidth / 2d + hint.ViewModel.TargetControl.ActualWidth / 2d;
						targetControlPosition.Y = targetControlPosition.Y - 20d - hint.ActualHeight;
						break;
					case HintControlVM.TooltipLocations.Bottom:
						targetControlPosition.X = targetControlPosition.X - hint.ActualWidth / 2d + hint.ViewModel.TargetControl.ActualWidth / 2d;
						targetControlPosition.Y = targetControlPosition.Y + 20d + hint.ViewModel.TargetControl.ActualHeight;
						break;
				}

				// With left and top alignment, this margin places the hint's corner at the
				// computed point.
				hint.Margin = new Thickness(targetControlPosition.X, targetControlPosition.Y, 0, 0);
			}
		}

		#endregion

		#region > Sous-classes

		/// <summary>
		/// Définit un message à afficher
		/// </summary>
		private class TooltipInfo : IEquatable<TooltipInfo>
		{
			public HintControl Control { get; protected set; }

			public DispatcherTimer Timer { get; protected set; }


			/// <summary>
			/// A fresh Guid for each instance means two TooltipInfo objects are equal only when
			/// they are the same instance.
			/// </summary>
			private readonly Guid InternalId = Guid.NewGuid();

			public TooltipInfo(HintControl control)
			{
				Control = control;
				Timer = new DispatcherTimer() { Tag = this };

			}

			/// <summary>
			/// This is called once the item has left the hints collection; it stops the timer and
			/// breaks the link between the timer and this object.
			/// </summary>
			public void Clear()
			{
				Control = null;
				Timer.Stop();
				Timer.IsEnabled = false;
				Timer.Tag = null;
				Timer = null;
			}

			#region IEquatable<TooltipInfo> Members

			public bool Equals(TooltipInfo other)
			{
				if (other == null)
					return false;

				return InternalId == other.InternalId;
			}

			#endregion
		}

		#endregion

		#region > Propriétés / ### STATIC ### /

		private static HintManager _Current;
		/// <summary>
		/// Singleton
		/// </summary>
		public static HintManager Current
		{
			get
			{
				if (_Current == null)
				{
					// The instance is created the first time Current is read, and the private
					// constructor leaves this as the only way to get one.
					_Current = new HintManager();
				}

				return _Current;
			}
		}
		#endregion
	}
}
