/*
 * Code-behind for a dialog control that builds its own NetworkCheckerBoxVM when constructed and
 * tells its host about closing through the Close event, raised by the close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ixviro.Wpf.Helpers.Attaches;

namespace Ixviro.Cooltweak.Editor.Controls.Dialogs
{
    public partial class NetworkCheckerBox : UserControl
    {
        #region Events

        public event EventHandler Close;
        /// <summary>
        /// Does nothing when no handler is attached, so a close click with no listener has no
        /// effect.
        /// </summary>
        protected void OnClose()
        {
            if (Close == null)
                return;
            Close(this, new EventArgs());
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The view model lives in DataContext; reading returns null if DataContext holds another
        /// type, and setting a non-null model also calls its Initialize.
        /// </summary>
        public NetworkCheckerBoxVM ViewModel
        {
            get { return DataContext as NetworkCheckerBoxVM; }
            set
            {
                DataContext = value;
                if (ViewModel != null)
                    ViewModel.Initialize();
            }
        }

        #endregion

        #region Constructor

        public NetworkCheckerBox()
        {
            InitializeComponent();
            // Going through the property rather than DataContext makes the fresh model run
            // Initialize.
            ViewModel = new NetworkCheckerBoxVM();
        }

        #endregion

        #region Events Handlers

        //BUTTONS
        private void ButClose_Click(object sender, RoutedEventArgs e)
        {
            OnClose();
        }

        #endregion
    }
}
