/*
 * Tests the update check against a local ApiServer and the rules UpdateManager uses to decide
 * whether an offered version is enabled. The static constructor first points the user's folders at
 * a temporary location and then creates the user workspace, so the install and ignore records
 * written here go to a throwaway settings file. Both tests use the shared UpdateManager.Current,
 * so each one clears its registered update in a finally block. The "Update" collection runs them
 * without parallelism because that manager and the settings file are shared.
 */
using System.Threading;
using CooltweakApiServer;
using Ixviro.Core.Data;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Responses;
using Xunit;
using InstallStates = Ixviro.Cooltweak.Configuration.UserAppVersionInstallInfo.InstallStates;

namespace Ixviro.Cooltweak.UI.Tests
{
    /// <summary>Run alone: the user's settings file is shared with the other tests.</summary>
    [CollectionDefinition("Update", DisableParallelization = true)]
    public class UpdateCollection { }

    /// <summary>
    /// The update check as the editor starts it, and the update manager's choice of the update
    /// it offers; the user's folders are pointed at a temporary folder first.
    /// </summary>
    [Collection("Update")]
    public class UpdateTests
    {
        /// <summary>
        /// Runs once, before the first test of the class. The folder redirection has to come before
        /// the workspace check so that the check creates the workspace under the temporary folder.
        /// </summary>
        static UpdateTests()
        {
            UserFolders.PointAtATemporaryFolder();
            ConfigurationManager.CheckUserWorkspaceAvailablity();
        }

        /// <summary>
        /// Builds the smallest offer RegisterUpdate needs: a version with an empty full package.
        /// The decision then rests only on how that version compares with the user's install and
        /// ignore records.
        /// </summary>
        static UpdateCheckResponseDataV3 Offer(string version)
        {
            return new UpdateCheckResponseDataV3 { IsUpdateAvailable = true, LatestVersion = version, FullPackage = new UpdateCheckResponseData() };
        }

        [Fact]
        public void AnUpdateTheApiOffersIsRegistered()
        {
            // The server is created with 9.0.0 as its version, and the update check sent below is
            // built from the loaded assemblies.
            using (var server = new ApiServer("9.0.0", null).Start())
            using (var done = new ManualResetEventSlim())
            {
                // ApiEndpointUrl is static, so the proxy that GetCooltweakProxy returns sends its
                // request to this server.
                CooltweakProxy.ApiEndpointUrl = server.Url;
                UpdateCheckResponseDataV3 response = null;
                var request = new UpdateCheckRequestDataV3(ApplicationManager.GetAppDomainLoadedAssemblies());
                // Both callbacks set the event, so the wait ends on success or on failure. On
                // failure, response stays null and that null is what reaches RegisterUpdate.
                ConfigurationManager.GetCooltweakProxy().CheckUpdatesAsync(request, r => { response = r; done.Set(); return true; }, e => { done.Set(); return true; });
                // Waits at most 30 seconds; false means neither callback ran.
                Assert.True(done.Wait(30000));
                try
                {
                    UpdateProcessInfo process = UpdateManager.Current.RegisterUpdate(response);
                    Assert.True(process.IsEnabled && process.IsUIRequired && !process.IsMandatory);
                    Assert.Equal(UpdateManager.States.UpdateRegistered, UpdateManager.Current.State);
                }
                finally
                {
                    // Leaves the shared manager with no registered update, whatever the assertions
                    // did.
                    UpdateManager.Current.ClearUpdate();
                }
            }
        }

        // A version installed or ignored is not offered again, one that failed is; a registered
        // newer version is kept.
        [Fact]
        public void InstalledAndIgnoredVersionsAreNotOfferedAgain()
        {
            var manager = UpdateManager.Current;
            // Three records: 7.1.0 installed, 7.2.0 ignored by the user, and 7.3.0 failed while
            // downloading.
            ConfigurationManager.AddUserAppInstallInfo(ShortVersionInfo.FromVersion("7.1.0"), InstallStates.Ok);
            ConfigurationManager.SetUpdateUserIgnoreStatus(ShortVersionInfo.FromVersion("7.2.0"), true);
            ConfigurationManager.AddUserAppInstallInfo(ShortVersionInfo.FromVersion("7.3.0"), InstallStates.DownloadError);
            try
            {
                Assert.False(manager.RegisterUpdate(Offer("7.1.0")).IsEnabled);
                Assert.False(manager.RegisterUpdate(Offer("7.2.0")).IsEnabled);
                // 7.4.0 has no record, so it is enabled and becomes the registered update.
                Assert.True(manager.RegisterUpdate(Offer("7.4.0")).IsEnabled);
                // While 7.4.0 is registered, the older 7.3.0 is not enabled, even though its
                // failed download would otherwise allow it.
                Assert.False(manager.RegisterUpdate(Offer("7.3.0")).IsEnabled);
                manager.ClearUpdate();
                // Once the registration is cleared, 7.3.0 is enabled again because a download
                // error does not block it.
                Assert.True(manager.RegisterUpdate(Offer("7.3.0")).IsEnabled);
            }
            finally
            {
                manager.ClearUpdate();
            }
        }
    }
}
