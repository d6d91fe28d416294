/*
 * Keeps two double properties in step with a ScrollViewer's horizontal and vertical offsets, in
 * both directions. Setting a property scrolls the viewer through its change callback, and each
 * ScrollChanged from the viewer writes the new offsets back into the properties. The event handler
 * is hooked only between OnAttached and OnDetaching, and the change callbacks do nothing while no
 * viewer is attached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Ixviro.Cooltweak.UI.Behaviors
{
	public class ScrollViewerScrollBindBehavior : Behavior<ScrollViewer>
	{
		#region Dependency Properties
		public static readonly DependencyProperty HorizontalScrollProperty =
			  DependencyProperty.Register("HorizontalScroll", typeof(double), typeof(ScrollViewerScrollBindBehavior), new PropertyMetadata(0d, HorizontalScrollProperty_PropertyChanged, HorizontalScrollProperty_CoerceValue));

		public static readonly DependencyProperty VerticalScrollProperty =
			DependencyProperty.Register("VerticalScroll", typeof(double), typeof(ScrollViewerScrollBindBehavior), new PropertyMetadata(0d, VerticalScrollProperty_PropertyChanged, VerticalScrollProperty_CoerceValue));

		public double HorizontalScroll
		{
			get { return (double)GetValue(HorizontalScrollProperty); }
			set { SetValue(HorizontalScrollProperty, value); }
		}

		public double VerticalScroll
		{
			get { return (double)GetValue(VerticalScrollProperty); }
			set { SetValue(VerticalScrollProperty, value); }
		}
		#endregion
		
		#region Methods
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.ScrollChanged += AssociatedObject_ScrollChanged;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.ScrollChanged -= AssociatedObject_ScrollChanged;
		}

		/// <summary>
		/// Clamps negative values to 0, so -5 becomes 0; values above the scrollable range pass
		/// through as they are.
		/// </summary>
		private static object HorizontalScrollProperty_CoerceValue(DependencyObject obj, object value)
		{
			ScrollViewer element = (obj as ScrollViewerScrollBindBehavior).AssociatedObject;
			double result = (double)value;
			if (result < 0)
				result = 0;
			return result;
		}

		private static void HorizontalScrollProperty_PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			ScrollViewer scroll = (obj as ScrollViewerScrollBindBehavior).AssociatedObject;
			if (scroll == null)
				return;

			scroll.ScrollToHorizontalOffset((double)e.NewValue);
		}

		private static object VerticalScrollProperty_CoerceValue(DependencyObject obj, object value)
		{
			ScrollViewer element = (obj as ScrollViewerScrollBindBehavior).AssociatedObject;
			double result = (double)value;
			if (result < 0)
				result = 0;
			return result;
		}

		private static void VerticalScrollProperty_PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			ScrollViewer scroll = (obj as ScrollViewerScrollBindBehavior).AssociatedObject;
			if (scroll != null)
				scroll.ScrollToVerticalOffset((double)e.NewValue);
		}
		
		private void AssociatedObject_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// SetCurrentValue changes the value without replacing a binding on the property, so a
			// bound source keeps receiving offsets after the user scrolls. Writing the value back
			// here re-enters the change callbacks, which call ScrollTo with the offset the viewer
			// already has.
			this.SetCurrentValue(HorizontalScrollProperty, e.HorizontalOffset);
			this.SetCurrentValue(VerticalScrollProperty, e.VerticalOffset);
		}
		#endregion
	}
}
