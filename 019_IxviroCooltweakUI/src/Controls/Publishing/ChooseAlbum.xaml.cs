using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Cooltweak.Common;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    /// <summary>
    /// Interaction logic for ChooseAlbum.xaml
    /// </summary>
    public partial class ChooseAlbum : UserControl
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Creates the control.
        /// </summary>
        public ChooseAlbum()
        {
            InitializeComponent();
        }

        #endregion

        #region GET OR SET

        /// <summary>
        /// Gets the corresponding view model of this object.
        /// </summary>
        public ChooseAlbumVM ViewModel
        {
            get { return DataContext as ChooseAlbumVM; }
            set { DataContext = value; }
        }

        #endregion

        #region MOUSE EVENT HANDLERS

        /// <summary>
        /// A single click only selects the album in the list; a double click selects it and moves
        /// on to the next step.
        /// </summary>
        private void ExistingAlbum_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) { return; }
            // PreviewMouseLeftButtonDown fires for every click of a double click, so only the
            // second (ClickCount 2 or more) advances.
            if (e.ClickCount < 2) { return; }
            ViewModel.NextStep();
        }

        /// <summary>
        /// Handles the click event of the PreviousButton.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) { return; }
            ViewModel.PreviousStep();
        }

        /// <summary>
        /// Handles the click event of the NextButton.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) { return; }
            ViewModel.NextStep();
        }

        /// <summary>
        /// Handles the event if the text for showing the error panel is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButErrorMessage_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) { return; }
            ViewModel.ShowErrorDetailsPanel();
        }

        /// <summary>
        /// Handles the event if the text for hiding the error panel is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButHideFBPanel_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) { return; }
            // Hiding only closes the panel through the bound IsErrorPanelOpen flag; the error
            // itself is left as it is.
            ViewModel.IsErrorPanelOpen = false;
        }

        /// <summary>
        /// Handles the event if the update privacy settings button is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButFBUpdatePrivacy_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) { return; }
            // The privacy page opens in the system's default browser rather than inside the
            // wizard, so the user comes back and uses Reload albums to see the changes.
            System.Diagnostics.Process.Start("https://www.facebook.com/privacy/explanation/t1367248192");
        }

        /// <summary>
        /// Handles the event if the reload albums button is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButReloadAlbums_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) { return; }
            ViewModel.ReloadAlbums();
        }

        #endregion
    }
}
