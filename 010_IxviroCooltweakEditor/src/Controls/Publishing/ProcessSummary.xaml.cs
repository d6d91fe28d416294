using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.BusinessModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    /// <summary>
    /// Summary view of the publishing process.
    /// </summary>
    public partial class ProcessSummary : UserControl
    {
        /// <summary>
        /// Gets or sets ViewModel of the control.
        /// </summary>
        public ProcessSummaryVM ViewModel
        {
            // Null when DataContext is unset or of another type; each handler below returns early
            // in that case.
            get { return DataContext as ProcessSummaryVM; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ProcessSummary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The size of the control has changed.
        /// </summary>
        /// <param name="sender">UserControl</param>
        /// <param name="e">EventArgs</param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // With no view model attached, the layout flag stays as it was until the next resize
            // after one is set.
            if (ViewModel == null)
                return;

            // Recomputed on every resize. Only a height strictly above 735 turns the extended view
            // on, so exactly 735 stays compact, and shrinking back turns it off again.
            ViewModel.IsExtendedView = ActualHeight > 735;
        }

        /// <summary>
        /// Handle click event of next button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.NextStep();
        }

        /// <summary>
        /// Handle mouse enter event of twitter button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void ButtonTwitter_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            // The three mouse-over flags are set on enter and cleared on the matching leave; an
            // enter without its leave would leave a flag stuck at true.
            ViewModel.IsTwitterButtonMouseOver = true;
        }

        /// <summary>
        /// Handle mouse leave event of twitter button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void ButtonTwitter_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.IsTwitterButtonMouseOver = false;
        }

        /// <summary>
        /// Handle mouse enter event of facebook button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void ButtonFacebook_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.IsFacebookButtonMouseOver = true;
        }

        /// <summary>
        /// Handle mouse leave event of facebook button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void ButtonFacebook_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.IsFacebookButtonMouseOver = false;
        }

        /// <summary>
        /// Handle mouse enter event of tumblr button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void ButtonTumblr_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.IsTumblrButtonMouseOver = true;
        }

        /// <summary>
        /// Handle mouse leave event of tumblr button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">EventArgs</param>
        private void ButtonTumblr_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.IsTumblrButtonMouseOver = false;
        }

        /// <summary>
        /// Clicked publish on twitter.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void ButtonTwitter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Process.Start hands the setting to the shell to open. Any exception is
                // swallowed, so a failed launch makes the click do nothing and shows no message.
                Process.Start(ApplicationSettings.TwitterHomePage);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clicked publish on facebook.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void ButtonFacebook_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same as the Twitter link: a failure to open is ignored.
                Process.Start(ApplicationSettings.FacebookHomePage);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clicked publish on tumblr.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void ButtonTumblr_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same as the Twitter link: a failure to open is ignored.
                Process.Start(ApplicationSettings.TumblrHomePage);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handle mouse click event of the carousel button for online translate tweak.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void CarouselTranslate_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Selecting a carousel step only changes view model state; a page opens only from the
            // matching But*_Click handler.
            ViewModel.SelectedCarouselStep = ProcessSummaryVM.CarouselSteps.Translate;
        }

        /// <summary>
        /// Handle mouse click event of the carousel button for feedback tweak.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void CarouselFeedback_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.SelectedCarouselStep = ProcessSummaryVM.CarouselSteps.Feedback;
        }

        /// <summary>
        /// Handle mouse click event of the carousel button for donation tweak.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void CarouselDonate_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.SelectedCarouselStep = ProcessSummaryVM.CarouselSteps.Donate;
        }

        /// <summary>
        /// Open the online translation page.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void ButTranslate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to open the page is ignored, as with the social links.
                Process.Start(ApplicationSettings.OnlineHelpTranslate);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Open the feedback page.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void ButFeedback_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to open the page is ignored.
                Process.Start(ApplicationSettings.GooglePlusFeedback);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Open the donation page.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void ButDonate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to open the page is ignored.
                Process.Start(ApplicationSettings.DonateSponsor);
            }
            catch
            {
            }
        }
    }
}
