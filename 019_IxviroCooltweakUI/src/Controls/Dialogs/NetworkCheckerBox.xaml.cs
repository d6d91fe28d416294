/*
 * A WPF dialog control whose only outward signal is Close, raised by its close button, with its
 * state in a NetworkCheckerBoxVM that is initialized whenever it is assigned as DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    public partial class NetworkCheckerBox : UserControl
    {
        public event EventHandler Close;

        protected void OnClose()
        {
            if (this.Close != null) this.Close(this, new EventArgs());
        }

        /// <summary>
        /// The setter attaches no events, so replacing the model needs no cleanup; assigning null
        /// skips Initialize.
        /// </summary>
        public NetworkCheckerBoxVM ViewModel { get { return this.DataContext as NetworkCheckerBoxVM; } set { this.DataContext = value; if (this.ViewModel != null) this.ViewModel.Initialize(); } }

        public NetworkCheckerBox()
        {
            InitializeComponent();
            this.ViewModel = new NetworkCheckerBoxVM();
        }

        private void ButClose_Click(object sender, RoutedEventArgs e)
        {
            this.OnClose();
        }
    }
}
