/*
 * Builds the multi-step publishing wizards that the editor runs over a set of files.
 * GetFilesWorkflow takes the requested FilesWorkflows value and picks one publishing provider,
 * which it builds from the files and the current user's credential-storage preference. It wraps
 * that provider in an InteractiveWorkflowVM and then appends step view models to its Items. The
 * steps run in the order they are added. Every step gets the same provider object, cast to the
 * interface that step needs, so all steps of one workflow share that provider's state. A value
 * with no matching case, such as None, gives back null.
 */
using System.Collections.Generic;

using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Wpf;
using Ixviro.Cooltweak.Editor.Controls.Login;
using Ixviro.Cooltweak.Editor.Controls.Publishing;
using Ixviro.Cooltweak.Editor.Windows;

namespace Ixviro.Cooltweak.Editor.Services
{
    /// <summary>
    /// Static holder with no fields, so each call to GetFilesWorkflow builds a fresh provider and a
    /// fresh set of steps with nothing shared between calls.
    /// </summary>
    public static class WorkflowManager
    {
        /// <summary>
        /// None and any value not named in the switch below have no case, so GetFilesWorkflow
        /// returns null for them.
        /// </summary>
        public enum FilesWorkflows
        {
            None,
            TestSummary,
            FacebookAlbumPhotosPublishing,
            PiacsaAlbumPhotosPublishing,
            Web500pxAlbumPhotosPublishing,
            FlickrAlbumPhotosPublishing,
            TumblrPhotosPublishing,
            TwitterPhotosPublishing,
        }

