/*
 * Code-behind for a WPF user control that turns mouse and button events from its XAML into calls
 * and flag changes on an OrganizeDocumentsVM held in DataContext. The constructor points two map
 * controls at cache folders under the user's working directory and wires the events of the
 * per-service properties panels to handlers shared with the XAML. Most handlers read the view
 * model afresh on each event and return early while it is absent. Handlers that act on a pick use
 * the clicked element's DataContext to find which document, metadata entry or action was chosen.
 * Metadata picks and grouped prefix or suffix edits are also counted in the application statistics
 * for the current workflow.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Map;
using Ixviro.Cooltweak.Web.Requests.V3;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    /// <summary>
    /// Interaction logic for OrganizeDocuments.xaml
    /// </summary>
    public partial class OrganizeDocuments : UserControl
    {
        /// <summary>
        /// Typed access to DataContext; the getter uses "as", so it yields null whenever
        /// DataContext is unset or holds another type, which is why nearly every handler below
        /// checks for null first.
        /// </summary>
        public OrganizeDocumentsVM ViewModel
        {
            get { return DataContext as OrganizeDocumentsVM; }
            set { DataContext = value; }
        }

        #region .ctors
        public OrganizeDocuments()
        {
            InitializeComponent();

            // The read-only and editable maps get different subfolders of the same working
            // directory, so their caches never point at the same path.
            MapReadOnly.CacheFolder = ConfigurationManager.Current.User.Preferences.WorkingDirectory + @"\map\readonly";
            MapEditable.CacheFolder = ConfigurationManager.Current.User.Preferences.WorkingDirectory + @"\map\editable";

            // Each service's document properties ask this view to open their menus, apply their
            // actions and edit the grouped prefix or suffix.
            FacebookProperties.ActionMenuClick += ButDocumentAction_Click;
            // Only the panels listed here raise ActionMenuClick into this view; the other panels
            // still route their chosen menu items, prefix links and suffix links here through the
            // subscriptions that follow.
            TwitterProperties.ActionMenuClick += ButDocumentAction_Click;
            Web500pxProperties.ActionMenuClick += ButDocumentAction_Click;
            FacebookProperties.ActionMenuItemClick += DocumentActionContextMenu_MouseUp;
            FlickrProperties.ActionMenuItemClick += DocumentActionContextMenu_MouseUp;
            PicasaProperties.ActionMenuItemClick += DocumentActionContextMenu_MouseUp;
            TwitterProperties.ActionMenuItemClick += DocumentActionContextMenu_MouseUp;
            Web500pxProperties.ActionMenuItemClick += DocumentActionContextMenu_MouseUp;
            FacebookProperties.DescriptionPrefixClick += LinkPrefix_MouseLeftButtonUp;
            FlickrProperties.DescriptionPrefixClick += LinkPrefix_MouseLeftButtonUp;
            PicasaProperties.DescriptionPrefixClick += LinkPrefix_MouseLeftButtonUp;
            TwitterProperties.MessagePrefixClick += LinkPrefix_MouseLeftButtonUp;
            Web500pxProperties.DescriptionPrefixClick += LinkPrefix_MouseLeftButtonUp;
            FacebookProperties.DescriptionSuffixClick += LinkSuffix_MouseLeftButtonUp;
            FlickrProperties.DescriptionSuffixClick += LinkSuffix_MouseLeftButtonUp;
            PicasaProperties.DescriptionSuffixClick += LinkSuffix_MouseLeftButtonUp;
            TwitterProperties.MessageSuffixClick += LinkSuffix_MouseLeftButtonUp;
            Web500pxProperties.DescriptionSuffixClick += LinkSuffix_MouseLeftButtonUp;
        }
        #endregion .ctors


        #region Previous and Next buttons
        private void PreviousButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Step navigation belongs entirely to the view model; the view only forwards the
            // button click.
            ViewModel.PreviousStep();
        }
        private void NextButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.NextStep();
        }
        #endregion Previous and Next buttons

        #region Document
        private void Document_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // A double-click also opens the preview box; the selection below still runs for single
            // and double clicks alike.
            if (e.ClickCount == 2)
            {
                ViewModel.DocumentPreviewBoxViewmodel.IsVisible = true;
            }

            var senderFE = sender as System.Windows.FrameworkElement;
            if (senderFE != null)
            {
                // The clicked element is bound to a document item; elements bound to anything else
                // leave the selection unchanged.
                var document = senderFE.DataContext as UserDocumentVM;
                if (document != null)
                {
                    document.IsSelected = true;
                }
            }
        }
        private void DocumentImageThumb_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Shows the preview box's link only while the pointer is over the thumbnail;
            // MouseLeave below hides it again.
            ViewModel.DocumentPreviewBoxViewmodel.IsShowlinkVisible = true;
        }
        private void DocumentImageThumb_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.DocumentPreviewBoxViewmodel.IsShowlinkVisible = false;
        }
        #endregion Document

        #region Select / Unselect all document(s)
        private void CheckAll_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // One call covers both directions: true selects every document, false clears them all.
            ViewModel.SelectedAllDocuments(true);
        }
        private void UncheckAll_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.SelectedAllDocuments(false);
        }
        #endregion Select / Unselect all document(s)

        #region Apply meta(s) to the selected document(s)
        private void MetaEntry_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            var senderFE = sender as System.Windows.FrameworkElement;
            if (senderFE == null)
                return;

            //apply the metadata to the current selected item
            if (ViewModel.SelectedDocument != null)
            {
                // The clicked entry must be bound to a metadata item; other bindings do nothing,
                // and the count below is not incremented.
                var selectedMetadata = senderFE.DataContext as UserDocumentMetadataVM;
                if (selectedMetadata != null)
                {
                    // Only assigns the picked metadata to the selected document; MetaEntryLink
                    // below calls ApplyMetaAction instead.
                    ViewModel.SelectedDocument.SelectedMetadata = selectedMetadata;

                    // Adds one to UIFilledFromMetaCount in the current workflow's statistics for
                    // each accepted click, e.g. three clicks on entries raise it by three.
                    ApplicationStatistics.Update<IStatsEngineRequestDataV3>(report =>
                        report.Engine.UpdateCurrentWorkflow(workflow =>
                            workflow.UIFilledFromMetaCount += 1
                            ));
                }
            }
        }
        private void MetaEntryLink_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            var senderFE = sender as System.Windows.FrameworkElement;
            if (senderFE == null)
                return;

            //apply the metadata to the current selected item
            if (ViewModel.SelectedDocument != null)
            {
                var selectedMetadata = senderFE.DataContext as UserDocumentMetadataVM;
                if (selectedMetadata != null)
                {
                    // Unlike MetaEntry, the count is recorded before the metadata is applied
                    // rather than after the assignment.
                    ApplicationStatistics.Update<IStatsEngineRequestDataV3>(report =>
                        report.Engine.UpdateCurrentWorkflow(workflow =>
                            workflow.UIFilledFromMetaCount += 1
                            ));

                    ViewModel.SelectedDocument.ApplyMetaAction(selectedMetadata);
                }
            }
        }
        #endregion Apply meta(s) to the selected document(s)

        #region DocumentAction
        private void ButDocumentAction_Click(object sender, EventArgs e)
        {
            if (ViewModel == null)
                return;

            // The sender carries its own ContextMenu; the menu opens directly below that element.
            var but = sender as System.Windows.FrameworkElement;

            var contextMenu = but.ContextMenu;
            contextMenu.PlacementTarget = but;
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            contextMenu.IsOpen = true;
            // A Closed handler is added on every opening; DocumentActionContextMenu_Closed removes
            // it, so repeated openings do not stack handlers on the same menu.
            contextMenu.Closed += DocumentActionContextMenu_Closed;
        }
        private void DocumentActionContextMenu_Closed(object sender, System.Windows.RoutedEventArgs e)
        {
            // Needs no view model, so unlike the other handlers it does not check for one.
            var cm = sender as ContextMenu;

            if (cm != null)
            {
                cm.Closed -= DocumentActionContextMenu_Closed;
            }
        }
        private void DocumentActionContextMenu_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            var senderFE = sender as System.Windows.FrameworkElement;
            if (senderFE == null)
                return;

            if (ViewModel.SelectedDocument != null)
            {
                // Menu items are expected to be bound to an action of the document view model; the
                // selected document applies it only when that cast succeeds.
                var selectedAction = senderFE.DataContext as UserDocumentVM.ActionBaseVM;
                if (selectedAction != null)
                {
                    ViewModel.SelectedDocument.ApplyAction(selectedAction);
                }
            }
        }
        #endregion DocumentAction
        private void GroupedEditionPanel_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Only expands the panel; the prefix and suffix handlers below also tick and focus
            // their field.
            ViewModel.IsGroupedEditionPanelExpanded = true;
        }
        private void LinkPrefix_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Expands the grouped panel, ticks the prefix option and raises its focus flag, so the
            // prefix field is ready for typing; GroupedEditionAddPrefix_LostFocus clears the flag
            // again.
            ViewModel.IsGroupedEditionPanelExpanded = true;
            ViewModel.IsGroupedEditionPrefixChecked = true;
            ViewModel.IsGroupedEditionPrefixFocused = true;
        }

        private void LinkSuffix_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Same sequence as for the prefix, applied to the suffix option and field.
            ViewModel.IsGroupedEditionPanelExpanded = true;
            ViewModel.IsGroupedEditionSuffixChecked = true;
            ViewModel.IsGroupedEditionSuffixFocused = true;
        }

        private void ButCloseGroupedEditionPanel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.IsGroupedEditionPanelExpanded = false;
        }
        private void DocumentImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Toggles, so a click on the image opens a hidden preview and closes a shown one.
            ViewModel.DocumentPreviewBoxViewmodel.IsVisible = !ViewModel.DocumentPreviewBoxViewmodel.IsVisible;
        }

        private void ButClosePreview_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.DocumentPreviewBoxViewmodel.IsVisible = false;
        }

        private void GroupedEditionAddPrefix_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Rename patterns are pulled out of the grouped prefix text; each one is recorded
                // below as a string in the current workflow, so a prefix containing two patterns
                // adds two entries.
                var patterns = RenameOutputRule.ExtractPatterns(ViewModel.GroupedEditionPrefix);

                ApplicationStatistics.Update<IStatsEngineRequestDataV3>(r =>
                {
                    foreach (RenameOutputRule.RenamePatterns pattern in patterns)
                    {
                        r.Engine.UpdateCurrentWorkflow(w => w.AddUIGroupPrefixPattern(pattern.ToString()));
                    }
                });

                // Clears the focus flag set by LinkPrefix_MouseLeftButtonUp, then asks the view
                // model to validate the documents after the edit.
                ViewModel.IsGroupedEditionPrefixFocused = false;
                ViewModel.ValidateDocuments();
            }

        }

        private void GroupedEditionAddSuffix_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Mirrors the prefix handler: each pattern found in the grouped suffix is recorded
                // in the current workflow's statistics.
                var patterns = RenameOutputRule.ExtractPatterns(ViewModel.GroupedEditionSuffix);

                ApplicationStatistics.Update<IStatsEngineRequestDataV3>(r =>
                {
                    foreach (RenameOutputRule.RenamePatterns pattern in patterns)
                    {
                        r.Engine.UpdateCurrentWorkflow(w => w.AddUIGroupSuffixPattern(pattern.ToString()));
                    }
                });

                // Clears the suffix focus flag set by LinkSuffix_MouseLeftButtonUp, then asks the
                // view model to validate the documents.
                ViewModel.IsGroupedEditionSuffixFocused = false;
                ViewModel.ValidateDocuments();
            }
        }

        private void RejectedDocumentsPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null)
            {
                // PreviewMouseDown tunnels from the panel down to its children, so a press
                // anywhere inside the panel toggles it, including presses on child elements.
                ViewModel.IsRejectedDocumentPanelExpanded = !ViewModel.IsRejectedDocumentPanelExpanded;
            }
        }
    }
}
