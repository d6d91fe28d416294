using System.Diagnostics;
using System.Threading;
using System.Xml.Linq;
using CooltweakApiServer;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.UI.Windows;
using Ixviro.Cooltweak.Web;
using Xunit;
using FeedbackTypes = Ixviro.Cooltweak.Web.Requests.FeedbackReportRequestData.FeedbackTypes;

namespace Ixviro.Cooltweak.UI.Tests
{
    /// <summary>
    /// The feedback window's form and the account window's licence import; the user's folders
    /// are pointed at a temporary folder first.
    /// </summary>
    public class FeedbackAndLicenceImportTests
    {
        static FeedbackAndLicenceImportTests()
        {
            UserFolders.PointAtATemporaryFolder();
            ConfigurationManager.CheckUserWorkspaceAvailablity();
        }

        [Fact]
        public void FeedbackIsSentToTheApiOnlyOnceTheFormIsValid()
        {
            using (var server = new ApiServer("2.1.0", null).Start())
            {
                CooltweakProxy.ApiEndpointUrl = server.Url;
                // A message must be longer than ten characters; a bug report needs a valid mail.
                var form = new FeedbackWindowVM { SelectedFeedbackType = FeedbackTypes.Suggestion, UserMessage = "0123456789" };
                Assert.False(form.IsFeedbackFormValid);
                form.UserMessage = "It crashes on big photos.";
                Assert.True(form.IsFeedbackFormValid);
                form.SelectedFeedbackType = FeedbackTypes.BugReport;
                form.UserMail = "me@example";
                form.SendMessageAsync();
                Assert.False(form.IsSending);

                form.UserMail = "me@example.org";
                form.SendMessageAsync();
                var watch = Stopwatch.StartNew();
                while (form.FeedbackStep != FeedbackWindowVM.FeedbackSteps.Greetings && watch.ElapsedMilliseconds < 30000)
                    Thread.Sleep(50);

                Assert.Equal(1, server.FeedbackReportCount);
                Assert.Equal(FeedbackWindowVM.FeedbackSteps.Greetings, form.FeedbackStep);
                Assert.Null(form.UserMessage);
            }
        }

        // Typing the message first, then a valid mail, tells the form's bindings it became valid.
        [Fact]
        public void AValidMailTypedLastRefreshesTheFormValidity()
        {
            var form = new FeedbackWindowVM { SelectedFeedbackType = FeedbackTypes.BugReport, UserMessage = "It crashes on big photos." };
            var changed = new System.Collections.Generic.List<string>();
            ((System.ComponentModel.INotifyPropertyChanged)form).PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            form.UserMail = "me@example.org";

            Assert.True(form.IsFeedbackFormValid);
            Assert.Contains("IsFeedbackFormValid", changed);
        }

        // A licence document whose validation hash doesn't match its content is refused, and nothing opens.
        [Fact]
        public void LicenceImportRefusesAnUnsignedLicence()
        {
            var licence = XDocument.Parse("<current_user version=\"1\" validation_hash=\"0\"><user id=\"u\" key=\"11\">data</user></current_user>");

            Assert.False(ApplicationManager.ImportLicence(licence));
            Assert.Equal(LicenceValidationStatus.NoLicence, ApplicationManager.GetLicenceStatus());
            Assert.Null(ApplicationManager.GetLicenceId());
            Assert.True(string.IsNullOrEmpty(ConfigurationManager.Current.User.UserApplication.LicencePath));
        }
    }
}
