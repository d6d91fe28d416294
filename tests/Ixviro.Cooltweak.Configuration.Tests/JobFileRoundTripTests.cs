/*
 * Saves configuration objects the way the editor does and loads them back the way their readers
 * do, then compares what survived. It also checks that ApplicationStatistics reads the loaded
 * settings. The collection definition stops this class from running in parallel with others,
 * because the statistics' report state is static and a concurrent test could replace it. Each
 * instance works in a temp folder of its own, which Dispose deletes with everything saved in it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Core;
using Ixviro.Core.Data;
using Xunit;
using DisplayModes = Ixviro.Cooltweak.Configuration.EngineActionSettings.EngineDisplayModes;

namespace Ixviro.Cooltweak.Configuration.Tests
{
    /// <summary>
    /// DisableParallelization keeps this collection from running alongside any other collection.
    /// </summary>
    [CollectionDefinition(nameof(JobFileRoundTripTests), DisableParallelization = true)]
    public class JobFileRoundTripCollection { }

    /// <summary>
    /// What the editor saves is read back under the same names by the engine, the shell handler
    /// and the editor itself. Not in parallel: the statistics are static, as SettingsTests' are.
    /// </summary>
    [Collection(nameof(JobFileRoundTripTests))]
    public class JobFileRoundTripTests : IDisposable
    {
        /// <summary>
        /// CreateDirectory returns the new folder's DirectoryInfo, whose FullName gives an absolute
        /// root for every saved file.
        /// </summary>
        private readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "jobtests-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        [Fact]
        public void EngineJobKeepsTheCommandsCompressionAndPublishSteps()
        {
            // The default encoder list is cleared, so exactly the two added encoders must come
            // back.
            var compression = new FileOutputCompressionInfo { CompressionOption = FileOutputCompressionInfo.CompressionOptions.Manual };
            compression.Encoders.Clear();
            compression.Encoders.Add(new JpegFileCompressionInfo { Quality = 80 });
            compression.Encoders.Add(new PngFileCompressionInfo { Mode = PngFileCompressionInfo.Modes.WpfPalette64 });
            var command = new CommandInfo { Label = "Publish" };
            command.MultipleFileOutputOptions.CompressionOptions = compression;
            command.Operations.Add(new FlickrPublishOperationInfo());
            command.Operations.Add(new PicasaPublishOperationInfo());
            // Two flags are combined, so the round trip must keep both bits, not just one.
            var job = new EngineActionSettings { Command = command, EngineDisplayMode = DisplayModes.NoProgress | DisplayModes.NoTrayIcon };
            // Only the path is recorded, and no file is written at it.
            job.Files.Add(new EngineFileMetaInfo(new FileMetaInfo(Path.Combine(Root, "a.jpg"))));
            var path = Path.Combine(Root, "engine_job.xml");

            // The editor's StartEngine, then the engine's Action mode.
            job.SaveToXml().Save(path, Encoding.Unicode);
            // The file was written as UTF-16, so the load must detect that encoding from the file
            // itself.
            var loaded = EngineActionSettings.LoadFromXml(XDocument.Load(path));

            Assert.Equal(job.EngineDisplayMode, loaded.EngineDisplayMode);
            Assert.Equal("a.jpg", Assert.Single(loaded.Files).File.File.Name);
            var encoders = loaded.Command.MultipleFileOutputOptions.CompressionOptions.Encoders;
            Assert.Equal(2, encoders.Count);
            Assert.Equal(80, encoders.OfType<JpegFileCompressionInfo>().Single().Quality);
            Assert.Equal(PngFileCompressionInfo.Modes.WpfPalette64, encoders.OfType<PngFileCompressionInfo>().Single().Mode);
            // The operations must come back as the same kinds in the order they were added.
            Assert.Equal(new[] { OperationTypes.FlickrPublish, OperationTypes.PicasaPublish }, loaded.Command.Operations.Select(o => o.OperationType).ToArray());
            // A geometry condition is looked for under the name GeometryInfo saves it as.
            Assert.Equal(OperationNodeNames.GeometryInfo, new GeometryInfo().SaveToXmlNode(1).Name);
        }

        [Fact]
        public void AJobFilesOperationOverridesComeBackWithoutMetadataOverrides()
        {
            var file = new EngineFileMetaInfo(new FileMetaInfo(Path.Combine(Root, "a.jpg")));
            file.OperationOverrides.Add(new FlickrPublishOperationInfo());

            // The override list is written into the file's own node and read back from it alone.
            var loaded = new EngineFileMetaInfo(file.SaveToXmlNode(1), 1);

            Assert.Equal(OperationTypes.FlickrPublish, Assert.Single(loaded.OperationOverrides).OperationType);
        }

        [Fact]
        public void UserPreferencesAndUpgradesComeBackAndFeedTheStatistics()
        {
            var settings = new UserSettings();
            settings.Preferences.Culture = new CultureInfo("fr-FR");
            settings.Preferences.EngineDisplayMode = DisplayModes.NoProgress | DisplayModes.NoEndNotification;
            // Resolutions is keyed by unit, so the entry stored for Inch is what GetDpiResolution
            // returns below.
            settings.Preferences.Resolutions[SizeUnits.Inch] = new UnitResolutionInfo { Unit = SizeUnits.Inch, Dpi = 300 };
            settings.UserApplicationUpgrades.AddAppInstallLine(ShortVersionInfo.FromVersion("9.1.0"), UserAppVersionInstallInfo.InstallStates.InstallError, "failed");
            var path = Path.Combine(Root, "user.conf");

            ConfigurationManager.SaveUserSettings(settings, path, true);
            var loaded = ConfigurationManager.LoadUserSettings(path, true);

            Assert.Equal("fr-FR", loaded.Preferences.Culture.Name);
            Assert.Equal(settings.Preferences.EngineDisplayMode, loaded.Preferences.EngineDisplayMode);
            Assert.Equal(300, loaded.Preferences.GetDpiResolution(SizeUnits.Inch));
            // The upgrades are keyed by the version text, so "9.1.0" finds the install line added
            // above with its message intact.
            Assert.Equal("failed", Assert.Single(loaded.UserApplicationUpgrades.Upgrades["9.1.0"].Installs).Message);
            // The editor reports the loaded preferences: neither box shows.
            ApplicationStatistics.InitializeReport(ApplicationStatistics.AppStatTargets.MenuEditor);
            // InitializeReport must come first: it picks the menu editor's report, and the cast on
            // the next line relies on that type.
            ApplicationStatistics.Update(loaded);
            var box = ((MenuEditorStatsReportRequestDataV3)ApplicationStatistics.ReportData).PreferencesBox;
            // NoProgress and NoEndNotification are expected to turn off both of the box's
            // visibility flags.
            Assert.False(box.IsEndNotificationVisible || box.IsProcessProgressVisible);
        }

        [Fact]
        public void MenuStatsSeeAUnicodeLabelBeforeAPlainOne()
        {
            // The folder carries the non-ASCII label and its child the plain one, so the plain
            // label is seen after the Unicode one.
            var settings = new UserSettings();
            var folder = new ContextMenuItemInfo();
            folder.SetLabel("Fotoğraflar", false);
            folder.Items.Add(new ContextMenuItemInfo());
            folder.Items[0].SetLabel("Small", false);
            var menu = new ContextMenuInfo();
            menu.Items.Add(folder);
            settings.ContextMenus.Add(menu);

            ApplicationStatistics.UpdateEditorStatsFromUserSettings(settings);

            // Editor is static, and MenuIsUnicode must stay true even though a plain label follows
            // the Unicode one.
            Assert.True(ApplicationStatistics.Editor.MenuIsUnicode);
        }
    }
}
