using System;
using System.IO;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Core;
using Xunit;

namespace Ixviro.Cooltweak.Web.Tests
{
    /// <summary>
    /// The preferences box's language pack download: what LocalizationManager keeps in the user's
    /// packs folder. The user's folders point at a temporary folder.
    /// </summary>
    public class LanguageChoiceTests
    {
        [Fact]
        public void ADownloadedPackThatFailsItsChecksIsNotKept()
        {
            string root = Path.Combine(Path.GetTempPath(), "langtests-" + Guid.NewGuid().ToString("N"));
            string packs = Path.Combine(root, "locales") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(packs);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "local"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "roaming"));
            ConfigurationManager.CheckUserWorkspaceAvailablity();
            ConfigurationManager.Current.User.Preferences.LocaleDirectory = packs;

            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cooltweak.636122173623094601.it-IT.locale");
            byte[] data = File.ReadAllBytes(file);
            var pack = new DownloadLanguagePackResponseData { PackageId = "636122173623094601", Culture = "it-IT", DataHash = file.GetFileMD5(), DataLength = data.Length + 1, Data = data };
            try
            {
                // A short download is refused before it is written.
                Assert.False(LocalizationManager.Current.ImportExternalLocalizedPackage(pack));
                // A corrupted one is written, fails its checksum and is deleted.
                pack.DataLength = data.Length;
                data[data.Length / 2] ^= 0xFF;
                Assert.False(LocalizationManager.Current.ImportExternalLocalizedPackage(pack));
                Assert.Empty(Directory.GetFiles(packs));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
