/*
 * Builds the step-by-step publishing wizard for a chosen target service. Each workflow type
 * creates one publishing provider from the given files and the current user's credential-storage
 * preference. That provider goes into an InteractiveWorkflowVM, and every step view model added to
 * that workflow receives the same provider, so all steps work on shared state. The order of the
 * Items.Add calls sets the sequence of steps in Items. Services differ only in which steps they
 * include and in each step's flags.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Services.Facebook;
using Ixviro.Cooltweak.UI.Services.Flickr;
using Ixviro.Cooltweak.UI.Services.Picasa;
using Ixviro.Cooltweak.UI.Services.Twitter;
using Ixviro.Cooltweak.UI.Services.Web500px;
using Ixviro.Cooltweak.UI.ViewModels;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.UI.Services
{
    public static class WorkflowManager
    {
        /// <summary>
        /// Returns null for None or any value without a branch, so callers must check the result.
        /// Every branch reads ConfigurationManager.Current.User.Preferences, which must already be
        /// available when this is called.
        /// </summary>
        public static InteractiveWorkflowVM GetFilesWorkflow(FilesWorkflows type,IList<EngineFileMetaInfo> files)
        {
            InteractiveWorkflowVM vm = null;
            // TestSummary builds a wizard with only the summary step, backed by a Twitter provider
            // over the given files.
            if (type == FilesWorkflows.TestSummary)
            {
                var provider = new TwitterPublishingProvider(files, ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);
                vm = new InteractiveWorkflowVM(provider);

                var publishSummary = new Controls.Publishing.ProcessSummaryVM(provider) { IsNextStepEnabled = true, IsNextStepVisible = true };
                vm.Items.Add(publishSummary);
            }
            else if (type == FilesWorkflows.FacebookAlbumPhotosPublishing)
            {
                var facebookProvider = new FacebookPublishingProvider(files, ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);

                // The login step receives a SaveCredentialWindow and is created with its next
                // button hidden, unlike the other steps built here.
                var login = new Controls.Login.MainVM(facebookProvider) { SaveCredentialDialog = new Windows.SaveCredentialWindow(), IsNextStepVisible = false };

                // The settings-check step comes right after login and shows its next button.
                var check = new Controls.Publishing.CheckSettingsVM(facebookProvider) { IsNextStepVisible = true };

                // The Facebook album step allows both creating a new album and choosing no album.
                var chooseAlbum = new Controls.Publishing.ChooseAlbumVM(Controls.Publishing.ChooseAlbumVM.AlbumTypes.Facebook, facebookProvider) { IsNewAlbumCreationEnabled = true, IsNoAlbumSelectionEnabled = true, IsNextStepVisible = true };

                var organizeDocument = new Controls.Publishing.OrganizeDocumentsVM(Controls.Publishing.OrganizeDocumentsVM.DocumentTypes.Facebook,facebookProvider) { IsNextStepVisible = true };

                // Facebook is the only branch whose upload step keeps its next button visible. The
                // Picasa, 500px, Flickr and Twitter upload steps hide it.
                var upload = new Controls.Publishing.ShowBatchProgressVM(facebookProvider) { IsNextStepVisible = true };

                var publishSummary = new Controls.Publishing.ProcessSummaryVM(facebookProvider) { IsNextStepEnabled = true, IsNextStepVisible = true };


                // The steps are added in this order: login, check, album, organize, upload,
                // summary.
                vm = new InteractiveWorkflowVM(facebookProvider);
                vm.Items.Add(login);
                vm.Items.Add(check);
                vm.Items.Add(chooseAlbum);
                vm.Items.Add(organizeDocument);
                vm.Items.Add(upload);
                vm.Items.Add(publishSummary);
            }
            else if (type == FilesWorkflows.PicasaAlbumPhotosPublishing)
            {
                // Picasa has no settings-check step. Its album step enables new-album creation but
                // does not set IsNoAlbumSelectionEnabled, so that flag keeps the view model's
                // default.
                var flickrProvider = new PicasaPublishingProvider(files, ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);

                var login = new Controls.Login.MainVM(flickrProvider) { SaveCredentialDialog = new Windows.SaveCredentialWindow(), IsNextStepVisible = false };

                var chooseAlbum = new Controls.Publishing.ChooseAlbumVM(Controls.Publishing.ChooseAlbumVM.AlbumTypes.Picasa,flickrProvider) { IsNewAlbumCreationEnabled = true,IsNextStepVisible = true };

                var organizeDocument = new Controls.Publishing.OrganizeDocumentsVM(Controls.Publishing.OrganizeDocumentsVM.DocumentTypes.Picasa,flickrProvider) { IsNextStepVisible = true };

                var upload = new Controls.Publishing.ShowBatchProgressVM(flickrProvider) { IsNextStepVisible = false };

                var publishSummary = new Controls.Publishing.ProcessSummaryVM(flickrProvider) { IsNextStepEnabled = true, IsNextStepVisible = true };


                vm = new InteractiveWorkflowVM(flickrProvider);
                vm.Items.Add(login);
                vm.Items.Add(chooseAlbum);
                vm.Items.Add(organizeDocument);
                vm.Items.Add(upload);
                vm.Items.Add(publishSummary);
            }
            else if (type == FilesWorkflows.Web500pxAlbumPhotosPublishing)
            {
                // 500px has no album step. After login and the settings check, it goes straight to
                // organizing documents.
                var web500pxProvider = new Web500pxPublishingProvider(files, ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);

                var login = new Controls.Login.MainVM(web500pxProvider) { SaveCredentialDialog = new Windows.SaveCredentialWindow(), IsNextStepVisible = false };

                var check = new Controls.Publishing.CheckSettingsVM(web500pxProvider) { IsNextStepVisible = true };

                var organizeDocument = new Controls.Publishing.OrganizeDocumentsVM(Controls.Publishing.OrganizeDocumentsVM.DocumentTypes.Web500px,web500pxProvider) { IsNextStepVisible = true };

                var upload = new Controls.Publishing.ShowBatchProgressVM(web500pxProvider) { IsNextStepVisible = false };

                var publishSummary = new Controls.Publishing.ProcessSummaryVM(web500pxProvider) { IsNextStepEnabled = true, IsNextStepVisible = true };


                // Steps are added in this order: login, check, organize, upload, summary.
                vm = new InteractiveWorkflowVM(web500pxProvider);
                vm.Items.Add(login);
                vm.Items.Add(check);
                vm.Items.Add(organizeDocument);
                vm.Items.Add(upload);
                vm.Items.Add(publishSummary);
            }
            else if (type == FilesWorkflows.FlickrAlbumPhotosPublishing)
            {
                // The Flickr steps and flags match Facebook's, except that the upload step hides
                // its next button.
                var flickrProvider = new FlickrPublishingProvider(files, ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);

                // Here the workflow view model is created before its steps, but the steps are
                // still added only after all of them are built.
                vm = new InteractiveWorkflowVM(flickrProvider);
                var flickrLogin = new Controls.Login.MainVM(flickrProvider) { SaveCredentialDialog = new Windows.SaveCredentialWindow(), IsNextStepVisible = false };

                var flickrCheck = new Controls.Publishing.CheckSettingsVM(flickrProvider) { IsNextStepVisible = true };

                var flickrChooseAlbum = new Controls.Publishing.ChooseAlbumVM(Controls.Publishing.ChooseAlbumVM.AlbumTypes.Flickr,flickrProvider) { IsNewAlbumCreationEnabled = true, IsNoAlbumSelectionEnabled = true, IsNextStepVisible = true };

                var flickrOrganizeDocument = new Controls.Publishing.OrganizeDocumentsVM(Controls.Publishing.OrganizeDocumentsVM.DocumentTypes.Flickr, flickrProvider) { IsNextStepVisible = true };

                var flickrUpload = new Controls.Publishing.ShowBatchProgressVM(flickrProvider) { IsNextStepVisible = false };

                var flickrPublishSummary = new Controls.Publishing.ProcessSummaryVM(flickrProvider) { IsNextStepEnabled = true, IsNextStepVisible = true };


                vm.Items.Add(flickrLogin);
                vm.Items.Add(flickrCheck);
                vm.Items.Add(flickrChooseAlbum);
                vm.Items.Add(flickrOrganizeDocument);
                vm.Items.Add(flickrUpload);
                vm.Items.Add(flickrPublishSummary);
            }
            else if (type == FilesWorkflows.TumblrPhotosPublishing)
            {
                // Tumblr gets only a login step, so this wizard contains nothing after login.
                var tumblrProvider = new Services.Tumblr.TumblrPublishingProvider(files, ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);

                vm = new InteractiveWorkflowVM(tumblrProvider);
                var tumblrLogin = new Controls.Login.MainVM(tumblrProvider) { SaveCredentialDialog = new Windows.SaveCredentialWindow(), IsNextStepVisible = false };
                vm.Items.Add(tumblrLogin);
            }
            else if (type == FilesWorkflows.TwitterPhotosPublishing)
            {
                // Twitter, like 500px, skips album selection: login, check, organize, upload,
                // summary.
                var twitterProvider = new TwitterPublishingProvider(files, ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);

                vm = new InteractiveWorkflowVM(twitterProvider);
                var twitterLogin = new Controls.Login.MainVM(twitterProvider) { SaveCredentialDialog = new Windows.SaveCredentialWindow(), IsNextStepVisible = false };

                var twitterCheck = new Controls.Publishing.CheckSettingsVM(twitterProvider) { IsNextStepVisible = true };

                var twitterOrganizeDocument = new Controls.Publishing.OrganizeDocumentsVM(Controls.Publishing.OrganizeDocumentsVM.DocumentTypes.Twitter, twitterProvider) { IsNextStepVisible = true };

                var twitterUpload = new Controls.Publishing.ShowBatchProgressVM(twitterProvider) { IsNextStepVisible = false };

                var twitterPublishSummary = new Controls.Publishing.ProcessSummaryVM(twitterProvider) { IsNextStepEnabled = true, IsNextStepVisible = true };


                vm.Items.Add(twitterLogin);
                vm.Items.Add(twitterCheck);
                vm.Items.Add(twitterOrganizeDocument);
                vm.Items.Add(twitterUpload);
                vm.Items.Add(twitterPublishSummary);
            }
            // vm is still null here when type matched none of the branches above.
            return vm;

        }
        /// <summary>
        /// Selects which wizard GetFilesWorkflow builds. None has no branch there and yields null.
        /// </summary>
        public enum FilesWorkflows
        {
            None,
            TestSummary,
            FacebookAlbumPhotosPublishing,
            PicasaAlbumPhotosPublishing,
            Web500pxAlbumPhotosPublishing,
            FlickrAlbumPhotosPublishing,
            TumblrPhotosPublishing,
            TwitterPhotosPublishing,
        }
    }
}
