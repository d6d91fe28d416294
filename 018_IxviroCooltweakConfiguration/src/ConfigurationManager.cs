using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.Web;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Holds the configuration of this run (global, application and user settings files), loads and
    /// saves the user settings, keeps the secured user entries and hands out the API client.
    /// </summary>
    public static class ConfigurationManager
    {
        /// <summary>appSettings key of the web API's root address.</summary>
        public const string ApiEndpointUrlSettingName = "Ixviro.Cooltweak.Web.ApiEndpointUrl";

        private static readonly object SyncRoot = new object();
        private static readonly CultureInfo nativeSystemCulture = CultureInfo.InstalledUICulture;
        private static ConfigurationInstance current;

        #region Events

        /// <summary>Raised with the instance each time before it loads its files.</summary>
        public static event EventHandler<EventArgs<ConfigurationInstance>> ConfigurationInstanceLoading;

        /// <summary>Raised when the access to the network or to the API changes.</summary>
        public static event EventHandler<EventArgs<NetworkAccessStates>> NetworkAccessStateChanged;

        public static void OnNetworkAccessStateChanged(NetworkAccessStates state)
        {
            var handler = NetworkAccessStateChanged;
            if (handler != null)
                handler(null, new EventArgs<NetworkAccessStates>(state));
        }

        #endregion

        #region Configuration instance

        /// <summary>
        /// The configuration of this run, loaded on first use from the files InstallSettings names.
        /// </summary>
        public static ConfigurationInstance Current
        {
            get
            {
                lock (SyncRoot)
                {
                    if (current == null)
                    {
                        var instance = CreateInstance();
                        instance.Loading += (sender, e) =>
                        {
                            var handler = ConfigurationInstanceLoading;
                            if (handler != null)
                                handler(null, new EventArgs<ConfigurationInstance>(instance));
                        };
                        instance.Reload();
                        current = instance;
                    }
                    return current;
                }
            }
        }

        private static ConfigurationInstance CreateInstance()
        {
            return new ConfigurationInstance
            {
                GlobalConfigFilePath = GetInstalledOrShippedFile(InstallSettings.GlobalApplicationConfigPath, InstallSettings.GlobalApplicationConfigFileName),
                ApplicationConfigFilePath = GetInstalledOrShippedFile(InstallSettings.DefaultInstallApplicationConfigPath, InstallSettings.ApplicationConfigFileName),
                UserLocalConfigFilePath = InstallSettings.GetCurrentLocalUserConfigPath(null),
                UserRoamingConfigFilePath = InstallSettings.GetCurrentRoamingUserConfigPath(null),
                UserAccount = Environment.UserName,
                RealUserAccount = Environment.UserName,
                IsSystemAccount = string.Equals(Environment.UserName, "SYSTEM", StringComparison.OrdinalIgnoreCase),
            };
        }

        /// <summary>
        /// The file the installer wrote, or, where none was installed, the default copy shipped
        /// beside this assembly.
        /// </summary>
        private static string GetInstalledOrShippedFile(string installedPath, string fileName)
        {
            if (File.Exists(installedPath))
                return installedPath;
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        /// <summary>
        /// Makes sure the current user has a settings file: one made from the application's default
        /// preferences is written where none exists, and the user settings are loaded again.
        /// </summary>
        public static UserSettings CheckUserWorkspaceAvailablity()
        {
            var instance = Current;
            var settings = CheckUserWorkspaceAvailablity(instance.Application, instance.UserLocalConfigFilePath, instance.UserRoamingConfigFilePath);
            instance.Reload();
            return settings;
        }

        /// <summary>
        /// Makes sure a user settings file exists at userLocalConfigFilePath (the current user's
        /// file when null), making one from the application's default preferences, and returns the
        /// user settings. The roaming file is copied to the local one when only it exists. When
        /// the file is the current configuration's and that configuration holds no user settings
        /// yet, the current configuration is loaded again, so Current.User holds them.
        /// </summary>
        public static UserSettings CheckUserWorkspaceAvailablity(ApplicationSettings applicationSettings, string userLocalConfigFilePath, string userRoamingConfigFilePath)
        {
            var localPath = userLocalConfigFilePath ?? InstallSettings.GetCurrentLocalUserConfigPath(null);
            var roamingPath = userRoamingConfigFilePath ?? InstallSettings.GetCurrentRoamingUserConfigPath(null);

            if (!File.Exists(localPath) && File.Exists(roamingPath))
            {
                CreateFileDirectory(localPath);
                File.Copy(roamingPath, localPath);
            }

            UserSettings settings;
            if (File.Exists(localPath))
                settings = LoadUserSettings(localPath, true);
            else
            {
                settings = new UserSettings();
                if (applicationSettings != null)
                {
                    if (applicationSettings.DefaultPreferences != null)
                        settings.Preferences = applicationSettings.DefaultPreferences.Clone();
                    if (applicationSettings.Templates != null)
                    {
                        // The menu templates come with the commands they name; the others are the
                        // tweak picker's templates, not the user's commands.
                        foreach (var menu in applicationSettings.Templates.ContextMenus)
                            settings.ContextMenus.Add(menu);
                        var menuCommandIds = settings.ContextMenus.SelectMany(m => m.Items).SelectMany(i => i.GetCommandListRecursive()).ToList();
                        foreach (var command in applicationSettings.Templates.Commands.Where(c => menuCommandIds.Contains(c.Id)))
                            settings.Commands.Add(command);
                    }
                }
                // The menu editor, the shell menu and the statistics work on the user's first
                // (main) menu: a workspace without menu templates starts with an empty one.
                if (settings.ContextMenus.Count == 0)
                    settings.ContextMenus.Add(new ContextMenuInfo());
                SaveUserSettings(settings, localPath, true);
            }

            var instance = current;
            if (instance != null && instance.User == null && string.Equals(localPath, instance.UserLocalConfigFilePath, StringComparison.OrdinalIgnoreCase))
                instance.Reload();
            return settings;
        }

        #endregion

        #region User settings files

        /// <summary>
        /// Loads the user settings file. A missing or broken file throws when throwOnError is set
        /// (the errors of UserSettings.LoadFromXml); otherwise it is traced and null is returned.
        /// </summary>
        public static UserSettings LoadUserSettings(string filePath, bool throwOnError)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath))
                    throw new InvalidArgumentException("filePath", "The user settings file path is not set.");
                using (var stream = File.OpenRead(filePath))
                    return UserSettings.LoadFromXml(XDocument.Load(stream));
            }
            catch (Exception ex)
            {
                if (throwOnError)
                    throw;
                ErrorManager.TraceErrorAsync(ex, "LoadUserSettings", "User settings could not be loaded from " + filePath, ErrorGravities.Error);
                return null;
            }
        }

        /// <summary>
        /// Saves the user settings file, creating its folder. An existing file is first kept as a
        /// numbered backup beside it (at most InstallSettings.MaxUserConfigFileBackupCount).
        /// </summary>
        public static void SaveUserSettings(UserSettings settings, string filePath, bool throwOnError)
        {
            try
            {
                if (settings == null)
                    throw new InvalidArgumentException("settings", "The user settings must not be null.");
                if (string.IsNullOrEmpty(filePath))
                    throw new InvalidArgumentException("filePath", "The user settings file path is not set.");

                var document = settings.SaveToXml();
                CreateFileDirectory(filePath);
                if (File.Exists(filePath))
                    BackupUserSettingsFile(filePath);
                document.Save(filePath);
            }
            catch (Exception ex)
            {
                if (throwOnError)
                    throw;
                ErrorManager.TraceErrorAsync(ex, "SaveUserSettings", "User settings could not be saved to " + filePath, ErrorGravities.Error);
            }
        }

        private static void BackupUserSettingsFile(string filePath)
        {
            var backups = Enumerable.Range(1, InstallSettings.MaxUserConfigFileBackupCount).Select(i => filePath + ".bak" + i).ToList();
            if (File.Exists(backups.Last()))
                File.Delete(backups.Last());
            for (var i = backups.Count - 2; i >= 0; i--)
            {
                if (File.Exists(backups[i]))
                    File.Move(backups[i], backups[i + 1]);
            }
            File.Copy(filePath, backups[0]);
        }

        private static void CreateFileDirectory(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// Loads the current user's settings file, applies update to it and saves it. With
        /// reloadCurrent the current configuration is loaded again afterwards. source names the
        /// caller in the trace.
        /// </summary>
        public static UserSettings UpdateUserSettingsFile(Action<UserSettings> update, bool throwOnError, bool reloadCurrent, string source)
        {
            var instance = Current;
            try
            {
                var settings = LoadUserSettings(instance.UserLocalConfigFilePath, true);
                if (update != null)
                    update(settings);
                SaveUserSettings(settings, instance.UserLocalConfigFilePath, true);
                Tracer.Dbg("User settings updated by " + source);
                if (reloadCurrent)
                    instance.Reload();
                return settings;
            }
            catch (Exception ex)
            {
                if (throwOnError)
                    throw;
                ErrorManager.TraceErrorAsync(ex, "UpdateUserSettingsFile", "User settings could not be updated by " + source, ErrorGravities.Error);
                return null;
            }
        }

        /// <summary>Writes the current user's preferences to the user settings file.</summary>
        public static void UpdateUserPreferencesFile()
        {
            Current.SaveUserPreferences(Current.User.Preferences);
        }

        /// <summary>Records an install attempt of an application version in the user settings.</summary>
        public static void AddUserAppInstallInfo(ShortVersionInfo version, UserAppVersionInstallInfo.InstallStates state, string message = null, string data = null)
        {
            UpdateUserSettingsFile(settings => settings.UserApplicationUpgrades.AddAppInstallLine(version, state, message, data), false, true, "AddUserAppInstallInfo");
        }

        /// <summary>
        /// Applies update to the current user's settings file and to the loaded user settings, so
        /// that the change is seen at once without loading the configuration again.
        /// </summary>
        private static void UpdateUserSettings(Action<UserSettings> update, string source)
        {
            UpdateUserSettingsFile(update, false, false, source);
            var user = Current.User;
            if (user != null)
                update(user);
        }

        /// <summary>Marks an update version as ignored (or not) by the current user.</summary>
        public static void SetUpdateUserIgnoreStatus(ShortVersionInfo version, bool isIgnored)
        {
            if (version == null)
                throw new InvalidArgumentException("version", "The version must not be null.");
            UpdateUserSettings(settings =>
            {
                UserAppVersionUpgradesInfo upgrade;
                if (!settings.UserApplicationUpgrades.Upgrades.TryGetValue(version.ToString(), out upgrade))
                {
                    upgrade = new UserAppVersionUpgradesInfo { Version = version };
                    settings.UserApplicationUpgrades.Upgrades.Add(version.ToString(), upgrade);
                }
                upgrade.IsIgnored = isIgnored;
            }, "SetUpdateUserIgnoreStatus");
        }

        /// <summary>
        /// The folders where updates may be downloaded for the current user, in order of
        /// preference: the user's updates folder, the folder of the user's settings file, the
        /// temporary folder. Entries may be empty.
        /// </summary>
        public static IList<string> GetUserUpdateDirectories()
        {
            var instance = Current;
            var preferences = instance.User == null ? null : instance.User.Preferences;
            return new List<string>
            {
                preferences == null ? null : preferences.UpdatesDirectory,
                instance.UserLocalConfigFileDirectory,
                Path.GetTempPath(),
            };
        }

        #endregion

        #region News and favorite places

        /// <summary>Whether the current user has not seen the news yet.</summary>
        public static bool IsUserUnreadNews(long newsId)
        {
            var user = Current.User;
            return user == null || !user.ReadNews.Contains(newsId);
        }

        /// <summary>Records the news as seen by the current user.</summary>
        public static void UpdateUserReadNews(IList<long> newsIds)
        {
            if (newsIds == null || newsIds.Count == 0)
                return;
            UpdateUserSettings(settings =>
            {
                foreach (var newsId in newsIds)
                {
                    if (!settings.ReadNews.Contains(newsId))
                        settings.ReadNews.Add(newsId);
                }
            }, "UpdateUserReadNews");
        }

        /// <summary>The current user's favorite place at exactly this location, or null.</summary>
        public static FavoritePlaceInfo GetUserFavoritePlaceByLocation(double latitude, double longitude)
        {
            var user = Current.User;
            if (user == null || user.Preferences == null)
                return null;
            return user.Preferences.FavoritePlaces.FirstOrDefault(p => p.Latitude == latitude && p.Longitude == longitude);
        }

        /// <summary>
        /// Stores a favorite place of the current user; a place at the same location is replaced.
        /// </summary>
        public static void SetUserFavoritePlace(FavoritePlaceInfo place)
        {
            UpdateUserSettings(settings =>
            {
                var places = settings.Preferences.FavoritePlaces;
                var index = places.IndexOf(place);
                if (index >= 0)
                    places[index] = place;
                else
                    places.Add(place);
            }, "SetUserFavoritePlace");
        }

        /// <summary>Removes the current user's favorite place at the location of place.</summary>
        public static void RemoveUserFavoritePlace(FavoritePlaceInfo place)
        {
            UpdateUserSettings(settings =>
            {
                var places = settings.Preferences.FavoritePlaces;
                while (places.Remove(place)) { }
            }, "RemoveUserFavoritePlace");
        }

        #endregion

        #region Secured entries

        /// <summary>
        /// Entries of the Application and AllUsers scopes are kept, encoded for the machine, in the
        /// application settings file; the others, encoded for the user, in the user settings file.
        /// Each entry is stored under its scope and key.
        /// </summary>
        private static bool IsApplicationScope(UserEntryScopes scope)
        {
            return scope == UserEntryScopes.Application || scope == UserEntryScopes.AllUsers;
        }

        private static string GetEntryKey(string key, UserEntryScopes scope)
        {
            return scope + ":" + key;
        }

        public static SecureString GetUserSecuredEntry(string key)
        {
            return GetUserSecuredEntry(key, UserEntryScopes.User);
        }

        /// <summary>The value of a secured entry, or an empty string when it is not set.</summary>
        public static SecureString GetUserSecuredEntry(string key, UserEntryScopes scope)
        {
            lock (SyncRoot)
            {
                var entry = FindEntry(key, scope);
                if (entry == null || string.IsNullOrEmpty(entry.EncryptedValue))
                    return new SecureString();
                return ApplicationManager.DeserializeData(entry.EncryptedValue, !IsApplicationScope(scope)).ToSecureString();
            }
        }

        public static void SetUserSecuredEntry(string key, SecureString value)
        {
            SetUserSecuredEntry(key, value, UserEntryScopes.User);
        }

        /// <summary>Sets a secured entry and saves its settings file; a null value removes it.</summary>
        public static void SetUserSecuredEntry(string key, SecureString value, UserEntryScopes scope)
        {
            lock (SyncRoot)
            {
                UpdateEntries(scope, entries =>
                {
                    var entryKey = GetEntryKey(key, scope);
                    var existing = entries.Where(e => e.Key == entryKey).ToList();
                    foreach (var entry in existing)
                        entries.Remove(entry);
                    if (value == null)
                        return;
                    var plain = value.GetValue() ?? string.Empty;
                    entries.Add(new PrivateEntryInfo
                    {
                        Key = entryKey,
                        Hash = plain.GetMD5(Encoding.UTF8),
                        EncryptedValue = ApplicationManager.SerializeData(plain, !IsApplicationScope(scope)),
                    });
                });
            }
        }

        /// <summary>Adds increment to the number a secured entry holds (0 when not set).</summary>
        public static void IncrementUserSecuredEntry(string key, int increment, UserEntryScopes scope = UserEntryScopes.Application)
        {
            lock (SyncRoot)
            {
                long value;
                using (var current = GetUserSecuredEntry(key, scope))
                {
                    if (!long.TryParse(current.GetValue(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                        value = 0;
                }
                using (var next = (value + increment).ToString(CultureInfo.InvariantCulture).ToSecureString())
                    SetUserSecuredEntry(key, next, scope);
            }
        }

        /// <summary>Moves a secured entry to a new key and returns its value; with no entry under the old key, the new key's value.</summary>
        public static SecureString RenameUserSecuredEntry(string oldKey, string newKey, UserEntryScopes scope)
        {
            lock (SyncRoot)
            {
                if (FindEntry(oldKey, scope) == null)
                    return GetUserSecuredEntry(newKey, scope);
                var value = GetUserSecuredEntry(oldKey, scope);
                SetUserSecuredEntry(oldKey, null, scope);
                SetUserSecuredEntry(newKey, value, scope);
                return value;
            }
        }

        /// <summary>Removes every secured entry of a scope.</summary>
        public static void ClearUserAllSecuredEntries(UserEntryScopes scope)
        {
            lock (SyncRoot)
            {
                var prefix = GetEntryKey(string.Empty, scope);
                UpdateEntries(scope, entries =>
                {
                    foreach (var entry in entries.Where(e => e.Key != null && e.Key.StartsWith(prefix, StringComparison.Ordinal)).ToList())
                        entries.Remove(entry);
                });
            }
        }

        /// <summary>
        /// Whether a stored entry key is one of the saved accounts lists that CredentialManager
        /// keeps, one for each online service.
        /// </summary>
        internal static bool IsSavedAccountEntryKey(string entryKey)
        {
            foreach (OnlineServices service in Enum.GetValues(typeof(OnlineServices)))
            {
                if (service == OnlineServices.None || service == OnlineServices.Steam)
                    continue;
                if (entryKey == GetEntryKey(InstallSettings.GetKeyFromService(service, false), UserEntryScopes.User))
                    return true;
            }
            return false;
        }

        private static PrivateEntryInfo FindEntry(string key, UserEntryScopes scope)
        {
            var entries = GetEntries(scope);
            var entryKey = GetEntryKey(key, scope);
            return entries == null ? null : entries.FirstOrDefault(e => e.Key == entryKey);
        }

        private static IList<PrivateEntryInfo> GetEntries(UserEntryScopes scope)
        {
            var instance = Current;
            if (IsApplicationScope(scope))
                return instance.Application.EncryptedData;
            return instance.User == null ? null : instance.User.EncryptedData;
        }

        private static void UpdateEntries(UserEntryScopes scope, Action<IList<PrivateEntryInfo>> update)
        {
            var instance = Current;
            if (IsApplicationScope(scope))
            {
                update(instance.Application.EncryptedData);
                instance.Application.SaveToXml().Save(instance.ApplicationConfigFilePath);
                return;
            }
            var settings = File.Exists(instance.UserLocalConfigFilePath) ? LoadUserSettings(instance.UserLocalConfigFilePath, true) : new UserSettings();
            update(settings.EncryptedData);
            SaveUserSettings(settings, instance.UserLocalConfigFilePath, true);
            if (instance.User != null)
            {
                instance.User.EncryptedData.Clear();
                foreach (var entry in settings.EncryptedData)
                    instance.User.EncryptedData.Add(entry);
            }
            else
            {
                instance.Reload();
            }
        }

        #endregion

        #region Versions, cultures, API

        /// <summary>The version the installer installed.</summary>
        public static ShortVersionInfo GetInstalledApplicationVersion()
        {
            return ShortVersionInfo.FromVersion(InstallSettings.ProductVersion);
        }

        /// <summary>
        /// The version running now: this assembly's version, or the installed version when the
        /// assembly carries none.
        /// </summary>
        public static ShortVersionInfo GetActualApplicationVersion()
        {
            var version = typeof(ConfigurationManager).Assembly.GetName().Version;
            if (version == null || (version.Major == 0 && version.Minor == 0 && version.Build <= 0))
                return GetInstalledApplicationVersion();
            return ShortVersionInfo.FromVersion(version);
        }

        /// <summary>
        /// The system's own UI culture, when the application supports it; otherwise null.
        /// </summary>
        public static CultureInfo NativeSystemCulture
        {
            get { return GetSupportedCulture(nativeSystemCulture, false); }
        }

        /// <summary>
        /// The supported culture of the same language as culture; with useFallback, the first
        /// supported culture when none matches, else null.
        /// </summary>
        public static CultureInfo GetSupportedCulture(CultureInfo culture, bool useFallback)
        {
            var cultures = InstallSettings.SupportedCultures;
            var match = culture == null ? null : cultures.FirstOrDefault(c => c.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName);
            return match ?? (useFallback ? cultures.FirstOrDefault() : null);
        }

        /// <summary>Whether the API is called over HTTPS: false until the API says it is ready for it.</summary>
        public static bool IsApiHttpsEnabled { get; set; }

        /// <summary>
        /// The API client, set up with this installation's identity, licence and preferences. The
        /// API root address is the appSettings value ApiEndpointUrlSettingName where one is set.
        /// </summary>
        public static CooltweakProxy GetCooltweakProxy()
        {
            var endpoint = System.Configuration.ConfigurationManager.AppSettings[ApiEndpointUrlSettingName];
            if (!string.IsNullOrEmpty(endpoint))
                CooltweakProxy.ApiEndpointUrl = endpoint;

            var proxy = CooltweakProxy.Current;
            var instance = Current;
            if (instance.Application != null && instance.Application.Application != null)
                proxy.ApplicationId = instance.Application.Application.Id.ToString();
            proxy.ApplicationToken = Perf.GetInstancePublicToken();
            proxy.ApplicationVersion = GetActualApplicationVersion().ToString();
            proxy.ApplicationSessionId = ApplicationStatistics.ApplicationSessionId.ToString();
            proxy.LicenceId = ApplicationManager.GetLicenceId();
            proxy.IsOnlyCoolTweakNews = instance.User != null && instance.User.Preferences != null && instance.User.Preferences.IsCooltweakOnlyNews;
            proxy.IsHttpsEnabled = IsApiHttpsEnabled;
            return proxy;
        }

        #endregion
    }
}