        /// <summary>
        /// The shape of the result depends on type: the Facebook and Flickr workflows have six
        /// steps, Twitter has five, the one on PicasaPublishingProvider has five, Web500px has
        /// four, Tumblr has one and TestSummary has one. The files list goes to the provider's
        /// constructor as given.
        /// </summary>
        public static InteractiveWorkflowVM GetFilesWorkflow(FilesWorkflows type, IList<FileMetaInfo> files)
        {
            // Stays null when no case matches, and that null is what the caller receives.
            InteractiveWorkflowVM workflow = null;
            switch (type)
            {                
                case FilesWorkflows.FacebookAlbumPhotosPublishing:
                    {
                        // The credential-storage preference is read here, once, when the workflow
                        // is built, and passed to the provider's constructor as its second
                        // argument.
                        ServiceProviderBase service = new FacebookPublishingProvider(files, Ixviro.Cooltweak.Configuration.ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);
                        workflow = new InteractiveWorkflowVM(service);
                        
                        // The as operator yields null instead of throwing when the provider lacks
                        // the interface, so the step's constructor would receive null in that
                        // case. The next-step control is hidden on the login step of every
                        // workflow that has one.
                        MainVM login = new MainVM(service as IAuthenticationProvider)
                        {
                            SaveCredentialDialog = new SaveCredentialWindow(),
                            IsNextStepVisible = false,
                        };
                        // Added first, so login is the opening step and comes before any step that
                        // talks to the service.
                        workflow.Items.Add(login);

                        // The settings check sits between login and album choice for Facebook. The
                        // Picasa-provider and Web500px workflows have no such step.
                        CheckSettingsVM checkSettings = new CheckSettingsVM(service as ICheckSettingsProvider)
                        {
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(checkSettings);

                        // The album type given here must match the provider. Facebook allows
                        // creating a new album but, unlike Flickr, does not allow skipping album
                        // selection.
                        ChooseAlbumVM chooseAlbum = new ChooseAlbumVM(ChooseAlbumVM.AlbumTypes.Facebook, service as IChooseAlbumProvider)
                        {
                            IsNewAlbumCreationEnabled = true,
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(chooseAlbum);

                        // The document type tag follows the platform, the same way the album type
                        // above does. Each workflow passes its own value.
                        OrganizeDocumentsVM organize = new OrganizeDocumentsVM(OrganizeDocumentsVM.DocumentTypes.Facebook, service as IOrganizeDocumentsProvider)
                        {
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(organize);

                        // Facebook is the only workflow that leaves the next-step control visible
                        // on its progress step. The others set it to false.
                        ShowBatchProgressVM showBatchProgress = new ShowBatchProgressVM(service as IShowBatchProgressProvider)
                        {
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(showBatchProgress);

                        // The summary is added last in every workflow that has one, and it is the
                        // only step built with IsNextStepEnabled set to true.
                        ProcessSummaryVM processSummary = new ProcessSummaryVM(service as IProcessSummaryProvider)
                        {
                            IsNextStepEnabled = true,
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(processSummary);
                    }
                    break;
                // This case uses PicasaPublishingProvider. It has no settings-check step, so album
                // choice follows login directly.
                case FilesWorkflows.PiacsaAlbumPhotosPublishing:
                    {
                        ServiceProviderBase service = new PicasaPublishingProvider(files, Ixviro.Cooltweak.Configuration.ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);
                        workflow = new InteractiveWorkflowVM(service);

                        MainVM login = new MainVM(service as IAuthenticationProvider)
                        {
                            SaveCredentialDialog = new SaveCredentialWindow(),
                            IsNextStepVisible = false,
                        };
                        workflow.Items.Add(login);

                        // The album type here is Picasa, matching the provider above.
                        ChooseAlbumVM chooseAlbum = new ChooseAlbumVM(ChooseAlbumVM.AlbumTypes.Picasa, service as IChooseAlbumProvider)
                        {
                            IsNewAlbumCreationEnabled = true,
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(chooseAlbum);

                        OrganizeDocumentsVM organize = new OrganizeDocumentsVM(OrganizeDocumentsVM.DocumentTypes.Picasa, service as IOrganizeDocumentsProvider)
                        {
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(organize);

                        // The next-step control is hidden on the progress step, so it is not
                        // offered while the batch runs.
                        ShowBatchProgressVM showBatchProgress = new ShowBatchProgressVM(service as IShowBatchProgressProvider)
                        {
                            IsNextStepVisible = false
                        };
                        workflow.Items.Add(showBatchProgress);

                        ProcessSummaryVM processSummary = new ProcessSummaryVM(service as IProcessSummaryProvider)
                        {
                            IsNextStepEnabled = true,
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(processSummary);
                    }
                    break;
                case FilesWorkflows.FlickrAlbumPhotosPublishing:
                    {
                        // The Flickr workflow has the same step order as Facebook: login, settings
                        // check, album, organize, progress, summary.
                        ServiceProviderBase service = new FlickrPublishingProvider(files, Ixviro.Cooltweak.Configuration.ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);
                        workflow = new InteractiveWorkflowVM(service);
                        
                        MainVM login = new MainVM(service as IAuthenticationProvider)
                        {
                            SaveCredentialDialog = new SaveCredentialWindow(),
                            IsNextStepVisible = false,
                        };
                        workflow.Items.Add(login);

                        CheckSettingsVM checkSettings = new CheckSettingsVM(service as ICheckSettingsProvider)
                        {
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(checkSettings);

                        // This is the only workflow that sets IsNoAlbumSelectionEnabled, letting
                        // the user go on without choosing an album, in addition to creating a new
                        // one.
                        ChooseAlbumVM chooseAlbum = new ChooseAlbumVM(ChooseAlbumVM.AlbumTypes.Flickr, service as IChooseAlbumProvider)
                        {
                            IsNewAlbumCreationEnabled = true,
                            IsNoAlbumSelectionEnabled = true,
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(chooseAlbum);

                        OrganizeDocumentsVM organize = new OrganizeDocumentsVM(OrganizeDocumentsVM.DocumentTypes.Flickr, service as IOrganizeDocumentsProvider)
                        {
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(organize);

                        ShowBatchProgressVM showBatchProgress = new ShowBatchProgressVM(service as IShowBatchProgressProvider)
                        {
                            IsNextStepVisible = false
                        };
                        workflow.Items.Add(showBatchProgress);

                        ProcessSummaryVM processSummary = new ProcessSummaryVM(service as IProcessSummaryProvider)
                        {
                            IsNextStepEnabled = true,
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(processSummary);
                    }
                    break;
                // There is no settings-check step and no album step here. The order is login,
                // organize, progress, summary.
                case FilesWorkflows.Web500pxAlbumPhotosPublishing:
                    {
                        ServiceProviderBase service = new Web500pxPublishingProvider(files, Ixviro.Cooltweak.Configuration.ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);
                        workflow = new InteractiveWorkflowVM(service);
                        
                        MainVM login = new MainVM(service as IAuthenticationProvider)
                        {
                            SaveCredentialDialog = new SaveCredentialWindow(),
                            IsNextStepVisible = false,
                        };
                        workflow.Items.Add(login);

                        OrganizeDocumentsVM organize = new OrganizeDocumentsVM(OrganizeDocumentsVM.DocumentTypes.Web500px, service as IOrganizeDocumentsProvider)
                        {
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(organize);

                        ShowBatchProgressVM showBatchProgress = new ShowBatchProgressVM(service as IShowBatchProgressProvider)
                        {
                            IsNextStepVisible = false
                        };
                        workflow.Items.Add(showBatchProgress);

                        ProcessSummaryVM processSummary = new ProcessSummaryVM(service as IProcessSummaryProvider)
                        {
                            IsNextStepEnabled = true,
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(processSummary);
                    }
                    break;
                // The Tumblr workflow has only the login step. Once that step is done there are no
                // organize, progress or summary steps in Items.
                case FilesWorkflows.TumblrPhotosPublishing:
                    {
                        ServiceProviderBase service = new TumblrPublishingProvider(files, Ixviro.Cooltweak.Configuration.ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);
                        workflow = new InteractiveWorkflowVM(service);

                        MainVM login = new MainVM(service as IAuthenticationProvider)
                        {
                            SaveCredentialDialog = new SaveCredentialWindow(),
                            IsNextStepVisible = false,
                        };
                        workflow.Items.Add(login);
                    }
                    break;
                // The Twitter workflow includes a settings check but no album step, because photos
                // go from the organize step straight to progress.
                case FilesWorkflows.TwitterPhotosPublishing:
                    {
                        ServiceProviderBase service = new TwitterPublishingProvider(files, Ixviro.Cooltweak.Configuration.ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);
                        workflow = new InteractiveWorkflowVM(service);

                        MainVM login = new MainVM(service as IAuthenticationProvider)
                        {
                            SaveCredentialDialog = new SaveCredentialWindow(),
                            IsNextStepVisible = false,
                        };
                        workflow.Items.Add(login);

                        CheckSettingsVM checkSettings = new CheckSettingsVM(service as ICheckSettingsProvider)
                        {
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(checkSettings);

                        OrganizeDocumentsVM organize = new OrganizeDocumentsVM(OrganizeDocumentsVM.DocumentTypes.Twitter, service as IOrganizeDocumentsProvider)
                        {
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(organize);

                        ShowBatchProgressVM showBatchProgress = new ShowBatchProgressVM(service as IShowBatchProgressProvider)
                        {
                            IsNextStepVisible = false
                        };
                        workflow.Items.Add(showBatchProgress);

                        ProcessSummaryVM processSummary = new ProcessSummaryVM(service as IProcessSummaryProvider)
                        {
                            IsNextStepEnabled = true,
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(processSummary);
                    }
                    break;
                // This case reuses TwitterPublishingProvider but adds only the summary step. There
                // is no login, so the summary view model works against a provider that has not
                // been authenticated in this workflow.
                case FilesWorkflows.TestSummary:
                    {                        
                        ServiceProviderBase service = new TwitterPublishingProvider(files, Ixviro.Cooltweak.Configuration.ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled);
                        workflow = new InteractiveWorkflowVM(service);

                        ProcessSummaryVM processSummary = new ProcessSummaryVM(service as IProcessSummaryProvider)
                        {
                            IsNextStepEnabled = true,
                            IsNextStepVisible = true
                        };
                        workflow.Items.Add(processSummary);                                          
                    }
                    break;
            }
            // Returns the built workflow, or null when no case matched.
            return workflow;
        }
    }
}
