/*
 * Code-behind for a WPF panel that edits a Picasa document's properties. It re-raises clicks from
 * its action menu and from the description prefix and suffix links as public events, passing the
 * original sender and arguments. Focus and world-map interactions are written into the
 * PicasaUserDocumentVM held in DataContext. The handlers that touch the view model do nothing
 * while DataContext holds no such object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Ixviro.Cooltweak.Editor.Controls.Dialogs;
using System.Windows.Forms.Integration;
using Ixviro.Wpf;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    public partial class DocumentPicasaProperties : UserControl
    {
        #region Events
        /// <summary>
        /// Raised from ActionMenu_Click with the original sender, not this control.
        /// </summary>
        public event EventHandler ActionMenuClick;
        protected void OnActionMenuClick(object sender, EventArgs args)
        {
            if (ActionMenuClick != null)
            {
                ActionMenuClick(sender, args);
            }
        }

        /// <summary>
        /// Raised from ActionMenuItem_MouseUp; the mouse arguments pass through unchanged.
        /// </summary>
        public event MouseButtonEventHandler ActionMenuItemClick;
        protected void OnActionMenuItemClick(object sender, MouseButtonEventArgs args)
        {
            if (ActionMenuItemClick != null)
            {
                ActionMenuItemClick(sender, args);
            }
        }

        /// <summary>
        /// Raised when the prefix link gets a left-button release. DescriptionSuffixClick below
        /// does the same for the suffix link.
        /// </summary>
        public event MouseButtonEventHandler DescriptionPrefixClick;
        protected void OnDescriptionPrefixClick(object sender, MouseButtonEventArgs args)
        {
            if (DescriptionPrefixClick != null)
            {
                DescriptionPrefixClick(sender, args);
            }
        }

        public event MouseButtonEventHandler DescriptionSuffixClick;
        protected void OnDescriptionSuffixClick(object sender, MouseButtonEventArgs args)
        {
            if (DescriptionSuffixClick != null)
            {
                DescriptionSuffixClick(sender, args);
            }
        }
        #endregion

        /// <summary>
        /// Reads DataContext with as, so it returns null when DataContext is unset or holds another
        /// type; setting it replaces DataContext.
        /// </summary>
        public PicasaUserDocumentVM ViewModel
        {
            get { return this.DataContext as PicasaUserDocumentVM; }
            set { this.DataContext = value; }
        }

        public DocumentPicasaProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Records which text field has focus, Summary here and Comment below, in the view model's
        /// SelectedFocusTarget.
        /// </summary>
        private void Summary_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.SelectedFocusTarget = PicasaUserDocumentVM.FocusTargets.Summary;
        }

        private void Comment_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.SelectedFocusTarget = PicasaUserDocumentVM.FocusTargets.Comment;
        }

        #region Event Handlers

        private void ActionMenu_Click(object sender, EventArgs e)
        {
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

        /// <summary>
        /// Any mouse-down on the world map asks the view model to enter GPS edit mode.
        /// </summary>
        private void Worldmap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.OnRequestGpsEditMode();
        }
        #endregion
    }
}
