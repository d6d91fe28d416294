/*
 * Code-behind for a document organizing step bound to an OrganizeDocumentsVM through DataContext.
 * Most handlers check the view model for null, then turn a click, hover or focus change into one
 * property set or method call on it. These cover step navigation, checking all documents, showing
 * the preview box and expanding the grouped edition panel. Handlers on per-item elements read the
 * item's own view model (a document, a metadata entry or an action) from the sender's DataContext
 * and apply it to the selected document. Metadata clicks also raise a counter on the latest
 * workflow statistics entry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Ixviro.Cooltweak.Configuration;


namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
	public partial class OrganizeDocuments : System.Windows.Controls.UserControl
	{
		public OrganizeDocumentsVM ViewModel
		{
			get
			{
				return (DataContext as OrganizeDocumentsVM);
			}
			set
			{
				DataContext = value;
			}
		}

		public OrganizeDocuments ()
		{
			InitializeComponent ();

			// Setting cache folder
			MapReadOnly.CacheFolder = ConfigurationManager.Current.User.Preferences.WorkingDirectory + "Maps";
			// The path is built by plain concatenation, so WorkingDirectory must already end with
			// a separator. For example, "C:\Work\" gives "C:\Work\Maps".
			MapEditable.CacheFolder = ConfigurationManager.Current.User.Preferences.WorkingDirectory + "Maps";
		}

		private void PreviousButton_Click (object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.PreviousStep ();
		}

		private void NextButton_Click (object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.NextStep ();
		}

		/// <summary>
		/// Every click selects the clicked document, and a double click also opens the preview.
		/// ClickCount is 2 only on the second press; a third quick press reports 3 and does not
		/// trigger it. Elements whose DataContext is not a UserDocumentVM are ignored.
		/// </summary>
		private void Document_MouseDown (object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;

			// Enlarge preview if double clicking
			if (e.ClickCount == 2)
				ViewModel.DocumentPreviewBoxViewmodel.IsVisible = true;

			System.Windows.FrameworkElement fe = sender as System.Windows.FrameworkElement;

			if (fe == null)
				return;

			UserDocumentVM docvm = fe.DataContext as UserDocumentVM;

			if (docvm == null)
				return;

			docvm.IsSelected = true;
		}

		private void DocumentImageThumb_MouseEnter (object sender, MouseEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.DocumentPreviewBoxViewmodel.IsShowlinkVisible = true;
		}

		private void DocumentImageThumb_MouseLeave (object sender, MouseEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.DocumentPreviewBoxViewmodel.IsShowlinkVisible = false;
		}

		private void CheckAll_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.SelectedAllDocuments (true);
		}

		private void UncheckAll_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.SelectedAllDocuments (false);
		}

		private void MetaEntry_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null || ViewModel.SelectedDocument == null)
				return;

			System.Windows.FrameworkElement fe = sender as System.Windows.FrameworkElement;

			if (fe == null)
				return;

			UserDocumentMetadataVM metadata = fe.DataContext as UserDocumentMetadataVM;

			if (metadata == null)
				return;

			// Statistics
			var workflowstats	=	ApplicationStatistics.Engine.Workflows.LastOrDefault ();
			if (workflowstats != null)
				++(workflowstats.UIFilledFromMetaCount);

			// Sets the entry as the selected metadata, whereas the link handler below passes it to
			// ApplyMetaAction.
			ViewModel.SelectedDocument.SelectedMetadata = metadata;
		}

		private void MetaEntryLink_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null || ViewModel.SelectedDocument == null)
				return;

			System.Windows.FrameworkElement fe = sender as System.Windows.FrameworkElement;

			if (fe == null)
				return;

			UserDocumentMetadataVM metadata = fe.DataContext as UserDocumentMetadataVM;

			if (metadata == null)
				return;

			// Statistics
			var workflowstats	=	ApplicationStatistics.Engine.Workflows.LastOrDefault ();
			if (workflowstats != null)
				++(workflowstats.UIFilledFromMetaCount);

			ViewModel.SelectedDocument.ApplyMetaAction (metadata);
		}

		private void ButDocumentAction_Click (object sender, System.EventArgs e)
		{
			if (ViewModel == null)
				return;

			System.Windows.FrameworkElement fe = sender as System.Windows.FrameworkElement;

			// Anchors the button's own context menu below the button rather than at the mouse
			// position.
			fe.ContextMenu.PlacementTarget		=	fe;
			fe.ContextMenu.Placement			=	System.Windows.Controls.Primitives.PlacementMode.Bottom;
			fe.ContextMenu.IsOpen				=	true;

			// The handler is added on each open and removed when the menu closes, so repeated
			// clicks do not stack handlers.
			fe.ContextMenu.Closed += new System.Windows.RoutedEventHandler (DocumentActionContextMenu_Closed);
		}

		private void DocumentActionContextMenu_Closed (object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Controls.ContextMenu fe = sender as System.Windows.Controls.ContextMenu;
			
			if (fe != null)
			{
				// A new delegate to the same method removes the earlier one, because delegates
				// compare equal by target and method.
				fe.Closed -= new System.Windows.RoutedEventHandler (DocumentActionContextMenu_Closed);
			}
		}

		private void DocumentActionContextMenu_MouseUp (object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null || ViewModel.SelectedDocument == null)
				return;
			
			System.Windows.FrameworkElement fe = sender as System.Windows.FrameworkElement;

			if (fe == null)
				return;

			// Each menu entry's DataContext is the action, and it is applied to the currently
			// selected document.
			UserDocumentVM.ActionBaseVM uda = fe.DataContext as UserDocumentVM.ActionBaseVM;

			if (uda == null)
				return;

			ViewModel.SelectedDocument.ApplyAction (uda);
		}

		private void GroupedEditionPanel_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.IsGroupedEditionPanelExpanded = true;
		}

		private void LinkPrefix_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;

			// Expands the panel, ticks the prefix option and requests focus on its field. The
			// LostFocus handler later clears the focus flag.
			ViewModel.IsGroupedEditionPanelExpanded = true;
			ViewModel.IsGroupedEditionPrefixChecked = true;
			ViewModel.IsGroupedEditionPrefixFocused = true;
		}

		private void LinkSuffix_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;

			// Same sequence as the prefix link, for the suffix field.
			ViewModel.IsGroupedEditionPanelExpanded = true;
			ViewModel.IsGroupedEditionSuffixChecked = true;
			ViewModel.IsGroupedEditionSuffixFocused = true;
		}

		private void ButCloseGroupedEditionPanel_Click (object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.IsGroupedEditionPanelExpanded = false;
		}

		private void DocumentImage_MouseDown (object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;

			// Toggles visibility, whereas the close button only hides the preview and a double
			// click only shows it.
			ViewModel.DocumentPreviewBoxViewmodel.IsVisible = !ViewModel.DocumentPreviewBoxViewmodel.IsVisible;
		}

		private void ButClosePreview_Click (object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
				return;

			ViewModel.DocumentPreviewBoxViewmodel.IsVisible = false;
		}

		private void GroupedEditionAddPrefix_LostFocus (object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
				return;
			
			// Resetting the flag lets a later link click change it back to true.
			ViewModel.IsGroupedEditionPrefixFocused	=	false;

			// Validate
			ViewModel.ValidateDocuments ();
        }

		private void GroupedEditionAddSuffix_LostFocus (object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
				return;
			
			ViewModel.IsGroupedEditionSuffixFocused	=	false;

			// Validate
			ViewModel.ValidateDocuments ();
        }
	}
}
