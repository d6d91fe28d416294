/*
 * Shows the behavior's PlaceholderLabel as the content of the template part named DefaultLabel
 * inside the DatePicker's DatePickerTextBox. All the work happens in the property-changed
 * callback. It walks from the attached DatePicker to its text box and then to that template part,
 * and returns quietly if any link is missing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Controls.Primitives;
using Ixviro.Wpf;

namespace Ixviro.Cooltweak.UI.Behaviors
{
	public class DatePickerPlaceholderBehavior : Behavior<DatePicker>
	{
		//===========================================================

		public string PlaceholderLabel
		{
			get { return ( string )GetValue( PlaceholderLabelProperty ); }
			set { SetValue( PlaceholderLabelProperty, value		); }
		}

		//===========================================================

		public static readonly DependencyProperty PlaceholderLabelProperty = DependencyProperty.Register( "PlaceholderLabel", typeof( string ), typeof( DatePickerPlaceholderBehavior ), new PropertyMetadata( PlaceholderLabelProperty_PropertyChanged ) );

		//===========================================================

		public DatePickerPlaceholderBehavior( ) { }

		//===========================================================

		protected override void OnAttached( )
		{
			base.OnAttached();
		}

		protected override void OnDetaching( )
		{
			base.OnDetaching();
		}

		//===========================================================

		private static void PlaceholderLabelProperty_PropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
			// The cast holds because the property is registered only for this behavior type.
			// AssociatedObject is null until the behavior is attached, so a label set before
			// attaching is dropped, and OnAttached does not apply it again.
			var dp = ( (DatePickerPlaceholderBehavior)obj ).AssociatedObject;

			if( dp == null )
				return;

			var tb = dp.GetFirstChildOfType<DatePickerTextBox>();

			if( tb == null )
				return;

			var label = tb.Template.FindName( "DefaultLabel", tb ) as ContentControl;

			if( label == null )
				return;

			label.Content = e.NewValue;
		}
	}
}
