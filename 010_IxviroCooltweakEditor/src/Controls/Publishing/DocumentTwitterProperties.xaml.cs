/*
 * Code-behind that exposes its DataContext as a TwitterUserDocumentVM and relays UI events. Clicks
 * on the action menu, its items and the message prefix and suffix links are re-raised as public
 * events with the original sender and arguments, so the hosting code decides what they do. Message
 * focus and worldmap mouse-down act directly on the view model and do nothing when no view model
 * is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Cooltweak.Editor.Controls.Pppers;
using Ixviro.Wpf.Controls.Popup;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    public partial class DocumentTwitterProperties : UserControl
    {
        #region Events

        public event EventHandler ActionMenuClick;

        /// <summary>
        /// Raises ActionMenuClick only when a handler is attached, otherwise the click is dropped;
        /// the sender passed on is the original UI element, not this control.
        /// </summary>
        protected void OnActionMenuClick(object sender, EventArgs args)
        {
            if (ActionMenuClick != null)
            {
                ActionMenuClick(sender, args);
            }
        }

        public event MouseButtonEventHandler ActionMenuItemClick;

        protected void OnActionMenuItemClick(object sender, MouseButtonEventArgs args)
        {
            if (ActionMenuItemClick != null)
            {
                ActionMenuItemClick(sender, args);
            }
        }

        public event MouseButtonEventHandler MessagePrefixClick;

        protected void OnMessagePrefixClick(object sender, MouseButtonEventArgs args)
        {
            if (MessagePrefixClick != null)
            {
                MessagePrefixClick(sender, args);
            }
        }

        public event MouseButtonEventHandler MessageSuffixClick;

        protected void OnMessageSuffixClick(object sender, MouseButtonEventArgs args)
        {
            if (MessageSuffixClick != null)
            {
                MessageSuffixClick(sender, args);
            }
        }

        #endregion

        #region Properties
        public TwitterUserDocumentVM ViewModel
        {
            get { return DataContext as TwitterUserDocumentVM; }
            set { DataContext = value; }
        }
        #endregion

        #region Constructor
        public DocumentTwitterProperties()
        {
            InitializeComponent();
        }
        #endregion

        #region UI Events

        /// <summary>
        /// Marks the message as the view model's focus target.
        /// </summary>
        private void Message_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.SelectedFocusTarget = TwitterUserDocumentVM.FocusTargets.Message;
        }

        /// <summary>
        /// A mouse-down on the worldmap asks the view model to enter GPS edit mode.
        /// </summary>
        private void Worldmap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.OnRequestGpsEditMode();
        }

        private void ActionMenu_Click(object sender, EventArgs e)
        {
            OnActionMenuClick(sender, e);
        }

        /// <summary>
        /// Item clicks are relayed on mouse-up, and the sender identifies which item was clicked.
        /// </summary>
        private void ActionMenuItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            OnActionMenuItemClick(sender, e);
        }

        /// <summary>
        /// Prefix and suffix links react to the left button being released and forward the original
        /// mouse arguments.
        /// </summary>
        private void LinkPrefix_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnMessagePrefixClick(sender, e);
        }

        private void LinkSuffix_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnMessageSuffixClick(sender, e);
        }
        #endregion
    }
}
