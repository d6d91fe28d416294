/*
 * Runs the WPF "about" window: it fills local texts on load and starts an asynchronous request for
 * remote content through the Cooltweak proxy. The success callback shows whether an update is
 * needed, while the error callback logs the failure and shows an error banner. Both then build the
 * thanks document and the list of translators from the application's localized packages. Both
 * callbacks leave the window untouched if it is no longer visible when the reply arrives. The
 * remaining handlers open web pages or the EULA with Process.Start, or close the window and hand
 * over to the host application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Ixviro.Core.Enums;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Localization;
using Ixviro.Web.Social.CoolTweak;

namespace Ixviro.Cooltweak.Editor.Windows
{
    /// <summary>
    /// Fenêtre "A propos" de l'application
    /// </summary>
    public partial class AboutWindow : Window
    {
        #region Class

        /// <summary>
        /// Classe permettant de contenir des informations de traducteurs
        /// </summary>
        public class TranslatorInfo
        {
            #region Properties

            /// <summary>
            /// Raw flag bytes, copied as is from the localized package.
            /// </summary>
            public byte[] Flag { get; set; }

            public string Label { get; set; }

            /// <summary>
            /// Ordering key for ShowTranslatorsContent: "aaa" for the package in the current UI
            /// language, otherwise the culture label.
            /// </summary>
            public string SortLabel { get; set; }

            /// <summary>
            /// Created with the instance, so Contributors is never null; callers add to this list
            /// rather than replacing it.
            /// </summary>
            private readonly IList<ContributorInfo> contributors = new List<ContributorInfo>();

            public IList<ContributorInfo> Contributors
            {
                get { return contributors; }
            }

            #endregion

            #region Class

            public class ContributorInfo
            {
                public string Label { get; set; }

                public string Url { get; set; }

                public ContributorInfo(string label, string url)
                {
                    Label = label;
                    Url = url;
                }

                /// <summary>
                /// Copies the label and URL of a localized package's contributor.
                /// </summary>
                public ContributorInfo(LocalizedPackageInfo.ContributorInfo contributor)
                {
                    Label = contributor.Label;
                    Url = contributor.Url;
                }
            }

            #endregion
        }

        #endregion

        #region Constructeurs

        /// <summary>
        /// constructeur
        /// </summary>
        public AboutWindow()
        {
            // A failure here is logged as minor and the constructor continues, so the Loaded
            // handler is still attached.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, "AboutWindow_00001", "erreur lors de l'initialisation de l'about box", ErrorGravities.Minor);
            }

            Loaded += AboutWindow_Loaded;
        }

        #endregion

        #region Méthodes privées

        /// <summary>
        /// Builds the thanks document from the localized main sentence. Only when the response
        /// carries a non-empty ThanksList does it add a technical-thanks heading and one paragraph
        /// per entry. The error path passes null, so only the main sentence appears.
        /// </summary>
        private void ShowThanksContent(CooltweakProxy.AboutBoxResponseData response)
        {
            try
            {
                var runStyle = Resources["RunStandard"] as Style;
                var runBoldStyle = Resources["RunBold"] as Style;

                var sentence = Translator.GetString("AboutWindow_MainThanks");
                // Splitting on both braces makes the parts alternate between plain and bold,
                // starting plain. Example: "a {b} c" gives "a " plain, "b" bold and " c" plain. A
                // sentence starting with a brace yields an empty first part, so its first braced
                // word still comes out bold.
                var sentenceParts = sentence.Split('{', '}').ToList();

                var sentenceTech = Translator.GetString("AboutWindow_TechThanks");

                // texte principal des remerciements
                var flowDoc = new FlowDocument();
                var paraph = new Paragraph();
                flowDoc.Blocks.Add(paraph);

                var isBold = false;
                foreach (var sentencePart in sentenceParts)
                {
                    paraph.Inlines.Add(new Run(sentencePart) { Style = (isBold) ? runBoldStyle : runStyle });
                    isBold = !isBold;
                }

                // texte sur les remerciements techniques
                if (response != null && response.ThanksList != null && response.ThanksList.Count > 0)
                {
                    var paragraph = new Paragraph(new Run(sentenceTech) { Style = runStyle }) { Margin = new Thickness(0, 20, 0, 0) };
                    flowDoc.Blocks.Add(paragraph);

                    foreach (var thanks in response.ThanksList)
                    {
                        var paragraph2 = new Paragraph { Margin = new Thickness(0, 3, 0, 0) };
                        paragraph2.Inlines.Add(new Run(thanks.Key) { Style = runBoldStyle });

                        // A null or empty value leaves only the bold key; otherwise it is appended
                        // in parentheses, e.g. key "x" with value "y" renders as "x (y)".
                        if (!String.IsNullOrEmpty(thanks.Value))
                        {
                            paragraph2.Inlines.Add(new Run(" (" + thanks.Value + ")") { Style = runStyle });
                        }

                        flowDoc.Blocks.Add(paragraph2);
                    }
                }

                RTBoxThanks.Document = flowDoc;
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, "AboutWindow_00002", "Erreur lors de l'affichage des remerciements de l'about box", ErrorGravities.Minor);
            }
        }

        private void ShowTranslatorsContent(CooltweakProxy.AboutBoxResponseData response)
        {
            try
            {
                var translators = new List<TranslatorInfo>();
                // If the application does not implement ILocalizedApplication this is null; the
                // exception that follows is caught below and logged as minor.
                var applicationLocalized = Application.Current as ILocalizedApplication;

                foreach (var p in applicationLocalized.LocalizedPackages.Values)
                {
                    // The package whose two-letter language matches the current UI culture gets
                    // the key "aaa", so it is ordered ahead of culture labels that compare after
                    // it; the others sort by their culture label.
                    var translator = new TranslatorInfo
                    {
                        Label = p.CultureLabel + " " + Translator.GetString("Common_By"),
                        SortLabel = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == p.Culture.TwoLetterISOLanguageName ? "aaa" : p.CultureLabel,
                        Flag = p.Flag,
                    };

                    foreach (var c in p.Contributors)
                    {
                        translator.Contributors.Add(new TranslatorInfo.ContributorInfo(c));
                    }

                    translators.Add(translator);
                }

                // OrderBy is deferred, so the sequence is sorted when the list control enumerates
                // it.
                LBoxTranslators.ItemsSource = translators.OrderBy(t => t.SortLabel);
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, "AboutWindow_00003", "Erreur lors de l'affichage de la liste des crédits de traduction de l'about box", ErrorGravities.Minor);
            }
        }

        #endregion

        #region Méthodes overridées

        /// <summary>
        /// OnLoaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var cooltweakProxy = ConfigurationManager.GetCooltweakProxy();

            cooltweakProxy.GetAboutBoxContentAsync(GetAboutBoxContentAsync_Success, GetAboutBoxContentAsync_Error);

            // texte de copyright  
            var copyDate = "2011";
            if (DateTime.Now.Year > 2011)
            {
                copyDate += "-" + DateTime.Now.Year;
            }

            LblCopyright.Text = String.Format("{0} © ixviro - {1}", copyDate, Translator.GetString("AboutWindow_Copyright"));

            LblJoinTranslation.Text = Translator.GetString("Publising_SummaryTranslateTitle").ToLowerInvariant();
        }

        /// <summary>
        /// Callback for a successful request. It returns false without touching any control if the
        /// window is no longer visible, for instance when it was closed before the reply. Otherwise
        /// it hides the loaders and the update link, fills the update banner and both lists, and
        /// returns true.
        /// </summary>
        private bool GetAboutBoxContentAsync_Success(CooltweakProxy.AboutBoxResponseData response)
        {
            // la fenêtre a été fermée mais le résultat est arrivé
            if (!IsVisible)
            {
                return false;
            }

            LoaderUpdate.Visibility = Visibility.Collapsed;
            LinkUpdate.Visibility = Visibility.Collapsed;
            ThanksLoader.Visibility = Visibility.Collapsed;

            // mise à jour
            if (response.IsUpdateNeeded)
            {
                LabelUpdate.Text = Translator.GetString("AboutWindow_UpdateNewVersion");
                BorderUpdate.Background = Application.Current.FindResource("VioletTextBrush") as Brush;
                // Only the update case reveals LinkUpdate again after it was collapsed above.
                LinkUpdate.Visibility = Visibility.Visible;
            }
            else
            {
                LabelUpdate.Text = Translator.GetString("AboutWindow_UpdateUpToDate");
                BorderUpdate.Background = Application.Current.FindResource("FruityBlueBg2Brush") as Brush;
            }

            ShowThanksContent(response);
            ShowTranslatorsContent(response);

            return true;
        }

        /// <summary>
        /// Logging happens before the visibility check, so failures are recorded even after the
        /// window has closed. API errors are logged as minor and only when flagged reportable; any
        /// other exception is logged as major.
        /// </summary>
        private bool GetAboutBoxContentAsync_Error(Exception error)
        {
            var apiException = error as CooltweakProxy.ApiResponseException;

            if (apiException != null)
            {
                if (apiException.IsReportableErrorType)
                {
                    ErrorManager.TraceErrorAsync(apiException, "AboutWindow_00003", "Erreur lors de la récupération des données de l'about box (API)", ErrorGravities.Minor);
                }
            }
            else
            {
                ErrorManager.TraceErrorAsync(error, "AboutWindow_00002", "Erreur lors de la récupération des données de l'about box", ErrorGravities.Major);
            }

            // la fenêtre a été fermée mais le résultat est arrivé
            if (!IsVisible)
            {
                return false;
            }

            LoaderUpdate.Visibility = Visibility.Collapsed;
            LinkUpdate.Visibility = Visibility.Collapsed;
            ThanksLoader.Visibility = Visibility.Collapsed;

            // affichage du message d'erreur
            LabelUpdate.Text = Translator.GetString("AboutWindow_UpdateError");
            LabelUpdate.Foreground = Application.Current.FindResource("VioletTextBrush") as Brush;
            BorderUpdate.Background = Application.Current.FindResource("VioletTextBrush") as Brush;

            // The thanks document still shows the main sentence, without a technical list, and the
            // translators list is still filled from local packages.
            ShowThanksContent(null);
            ShowTranslatorsContent(null);

            return true;
        }

        #endregion

        #region Méthodes d'évènement

        /// <summary>
        /// lien pour traduire l'application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TranslateLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Appends the current UI culture's two-letter language code as the lng query
            // parameter.
            Process.Start(ApplicationSettings.UrlCooltweakTranslate + "?lng=" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }

        private void ContributorLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is the contributor it is bound to. Entries without
            // a URL, or whose URL does not start with "http", are ignored; "https" links also pass
            // this test.
            var ci = (sender as FrameworkElement).DataContext as TranslatorInfo.ContributorInfo;

            if (ci != null && !String.IsNullOrEmpty(ci.Url) && ci.Url.StartsWith("http"))
            {
                Process.Start(ci.Url);
            }
        }

        /// <summary>
        /// lien pour faire le sondage
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void SurveyLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The window closes before control passes to the host application;
            // UpdateLink_MouseDown uses the same order.
            Close();

            var hostApp = Application.Current as IHostApplication;
            hostApp.ShowModalSurvey();
        }

        #region Fonction de mise à jour

        private void UpdateLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();

            var hostApp = Application.Current as IHostApplication;
            hostApp.CheckForUpdatesAsync();
        }

        #endregion

        private void DonateLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(ApplicationSettings.UrlCooltweakDrDonate);
        }

        private void PrivacyLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var cooltweakProxy = ConfigurationManager.GetCooltweakProxy();
            // The privacy page URL comes from the proxy, not from ApplicationSettings.
            var url = cooltweakProxy.GetWebPrivacyUrl();
            Process.Start(url);
        }

        #region Social links

        private void SocialButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var fe = sender as FrameworkElement;

            if (fe == null) return;

            // Concatenating with an empty string turns a null Tag into empty text and any other
            // Tag into its ToString value.
            LblSocialLink.Text = fe.Tag + "";
        }

        private void SocialButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the default caption shown when no social button is hovered.
            LblSocialLink.Text = Translator.GetString("AboutWindow_FollowProject");
        }

        private void EulaLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The EULA file path depends on the current UI culture and is opened with its default
            // handler.
            var url = ConfigurationManager.Current.Application.GetEulaFilePath(Thread.CurrentThread.CurrentUICulture);
            Process.Start(url);
        }

        private void LnkCoolTweak_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Uses the same lng query parameter as the translation link.
            Process.Start(ApplicationSettings.UrlCooltweakHome + "?lng=" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }

        private void LnkIxviro_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Process.Start(ApplicationSettings.UrlIxviro);
        }

        private void LnkFacebook_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Process.Start(ApplicationSettings.UrlCooltweakFacebook);
        }

        private void LnkTwitter_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Process.Start(ApplicationSettings.UrlCooltweakTwitter);
        }

        private void LnkTumblr_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Process.Start(ApplicationSettings.UrlCooltweakTumblr);
        }

        #endregion

        #endregion 
    }
}
