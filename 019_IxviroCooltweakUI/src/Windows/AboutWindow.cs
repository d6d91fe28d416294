using System;
using System.Windows;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration.Tools;
using System.Collections.Generic;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Responses;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Linq;
using System.Windows.Media;
using Ixviro.Core;
using System.Windows.Input;
using System.Diagnostics;
using System.Threading;
using Ixviro.Cooltweak.Common.Data;
using Ixviro.Wpf;
using Ixviro.Cooltweak.UI.Controls;

namespace Ixviro.Cooltweak.UI.Windows
{
    /// <summary>
    /// Logique d'interaction pour AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {   
        #region Constructors

        public AboutWindow()
        {
            // A failure here is traced rather than rethrown, so the window is still constructed
            // and the steps below still run.
            try
            {
                this.InitializeComponent();
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, "Loading AboutWindow.xaml", "Can not load AboutWindow.xaml", Core.Enums.ErrorGravities.Error);
            }

            // The proxy request and the text setup wait for Loaded, so they only start once the
            // window is actually shown.
            this.Loaded += AboutWindow_Loaded;

            // Records in the statistics report that the About box was opened.
            ApplicationStatistics.Update<IStatsAboutBoxRequestDataV3>(report => report.AboutBox.IsOpen = true);

        }

        #endregion

        /// <summary>
        /// Builds a FlowDocument and assigns it to RTBoxThanks. The first paragraph always holds
        /// the partnership hint. A title and one paragraph per thanked entry follow only when the
        /// response has a non-empty ThanksList, so a null response (the error path) shows the hint
        /// alone.
        /// </summary>
        private void ShowThanksContent(AboutBoxResponseData response)
        {
            try
            {
                var blueStyle = this.Resources["tb.thanks.mouseexit"] as Style;
                var vioStyle = this.Resources["tb.thanks.mouseenter"] as Style;

                // Splitting on both braces turns each braced part into its own segment: "Join {our
                // team} now" gives "Join ", "our team" and " now". With the alternating styles
                // below, these become blue, violet and blue, so braced text is highlighted.
                var sentences = Translator.GetString("RGS_TRANSLATION_PARTNERSHIP_HINT").Split(new char[] {'{', '}'}).ToList();

                var mask = Translator.GetString("RGS_TRANSLATION_SECTION_TITLE");

                var document = new FlowDocument();
                var paragraph = new Paragraph() { };


                document.Blocks.Add(paragraph);

                // Small presentation for partners
                bool isVioletSentences = false;
                foreach (var sentence in sentences)
                {
                    paragraph.Inlines.Add(
                        new Run(sentence)
                        {
                            Style = isVioletSentences ? vioStyle : blueStyle
                        });
                    // Flipping after every segment keeps the alternation, so the text must start
                    // outside braces for the braced parts to get the violet style.
                    isVioletSentences = !isVioletSentences;
                }

                // Each null or empty level is checked in turn, so a missing response or list just
                // skips the thanks section.
                if (response != null && response.ThanksList != null && response.ThanksList.Count > 0)
                {
                    // Thanks Title
                    var thanksTitle = new Paragraph(new Run(mask)
                        {
                            Style = blueStyle
                        })
                        {
                            // The 20-unit top margin separates the thanks title from the hint
                            // paragraph.
                            Margin = new Thickness(0, 20, 0, 0)
                        };
                    document.Blocks.Add(thanksTitle);


                    // Each contributors
                    foreach (var item in response.ThanksList)
                    {
                        // Each entry gets its own paragraph with a small 3-unit top margin, so the
                        // list stays compact under the title.
                        var contributorParagraph = new Paragraph() { Margin = new Thickness(0, 3, 0, 0) };
                        document.Blocks.Add(contributorParagraph);

                        contributorParagraph.Inlines.Add(new Run(item.Key)
                        {
                            Style = vioStyle
                        });

                        // An entry with an empty value shows only its violet key; otherwise ":
                        // value." is appended in blue.
                        if (!string.IsNullOrEmpty(item.Value))
                            contributorParagraph.Inlines.Add(new Run(": " + item.Value + ".")
                            {
                                Style = blueStyle
                            });
                    }
                }
               
                // The document is assigned only after it is fully built, so an exception above
                // leaves the previous content in place and is only traced.
                RTBoxThanks.Document = document;
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, "ShowThanksContent", "Can not show all team thankx. Probably an exception when reading TeamPage.xml", Core.Enums.ErrorGravities.Error);
            }
        }
        /// <summary>
        /// The response argument is not read; the list comes from the localized packages of the
        /// running application. If Application.Current is not an ILocalizedApplication the cast
        /// gives null, and the exception from the loop is caught and traced below.
        /// </summary>
        private void ShowTranslatorsContent(AboutBoxResponseData response)
        {
            try
            {
               
                var translatorsInfo = new List<TranslatorInfo>();

                var defaultLanguage = Application.Current as ILocalizedApplication;

                foreach (var package in defaultLanguage.LocalizedPackages.Values)
                {
                    // The package whose two-letter language matches the current UI culture gets
                    // Const.SpaceDash as its sort key instead of its label, which sets where it
                    // falls in the ordering below. Every other package sorts by its culture label.
                    var t = new TranslatorInfo()
                    {
                        Label = package.CultureLabel + Const.SPADE + Translator.GetString("RGS_CURRENT_LANGUAGE_NAME"),
                        SortLabel = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == package.Culture.TwoLetterISOLanguageName ? Const.SpaceDash : package.CultureLabel,
                        Flag = package.Flag
                    };

                    // Translators
                    foreach (var c in package.Contributors)
                    {
                        t.Contributors.Add(new ContributorCardControlVM(c, false));
                    }
                    
                    // One entry per package, even a package with no contributors.
                    translatorsInfo.Add(t);
                }

                // Sort by label
                LBoxTranslators.ItemsSource = translatorsInfo.OrderBy(t => t.SortLabel);
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, "ShowTranslatorsContent", "Can not show all translators name. Probably an exception when reading localized packages", Core.Enums.ErrorGravities.Error);
            }
        }

        /// <summary>
        /// Starts the asynchronous about-box request, then fills the static texts without waiting
        /// for the reply.
        /// </summary>
        protected void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Reporting thanks
            var asyncProxy = ConfigurationManager.GetCooltweakProxy();
            var request = new AboutBoxRequestDataV3();
            // The update check is based on the assemblies that pass OnlyCoolTweakAssembliesFilter.
            request.UpdateCheckData = new UpdateCheckRequestDataV3(ApplicationManager.GetAppDomainLoadedAssemblies(ApplicationManager.OnlyCoolTweakAssembliesFilter));

            // Get dynamic data
            asyncProxy.GetAboutBoxContentAsync(request, GetAboutBoxContentAsync_Success, GetAboutBoxContentAsync_Error);
            var copyrightStr = Const.COPYRIGHT;

            // Set last year modif date to current year
            if(DateTime.Now.Year > 2011)
                copyrightStr = copyrightStr + Const.MINUS.ToString() + DateTime.Now.Year;

            // The expiration label is only filled when a date exists; the next line collapses its
            // border otherwise, so the label's text does not matter then.
            if (ApplicationSettings.AppExpirationDate.HasValue)
                this.LabelExpiration.Text = string.Format(Translator.GetString("RGS_ABOUT_EXPIRATINDATE_STR"), ApplicationSettings.AppExpirationDate.Value.ToShortDateString());
            this.BorderExpirationDate.Visibility = ApplicationSettings.AppExpirationDate.HasValue ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.LblCopyright.Text = String.Format(Translator.GetString("RGS_LBL_COPYRIGHT"), copyrightStr, Translator.GetString("RGS_CONTACT"));
            this.LblJoinTranslation.Text = Translator.GetString("RGS_ABOUT_JOIN_US_FIRST_SENTENCE").ToLowerInvariant();
        }

        /// <summary>
        /// Returns false without touching any control when the window is no longer visible, for
        /// example after it was closed before the reply arrived. Otherwise it hides the loaders and
        /// sets the update text and the red or green background from IsUpdateNeeded. It then builds
        /// both panels and returns true.
        /// </summary>
        private bool GetAboutBoxContentAsync_Success(AboutBoxResponseData response)
        {
            if (!this.IsVisible)
                return false;

            this.LoaderUpdate.Visibility = System.Windows.Visibility.Collapsed;
            // The link is hidden first and shown again only when an update is needed, so it is
            // hidden whenever no update is needed.
            this.LinkUpdate.Visibility = System.Windows.Visibility.Collapsed;
            this.ThanksLoader.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelUpdate.Text = response.IsUpdateNeeded ? Translator.GetString("RGS_UPDATE_AVAILABLE") : Translator.GetString("RGS_NO_UPDATE_AVAILABLE");
            this.BorderUpdate.Background = response.IsUpdateNeeded ? Application.Current.FindResource("BackgroundRed") as Brush : Application.Current.FindResource("BackgroundGreen") as Brush;
            if (response.IsUpdateNeeded)
                this.LinkUpdate.Visibility = System.Windows.Visibility.Visible;

            this.ShowThanksContent(response);
            this.ShowTranslatorsContent(response);
            return true;
        }
        /// <summary>
        /// Logging happens before the visibility check, so errors are traced even if the window has
        /// closed. Non-API errors are traced as warnings, API errors only when
        /// IsReportableErrorType is set, and other API errors are not traced. When visible, the
        /// window shows the cannot-update text and builds the panels from a null response.
        /// </summary>
        private bool GetAboutBoxContentAsync_Error(Exception error)
        {
            var apiEx = error as ApiResponseException;

            if (apiEx == null)
                ErrorManager.TraceErrorAsync(error, "ShowThanksContent", "Unable to check for new update", Core.Enums.ErrorGravities.Warning);
            else if (apiEx.IsReportableErrorType)
                ErrorManager.TraceErrorAsync(apiEx, "ShowTranslatorsContent", "Unhandled error during GetAboutBoxContentAsync.", Core.Enums.ErrorGravities.Error);

            if (!this.IsVisible)
                return false;

            LoaderUpdate.Visibility = System.Windows.Visibility.Collapsed;
            LinkUpdate.Visibility = System.Windows.Visibility.Collapsed;

            LabelUpdate.Foreground = Application.Current.FindResource("BackgroundRed") as Brush;
            BorderUpdate.Background = Application.Current.FindResource("GreenLigthFlatColor") as Brush;
            ThanksLoader.Visibility = System.Windows.Visibility.Collapsed;
            LabelUpdate.Text = Translator.GetString("RGS_CAN_NOT_UPDATE_TEXT");

            // Null makes the thanks panel show only the hint; the translators panel does not
            // depend on the response.
            this.ShowThanksContent(null);
            this.ShowTranslatorsContent(null);
            return true;
        }

        #region Mouse events

        protected void TranslateLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("TranslationPage");
            // The current UI culture's two-letter code is appended as a path segment of the
            // translation project URL.
            Process.Start(ApplicationSettings.TranslateProjectPageUrl + "/" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }
        private void ContributorLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var contributor = ((FrameworkElement)sender).GetControlDataContext<ContributorCardControlVM>();
            // Only profile URLs starting with "http" (which includes "https") are opened; anything
            // else is ignored without recording a statistic.
            if(contributor == null || string.IsNullOrEmpty(contributor.ProfileUrl) || !contributor.ProfileUrl.StartsWith("http"))
                return;

            ApplicationStatistics.ReportData.Application.AddLink(string.Format("ContributorLink:{0}", contributor.FullName));
            try
            {
                // Failures to launch the profile URL are swallowed, after the link has already
                // been recorded.
                Process.Start(contributor.ProfileUrl); 
            }
            catch { }
        }
        private void ContributorLink_MouseEnter(object sender, MouseEventArgs e)
        {
            // The sender's data context supplies the contributor view model; IsInitialized is set
            // on first hover, and nothing happens when there is none.
            var contributor = ((FrameworkElement)sender).GetControlDataContext<ContributorCardControlVM>();
            if (contributor != null)
                contributor.IsInitialized = true;
        }
        protected void SurveyLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("SurveyPage");
            // The window is closed before the host application shows the modal survey.
            this.Close();
            ((IHostApplication)Application.Current).ShowModalSurvey();
        }
        private void UpdateLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("CheckUpdates");
            // The window is closed before the host application starts its update check.
            this.Close();
            ((IHostApplication)Application.Current).CheckForUpdatesAsync();
        }
        private void DonateLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("DonatePage");
            Process.Start(ApplicationSettings.DonationPageUrl);
        }
        private void PrivacyLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("PrivacyPage");
            Process.Start(ConfigurationManager.GetCooltweakProxy().GetWebPrivacyUrl());
        }
        private void SocialButton_MouseEnter(Object sender, MouseEventArgs e)
        {

            var s = (sender as FrameworkElement);
            if (s == null)
                return;

            // Concatenating String.Empty turns the Tag into its string form, and a null Tag into
            // an empty string.
            LblSocialLink.Text = (s.Tag + String.Empty);
        }
        private void SocialButton_MouseLeave(Object sender, MouseEventArgs e)
        {
            // Restores the default text shown when no social button is hovered.
            LblSocialLink.Text = Translator.GetString("RGS_COOLTWEAK_URL");

        }
        private void EulaLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("ConfigFile");
            // Opens the EULA file for the current UI culture, recorded under the link name
            // "ConfigFile".
            Process.Start(ConfigurationManager.Current.Application.GetEulaFilePath(Thread.CurrentThread.CurrentUICulture));
        }
        #endregion

        #region Links events
        private void LnkCoolTweak_Click(object sender, RoutedEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("MainPage");
            // As with the translation link, the UI language's two-letter code is appended to the
            // product site URL.
            Process.Start(ApplicationSettings.ProductSiteUrl + "/" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }

        private void LnkIxviro_Click(object sender, RoutedEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("TeamPage");
            Process.Start(ApplicationSettings.CompanySiteUrl);
        }

        private void LnkFacebook_Click(object sender, RoutedEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("FBPage");
            Process.Start(ApplicationSettings.FacebookPageUrl);
        }
        private void LnkTwitter_Click(object sender, RoutedEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("TwitterPage");
            Process.Start(ApplicationSettings.TwitterPageUrl);
        }

        private void LnkTumblr_Click(object sender, RoutedEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("TumblrPage");
            Process.Start(ApplicationSettings.TumblrPageUrl);
        }

        #endregion

        #region TranslatorInfo

        /// <summary>
        /// List item bound in LBoxTranslators, one per localized package. The contributors list is
        /// created per instance and can only be filled through Add, since the property has no
        /// setter.
        /// </summary>
        public class TranslatorInfo
        {
            public byte[] Flag { get; set; }
            public string Label { get; set; }
            public string SortLabel { get; set; }
            public IList<ContributorCardControlVM> Contributors
            {
                get { return contributors; }
            }
            private readonly IList<ContributorCardControlVM> contributors = new List<ContributorCardControlVM>();
            public TranslatorInfo()
            {

            }
        }

        #endregion
    }
}
