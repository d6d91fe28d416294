/*
 * Code-behind for a properties panel bound to a FlickrUserDocumentVM held in DataContext. When the
 * title, description or tags field gains focus, the panel records that field on the view model.
 * Clicks on the action menu, its items and the description prefix and suffix links are re-raised
 * as public events for the hosting code. A mouse press on the world map asks the view model to
 * enter GPS edit mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public partial class DocumentFlickrProperties : UserControl
    {
        public event EventHandler ActionMenuClick;
        protected void OnActionMenuClick(object sender, EventArgs args)
        {
            // Checking for null first avoids a NullReferenceException when nothing has subscribed;
            // the sender is passed through unchanged.
            if (ActionMenuClick != null)
                ActionMenuClick(sender, args);
        }

        public event MouseButtonEventHandler ActionMenuItemClick;
        protected void OnActionMenuItemClick(object sender, MouseButtonEventArgs args)
        {
            if (ActionMenuItemClick != null)
                ActionMenuItemClick(sender, args);
        }

        public event MouseButtonEventHandler DescriptionPrefixClick;
        protected void OnDescriptionPrefixClick(object sender, MouseButtonEventArgs args)
        {
            if (DescriptionPrefixClick != null)
                DescriptionPrefixClick(sender, args);
        }

        public event MouseButtonEventHandler DescriptionSuffixClick;
        protected void OnDescriptionSuffixClick(object sender, MouseButtonEventArgs args)
        {
            if (DescriptionSuffixClick != null)
                DescriptionSuffixClick(sender, args);
        }

        public FlickrUserDocumentVM ViewModel
        {
            // The as-cast yields null when DataContext is unset or holds another type, which is
            // why every handler below checks for null first.
            get { return DataContext as FlickrUserDocumentVM; }
            set { DataContext = value; }
        }

        public DocumentFlickrProperties()
        {
            InitializeComponent();
        }

        private void Title_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            // All three focus handlers write the same property, so it holds whichever of these
            // fields gained focus most recently.
            ViewModel.SelectedFocusTarget = FlickrUserDocumentVM.FocusTargets.Title;
        }

        private void Description_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            ViewModel.SelectedFocusTarget = FlickrUserDocumentVM.FocusTargets.Description;
        }

        private void Tags_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            ViewModel.SelectedFocusTarget = FlickrUserDocumentVM.FocusTargets.Tags;
        }

        private void ActionMenu_Click(object sender, EventArgs e)
        {
            // Subscribers receive the inner element that raised the click as sender, not this
            // control.
            OnActionMenuClick(sender, e);
        }

        private void ActionMenuItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            OnActionMenuItemClick(sender, e);
        }

        private void LinkPrefix_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnDescriptionPrefixClick(sender, e);
        }

        private void LinkSuffix_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnDescriptionSuffixClick(sender, e);
        }

        private void Worldmap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;
            // Without a view model, a click on the map does nothing.
            ViewModel.OnRequestGpsEditMode();
        }
    }
}
