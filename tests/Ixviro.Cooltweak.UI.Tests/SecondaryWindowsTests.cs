using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls;
using Ixviro.Cooltweak.UI.Windows;
using Ixviro.Core.Enums;
using Ixviro.Media;
using Xunit;

namespace Ixviro.Cooltweak.UI.Tests
{
    public class SecondaryWindowsTests
    {
        // The file loader shows a picture of the hovered entry when WPF decodes its format (an
        // image, as the editor's codec scan marks them), not for other media.
        [Fact]
        public void TheFileLoaderPreviewsTheImagesThatWpfDecodes()
        {
            FileFormat.UpdateFormat(FileFormats.Gif, f => f.IsWPFSupported = true);
            try
            {
                var image = new FileSystemEntryVM("a.gif") { MetaInfo = new FileMetaInfo { Format = FileFormat.Get(FileFormats.Gif) } };
                var audio = new FileSystemEntryVM("a.mp3") { MetaInfo = new FileMetaInfo { Format = FileFormat.Get(FileFormats.Mp3) } };

                Assert.True(image.IsPreviewable);
                Assert.False(audio.IsPreviewable);
            }
            finally
            {
                FileFormat.UpdateFormat(FileFormats.Gif, f => f.IsWPFSupported = false);
            }
        }

        // A selected file made unselectable no longer counts in its folder's selected files.
        [Fact]
        public void AFileMadeUnselectableLeavesTheSelectedCount()
        {
            var folder = new FileSystemEntryVM("d") { MetaInfo = new FileMetaInfo { Format = FileFormat.Get(FileFormats.Folder) } };
            var file = new FileSystemEntryVM("d/a.mp3") { MetaInfo = new FileMetaInfo { Format = FileFormat.Get(FileFormats.Mp3) } };
            folder.AddItem(file);
            Assert.Equal(1, folder.SelectedItemCount);

            file.IsSelectable = false;

            Assert.Equal(0, folder.SelectedItemCount);
        }

        // A shown contributor card with no picture address gives an empty picture path, and the
        // bound image reading it again on the change notice does not start another load.
        [Fact]
        public void AContributorCardWithoutAPictureReadsAnEmptyPathOnce()
        {
            var card = new ContributorCardControlVM("Contributor", true);
            int reads = 0;
            card.PropertyChanged += (s, e) => { if (e.PropertyName == "ProfileImageUrl" && ++reads < 50) { var path = card.ProfileImageUrl; } };

            Assert.Equal("", card.ProfileImageUrl);
            Assert.Equal(1, reads);
        }

        // The account window reloads the licence page (the reload carries the app signature) only
        // on the account site's host, not on the same path of another host.
        [Fact]
        public void TheAccountWindowReloadsTheLicencePageOnlyOnTheAccountHost()
        {
            var vm = new WebAccountWindowVM();
            var urls = new System.Collections.Generic.List<string>();
            vm.NavigateRequest += (s, e) => urls.Add(e.Value);

            // Called by reflection: its browser parameter is a WinForms type this project does not reference.
            var navigated = typeof(WebAccountWindowVM).GetMethod("OnBrowserNavigated");
            navigated.Invoke(vm, new object[] { null, new System.Uri("http://other.example/account/machinelicence/getkey") });
            navigated.Invoke(vm, new object[] { null, new System.Uri(Ixviro.Cooltweak.Web.CooltweakProxy.WebUserAccountUrl.TrimEnd('/') + "/machinelicence/getkey") });

            Assert.Single(urls);
            Assert.StartsWith(Ixviro.Cooltweak.Web.CooltweakProxy.WebUserAccountUrl.TrimEnd('/'), urls[0]);
        }
    }
}
