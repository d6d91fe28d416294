/*
 * Code-behind for a WPF user control that passes clicks from its markup (action menu, menu items,
 * message prefix and suffix links) on as public events for the host to handle. Focus on the
 * message and mouse-down on the map go to the TwitterUserDocumentVM held in DataContext instead,
 * and those handlers do nothing when DataContext is not that type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
	public partial class DocumentTwitterProperties : UserControl
	{
		#region Events
		/// <summary>
		/// Raised with the original sender and args, so subscribers see the clicked element rather
		/// than this control.
		/// </summary>
		public event EventHandler ActionMenuClick;
		protected void OnActionMenuClick(object sender,EventArgs args)
		{
			// The null check skips raising when nobody has subscribed.
			if (ActionMenuClick != null)
				ActionMenuClick(sender,args);
		}

		public event MouseButtonEventHandler ActionMenuItemClick;
		protected void OnActionMenuItemClick(object sender,MouseButtonEventArgs args)
		{
			if (ActionMenuItemClick != null)
				ActionMenuItemClick(sender,args);
		}

		public event MouseButtonEventHandler MessagePrefixClick;
		protected void OnMessagePrefixClick(object sender,MouseButtonEventArgs args)
		{
			if (MessagePrefixClick != null)
				MessagePrefixClick(sender,args);
		}

		public event MouseButtonEventHandler MessageSuffixClick;
		protected void OnMessageSuffixClick(object sender,MouseButtonEventArgs args)
		{
			if (MessageSuffixClick != null)
				MessageSuffixClick(sender,args);
		}
		#endregion

		public TwitterUserDocumentVM ViewModel
		{
			// Yields null when DataContext is unset or another type, which the handlers below
			// check.
			get { return DataContext as TwitterUserDocumentVM; }
			set { DataContext=value; }
		}

		public DocumentTwitterProperties()
		{
			InitializeComponent();
		}

		#region Event Handlers
		private void Message_GotFocus(object sender,RoutedEventArgs e)
		{
			if (ViewModel==null)
				return;

			// Records the message as the selected focus target in the view model.
			ViewModel.SelectedFocusTarget=TwitterUserDocumentVM.FocusTargets.Message;
		}

		private void Worldmap_MouseDown(object sender,MouseButtonEventArgs e)
		{
			if (ViewModel==null)
				return;

			ViewModel.OnRequestGpsEditMode();
		}

		private void ActionMenu_Click(object sender,EventArgs e)
		{
			OnActionMenuClick(sender,e);
		}

		private void ActionMenuItem_MouseUp(object sender,MouseButtonEventArgs e)
		{
			OnActionMenuItemClick(sender,e);
		}

		private void LinkPrefix_MouseLeftButtonUp(object sender,MouseButtonEventArgs e)
		{
			OnMessagePrefixClick(sender,e);
		}

		private void LinkSuffix_MouseLeftButtonUp(object sender,MouseButtonEventArgs e)
		{
			OnMessageSuffixClick(sender,e);
		}
		#endregion
	}
}
