/*
 * Works out which item indexes of a list laid out as a grid of fixed-size cells fall inside the
 * scroll viewport, and hands them to the base behavior through SetVisibleItemList. Cell size and
 * spacing come from four dependency properties, and offsets and viewport sizes come from the base
 * class's Scroll.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.UI.Behaviors
{
	public class MultiSelectListViewItemInViewportNotifyBehavior : ListBoxItemInViewportNotifyBehavior
	{
		#region Dependency Properties
		public static readonly DependencyProperty ListItemWidthProperty =
			DependencyProperty.Register("ListItemWidth", typeof(double), typeof(MultiSelectListViewItemInViewportNotifyBehavior));

		public static readonly DependencyProperty ListItemHeightProperty =
			DependencyProperty.Register("ListItemHeight", typeof(double), typeof(MultiSelectListViewItemInViewportNotifyBehavior));

		public static readonly DependencyProperty HorizontalMarginProperty =
			DependencyProperty.Register("HorizontalMargin", typeof(double), typeof(MultiSelectListViewItemInViewportNotifyBehavior));

		public static readonly DependencyProperty VerticalMarginProperty =
			DependencyProperty.Register("VerticalMargin", typeof(double), typeof(MultiSelectListViewItemInViewportNotifyBehavior));

		public double ListItemWidth
		{
			get { return (double)GetValue(ListItemWidthProperty); }
			set { SetValue(ListItemWidthProperty, value); }
		}

		public double ListItemHeight
		{
			get { return (double)GetValue(ListItemHeightProperty); }
			set { SetValue(ListItemHeightProperty, value); }
		}

		public double HorizontalMargin
		{
			get { return (double)GetValue(HorizontalMarginProperty); }
			set { SetValue(HorizontalMarginProperty, value); }
		}

		public double VerticalMargin
		{
			get { return (double)GetValue(VerticalMarginProperty); }
			set { SetValue(VerticalMarginProperty, value); }
		}
		#endregion
		
		#region Methods
		protected override void UpdateVisibleItems()
		{
			if (this.Scroll == null)
				return;

			List<int> visibleItems = new List<int>();
			// Items per row: with width 100, margin 10 and extent 340, floor(340/110) gives 3.
			int perRow = (int)Math.Floor(this.Scroll.ExtentWidth / (this.ListItemWidth + this.HorizontalMargin));
			// This is the index of the first visible item, not a row: the top row number times
			// perRow, so offset 230 over row height 100 rounds to row 2 and gives index 6.
			int firstRow = (int)(Math.Round(this.Scroll.VerticalOffset / (this.ListItemHeight + this.VerticalMargin))) * perRow;

			double portion = (this.Scroll.ViewportHeight / (this.ListItemHeight + this.VerticalMargin));
			int row = (int)Math.Round(portion);

			// A leftover of at least a quarter row counts as one more row: portion 3.3 rounds to 3
			// but is not below 3.25, so 4 rows are taken.
			row = (portion < row + 0.25 ? row : row + 1);

			int column = 0;
			int i = 0;

			// Each pass adds one full row of indexes, so the example yields 6 through 17; a hidden
			// list reports an empty set.
			while (column < row && this.AssociatedObject.IsVisible)
			{
				i = 0;
				while (i < perRow)
				{
					visibleItems.Add(firstRow + column * perRow + i);
					i++;
				}
				column++;
			}

			SetVisibleItemList(visibleItems);
		}
		#endregion
	}
}
