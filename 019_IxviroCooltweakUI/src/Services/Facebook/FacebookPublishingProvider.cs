/*
 * Publishes a set of local image files to Facebook through a multi-step workflow. It lists the
 * user's uploadable albums and turns the given files into selectable documents, rejecting any file
 * that fails its checks. It then uploads the chosen documents in parallel on the thread pool. The
 * selected album and documents are stored by setter calls from earlier workflow steps and read by
 * later ones, so ProcessDocuments needs an album to have been chosen first. Temporary thumbnails
 * made for large images are tracked and deleted by Free, and web errors are wrapped into
 * ProviderWebException values that drive the error dialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.Controls.Publishing;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Web.Social.Facebook;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media.IO.Parsers;
using Ixviro.Media.Metadata;
using Ixviro.Medias.Tools;
using Ixviro.Web.Social;
using Newtonsoft.Json;
using Ixviro.Core.Utils;
using System.Diagnostics;
using FacebookApiException = Ixviro.Web.Social.Facebook.FacebookApiException;

namespace Ixviro.Cooltweak.UI.Services.Facebook
{
    /// <summary>
    /// Takes part in several workflow steps through its interfaces, and relies on the authenticated
    /// base for Api, User and the workflow navigation events.
    /// </summary>
    public class FacebookPublishingProvider :
        FacebookAuthenticatedServiceProvider,
        IOrganizeDocumentsProvider,
        IChooseAlbumProvider,
        ICheckSettingsProvider,
        IAuthenticationProvider,
        IUserInteractiveProvider,
        IShowBatchProgressProvider,
        IProcessSummaryProvider,
        IWorkflowServiceProvider
    {
        #region Constants

        /// <summary>
        /// Error code used both when album creation fails in ProcessDocuments and when
        /// GetErrorDialog and OnUserDialogResult recognise that failure, so these three places must
        /// agree.
        /// </summary>
        private const string AlbumCreationFailureErrorCode = "AlbumCreationFailure";

        /// <summary>
        /// Number of web threads requested from MultiThreadBatchProgressManager for the duration of
        /// one upload batch.
        /// </summary>
        private static readonly int MaxThreadCount = 8;
        /// <summary>
        /// Images wider or taller than this get a generated JPEG preview instead of using the
        /// original file as thumbnail.
        /// </summary>
        private static readonly Size ThumbSize = new Size(300, 300);

        #endregion
        #region Properties

        protected UserAlbumVM SelectedAlbum { get; private set; }

        /// <summary>
        /// Private copy of the constructor's file list, so later changes to the caller's list do
        /// not alter what is offered for publishing.
        /// </summary>
        protected IList<EngineFileMetaInfo> Files { get { return files; } }
        protected IList<UserDocumentVM> SelectedDocuments { get; private set; }
        protected IList<BatchDocumentVM> BatchDocuments { get; private set; }

        /// <summary>
        /// Set only while ProcessDocuments runs; it blocks a second concurrent batch and tells
        /// AbortProcessing whether there is anything to abort.
        /// </summary>
        public bool IsBatchProcessing { get; private set; }

        #endregion
        #region Handled Properties

        /// <summary>
        /// WindowTitle embeds this translated, upper-cased title after the product name.
        /// </summary>
        public override string Title => ("Facebook PUBLISH CENTER").Translate().ToUpperInvariant();
        public override string WindowTitle => $"{InstallSettings.ProductName}: FACEBOOK PUBLISHING {Title}";
        /// <summary>
        /// Also passed as the service id in the FileProgressInfo sent when aborting an upload.
        /// </summary>
        public override string ServiceId => "FB";

        #endregion

        #region Variables

        /// <summary>
        /// Paths of previews that were actually written, filled from thread-pool threads under a
        /// lock and emptied by Free.
        /// </summary>
        private readonly IList<string> generatedPreview = new List<string>();
        private readonly IList<EngineFileMetaInfo> files = new List<EngineFileMetaInfo>();

        #endregion

        #region Constructors

        /// <summary>
        /// The base is asked for photo and video permissions, and the flag on whether credentials
        /// may be checked is passed through unchanged.
        /// </summary>
        public FacebookPublishingProvider(IList<EngineFileMetaInfo> files, bool isCredentialCheckAllowed)
            : base(new List<FacebookPermissions> { FacebookPermissions.UserPhotos, FacebookPermissions.UserVideos }, isCredentialCheckAllowed)
        {
            // A null or empty list is refused at once, so every later step can assume at least one
            // file.
            if (files == null || files.Count == 0)
                throw new InvalidArgumentException("File list is empty", nameof(files));

            foreach (EngineFileMetaInfo info in files)
                Files.Add(info);

            // Ordering is on by default and is forwarded to the progress manager with every
            // progress notification.
            IsBatchOrderingEnabled = true;
        }

        #endregion

        #region Object Members

        /// <summary>
        /// Deletes the temporary preview files; each deletion is attempted separately and its
        /// errors are ignored, so one locked file does not stop the others from being removed.
        /// </summary>
        public override void Free()
        {
            foreach (string path in generatedPreview)
            {
                try
                {
                    if (File.Exists(path))
                        File.Delete(path);
                }
                catch { }
            }
            // Clearing the list makes a second call to Free do nothing.
            generatedPreview.Clear();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Reports a problem only when the signed-in user lacks a mandatory permission; with no
        /// user the list is empty and nothing is reported.
        /// </summary>
        public IList<CheckSettingsVM.MessageTypes> CheckUserSettings()
        {
            IList<CheckSettingsVM.MessageTypes> messages = new List<CheckSettingsVM.MessageTypes>();

            if (GetMissingMandatoryPermissions().Count > 0) messages.Add(CheckSettingsVM.MessageTypes.FacebookMandatoryPermissionMissing);

            return messages;
        }

        #endregion
        #region IChooseAlbumProvider Members

        /// <summary>
        /// Needs an authenticated Api; without one it throws a Security ProviderWebException
        /// instead of calling the service.
        /// </summary>
        public IList<UserAlbumVM> GetAlbums()
        {
            if (Api == null) throw new ProviderWebException(
                "NotAuthenticated",
                ProviderWebException.ErrorTypes.Security,
                "NotAuthenticated");

            try
            {
                List<UserAlbumVM> albums = new List<UserAlbumVM>();

                IList<FacebookAlbumInfo> infos = Api.GetAlbums();
                // Profile and mobile albums, albums that do not accept uploads, and any album
                // named "Mobile Uploads" are left out, so only albums that can receive photos are
                // offered.
                if (infos != null && infos.Count > 0)
                    foreach (FacebookAlbumInfo info in infos)
                        if (info.Type != FacebookAlbumInfo.AlbumTypes.Profile &&
                            info.Type != FacebookAlbumInfo.AlbumTypes.Mobile &&
                            info.IsUploadEnabled &&
                            info.Name != "Mobile Uploads")
                            albums.Add(new FacebookAlbumVM(info));

                return albums;
            }
            catch (Exception ex)
            {
                // Any failure, including from the album view model constructor, is turned into a
                // ProviderWebException by the overridden WrapWebError.
                throw WrapWebError("ServiceGetAlbumsError", "ServiceAlbumError", ex);
            }
        }

        public void SetSelectedAlbum(UserAlbumVM album)
        {
            SelectedAlbum = album;
        }

        public UserAlbumVM GetSelectedAlbum()
        {
            return SelectedAlbum;
        }

        /// <summary>
        /// An empty name is rejected before the API name check runs, and a translated message is
        /// returned through the out parameter only on failure.
        /// </summary>
        public bool IsValidName(string name, out string message)
        {
            message = null;
            if (!String.IsNullOrEmpty(name) && FacebookAPI.IsValidAlbumName(name))
                return true;

            message = "[AlbumPanel.Error.Wrongname]".Translate();
            return false;
        }

        #endregion

        #region IOrganizeDocumentsProvider Members

        /// <summary>
        /// Builds the limits the document step checks files against, from the currently selected
        /// album.
        /// </summary>
        public OrganizeDocumentContext GetContext()
        {
            // MaxFileWeight is 15 MiB, that is 15,728,640 bytes; MaxSelectableDocuments subtracts
            // the album's current item count from 1000, so an album with 240 items leaves room for
            // 760 and no album leaves the full 1000.
            FacebookOrganizeDocumentContext context = new FacebookOrganizeDocumentContext()
            {
                MaxFileWeight = 15 * 1024 * 1024,
                MaxSelectableDocuments = 1000 - (SelectedAlbum != null ? SelectedAlbum.ItemCount : 0),
                SelectedAlbum = SelectedAlbum
            };

            // Supported formats come from a fresh FacebookPublishOperationInfo queried with a null
            // argument.
            foreach (FileFormats format in new FacebookPublishOperationInfo().GetSupportedFormats(null))
                context.SupportedFormats.Add(format);

            return context;
        }

        /// <summary>
        /// Splits Files into accepted documents and rejected ones, each rejection with its reason,
        /// and returns only after all needed previews have been generated.
        /// </summary>
        public IList<UserDocumentVM> GetDocuments(OrganizeDocumentContext context, out IList<RejectedDocumentVM> rejectedFiles)
        {
            try
            {
                IList<UserDocumentVM> documents = new List<UserDocumentVM>();
                List<PreviewThreadData> previewList = new List<PreviewThreadData>();
                rejectedFiles = new List<RejectedDocumentVM>();

                // Files whose File is null or that no longer exist on disk are rejected as invalid
                // images by the else branch below.
                foreach (EngineFileMetaInfo file in Files)
                {
                    if (file.File != null && File.Exists(file.FullName))
                    {
                        // Metadata that is missing is parsed from disk and stored back on the
                        // file, so later calls reuse it; a file that does not parse as an image is
                        // rejected.
                        ImageFileMetaData imageMeta = file.MetaData as ImageFileMetaData;
                        if (imageMeta == null)
                        {
                            imageMeta = FileMetaDataParser.Parse(file.FullName) as ImageFileMetaData;
                            file.File.MetaData = imageMeta;
                        }

                        if (imageMeta == null)
                        {
                            rejectedFiles.Add(
                                new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.InvalidImageFile));
                            continue;
                        }

                        // With a null context no size, dimension or format checks are applied and
                        // every existing image file becomes a document.
                        if (context != null)
                        {
                            // The checks run in a fixed order: weight, then dimensions, then
                            // format, and the first that fails decides the single rejection
                            // reason.
                            if (file.File.File.Length > context.MaxFileWeight)
                            {
                                rejectedFiles.Add(
                                    new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.WeightTooLarge));
                                continue;
                            }
                            if (imageMeta.Height > context.MaxFilePixelSize ||
                                imageMeta.Width > context.MaxFilePixelSize)
                            {
                                rejectedFiles.Add(
                                    new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.DimensionsTooLarge));
                                continue;
                            }
                            if (!context.SupportedFormats.Contains(imageMeta.FileFormat))
                            {
                                rejectedFiles.Add(
                                    new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.UnsupportedFormat));
                                continue;
                            }
                        }

                        // Accepted documents start enabled, movable, selected, published
                        // automatically and shown in the news feed, with the original file as
                        // thumbnail.
                        FacebookUserDocumentVM doc = new FacebookUserDocumentVM(file)
                        {
                            IsEnabled = true,
                            IsMovable = true,
                            IsSelected = true,
                            ThumbUrl = file.FullName,
                            IsAutomaticallyPublished = true,
                            IsSilentlyPublished = false
                        };
                        // Privacies depend on the album selected at this moment; RefreshDocuments
                        // recomputes them after the selection changes.
                        UpdateDocumentPrivacies(doc);

                        // For example a 4000x3000 image exceeds 300x300 and gets a temporary
                        // preview, while a 200x150 image keeps its own file as thumbnail.
                        if (imageMeta.Width > ThumbSize.Width || imageMeta.Height > ThumbSize.Height)
                        {
                            // The preview path is assigned to the document now, before the preview
                            // exists; generation happens below in the parallel pass.
                            PreviewThreadData preview = new PreviewThreadData(file, ThumbSize);
                            doc.ThumbUrl = preview.Path;
                            doc.IsTemporaryThumb = true;
                            previewList.Add(preview);
                        }

                        documents.Add(doc);
                    }
                    else
                    {
                        rejectedFiles.Add(
                            new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.InvalidImageFile));
                    }
                }

                // Each preview is generated on a pool thread, and the method blocks until all of
                // them have finished, successfully or not.
                if (previewList.Count > 0)
                {
                    // The countdown starts at 1 so it cannot reach zero while items are still
                    // being queued; the extra count is released by the Signal after the loop.
                    using (CountdownEvent countdown = new CountdownEvent(1))
                    {
                        foreach (PreviewThreadData item in previewList)
                        {
                            // One count is added per queued item, and the finally block releases
                            // it even if generation throws.
                            countdown.AddCount();
                            ThreadPool.QueueUserWorkItem(state =>
                            {
                                try
                                {
                                    ThreadPreviewGenerator(state);
                                }
                                finally
                                {
                                    countdown.Signal();
                                }
                            }, item);
                        }
                        countdown.Signal();
                        countdown.Wait();
                    }
                }

                return documents;
            }
            catch (Exception ex)
            {
                throw WrapWebError("UnexpectedProcessError", "OrganizeDocumentsError", ex);
            }
        }

        /// <summary>
        /// Returns a new list holding the same document objects, with privacies recomputed for each
        /// Facebook document; a null input gives null back.
        /// </summary>
        public IList<UserDocumentVM> RefreshDocuments(IList<UserDocumentVM> documents, OrganizeDocumentContext context)
        {
            if (documents == null) return null;

            List<UserDocumentVM> updated = new List<UserDocumentVM>(documents);

            try
            {
                foreach (UserDocumentVM item in updated)
                {
                    FacebookUserDocumentVM document = item as FacebookUserDocumentVM;
                    if (document != null) UpdateDocumentPrivacies(document);
                }

                return updated;
            }
            catch (Exception ex)
            {
                throw WrapWebError("RefreshFileError", "UnexpectedFetchOrganizeDocuments", ex);
            }
        }

        public void SetSelectedDocuments(IList<UserDocumentVM> documents)
        {
            SelectedDocuments = documents;
        }

        public IList<UserDocumentVM> GetSelectedDocuments()
        {
            return SelectedDocuments;
        }

        /// <summary>
        /// Runs on a pool thread; a failed preview is only traced as a warning, so the document
        /// stays accepted and its path is not added for deletion.
        /// </summary>
        private void ThreadPreviewGenerator(object info)
        {
            PreviewThreadData data = info as PreviewThreadData;
            if (data == null) return;

            try
            {
                WICBitmapTools.GenerateImagePreview(data.File.FullName, data.Size, data.Path, FileFormats.Jpeg);
                // The lock is needed because several preview threads add to the same list at once.
                lock (generatedPreview)
                    generatedPreview.Add(data.Path);
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, "FacebookPublisherThreadPreviewException", "File: " + data.File.FullName, ErrorGravities.Warning);
            }
        }

        /// <summary>
        /// Rebuilds the privacy choices: Private is always offered; a new album adds its chosen
        /// privacy, and an existing album with IsEmpty set adds the privacies included in Public.
        /// The generic Album value is then removed in every case.
        /// </summary>
        private void UpdateDocumentPrivacies(FacebookUserDocumentVM doc)
        {
            //Add basic private
            doc.Privacies.Clear();
            doc.Privacies.Add(FacebookPrivacies.Private);

            // With no album selected the document is left with Private only.
            if (SelectedAlbum != null)
            {
                // An album with IsEmpty set is also the case in which ThreadProcessDocument
                // uploads to User.Id instead of an album id.
                if (SelectedAlbum.IsNew)
                {
                    //Append custom album privacy, because it is most restrictive.
                    NewFacebookAlbumVM newAlbum = SelectedAlbum as NewFacebookAlbumVM;
                    if (newAlbum != null && newAlbum.SelectedPrivacy != null)
                    {
                        FacebookPrivacies newPrivacy = newAlbum.SelectedPrivacy.Key.ConvertTo<FacebookPrivacies>();
                        if (!doc.Privacies.Contains(newPrivacy)) doc.Privacies.Add(newPrivacy);
                    }
                }
                else if (SelectedAlbum.IsEmpty)
                {
                    //Append available privacies to add more freedom of choice for the user.
                    foreach (FacebookPrivacies item in FacebookAPI.GetIncludedPrivacies(new[] { FacebookPrivacies.Public }))
                        doc.Privacies.Add(item);
                }
            }

            //Remove default album privacy, since it is useless.
            doc.Privacies.Remove(FacebookPrivacies.Album);
        }

        #endregion

        #region IProcessSummaryProvider Members

        /// <summary>
        /// Gets processing title.
        /// </summary>
        public string ProcessingTitle => "BATCH PUBLISHING TO LOCAL FILE SYSTEM".Translate().ToUpperInvariant();

        #endregion
        #region IShowBatchProgressProvider Members

        /// <summary>
        /// Passed to the progress manager on every file progress notification.
        /// </summary>
        public bool IsBatchOrderingEnabled { get; set; }

        /// <summary>
        /// Wraps each selected document in a batch item; with no selection the result is empty.
        /// </summary>
        public IList<BatchDocumentVM> GetBatchDocuments()
        {
            IList<BatchDocumentVM> result = new List<BatchDocumentVM>();
            foreach (UserDocumentVM item in GetSelectedDocuments() ?? new List<UserDocumentVM>())
                result.Add(new BatchDocumentVM(item));
            return result;
        }

        /// <summary>
        /// Uploads the batch in parallel and blocks until every item has finished; statistics and
        /// results are filled in the outer finally even when album creation or dispatch fails.
        /// </summary>
        public void ProcessDocuments(IList<BatchDocumentVM> documents)
        {
            // A call made while a batch is running returns without doing anything.
            if (IsBatchProcessing)
                return;

            // BatchDocuments is replaced before the empty check, so an empty call still changes
            // what AbortProcessing and the statistics would read.
            BatchDocuments = documents;
            if (documents == null || documents.Count == 0)
                return;

            IsBatchProcessing = true;
            // Subscribed per batch and removed in the finally below, so handlers do not pile up
            // across runs.
            Api.FileProgressChange += Api_FileProgressChange;

            // Statistics are reset so that a failed batch does not report values from an earlier
            // run.
            ProcessedFileCount = 0;
            ProcessedFileByteWeight = 0;
            ProcessingDuration = TimeSpan.Zero;

            Stopwatch watch = new Stopwatch();

            watch.Start();
            try
            {
                try
                {
                    // A new album is created first, and its returned id is written back onto
                    // SelectedAlbum so every upload below targets it.
                    if (SelectedAlbum.IsNew)
                    {
                        NewFacebookAlbumVM newAlbum = SelectedAlbum as NewFacebookAlbumVM;
                        FacebookAlbumInfo info = Api.CreateAlbum(newAlbum.Name, newAlbum.Description,
                            newAlbum.SelectedPrivacy.Key.ConvertTo<FacebookPrivacies>(FacebookPrivacies.Private));
                        SelectedAlbum.Id = info.Id;
                    }
                }
                catch (Exception ex)
                {
                    // The code given here matches AlbumCreationFailureErrorCode, which makes
                    // GetErrorDialog offer the go-back or end dialog for this failure.
                    throw new ProviderWebException("AlbumCreationFailure", ProviderWebException.ErrorTypes.BadRequest,
                        "Failure in album creation step", ex);
                }

                // The previous thread settings are kept so the finally block can restore them
                // after the batch.
                ThreadUtils.ThreadPoolInfo lastThreads =
                    MultiThreadBatchProgressManager.SetWebThreadContext(MaxThreadCount);
                try
                {
                    // Same countdown pattern as for previews: one extra initial count keeps the
                    // wait from ending before every document has been queued.
                    using (CountdownEvent countdown = new CountdownEvent(1))
                    {
                        foreach (BatchDocumentVM document in documents)
                        {
                            countdown.AddCount();
                            ThreadPool.QueueUserWorkItem(state =>
                            {
                                try
                                {
                                    ThreadProcessDocument(state);
                                }
                                finally
                                {
                                    countdown.Signal();
                                }
                            }, document);
                        }
                        // Releases the initial count; Wait then returns only after every queued
                        // document has signalled.
                        countdown.Signal();
                        countdown.Wait();
                    }
                }
                catch (Exception ex)
                {
                    throw WrapWebError("UnexpectedProcessError", "PublishingServiceError", ex);
                }
                finally
                {
                    MultiThreadBatchProgressManager.SetWebThreadContext(lastThreads);
                }
            }
            finally
            {
                // Duration uses whole milliseconds from the stopwatch, so any part below one
                // millisecond is dropped.
                watch.Stop();
                ProcessingDuration = TimeSpan.FromMilliseconds(watch.ElapsedMilliseconds);
                // Only items in the Processed state count, so aborted and failed uploads are
                // excluded from both the count and the byte total.
                ProcessedFileCount = BatchDocuments.Count(
                    d => d.State == BatchDocumentVM.States.Processed);
                ProcessedFileByteWeight = BatchDocuments.Where(
                    d => d.State == BatchDocumentVM.States.Processed && d.Document != null && d.Document.File != null && d.Document.File.File != null).
                    Sum(d => d.Document.File.File.File.Length);

                // One result per batch item, whatever its final state.
                ProcessedDocuments = BatchDocuments.Select(d => d.ToFileExecutionResult()).ToList();

                Api.FileProgressChange -= Api_FileProgressChange;
                IsBatchProcessing = false;
            }
        }

        /// <summary>
        /// Aborts current processing.
        /// </summary>
        public void AbortProcessing()
        {
            // Does nothing when no batch is running.
            if (!IsBatchProcessing) return;

            // Waiting items are marked Aborted, so ThreadProcessDocument returns at once when
            // their queued work item runs.
            foreach (BatchDocumentVM document in BatchDocuments.Where(
                d => d.State == BatchDocumentVM.States.Waiting).ToList())
                document.State = BatchDocumentVM.States.Aborted;

            // Items already uploading are stopped through the API, and their thread then records
            // the resulting state; ToList takes a snapshot because other threads change states
            // meanwhile.
            foreach (BatchDocumentVM document in BatchDocuments.Where(
                    d => d.State == BatchDocumentVM.States.Processing).ToList())
                Api.AbortFileProcess(new FileProgressInfo(document.Document.File.FullName, ServiceId, "AbortCurrentProcess", 0));
        }

        /// <summary>
        /// Uploads one batch item on a pool thread and records its final state and error on the
        /// item.
        /// </summary>
        private void ThreadProcessDocument(object info)
        {
            BatchDocumentVM document = info as BatchDocumentVM;
            // Items that are already aborted or processed are skipped.
            if (document == null || document.State == BatchDocumentVM.States.Aborted || document.State == BatchDocumentVM.States.Processed)
                return;

            document.State = BatchDocumentVM.States.Processing;
            document.Progress = 0;

            try
            {
                FacebookUserDocumentVM doc = document.Document as FacebookUserDocumentVM;

                // The upload data is built from the document: its comment becomes the description,
                // and its publish and news-feed flags become IsPublished and IsVisibleInNewsFeed.
                FacebookFileUploadData data = new FacebookFileUploadData(doc.File.FullName);
                data.Description = doc.Comment;
                // The title joins the optional prefix and suffix around the description: prefix
                // "Trip", description "Beach" and suffix "2" give "Trip: Beach 2"; without a
                // prefix or suffix only the description remains.
                data.Title = (doc.DescriptionPrefix.IsNullOrEmptyString() ? "" : doc.DescriptionPrefix + ": ") +
                                doc.Description + (doc.DescriptionSuffix.IsNullOrEmptyString() ? "" : " " + doc.DescriptionSuffix);
                data.IsPublished = doc.IsAutomaticallyPublished;
                data.IsVisibleInNewsFeed = !doc.IsSilentlyPublished;

                // Album is not sent, so Privacy stays unset and the upload falls back to the
                // album's own setting.
                if (doc.SelectedPrivacy != FacebookPrivacies.Album)
                    data.Privacy = doc.SelectedPrivacy;

                // When the selected album reports IsEmpty the upload goes to the user's own id
                // instead of an album id.
                FacebookFileUploadInfo result = Api.AddDocumentToContainer(SelectedAlbum.IsEmpty ? User.Id : SelectedAlbum.Id, data);

                // The online id is copied onto the document whatever state the upload reports.
                doc.Id = result.OnlineFileId;

                switch (result.State)
                {
                    case FileUploadInfo.States.Processed:
                        document.State = BatchDocumentVM.States.Processed;
                        break;

                    case FileUploadInfo.States.Aborted:
                        document.State = BatchDocumentVM.States.Aborted;
                        document.Error = result.Error;
                        break;

                    case FileUploadInfo.States.Error:
                        document.State = BatchDocumentVM.States.Error;
                        document.Error = result.Error;
                        break;
                }
            }
            catch (ProcessAbortException pae)
            {
                document.State = BatchDocumentVM.States.Aborted;
                document.Error = pae;
            }
            catch (Exception ex)
            {
                document.State = BatchDocumentVM.States.Error;
                document.Error = ex;
            }

            // Only the Error state triggers another attempt; it is made recursively on the same
            // pool thread.
            if (document.State == BatchDocumentVM.States.Error)
            {
                // With TryCount starting at 0, errors raise it to 1 and then to 2 before the third
                // error stops, so an item is attempted at most three times.
                if (document.TryCount++ >= 2) return;
                ThreadProcessDocument(info);
            }
        }

        /// <summary>
        /// Progress events from the API are forwarded to the shared progress manager, which updates
        /// the matching batch item.
        /// </summary>
        private void Api_FileProgressChange(object sender, global::Ixviro.Core.Utils.EventArgs<FileProgressInfo> e)
        {
            MultiThreadBatchProgressManager.HandleProgressNotification(BatchDocuments, e.Value, IsBatchOrderingEnabled);
        }

        #endregion
        #region IUserInteractiveProvider Members

        /// <summary>
        /// Get configured dialog box information for a given exception.
        /// </summary>
        /// <param name="ex">Exception instance to get dialog box information from.</param>
        /// <returns>Configured dialog box information.</returns>
        public InteractiveWorkflowVM.DialogErrorInfo GetErrorDialog(Exception ex)
        {
            // Only an album creation failure gets a dialog; any other exception returns null.
            ProviderWebException pwe = ex as ProviderWebException;
            if (pwe != null)
            {
                // The dialog is modal with Yes and No buttons, and No is relabelled with the
                // translated AlbumCreationErrorNoName text.
                if (pwe.ErrorCode == AlbumCreationFailureErrorCode)
                    return new InteractiveWorkflowVM.DialogErrorInfo(AlbumCreationFailureErrorCode, InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
                    {
                        Error = pwe,
                        IsModal = true,
                        Title = "AlbumCreationErrorTitle".Translate(),
                        Description = "AlbumCreationErrorDesc".Translate(),
                        MessageButtons = UserMessageBoxVM.DialogButtons.Yes | UserMessageBoxVM.DialogButtons.No,
                        ButtonsLabels = { { UserMessageBoxVM.DialogButtons.No, "AlbumCreationErrorNoName".Translate() } }
                    };
            }

            return null;
        }

        /// <summary>
        /// Handle user decision, made by an interaction service.
        /// </summary>
        /// <param name="results">Results made by user in an interaction service.</param>
        /// <returns>True to cancel workflow progress right now, false to keep it going on.</returns>
        public bool OnUserDialogResult(InteractiveWorkflowVM.DialogResultInfo results)
        {
            // A null result and results for other dialogs return false, so the workflow continues.
            if (results == null) return false;

            string id = results.Data;
            // The result's Data carries the id of the dialog, the same code used for the album
            // creation failure.
            if (id == AlbumCreationFailureErrorCode)
            {
                // Yes sends the user back to album selection; any other button ends the workflow.
                if (results.Button == UserMessageBoxVM.DialogButtons.Yes)
                {
                    OnGoBackToStep(WorkflowItemBaseVM.WorkflowSteps.ChooseAlbum);
                    // Data is overwritten, so this result object no longer carries the
                    // album-creation code if it is examined again.
                    results.Data = "MntwWidntwwFdtwwFtatLngt";
                }
                else OnWorkflowEndRequest();

                // True in both branches, because the provider has already redirected or ended the
                // workflow.
                return true;
            }

            return false;
        }


        #endregion

        #region IWorkflowHandler Members

        /// <summary>
        /// Handle user dialog result.
        /// </summary>
        /// <param name="result">Result of message box dialog.</param>
        /// <returns>True if result is handled, false otherwise.</returns>
        public override bool HandleUserDialogResult(InteractiveWorkflowVM.DialogResultInfo result)
        {
            // Handles the missing-permission dialog here and passes every other message to the
            // base handler.
            if (result == null) return false;

            string messageId = result.MessageId;

            // For the missing-permission message, Close quits the workflow and Retry restarts it;
            // any other button falls through to the base handler.
            if (messageId == "MissingMandatoryPermissionError")
            {
                if (result.Button == UserMessageBoxVM.DialogButtons.Close)
                {
                    OnWorkflowQuitRequest();
                    return true;
                }

                if (result.Button == UserMessageBoxVM.DialogButtons.Retry)
                {
                    // The restart receives the still-missing permissions serialized as JSON.
                    OnWorkflowRestartRequest(JsonConvert.SerializeObject(GetMissingMandatoryPermissions()));
                    return true;
                }
            }

            return base.HandleUserDialogResult(result);
        }

        #endregion

        #region Publishing Service Properties

        /// <summary>
        /// Gets processing results.
        /// </summary>
        public IList<FileExecutionResult> ProcessedDocuments { get; private set; }

        /// <summary>
        /// Gets number of processed files.
        /// </summary>
        public int ProcessedFileCount { get; private set; }

        /// <summary>
        /// Gets byte weight of all processed files.
        /// </summary>
        public long ProcessedFileByteWeight { get; private set; }

        /// <summary>
        /// Gets duration of processing.
        /// </summary>
        public TimeSpan ProcessingDuration { get; private set; }

        #endregion

        #region Workflow Base Implementations

        /// <summary>
        /// Tries several ways of mapping an error, in order: the base mapping of the exception
        /// itself, then the base mapping of a wrapped inner web exception, then Facebook API error
        /// types, and finally an Undefined error.
        /// </summary>
        protected override ProviderWebException WrapWebError(string code, string message, Exception ex)
        {
            ProviderWebException pwe = base.WrapWebError(code, message, ex);
            if (pwe != null) return pwe;

            // Used when the base does not recognise the outer exception but it wraps a web
            // exception that the base can map.
            WebExceptionWrapper wew = ex as WebExceptionWrapper;
            if (wew != null && wew.ActualWebException != null)
            {
                pwe = base.WrapWebError(code, message, wew.ActualWebException);
                if (pwe != null) return pwe;
            }

            // Token and OAuth errors become Security errors and failed validation becomes
            // BadResponse, each created without the original exception; any other Facebook API
            // error becomes BadRequest with it attached.
            FacebookApiException faex = ex as FacebookApiException;
            if (faex != null)
            {
                if (faex.ErrorType == "OAuthAccessTokenException") return new ProviderWebException(code, ProviderWebException.ErrorTypes.Security, message);
                if (faex.ErrorType == "OAuthException") return new ProviderWebException(code, ProviderWebException.ErrorTypes.Security, message);
                if (faex.ErrorType == "ValidationFailed") return new ProviderWebException(code, ProviderWebException.ErrorTypes.BadResponse, message);
                return new ProviderWebException(code, ProviderWebException.ErrorTypes.BadRequest, message, ex);
            }

            // Reached for any other exception, which is kept as the inner exception.
            return new ProviderWebException(code, ProviderWebException.ErrorTypes.Undefined, message, ex);
        }

        #endregion

        #region Checking User Setting Workflow Rules

        /// <summary>
        /// Returns an empty list when no user is signed in, so callers see no missing permissions
        /// before authentication.
        /// </summary>
        protected IList<FacebookPermissions> GetMissingMandatoryPermissions()
        {
            if (User == null) return new List<FacebookPermissions>();

            // A permission counts as missing only if it is both mandatory and not granted.
            return User.Permissions.Where(p => p.IsMandatory && !p.IsGranted).Select(p => p.Permission).ToList();
        }

        #endregion
    }
}
