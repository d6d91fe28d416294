/*
 * Makes a TextBox show PlaceholderLabel while it lacks focus and the behavior's Text while it has
 * focus, swapping the box's content at each focus change. On losing focus, the typed content is
 * copied into Text and then replaced by the label. On gaining focus, Text is written back into the
 * box. IsFocused, set by the focus handlers, decides whether property changes may rewrite the
 * label into the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Controls.Primitives;

namespace Ixviro.Cooltweak.UI.Behaviors
{
	public class TextBoxPlaceholderBehavior : Behavior<TextBox>
	{
		//===========================================================

		public static readonly DependencyProperty PlaceholderLabelProperty = DependencyProperty.Register( "PlaceholderLabel", typeof( string ), typeof( TextBoxPlaceholderBehavior ), new PropertyMetadata( PlaceholderLabelProperty_PropertyChanged ) );

		public static readonly DependencyProperty TextProperty				= DependencyProperty.Register( "Text"				   , typeof( string ), typeof( TextBoxPlaceholderBehavior ), new PropertyMetadata( TextProperty_PropertyChanged			 ) );

		//===========================================================

		public string PlaceholderLabel
		{
			get { return (string)GetValue( PlaceholderLabelProperty ); }
			set { SetValue( PlaceholderLabelProperty, value );		   }
		}

		public string Text
		{
			get { return (string)GetValue( TextProperty ); }
			set { SetValue( TextProperty, value );		   }
		}

		//===========================================================

		protected bool IsFocused { get; set; }

		//===========================================================

		public TextBoxPlaceholderBehavior( ) { }

		//===========================================================

		protected override void OnAttached( )
		{
			base.OnAttached();

			this.AssociatedObject.GotFocus += AssociatedObject_GotFocus;
			this.AssociatedObject.LostFocus += AssociatedObject_LostFocus;

			// IsFocused starts false, so attaching normally replaces whatever the TextBox held
			// with the label; the "" + concatenation turns a null label into an empty string.
			if( this.IsFocused == false )
				this.AssociatedObject.Text = "" + this.PlaceholderLabel;
		}

		protected override void OnDetaching( )
		{
			base.OnDetaching();

			this.AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
			this.AssociatedObject.LostFocus -= AssociatedObject_LostFocus;
		}

		//===========================================================
		// tb

		private static void TextProperty_PropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
			var tb = (TextBoxPlaceholderBehavior)obj;

			if( tb.AssociatedObject == null )
				return;

			// A new Text value is not shown while unfocused; the box keeps the label, and Text
			// appears only at the next GotFocus.
			if( tb.IsFocused == false )
				tb.AssociatedObject.Text = "" + tb.PlaceholderLabel;
		}

		//===========================================================
		// label

		private static void PlaceholderLabelProperty_PropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
			var tb = (TextBoxPlaceholderBehavior)obj;

			if( tb.AssociatedObject == null )
				return;

			if( tb.IsFocused == false )
				tb.AssociatedObject.Text = "" + e.NewValue;
		}

		//===========================================================

		private void AssociatedObject_LostFocus( object sender, RoutedEventArgs e )
		{
			this.IsFocused = false;

			// Text must be captured before the box is overwritten, or the typed content is lost.
			// Because IsFocused is already false, a changed Text fires
			// TextProperty_PropertyChanged, which writes the label once before the next line
			// writes it again. With the label "Name", typing "Ann" and leaving sets Text to "Ann"
			// and shows "Name"; focusing again shows "Ann".
			this.Text					=	this.AssociatedObject.Text;
			this.AssociatedObject.Text	=	this.PlaceholderLabel;
		}
		
		private void AssociatedObject_GotFocus( object sender, RoutedEventArgs e )
		{
			this.IsFocused				= true;

			this.AssociatedObject.Text	= this.Text;
		}
	}
}
