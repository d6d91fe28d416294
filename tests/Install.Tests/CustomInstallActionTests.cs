using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Install;
using Xunit;

namespace Install.Tests
{
    /// <summary>
    /// Install writes the application and global settings where ConfigurationManager reads them
    /// (under CommonApplicationData, /usr/share under Mono); each test removes them.
    /// </summary>
    public class CustomInstallActionTests : IDisposable
    {
        private readonly string installDirectory = Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            File.Delete(InstallSettings.DefaultInstallApplicationConfigPath);
            File.Delete(InstallSettings.GlobalApplicationConfigPath);
            if (Directory.Exists(installDirectory))
                Directory.Delete(installDirectory, true);
        }

        /// <summary>
        /// Setup (InstallUtilLib) gives the action's own path as "assemblypath", and its
        /// CustomActionData /ApplicationData="[ApplicationData]\" (set here directly: Mono's
        /// InstallContext does not parse "/name=value").
        /// </summary>
        private CustomInstallAction CreateAction(string applicationData)
        {
            var action = new CustomInstallAction { Context = new InstallContext(null, new string[0]) };
            action.Context.Parameters["assemblypath"] = Path.Combine(installDirectory, "Install.dll");
            action.Context.Parameters["ApplicationData"] = applicationData;
            return action;
        }

        /// <summary>The path reaches the saved state without the trailing separator.</summary>
        [Theory]
        [InlineData(@"C:\Users\u\AppData\Local\", @"C:\Users\u\AppData\Local")]
        [InlineData(null, null)]
        public void Install_KeepsSetupsApplicationDataInTheSavedState(string parameter, string saved)
        {
            var state = new Hashtable();

            CreateAction(parameter).Install(state);

            Assert.True(state.ContainsKey("ApplicationData"));
            Assert.Equal(saved, state["ApplicationData"]);
        }

        [Fact]
        public void Install_LeavesApplicationSettingsThatConfigurationManagerLoads()
        {
            CreateAction(null).Install(new Hashtable());

            string[] chosenPaths = null;
            ConfigurationManager.ConfigurationInstanceLoading += (sender, e) =>
            {
                chosenPaths = new[] { e.Value.GlobalConfigFilePath, e.Value.ApplicationConfigFilePath };
                e.Value.GlobalConfigFilePath = ReadableCopy(e.Value.GlobalConfigFilePath, "config.xml");
                e.Value.ApplicationConfigFilePath = ReadableCopy(e.Value.ApplicationConfigFilePath, "application.conf");
            };
            var application = ConfigurationManager.Current.Application.Application;

            Assert.Equal(new[] { InstallSettings.GlobalApplicationConfigPath, InstallSettings.DefaultInstallApplicationConfigPath }, chosenPaths);
            Assert.Equal(Path.Combine(installDirectory, InstallSettings.EditorAssemblyName), application.Editor.EditorPath);
            Assert.Equal(Path.Combine(installDirectory, InstallSettings.EngineAssemblyName), application.Engine.EnginePath);
        }

        /// <summary>
        /// XDocument.Load reads a path as a URI, where Mono turns the backslashes of the installed
        /// files' Windows paths into separators: it is given a copy at a plain path.
        /// </summary>
        private string ReadableCopy(string path, string name)
        {
            Directory.CreateDirectory(installDirectory);
            File.Copy(path, Path.Combine(installDirectory, name), true);
            return Path.Combine(installDirectory, name);
        }
    }
}
