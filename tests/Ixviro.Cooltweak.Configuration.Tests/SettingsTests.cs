/*
 * Exercises the configuration end to end against real files. It round-trips user settings,
 * operations and preferences through XML, reads the shipped application file, and covers encoded
 * per-user entries and stored accounts. It also covers favourite places, news and updates, editor
 * statistics, the licence status and malformed files. The static constructor redirects HOME and
 * the XDG data and config variables to a fresh temporary folder before any test body runs, so
 * ConfigurationManager.Current keeps its files there. Tests that change the current user then
 * reload the file at UserLocalConfigFilePath to prove the change reached disk, not only memory.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Exceptions;
using Xunit;

namespace Ixviro.Cooltweak.Configuration.Tests
{
    /// <summary>
    /// The user's folders come from the environment: they are pointed at a temporary folder
    /// before the configuration is first used.
    /// </summary>
    public partial class SettingsTests
    {
        /// <summary>
        /// The GUID suffix gives each run its own folder, so files left by an earlier run cannot be
        /// picked up.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "cfgtests-" + Guid.NewGuid().ToString("N"));

        static SettingsTests()
        {
            Directory.CreateDirectory(Root);
            // A static constructor runs once, before the first instance xUnit builds for any test
            // in either part of this partial class, so every test sees the redirected folders.
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "local"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "roaming"));
        }

        [Fact]
        public void UserSettingsSavedAndLoadedKeepCommandsMenusAndOperations()
        {
            // The parts refer to each other by id: the menu item points at the command through
            // CommandId. The round trip must therefore keep the command's Id, not just its label,
            // for that reference to still resolve.
            var settings = new UserSettings();
            var command = new CommandInfo { Label = "Small copies" };
            command.MultipleFileOutputOptions.OutputType = OutputInfo.OutputTypes.Multiple;
            command.MultipleFileOutputOptions.OutputMode = OutputInfo.OutputModes.Overwrite;
            settings.Commands.Add(command);
            var folder = new ContextMenuItemInfo();
            folder.SetLabel("Photos", false);
            folder.Items.Add(new ContextMenuItemInfo { CommandId = command.Id });
            var menu = new ContextMenuInfo();
            menu.Items.Add(folder);
            settings.ContextMenus.Add(menu);
            var path = Path.Combine(Root, "roundtrip", "user.conf");

            // Nothing here creates the roundtrip subfolder, so saving to this path has to create
            // it.
            ConfigurationManager.SaveUserSettings(settings, path, true);
            var loaded = ConfigurationManager.LoadUserSettings(path, true);

            // Assert.Single also fails if loading duplicated the command, so it checks the count
            // as well as the content.
            var loadedCommand = Assert.Single(loaded.Commands);
            Assert.Equal(command.Id, loadedCommand.Id);
            Assert.Equal("Small copies", loadedCommand.Label);
            Assert.Equal(OutputInfo.OutputModes.Overwrite, loadedCommand.MultipleFileOutputOptions.OutputMode);
            var loadedFolder = Assert.Single(Assert.Single(loaded.ContextMenus).Items);
            Assert.Equal("Photos", loadedFolder.Label);
            Assert.Equal(command.Id, Assert.Single(loadedFolder.Items).CommandId);
        }

        [Fact]
        public void OperationSavedAndLoadedKeepsItsParameters()
        {
            // Width and height use different units, which shows that each dimension keeps its own
            // unit through the round trip.
            var resize = new ResizeOperationInfo { Width = new DimensionInfo("Width", 640, SizeUnits.Pixel), Height = new DimensionInfo("Height", 480, SizeUnits.Percent) };

            // As a command's operations are read back.
            var loaded = (ResizeOperationInfo)OperationInfo.LoadOperationFromXmlNode(resize.SaveToXmlNode(1), 1);

            Assert.Equal(640, loaded.Width.Value);
            Assert.Equal(SizeUnits.Percent, loaded.Height.Unit);
            Assert.True(loaded.Validate().IsValid);
        }

        [Fact]
        public void ApplicationSettingsLoadFromTheShippedFile()
        {
            // The shipped application config is expected beside the test binaries, under the file
            // name InstallSettings gives it.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, InstallSettings.ApplicationConfigFileName);
            var settings = ApplicationSettings.LoadFromXml(XDocument.Load(path));

            Assert.Equal(1, settings.Version);
            Assert.NotNull(settings.DefaultPreferences);
            Assert.Empty(settings.OperationPresets);
            // What it saves loads back the same way.
            Assert.Equal(settings.Version, ApplicationSettings.LoadFromXml(settings.SaveToXml()).Version);
        }

        [Fact]
        public void SecuredEntryIsSetIncrementedAndReadBack()
        {
            ConfigurationManager.CheckUserWorkspaceAvailablity();

            // Worked sequence: the entry is set to 3, incremented by 2 and read back as "5". The
            // value travels as a SecureString, and GetValue returns it as a plain string for
            // comparison.
            ConfigurationManager.SetUserSecuredEntry("counter", "3".ToSecureString(), UserEntryScopes.User);
            ConfigurationManager.IncrementUserSecuredEntry("counter", 2, UserEntryScopes.User);

            Assert.Equal("5", ConfigurationManager.GetUserSecuredEntry("counter", UserEntryScopes.User).GetValue());
            // Stored encoded in the user's file, and found again after loading it.
            var onDisk = ConfigurationManager.LoadUserSettings(ConfigurationManager.Current.UserLocalConfigFilePath, true);
            // The key is matched by its ending, so a stored key with text added before the bare
            // name still matches. A stored value different from "5" shows the value is written
            // encoded rather than as plain text.
            var entry = Assert.Single(onDisk.EncryptedData, e => e.Key.EndsWith("counter"));
            Assert.NotEqual("5", entry.EncryptedValue);
            ConfigurationManager.ClearUserAllSecuredEntries(UserEntryScopes.User);
            // After all user-scope entries are cleared, reading the missing entry gives an empty
            // string rather than null or an exception.
            Assert.Equal("", ConfigurationManager.GetUserSecuredEntry("counter", UserEntryScopes.User).GetValue());
        }

        // Each read of the accounts moves the legacy key's list first: with none there, a saved account stays.
        [Fact]
        public void SavedAccountIsListedAgain()
        {
            ConfigurationManager.CheckUserWorkspaceAvailablity();
            ApplicationStatistics.InitializeReport(ApplicationStatistics.AppStatTargets.MenuEditor);

            // The service's accounts are removed at the end so that other tests in the same
            // process do not start with this account already listed.
            CredentialManager.AddOrUpdateAccount(OnlineServices.FlickrApi, new UserAuthData { Login = "ann", Password = "secret".ToSecureString() });

            Assert.Equal("ann", Assert.Single(CredentialManager.GetAccountList(OnlineServices.FlickrApi, false)).Login);
            Assert.Equal("secret", CredentialManager.GetAccount(OnlineServices.FlickrApi, "ann", true).Password.GetValue());
            CredentialManager.RemoveAccounts(OnlineServices.FlickrApi);
        }

        // A list that cannot be read (here one cut short) is not replaced by the added account alone.
        [Fact]
        public void AnUnreadableAccountListIsNotOverwrittenByANewAccount()
        {
            ConfigurationManager.CheckUserWorkspaceAvailablity();
            ApplicationStatistics.InitializeReport(ApplicationStatistics.AppStatTargets.MenuEditor);
            var key = InstallSettings.GetKeyFromService(OnlineServices.TumblrApi, false);
            // A JSON array cut off after its first object and trailing comma.
            var stored = "[{\"Login\":\"ann\",\"Password\":\"secret\"},";
            ConfigurationManager.SetUserSecuredEntry(key, stored.ToSecureString(), UserEntryScopes.User);

            Assert.ThrowsAny<Exception>(() => CredentialManager.AddOrUpdateAccount(OnlineServices.TumblrApi, new UserAuthData { Login = "bob", Password = "pw".ToSecureString() }));

            // The entry is compared character for character with what was stored, so any rewrite
            // fails the test, even one that kept the first account.
            Assert.Equal(stored, ConfigurationManager.GetUserSecuredEntry(key, UserEntryScopes.User).GetValue());
            CredentialManager.RemoveAccounts(OnlineServices.TumblrApi);
        }

        [Fact]
        public void TurnedOffUpdateChecksAndReportsStayOffOnceSaved()
        {
            // The three flags are compared as one array, so a failure shows which of them came
            // back on.
            var preferences = new UserPreferenceInfo { IsUpdateCheckEnabled = false, IsErrorReportEnabled = false, IsStatsReportEnabled = false };

            var loaded = new UserPreferenceInfo(preferences.SaveToXmlNode(1), 1);

            Assert.Equal(new[] { false, false, false }, new[] { loaded.IsUpdateCheckEnabled, loaded.IsErrorReportEnabled, loaded.IsStatsReportEnabled });
        }

        [Fact]
        public void FavoritePlacesAreKeptByLocationInTheUserFile()
        {
            ConfigurationManager.CheckUserWorkspaceAvailablity();

            // Places are matched by latitude and longitude, not by label, and the removal below
            // passes coordinates only. Worked result: Home is renamed House at 48.5, 2.25, Office
            // at 10, 20 is gone, and the user file holds exactly one place.
            ConfigurationManager.SetUserFavoritePlace(new FavoritePlaceInfo { Label = "Home", Latitude = 48.5, Longitude = 2.25 });
            ConfigurationManager.SetUserFavoritePlace(new FavoritePlaceInfo { Label = "Office", Latitude = 10, Longitude = 20 });
            // The same location again replaces the place.
            ConfigurationManager.SetUserFavoritePlace(new FavoritePlaceInfo { Label = "House", Latitude = 48.5, Longitude = 2.25 });
            ConfigurationManager.RemoveUserFavoritePlace(new FavoritePlaceInfo { Latitude = 10, Longitude = 20 });

            Assert.Equal("House", ConfigurationManager.GetUserFavoritePlaceByLocation(48.5, 2.25).Label);
            Assert.Null(ConfigurationManager.GetUserFavoritePlaceByLocation(10, 20));
            var onDisk = ConfigurationManager.LoadUserSettings(ConfigurationManager.Current.UserLocalConfigFilePath, true);
            Assert.Equal("House", Assert.Single(onDisk.Preferences.FavoritePlaces).Label);
        }

        [Fact]
        public void ReadNewsAndIgnoredUpdatesAreRemembered()
        {
            ConfigurationManager.CheckUserWorkspaceAvailablity();
            var version = ShortVersionInfo.FromVersion("9.1.0");

            // Ids 5 and 6 are marked read, so 5 tests as read and 7, never passed, as unread. The
            // reload checks that both the news list, in the given order, and the ignored version
            // reached the file.
            ConfigurationManager.UpdateUserReadNews(new long[] { 5, 6 });
            ConfigurationManager.SetUpdateUserIgnoreStatus(version, true);

            Assert.False(ConfigurationManager.IsUserUnreadNews(5));
            Assert.True(ConfigurationManager.IsUserUnreadNews(7));
            Assert.True(ConfigurationManager.Current.User.UserApplicationUpgrades.IsIgnoredUpgradeVersion(version));
            var onDisk = ConfigurationManager.LoadUserSettings(ConfigurationManager.Current.UserLocalConfigFilePath, true);
            Assert.Equal(new long[] { 5, 6 }, onDisk.ReadNews);
            Assert.True(onDisk.UserApplicationUpgrades.IsIgnoredUpgradeVersion(version));
        }

        [Fact]
        public void EditorStatsCountTheUsersMenuAndCommands()
        {
            var settings = new UserSettings();
            var used = new CommandInfo { Label = "Used" };
            settings.Commands.Add(used);
            settings.Commands.Add(new CommandInfo { Label = "Unused" });
            var folder = new ContextMenuItemInfo();
            folder.SetLabel("Photos", false);
            folder.Items.Add(new ContextMenuItemInfo { CommandId = used.Id });
            folder.Items.Add(new ContextMenuItemInfo { CommandId = used.Id });
            var menu = new ContextMenuInfo();
            menu.Items.Add(folder);
            settings.ContextMenus.Add(menu);

            ApplicationStatistics.UpdateEditorStatsFromUserSettings(settings);

            var stats = ApplicationStatistics.Editor;
            // Worked counts: one folder, and two menu entries that both point at Used, so entries
            // are counted rather than distinct commands. The depth is 2: the folder, then its
            // items. There are two commands, of which Unused appears in no menu item, and neither
            // was given an operation, so both count as empty.
            Assert.Equal(new uint[] { 1, 2, 2 }, new[] { stats.MenuFolderCount, stats.MenuTweakCount, stats.MenuMaxDepth });
            Assert.Equal(new uint[] { 2, 1, 2 }, new[] { stats.CommandCount, stats.CommandUnusedCount, stats.CommandEmptyCount });
        }

        [Fact]
        public void WithoutLicenceTheStatusSaysSoAndNoFeatureIsOpen()
        {
            // No licence has been imported in this process, so the status is NoLicence, any
            // feature name is closed and there is no licence id.
            Assert.Equal(LicenceValidationStatus.NoLicence, ApplicationManager.GetLicenceStatus());
            Assert.False(ApplicationManager.GetFeature("any"));
            Assert.Null(ApplicationManager.GetLicenceId());
        }

        [Fact]
        public void BrokenSettingsFileTakesTheErrorPath()
        {
            var broken = Path.Combine(Root, "broken.conf");
            File.WriteAllText(broken, "<CooltweakUserSettings Version=\"1\"><Commands>");
            var wrongRoot = Path.Combine(Root, "wrongroot.conf");
            File.WriteAllText(wrongRoot, "<Settings Version=\"1\" />");

            // Two failures are told apart. A file cut off mid-element fails XML parsing with an
            // XmlException. Well-formed XML with an unexpected root raises
            // InvalidFileFormatException when the flag is true and gives null when it is false.
            Assert.ThrowsAny<XmlException>(() => ConfigurationManager.LoadUserSettings(broken, true));
            Assert.Throws<InvalidFileFormatException>(() => ConfigurationManager.LoadUserSettings(wrongRoot, true));
            Assert.Null(ConfigurationManager.LoadUserSettings(wrongRoot, false));
        }
    }
}
