using System.IO;
using Xunit;

namespace Ixviro.Cooltweak.Configuration.Tests
{
    /// <summary>
    /// The editor's first start. A part of SettingsTests, so it shares its temporary
    /// user folders and never runs beside its tests on the one current configuration.
    /// </summary>
    public partial class SettingsTests
    {
        [Fact]
        public void FirstRunWorkspaceCheckLeavesTheNewSettingsInTheCurrentConfiguration()
        {
            var instance = ConfigurationManager.Current;
            File.Delete(instance.UserLocalConfigFilePath);
            File.Delete(instance.UserRoamingConfigFilePath);
            instance.Reload();
            Assert.Null(instance.User);

            // The editor's start-up call.
            ConfigurationManager.CheckUserWorkspaceAvailablity(instance.Application, instance.UserLocalConfigFilePath, instance.UserRoamingConfigFilePath);

            Assert.NotNull(ConfigurationManager.Current.User);
            Assert.NotNull(ConfigurationManager.Current.User.Preferences.Culture);
            // The application ships no menu template: the user still gets the main menu to edit.
            Assert.Empty(Assert.Single(ConfigurationManager.Current.User.ContextMenus).Items);
            Assert.True(File.Exists(instance.UserLocalConfigFilePath));
        }
    }
}
