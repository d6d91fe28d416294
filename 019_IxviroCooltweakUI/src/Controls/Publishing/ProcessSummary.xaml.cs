/*
 * Code-behind for a summary user control whose DataContext doubles as its view model. Handlers
 * forward next-step clicks, button hover state and carousel choices to that view model, and open
 * external pages whose URLs come from ApplicationSettings. Every handler that touches the view
 * model first returns when DataContext is not a ProcessSummaryVM, so input before a context is set
 * does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Core;
using Ixviro.Cooltweak.Configuration;
using System.Diagnostics;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public partial class ProcessSummary : UserControl
    {
        #region Properties

        /// <summary>
        /// Reads DataContext through an "as" cast, so it yields null both when no context is set
        /// and when the context is another type. Setting it replaces DataContext, which the XAML
        /// bindings follow.
        /// </summary>
        public ProcessSummaryVM ViewModel 
        {
            get { return this.DataContext as ProcessSummaryVM;  }
            set { this.DataContext = value; }
        }

        #endregion

        public ProcessSummary()
        {
            InitializeComponent();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel == null)
                return;

            // The height threshold is strict: an ActualHeight of 800 sets the extended view, while
            // 735 or less clears it. It is re-evaluated on every size change, so the flag tracks
            // resizing in both directions.
            ViewModel.IsExtendedView = this.ActualHeight > 735;
        }

        #region Commands

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Moving to the next step is left entirely to the view model.
            ViewModel.NextStep();
        }

        private void ButtonTwitter_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Each hover flag is set true on MouseEnter and false by the matching MouseLeave
            // handler, so the pair must stay together for the flag to reset.
            ViewModel.IsTwitterButtonMouseOver = true;
        }

        private void ButtonTwitter_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.IsTwitterButtonMouseOver = false;
        }

        private void ButtonFacebook_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.IsFacebookButtonMouseOver = true;
        }

        private void ButtonFacebook_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.IsFacebookButtonMouseOver = false;
        }

        private void ButtonTumblr_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.IsTumblrButtonMouseOver = true;
        }

        private void ButtonTumblr_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.IsTumblrButtonMouseOver = false;
        }

        private void ButtonTwitter_Click(object sender, RoutedEventArgs e)
        {
            // The page URL is handed to Process.Start. Any exception is discarded, so a failed
            // launch leaves the handler without error.
            try { Process.Start(ApplicationSettings.TwitterPageUrl); }
            catch {}
        }

        private void ButtonFacebook_Click(object sender, RoutedEventArgs e)
        {
            try { Process.Start(ApplicationSettings.FacebookPageUrl); }
            catch {}
        }

        private void ButtonTumblr_Click(object sender, RoutedEventArgs e)
        {
            try { Process.Start(ApplicationSettings.TumblrPageUrl); }
            catch {}
        }

        private void CarouselTranslate_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Each carousel handler selects exactly one CarouselSteps value and leaves the effect
            // of the switch to the view model.
            ViewModel.SelectedCarouselStep = ProcessSummaryVM.CarouselSteps.Translate;
        }

        private void CarouselFeedback_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.SelectedCarouselStep = ProcessSummaryVM.CarouselSteps.Feedback;
        }

        private void CarouselDonate_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.SelectedCarouselStep = ProcessSummaryVM.CarouselSteps.Donate;
        }

        private void ButTranslate_Click(object sender, RoutedEventArgs e)
        {
            // This uses the same launch-and-discard pattern as the page buttons, here opening the
            // URL for the translation project page.
            try { Process.Start(ApplicationSettings.TranslateProjectPageUrl); }
            catch { }
        }

        private void ButFeedback_Click(object sender, RoutedEventArgs e)
        {
            try { Process.Start(ApplicationSettings.ContactPageUrl); }
            catch { }
        }

        private void ButDonate_Click(object sender, RoutedEventArgs e)
        {
            try { Process.Start(ApplicationSettings.DonationPageUrl); }
            catch { }
        }

        #endregion
    }
}
