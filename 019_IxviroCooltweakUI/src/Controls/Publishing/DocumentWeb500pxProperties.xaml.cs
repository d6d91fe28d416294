/*
 * WPF code-behind for a properties panel whose state lives in a view model held as the
 * DataContext. Focus events on the title, description and tags fields record the focused field in
 * the view model, and a press on the world map asks the view model to enter GPS editing. Menu and
 * description link clicks are not handled here but forwarded through public events to whoever
 * hosts the panel. Handlers do nothing when no suitable view model is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public partial class DocumentWeb500pxProperties : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The as cast yields null when DataContext is unset or of another type, which is why each
        /// view model handler below returns early on null.
        /// </summary>
        public Web500pxUserDocumentVM ViewModel { get { return this.DataContext as Web500pxUserDocumentVM; } set { this.DataContext = value; } }

        /// <summary>
        /// Subscribers receive the original sender and args, so they can tell which inner element
        /// was clicked.
        /// </summary>
        public event System.EventHandler ActionMenuClick;
        public event MouseButtonEventHandler ActionMenuItemClick;
        public event MouseButtonEventHandler DescriptionPrefixClick;
        public event MouseButtonEventHandler DescriptionSuffixClick;

        protected void OnActionMenuClick(object sender, EventArgs args)
        {
            // With no subscribers the click is dropped silently; the other three raisers follow
            // the same rule.
            if (this.ActionMenuClick != null)
            {
                this.ActionMenuClick(sender, args);
            }
        }

        protected void OnActionMenuItemClick(object sender, MouseButtonEventArgs args)
        {
            if (this.ActionMenuItemClick != null)
            {
                this.ActionMenuItemClick(sender, args);
            }
        }
        protected void OnDescriptionPrefixClick(object sender, MouseButtonEventArgs args)
        {
            if (this.DescriptionPrefixClick != null)
            {
                this.DescriptionPrefixClick(sender, args);
            }
        }
        protected void OnDescriptionSuffixClick(object sender, MouseButtonEventArgs args)
        {
            if (this.DescriptionSuffixClick != null)
            {
                this.DescriptionSuffixClick(sender, args);
            }
        }

        public DocumentWeb500pxProperties()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// The last of the title, description and tags fields to gain focus is the one recorded in
        /// SelectedFocusTarget.
        /// </summary>
        private void Title_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
            {
                return;
            }

            this.ViewModel.SelectedFocusTarget = Web500pxUserDocumentVM.FocusTargets.Title;
        }
        private void Description_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
            {
                return;
            }

            this.ViewModel.SelectedFocusTarget = Web500pxUserDocumentVM.FocusTargets.Description;
        }
        private void Tags_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
            {
                return;
            }

            this.ViewModel.SelectedFocusTarget = Web500pxUserDocumentVM.FocusTargets.Tags;
        }
        /// <summary>
        /// Any mouse button press on the map triggers GPS edit mode, not only the left one.
        /// </summary>
        private void Worldmap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ViewModel == null)
            {
                return;
            }

            this.ViewModel.OnRequestGpsEditMode();
        }

        private void ActionMenu_Click(object sender, EventArgs e)
        {
            this.OnActionMenuClick(sender, e);
        }

        private void ActionMenuItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.OnActionMenuItemClick(sender, e);
        }

        /// <summary>
        /// Only left-button release is forwarded here, whereas ActionMenuItem_MouseUp forwards a
        /// release of any button.
        /// </summary>
        private void LinkPrefix_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.OnDescriptionPrefixClick(sender, e);
        }

        private void LinkSuffix_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.OnDescriptionSuffixClick(sender, e);
        }
    }
}
