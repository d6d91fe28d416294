/*
 * Code-behind that forwards user actions in the album-choosing view to the ChooseAlbumVM held in
 * DataContext. Each handler does nothing while no such model is attached. Otherwise it calls the
 * matching model method: next or previous step, error details, hiding the panel or reloading
 * albums. One button instead opens a fixed settings web page in the system's default handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Ixviro.Web.Social;
using System.Diagnostics;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    /// <summary>
    /// Interaction logic for ChooseAlbum.xaml
    /// </summary>
    public partial class ChooseAlbum : UserControl
    {
        public ChooseAlbum()
        {
            InitializeComponent();
        }

        public ChooseAlbumVM ViewModel
        {
            // The as-cast yields null whenever DataContext is unset or holds another type, which
            // is why every handler below checks for null first.
            get { return this.DataContext as ChooseAlbumVM; }
            set { this.DataContext = value; }
        }

        private void ExistingAlbum_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            // A ClickCount of 2 or more (double or triple click) advances a step. Handled is never
            // set, so the press still reaches the album list for normal selection.
            if (e.ClickCount >= 2)
                this.ViewModel.NextStep();
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            this.ViewModel.PreviousStep();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            this.ViewModel.NextStep();
        }

        private void ButErrorMessage_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            this.ViewModel.ShowErrorDetailsPanel();
        }

        private void ButHideFBPanel_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            this.ViewModel.IsFacebookPanelVisible = false;
        }

        private void ButFBUpdatePrivacy_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            // The page opens only while a ChooseAlbumVM is attached, though the model itself is
            // not read here.
            Process.Start("http://www.facebook.com/settings?tab=applications");
        }

        private void ButReloadAlbums_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            this.ViewModel.ReloadAlbums();
        }
    }
}
