/*
 * Hosts the Facebook properties of a document: it passes clicks from its action button, action
 * menu and description prefix and suffix links to public events, and tells its view model whether
 * the description or the comment last took focus. The view model is the control's DataContext.
 * Each event passes on the inner element's sender and arguments, not this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    /// <summary>
    /// Interaction logic for DocumentFacebookProperties.xaml
    /// </summary>
    public partial class DocumentFacebookProperties : UserControl
    {
        #region Events

        /// <summary>
        /// Raised when the action button is clicked; the EventArgs come from the button unchanged.
        /// </summary>
        public event EventHandler ActionMenuClick;

        protected void OnActionMenuClick(object sender, EventArgs args)
        {
            // Does nothing when no handler is attached, so the control works without listeners.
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
        #endregion Events

        #region Properties

        /// <summary>
        /// Returns null when DataContext is unset or of another type; the focus handlers check for
        /// this.
        /// </summary>
        public FacebookUserDocumentVM ViewModel
        {
            get { return this.DataContext as FacebookUserDocumentVM; }
            set { this.DataContext = value; }
        }

        #endregion Properties

        #region Constructor

        public DocumentFacebookProperties()
        {
            // Loads the XAML and attaches the named handlers below, so it must run before any
            // element is used.
            InitializeComponent();
        }

        #endregion Constructor

        #region Methods

        #region Events

        /// <summary>
        /// With no view model set, the focus change is ignored.
        /// </summary>
        private void Description_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.SelectedFocusTarget = FacebookUserDocumentVM.FocusTargets.Description;
        }

        private void Comment_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.SelectedFocusTarget = FacebookUserDocumentVM.FocusTargets.Comment;
        }

        private void ButDocumentAction_Click(object sender, EventArgs e)
        {
            this.OnActionMenuClick(sender, e);
        }

        /// <summary>
        /// The sender passed on is the element this handler is attached to, not necessarily the
        /// item clicked.
        /// </summary>
        private void DocumentActionContextMenu_MouseUp(object sender, MouseButtonEventArgs e)
		{
            this.OnActionMenuItemClick(sender, e);
        }

        /// <summary>
        /// Fires on left-button release; the mouse arguments reach listeners as they came.
        /// </summary>
        private void LinkPrefix_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.OnDescriptionPrefixClick(sender, e);
        }

        private void LinkSuffix_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.OnDescriptionSuffixClick(sender, e);
        }

        #endregion Events

        #endregion Methods
    }
}
