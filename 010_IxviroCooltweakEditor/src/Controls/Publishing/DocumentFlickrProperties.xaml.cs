/*
 * Code-behind for the Flickr document properties panel, bound to a FlickrUserDocumentVM in
 * DataContext. When the title, description or tags field gains focus, it records that field in the
 * model's SelectedFocusTarget. Clicks on the action menu, its items and the description prefix and
 * suffix links are not handled here. They are re-raised as public events for the hosting control
 * to act on. A press on the world map asks the model to enter GPS edit mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    /// <summary>
    /// Interaction logic for DocumentFlickrProperties.xaml
    /// </summary>
    public partial class DocumentFlickrProperties : UserControl
    {
        #region events

        public event EventHandler ActionMenuClick;
        /// <summary>
        /// Passes the original sender along, so subscribers receive the inner element that was
        /// clicked, not this control. With no subscribers the null check makes raising a no-op.
        /// </summary>
        protected void OnActionMenuClick(object sender, EventArgs args)
        {
            if (this.ActionMenuClick != null)
                this.ActionMenuClick(sender, args);
        }

        /// <summary>
        /// Raised on mouse-up of an action menu item and carries the button arguments, so a handler
        /// can tell which item and button were used.
        /// </summary>
        public event MouseButtonEventHandler ActionMenuItemClick;
        protected void OnActionMenuItemClick(object sender, MouseButtonEventArgs args)
        {
            if (this.ActionMenuItemClick != null)
                this.ActionMenuItemClick(sender, args);
        }

        public event MouseButtonEventHandler DescriptionPrefixClick;
        protected void OnDescriptionPrefixClick(object sender, MouseButtonEventArgs args)
        {
            if (this.DescriptionPrefixClick != null)
                this.DescriptionPrefixClick(sender, args);
        }

        public event MouseButtonEventHandler DescriptionSuffixClick;
        protected void OnDescriptionSuffixClick(object sender, MouseButtonEventArgs args)
        {
            if (this.DescriptionSuffixClick != null)
                this.DescriptionSuffixClick(sender, args);
        }

        #endregion

        #region public props

        /// <summary>
        /// Returns null when DataContext is unset or not a FlickrUserDocumentVM, so the focus and
        /// map handlers guard against that.
        /// </summary>
        public FlickrUserDocumentVM ViewModel
        {
            get
            {
                return this.DataContext as FlickrUserDocumentVM;
            }
            set
            {
                this.DataContext = value;
            }
        }

        #endregion

        #region contructor

        public DocumentFlickrProperties()
        {
            InitializeComponent();
        }

        #endregion

        #region xaml click handlers

        private void Title_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            // Each GotFocus overwrites the target, so the last focused of title, description or
            // tags wins. Nothing in this class clears it when focus leaves.
            this.ViewModel.SelectedFocusTarget = FlickrUserDocumentVM.FocusTargets.Title;
        }

        private void Description_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            this.ViewModel.SelectedFocusTarget = FlickrUserDocumentVM.FocusTargets.Description;
        }

        private void Tags_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            this.ViewModel.SelectedFocusTarget = FlickrUserDocumentVM.FocusTargets.Tags;
        }

        private void ActionMenu_Click(object sender, EventArgs e)
        {
            OnActionMenuClick(sender, e);
        }

        /// <summary>
        /// MouseUp fires for any mouse button, unlike the prefix and suffix links, which react only
        /// to the left button.
        /// </summary>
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

        /// <summary>
        /// MouseDown reacts to any button press on the map, not only the left one.
        /// </summary>
        private void Worldmap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ViewModel == null)
            {
                return;
            }
            this.ViewModel.OnRequestGpsEditMode();
        }

        #endregion
    }
}
