/*
 * Holds the global, application and user settings layers and the file paths they load from. Reload
 * reads each path's XML into its layer, while SaveUserPreferences rewrites only the preferences in
 * the user local file.
 */
using System.IO;
using System.Xml.Linq;

using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    public class ConfigurationInstance
    {
        public CooltweakSettings Global { get; protected set; }
        public ApplicationSettings Application { get; protected set; }
        public UserSettings User { get; protected set; }

        public string GlobalConfigFilePath { get; set; }
        public string ApplicationConfigFilePath { get; set; }
        public string UserLocalConfigFilePath { get; set; }
        public string UserRoamingConfigFilePath { get; set; }

        public ConfigurationInstance()
        {
        }

        public void SaveUserPreferences(UserPreferenceInfo preferences)
        {
            if (preferences == null)
                throw new InvalidArgumentException("preferences", "ConfigurationInstance.SaveUserPreferences()");
            if (string.IsNullOrEmpty(this.UserLocalConfigFilePath))
                throw new InvalidArgumentException("UserLocalConfigFilePath", "ConfigurationInstance.SaveUserPreferences()");

            // Re-reads the file instead of using the cached User, so the save starts from what is
            // on disk. If the file is missing, XDocument.Load throws.
            var us = UserSettings.LoadFromXml(XDocument.Load(this.UserLocalConfigFilePath));
            us.Preferences = preferences;
            ConfigurationManager.SaveUserSettings(us, this.UserLocalConfigFilePath, true);
        }

        public void Reload()
        {
            this.Global = CooltweakSettings.LoadFromXml(XDocument.Load(this.GlobalConfigFilePath));
            this.Application = ApplicationSettings.LoadFromXml(XDocument.Load(this.ApplicationConfigFilePath));
            // An empty path or absent file leaves User null. Global and Application have no such
            // guard, so their loads throw instead.
            this.User = string.IsNullOrEmpty(this.UserLocalConfigFilePath) || !File.Exists(this.UserLocalConfigFilePath) ? null : UserSettings.LoadFromXml(XDocument.Load(this.UserLocalConfigFilePath));
        }
    }
}
