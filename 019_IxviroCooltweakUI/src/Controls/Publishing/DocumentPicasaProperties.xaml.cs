/*
 * Code-behind for a user control that passes clicks from its markup on to outside listeners and
 * reports focus changes and map clicks to its view model. Handlers wired in the XAML call
 * protected On methods, which raise public events for the action menu, its items and the
 * description prefix and suffix links. The view model is held in DataContext, and handlers that
 * use it return early when none of the expected type is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Ixviro.Media;
using Ixviro.Wpf;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    /// <summary>
    /// Interaction logic for DocumentPicasaProperties.xaml
    /// </summary>
    public partial class DocumentPicasaProperties : UserControl
    {
        public event EventHandler ActionMenuClick;
        /// <summary>
        /// Raises ActionMenuClick with the original sender and arguments. The null check skips the
        /// call when nobody has subscribed.
        /// </summary>
        protected void OnActionMenuClick(object sender, EventArgs args)
        {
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
        /// <summary>
        /// Wraps DataContext. The getter returns null when DataContext holds anything other than a
        /// PicasaUserDocumentVM, which is why the handlers check for null.
        /// </summary>
        public PicasaUserDocumentVM ViewModel
        {
            get
            {
                return DataContext as PicasaUserDocumentVM;
            }
            set
            {
                DataContext = value;
            }
        }
        public DocumentPicasaProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets Summary as the view model's selected focus target whenever this field gains focus.
        /// Comment_GotFocus does the same for Comment.
        /// </summary>
        private void Summary_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.SelectedFocusTarget = PicasaUserDocumentVM.FocusTargets.Summary;
        }

        private void Comment_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;
            ViewModel.SelectedFocusTarget = PicasaUserDocumentVM.FocusTargets.Comment;
        }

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
        /// A press of any mouse button on the world map asks the view model to enter GPS edit mode.
        /// With no view model, the press is ignored.
        /// </summary>
        private void Worldmap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;
            ViewModel.OnRequestGpsEditMode();

        }
    }
}
