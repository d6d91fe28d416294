/*
 * Keeps a placeholder label and a text value as dependency properties beside a TagTextBox, and
 * tracks in IsFocused whether the box has focus. OnAttached subscribes the two focus handlers and
 * OnDetaching removes them. IsFocused therefore follows focus only while attached and keeps its
 * last value afterwards. Neither property is written to the TagTextBox by this code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Controls.Primitives;
using Ixviro.Wpf.Controls;

namespace Ixviro.Cooltweak.UI.Behaviors
{
	public class TagTextBoxPlaceholderBehavior : Behavior<TagTextBox>
	{
		//===========================================================

		public static readonly DependencyProperty PlaceholderLabelProperty = DependencyProperty.Register( "PlaceholderLabel", typeof( string ), typeof( TagTextBoxPlaceholderBehavior ), new PropertyMetadata( PlaceholderLabelProperty_PropertyChanged ) );

		/// <summary>
		/// Text is stored on the behavior itself and is never read from the TagTextBox, so anything
		/// bound to it sees only values set on the behavior.
		/// </summary>
		public static readonly DependencyProperty TextProperty				= DependencyProperty.Register( "Text"				   , typeof( string ), typeof( TagTextBoxPlaceholderBehavior ), new PropertyMetadata( TextProperty_PropertyChanged			 ) );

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

		public TagTextBoxPlaceholderBehavior( ) { }

		//===========================================================

		protected override void OnAttached( )
		{
			base.OnAttached();

			this.AssociatedObject.GotFocus += AssociatedObject_GotFocus;
			this.AssociatedObject.LostFocus += AssociatedObject_LostFocus;
		}

		protected override void OnDetaching( )
		{
			base.OnDetaching();

			// Removing the same instance handlers drops the TagTextBox's references to this
			// behavior, so a detached behavior stops seeing focus changes.
			this.AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
			this.AssociatedObject.LostFocus -= AssociatedObject_LostFocus;
		}

		//===========================================================
		// tb

		private static void TextProperty_PropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
			var tb		= (TagTextBoxPlaceholderBehavior)obj;
		}

		//===========================================================
		// label

		private static void PlaceholderLabelProperty_PropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
			var tb		= (TagTextBoxPlaceholderBehavior)obj;
		}

		/// <summary>
		/// GotFocus and LostFocus bubble as routed events, so focus moving between elements inside
		/// the TagTextBox can raise both; IsFocused keeps whichever was raised last.
		/// </summary>
		private void AssociatedObject_LostFocus( object sender, RoutedEventArgs e )
		{
			this.IsFocused = false;
		}
		
		private void AssociatedObject_GotFocus( object sender, RoutedEventArgs e )
		{
			this.IsFocused				= true;
		}

	}
}
