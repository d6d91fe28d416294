using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Diagnostics;
using Ixviro.Wpf.Controls;

namespace Ixviro.Cooltweak.UI.Behaviors
{
	public class TagTextBoxAutoCompleteBehavior : Behavior<TagTextBox>
	{
		//===========================================================

		public static readonly DependencyProperty EntryTemplateProperty = DependencyProperty.Register( "EntryTemplate", typeof( DataTemplate ), typeof( TagTextBoxAutoCompleteBehavior ) );

		//===========================================================

		public bool IsActive { get; set; }
		public bool IsPersistent { get; set; }

		//===========================================================

		public DataTemplate EntryTemplate
		{
			get { return (DataTemplate)GetValue( EntryTemplateProperty ); }
			set { SetValue( EntryTemplateProperty, value ); }
		}

		//===========================================================

		public Func<TagTextBoxAutoCompletionContext, IList<string>> AutocompleteCallback { get; set; }

		private Popup	AutocompletionBox = null;

		private bool	isAutocompleted = false;

		//===========================================================

		public TagTextBoxAutoCompleteBehavior()
		{
			IsPersistent = true;
			this.AutocompletionBox = new Popup();
		}

		//===========================================================
		// attach/detach

		protected override void OnAttached()
		{
			base.OnAttached();

			this.AssociatedObject.GotFocus		+= AssociatedObject_GotFocus;
			this.AssociatedObject.LostFocus		+= AssociatedObject_LostFocus;
			this.AssociatedObject.PreviewKeyUp  += AssociatedObject_PreviewKeyUp;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			this.AssociatedObject.GotFocus		-= AssociatedObject_GotFocus;
			this.AssociatedObject.LostFocus		-= AssociatedObject_LostFocus;
			this.AssociatedObject.PreviewKeyUp  -= AssociatedObject_PreviewKeyUp;
			this.AutocompletionBox = null;
		}

		//===========================================================

		private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
		{
#if DEBUG
			Trace.WriteLine("tagtextboxbehavior - gotfocus");
#endif
			IsActive = true;

			AutocompletionBox.Width = this.AssociatedObject.ActualWidth;
			AutocompletionBox.MinHeight = 100;
			AutocompletionBox.PlacementTarget = this.AssociatedObject;
			AutocompletionBox.Placement = PlacementMode.Bottom;

			IList<string> entries = GetAutocompletion();

			AutocompletionBox.Child = new ContentPresenter()
			{
				Content			= entries,
				ContentTemplate	= EntryTemplate
			};

			AutocompletionBox.IsOpen = false;

			if( this.EntryTemplate != null && entries.Count > 0 )
				AutocompletionBox.IsOpen = true;
		}

		private void AssociatedObject_LostFocus( object sender, RoutedEventArgs e )
		{
#if DEBUG
			Trace.WriteLine("tagtextboxbehavior - lostfocus");
#endif
			if(IsPersistent)
			{	
				// an entry was selected: take the focus back and keep the popup open
				if (isAutocompleted)
				{
					isAutocompleted = false;
					AssociatedObject.Focus();
					return;
				}
			}

			IsActive = false;

			AutocompletionBox.IsOpen = false;
		}

		private void AssociatedObject_PreviewKeyUp( object sender, KeyEventArgs e )
		{
			if( IsActive == false )
				return;

			IList<string> entries = GetAutocompletion();

			AutocompletionBox.IsOpen = entries.Count > 0;

#if DEBUG
			Trace.WriteLine("tagtextboxbehavior - keyup");
#endif

			// only need to redraw the child as the popup itself is already shown
			((ContentPresenter)AutocompletionBox.Child).Content = entries;
		}

		private void AssociatedObject_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			if( IsActive == false )
				return;
		}

		//===========================================================

		public void SelectAutocompletionEntry( string text )
		{
#if DEBUG
			Trace.WriteLine("tagtextboxbehavior - selectauto");
#endif
			this.AssociatedObject.AddTag(text);

			isAutocompleted = true;
		}

		private IList<string> GetAutocompletion()
		{
#if DEBUG
			Trace.WriteLine("tagtextboxbehavior - getauto");
#endif
			IList<string> words = new List<string>();
			if (AutocompleteCallback != null)
			{
				var context = new TagTextBoxAutoCompletionContext(AssociatedObject.GetCurrentText());
	
				words =	AutocompleteCallback(context);
			}

			return words;
		}
	}

	public class TagTextBoxAutoCompletionContext : TextBoxAutoCompletionContext
	{
		public IList<string> Words
		{
			get { return this.words; }
		}

		private IList<string> words = new List<string>();

		public TagTextBoxAutoCompletionContext(string word)
			: base( word )
		{
		}
	}
}
