/*
 * Runs a quick-start tour overlay by creating its view model and reacting to its events: the
 * highlight rectangle is either moved at once or animated between two rectangles, and each step
 * change may trigger setup work. On the after-install step the view model's UI culture list is
 * filled and one culture is preselected. On the release-notes step the notes load in an embedded
 * browser, or the step is skipped. The Next button, background clicks when enabled, and browser
 * errors all advance the tour through GoToNextStep. When the tour ends, the handlers are detached
 * and the steps are cleared.
 */
using Ixviro.Cooltweak.Common.Data;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Core.Utils;
using Ixviro.Wpf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Ixviro.Cooltweak.UI.Controls
{
    /// <summary>
    /// Interaction logic for QuickStartTour.xaml
    /// </summary>
    public partial class QuickStartTourControl : UserControl
    {
        public QuickStartTourControlVM ViewModel
        {
            get { return DataContext as QuickStartTourControlVM; }
            private set { DataContext = value; }
        }

        public QuickStartTourControl()
        {
            InitializeComponent();
            ViewModel = new QuickStartTourControlVM();
            // These four handlers are removed again in ViewModel_TourEnd.
            ViewModel.HighlightRectangleResizeRequest += ViewModel_HighlightRectangleResizeRequest;
            ViewModel.HighlightRectangleAnimationRequest += ViewModel_HighlightRectangleAnimationRequest;
            ViewModel.StepChanged += ViewModel_StepChanged;
            ViewModel.TourEnd += ViewModel_TourEnd;
        }

        /// <summary>
        /// Detaching all four handlers means later view model events no longer reach this control,
        /// and clearing Steps empties the tour.
        /// </summary>
        private void ViewModel_TourEnd(object sender, System.EventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.HighlightRectangleResizeRequest -= ViewModel_HighlightRectangleResizeRequest;
                ViewModel.HighlightRectangleAnimationRequest -= ViewModel_HighlightRectangleAnimationRequest;
                ViewModel.StepChanged -= ViewModel_StepChanged;
                ViewModel.TourEnd -= ViewModel_TourEnd;
                ViewModel.Steps.Clear();
            }
        }

        void ViewModel_HighlightRectangleResizeRequest(object sender, EventArgs<Rect> e)
        {
            // Moves the highlight rectangle without animation, unlike the animation request below.
            HighlightRectangle.Rect = e.Value;
        }

        void ViewModel_HighlightRectangleAnimationRequest(object sender, EventArgs<KeyValuePair<Rect, Rect>> e)
        {
            // stop any element animation
            Storyboard storyboard = (Storyboard)FindResource("_rectangleAnimationStoryboard");
            // The storyboard is stopped before its endpoints change, so a running animation does
            // not keep playing with its old values.
            storyboard.Stop(this);

            // set values
            RectAnimation poseAnimation = storyboard.Children[0] as RectAnimation;
            // The pair's Key is the starting rectangle and its Value is the target rectangle.
            poseAnimation.From = e.Value.Key;
            poseAnimation.To = e.Value.Value;

            // run animation
            storyboard.Begin(this, true);
        }

        void ViewModel_StepChanged(object sender, EventArgs<QuickStartTourControlVM.QuickStartTourStep> e)
        {
            switch (e.Value.StepType)
            {
                case QuickStartTourControlVM.QuickStartTourStep.StepTypes.AfterInstall:

                    // Every localized package known to the LocalizationManager is offered as a UI
                    // culture choice.
                    foreach (LocalizedPackageInfo localizedPackageinfo in LocalizationManager.Current.LocalizedPackages.Values)
                    {
                        ViewModel.UiCultures.Add(localizedPackageinfo);
                    }

                    // The native system culture wins when it is not null; otherwise the culture
                    // from the user's preferences is used.
                    ViewModel.SelectedUiCulture = LocalizationManager.Current.GetPackage(ConfigurationManager.NativeSystemCulture ?? ConfigurationManager.Current.User.Preferences.Culture);

                    break;

                case QuickStartTourControlVM.QuickStartTourStep.StepTypes.ReleaseNotes:

                    // Without a previous version there are no notes to show, so the step is
                    // skipped at once.
                    if (ViewModel.ReleaseNotesPreviousVersion != null)
                    {
                        // The loading flag stays set until the browser reports DocumentComplete or
                        // NavigateError.
                        ViewModel.IsReleaseNotesLoading = true;
                        var proxy = ConfigurationManager.GetCooltweakProxy();
                        var url = proxy.GetUpdateReleaseNotesUrl(ViewModel.ReleaseNotesPreviousVersion);
                        var data = proxy.BuildInternalPageRequestData(url);
                        // The request built by the proxy supplies the URL, the post data and the
                        // extra headers for the page.
                        BrowserReleaseNotes.Navigate(data.Url, null, data.PostData, data.AdditionnalHeaders);
                    }
                    else
                    {
                        ViewModel.GoToNextStep();
                    }

                    break;
            }
        }

        private void RectAnimation_Completed(object sender, System.EventArgs e)
        {
            // The animation clock's timeline is the RectAnimation, so its To value is the final
            // rectangle, which is then applied directly.
            Rect rect = ((RectAnimation)((AnimationClock)sender).Timeline).To.Value;
            HighlightRectangle.Rect = rect;
            // The view model is told only after the rectangle holds its final position.
            ViewModel.OnHighlightAnimationCompleted();
        }


        private void ButNext_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.GoToNextStep();
        }

        private void BtnSocial_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (sender != null)
            {
                var socialLink = element.DataContext as QuickStartTourControlVM.SocialLink;
                if (socialLink != null)
                {
                    System.Diagnostics.Process.Start(socialLink.Url);
                    e.Handled = true;
                }
            }
        }

        private void Grid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Background clicks advance the tour only while the view model enables it.
            if (ViewModel != null && ViewModel.IsBackgroundClickMoveEnabled)
            {
                ViewModel.GoToNextStep();
            }
        }

        private void Contributor_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = ControlExtensions.GetControlDataContext<ContributorCardControlVM>(sender);
            if (viewModel != null)
            {
                // A profile URL that is null, empty or starts with "#" counts as no link, so the
                // click is neither recorded nor opened.
                if (viewModel.ProfileUrl == null || viewModel.ProfileUrl.StartsWith("#") || string.IsNullOrEmpty(viewModel.ProfileUrl))
                {
                    return;
                }

                StatsReportRequestDataV3 statsData = ApplicationStatistics.ReportData;
                // Records the click under the contributor's full name before the profile is
                // opened.
                statsData.Application.AddLink(String.Format("Contributor {0} clicked", viewModel.FullName));
                try
                {
                    // Any exception from starting the process is caught and ignored.
                    System.Diagnostics.Process.Start(viewModel.ProfileUrl);
                }
                catch
                {
                }
            }
        }

        private void Contributor_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var viewModel = ControlExtensions.GetControlDataContext<ContributorCardControlVM>(sender);
            if (viewModel != null)
            {
                // Marks the card's view model initialized on every mouse enter.
                viewModel.IsInitialized = true;
            }
        }

        private void BrowserReleaseNotes_DocumentComplete(object pDisp, ref object URL)
        {
            ViewModel.IsReleaseNotesLoading = false;
        }

        private void BrowserReleaseNotes_NavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel)
        {
            ViewModel.IsReleaseNotesLoading = false;
            // A failed load ends the loading state and moves past the release-notes step.
            ViewModel.GoToNextStep();
        }
    }
}
