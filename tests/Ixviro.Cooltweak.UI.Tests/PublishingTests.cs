using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Publishing;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Cooltweak.UI.Services.Flickr;
using Ixviro.Core.Enums;
using Ixviro.Web.Social.Exceptions;
using Xunit;

namespace Ixviro.Cooltweak.UI.Tests
{
    /// <summary>
    /// The publish workflow's providers over the social stand-ins. The upload itself is not run
    /// here: BatchDocumentVM's state and the document view models go through WPF
    /// (Application.Current), which Mono does not have.
    /// </summary>
    public class PublishingTests : IDisposable
    {
        private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "publish-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>The Flickr provider, its stand-in client within reach of the test.</summary>
        private class Flickr : FlickrPublishingProvider
        {
            public Flickr(IList<EngineFileMetaInfo> files) : base(files, false) { }
            public Ixviro.Web.Social.Flickr.Flickr Client { get { return Api; } }
        }

        private string Photo(string name)
        {
            var path = Path.Combine(root, name);
            File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            return path;
        }

        private IList<EngineFileMetaInfo> Photos()
        {
            return new[] { new EngineFileMetaInfo(new FileMetaInfo(Photo("a.jpg"))) };
        }

        [Fact]
        public void WithTheTestsTokenTheAccountIsReadAndANewAlbumIsMade()
        {
            var flickr = new Flickr(Photos());
            flickr.Client.AuthToken = "token";
            var trip = flickr.Client.UploadPicture(Photo("b.jpg"), "image/jpeg", "b", null, null, true, false, false,
                default(Ixviro.Web.Social.Flickr.FlickrContentType), default(Ixviro.Web.Social.Flickr.FlickrSafetyLevel), default(Ixviro.Web.Social.Flickr.HiddenFromSearch), null);
            flickr.Client.PhotosetsCreate("Trip", null, trip);

            flickr.AuthenticatedUser = flickr.GetAuthenticatedUserInfo();
            Assert.Empty(flickr.CheckUserSettings());
            Assert.Contains(FileFormats.Jpeg, flickr.GetContext().SupportedFormats);

            // The album step as the workflow builds it: the account's albums and a new one.
            var step = new ChooseAlbumVM(ChooseAlbumVM.AlbumTypes.Flickr, flickr) { IsNewAlbumCreationEnabled = true, IsNextStepVisible = true };
            foreach (var album in flickr.GetAlbums()) step.Albums.Add(album);
            Assert.Equal(new[] { "", "Trip" }, step.Albums.Select(a => a.Name ?? ""));

            var made = step.Albums.First(a => a.IsNew);
            step.SelectedAlbum = made;
            Assert.False(step.IsNextStepEnabled);
            made.Name = "Holidays";
            Assert.True(step.IsNextStepEnabled);
            Assert.Same(made, flickr.GetSelectedAlbum());
        }

        [Fact]
        public void TheSelectedFacebookPrivacyIsFoundInTheListTheSelectorReads()
        {
            // The selector reads the list and the selection separately, each built anew, and finds
            // the selection with object.Equals.
            var choices = new[] { Ixviro.Web.Social.FacebookPrivacies.EVERYONE, Ixviro.Web.Social.FacebookPrivacies.All_Friends }
                .Select(p => new FacebookUserDocumentVM.PrivacyVM(p)).ToList();
            object selected = new FacebookUserDocumentVM.PrivacyVM(Ixviro.Web.Social.FacebookPrivacies.All_Friends);

            Assert.Equal(1, choices.FindIndex(c => c.Equals(selected)));
        }

        [Fact]
        public void WithoutATokenTheAccountIsRefused()
        {
            var flickr = new Flickr(Photos());

            Assert.Throws<NotSignedInException>(() => flickr.GetAuthenticatedUserInfo());
            Assert.Equal(ProviderWebException.ErrorTypes.Security, Assert.Throws<ProviderWebException>(() => flickr.GetAlbums()).ErrorType);
        }
    }
}
