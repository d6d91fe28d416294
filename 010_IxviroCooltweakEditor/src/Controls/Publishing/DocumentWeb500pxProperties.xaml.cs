/*
 * Code-behind for a publishing properties panel bound to a Web500pxUserDocumentVM through
 * DataContext. Focus handlers on the title, description and tags fields record the active field in
 * the view model's SelectedFocusTarget. A click on the map asks the view model to enter GPS
 * editing. Clicks on the action menu, its items and the description prefix and suffix links are
 * not handled here. They are raised again as public events with the original sender and arguments,
 * so the hosting control decides what they do.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Ixviro.Web.Social.CoolTweak.CooltweakProxy;


namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
	public partial class DocumentWeb500pxProperties : System.Windows.Controls.UserControl
	{
		public event EventHandler							ActionMenuClick;
		protected void OnActionMenuClick (object sender, EventArgs args)
		{
			// With no subscriber attached the click is dropped without error.
			if (ActionMenuClick != null) ActionMenuClick (sender, args);
		}

		public event System.Windows.Input.MouseButtonEventHandler	ActionMenuItemClick;
		protected void OnActionMenuItemClick (object sender, System.Windows.Input.MouseButtonEventArgs args)
		{
			if (ActionMenuItemClick != null) ActionMenuItemClick (sender, args);
		}

		public event System.Windows.Input.MouseButtonEventHandler	DescriptionPrefixClick;
		protected void OnDescriptionPrefixClick (object sender, System.Windows.Input.MouseButtonEventArgs args)
		{
			if (DescriptionPrefixClick != null) DescriptionPrefixClick (sender, args);
		}

		public event System.Windows.Input.MouseButtonEventHandler	DescriptionSuffixClick;
		protected void OnDescriptionSuffixClick (object sender, System.Windows.Input.MouseButtonEventArgs args)
		{
			if (DescriptionSuffixClick != null) DescriptionSuffixClick (sender, args);
		}

		/// <summary>
		/// Reads and writes DataContext. It is null when the context holds another type, so the
		/// focus and map handlers check it first.
		/// </summary>
		public Web500pxUserDocumentVM ViewModel
		{
			get
			{
				return (DataContext as Web500pxUserDocumentVM);
			}
			set
			{
				DataContext = value;
			}
		}
		
		public DocumentWeb500pxProperties ()
		{
			InitializeComponent ();
		}

		private void Title_GotFocus (object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.SelectedFocusTarget	=	Web500pxUserDocumentVM.FocusTargets.Title;
		}

		private void Description_GotFocus (object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.SelectedFocusTarget	=	Web500pxUserDocumentVM.FocusTargets.Description;
		}

		private void Tags_GotFocus (object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.SelectedFocusTarget	=	Web500pxUserDocumentVM.FocusTargets.Tags;
		}

		private void ActionMenu_Click (object sender, EventArgs e)
		{
			OnActionMenuClick (sender, e);
		}

		private void ActionMenuItem_MouseUp (object sender, MouseButtonEventArgs e)
		{
			OnActionMenuItemClick (sender, e);
		}

		private void LinkPrefix_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			OnDescriptionPrefixClick (sender, e);
        }

		private void LinkSuffix_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			OnDescriptionSuffixClick (sender, e);
        }

		private void Worldmap_MouseDown (object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.OnRequestGpsEditMode ();
		}
	}
}
