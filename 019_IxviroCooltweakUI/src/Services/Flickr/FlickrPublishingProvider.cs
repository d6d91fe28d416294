/*
 * Publishes a set of image files to a Flickr account in stages that callers drive in order: list
 * and pick albums, turn the files into documents (rejecting unusable ones and building
 * thumbnails), store the selection, then upload it in parallel. Uploads run on pool threads, each
 * with its own API client registered in a locked list so that an abort can reach uploads still in
 * flight. After the uploads, a new album is created if one was chosen, and every uploaded photo is
 * added to the album. Thumbnail files created along the way are tracked and deleted by Free, and
 * the summary properties hold the counts, bytes and duration of the last run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.Controls.Publishing;
using Ixviro.Media;
using Ixviro.Media.IO.Parsers;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Medias.Tools;
using Ixviro.Web.Social;
using Ixviro.Web.Social.Flickr;

namespace Ixviro.Cooltweak.UI.Services.Flickr
{
    public partial class FlickrPublishingProvider : FlickrAuthenticatedServiceProvider, IOrganizeDocumentsProvider, IChooseAlbumProvider,
        ICheckSettingsProvider, IAuthenticationProvider, IUserInteractiveProvider, IShowBatchProgressProvider, IProcessSummaryProvider
    {
        /// <summary>
        /// Error code shared by ProcessDocuments, which throws it when album creation fails, and by
        /// GetErrorDialog and OnUserDialogResult, which match on it.
        /// </summary>
        public const string AlbumCreationFailureErrorCode = "AlbumCreationFailure";
        private const string DocumentCheckup_Code = "FlickrDocumentCheckup";
        private const string DocumentCheckup_Message = "The documents to publish could not be read.";
        private const string ProcessDocuments_Code = "FlickrProcessDocuments";
        private const string ProcessDocuments_Message = "The documents could not be published.";

        /// <summary>
        /// Images wider or taller than this get a generated PNG preview instead of showing the
        /// original file as their thumbnail.
        /// </summary>
        private static readonly Size ThumbSize = new Size(300, 300);
        /// <summary>
        /// Passed to MultiThreadBatchProgressManager.SetWebThreadContext while a batch runs; the
        /// previous thread pool settings are restored afterwards.
        /// </summary>
        private static readonly int MaxThreadCount = 8;

        protected IList<FlickrUploadDocument> Uploads
        {
            get
            {
                return uploads;
            }
        }

        protected UserAlbumVM SelectedAlbum
        {
            get;
            private set;
        }

        protected IList<EngineFileMetaInfo> Files
        {
            get
            {
                return files;
            }
        }

        protected IList<UserDocumentVM> SelectedDocuments
        {
            get;
            private set;
        }

        protected IList<BatchDocumentVM> BatchDocuments
        {
            get;
            private set;
        }

		public override string Title
		{
			get
			{
				return Translator.GetString(Resources.FlickrPublishingProviderTitle).ToUpperInvariant();
			}
		}

		public override string WindowTitle
		{
            get { return InstallSettings.ProductName + Resources.TitleProductSeperator + Title; }
		}

		public override string ServiceId
		{
			get
			{
				return Resources.FlickrPublishingProviderServiceId;
			}
		}

        /// <summary>
        /// Set for the length of ProcessDocuments; it blocks a second concurrent run and tells
        /// AbortProcessing whether there is anything to stop.
        /// </summary>
        public bool IsBatchProcessing
        {
            get;
            private set;
        }

        /// <summary>
        /// Paths of preview images that were generated successfully; pool threads append under a
        /// lock, and Free deletes the files.
        /// </summary>
        private readonly List<string> generatedPreview = new List<string>();

        /// <summary>
        /// Guards the uploads list, which pool threads change while AbortProcessing may be walking
        /// it.
        /// </summary>
        private readonly object uploadsLock = new object();
        private readonly IList<FlickrUploadDocument> uploads = new List<FlickrUploadDocument>();
        private readonly IList<EngineFileMetaInfo> files = new List<EngineFileMetaInfo>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="files">A list of files which will be added for publication</param>
        public FlickrPublishingProvider(IList<EngineFileMetaInfo> files, bool isCredentialCheckAllowed)
            : base(AuthLevel.Write, isCredentialCheckAllowed)
        {
            // A null list and an empty list are rejected with the same exception, so a provider
            // always starts with at least one file.
            if (files == null)
            {
                throw new InvalidArgumentException(Resources.FilesArgumentName, Resources.FilesArgumentErrorFormat);
            }
            else if (files.Count == 0)
            {
                throw new InvalidArgumentException(Resources.FilesArgumentName, Resources.FilesArgumentErrorFormat);
            }

            // The caller's items are copied into a private list, so later changes to the caller's
            // list do not affect this provider.
            foreach (EngineFileMetaInfo file in files)
            {
                Files.Add(file);
            }

            IsBatchOrderingEnabled = true;
        }

        /// <summary>
        /// Release all resources
        /// </summary>
        public override void Free()
        {
            // Each delete is tried on its own and failures are ignored, so one locked or missing
            // file does not stop the others from being removed.
            foreach (string generatedItem in generatedPreview)
            {
                try
                {
                    if (File.Exists(generatedItem))
                    {
                        File.Delete(generatedItem);
                    }
                }
                catch
                {
                }
            }

            generatedPreview.Clear();
        }

        /// <summary>
        /// Checks the requested settings of the user
        /// </summary>
		public IList<CheckSettingsVM.MessageTypes> CheckUserSettings()
		{
			IList<CheckSettingsVM.MessageTypes> messages = new List<CheckSettingsVM.MessageTypes>();

			// Only a complete lack of geo permission is reported; the upload code uses the same
			// check to decide whether to send GPS locations.
			if (User.GeoPermissions.GeoPermissions == GeoPermissionType.None)
			{
				messages.Add(CheckSettingsVM.MessageTypes.FlickrGeoSettings);
			}
			
			return messages;
		}

        /// <summary>
        /// Gets user albums
        /// </summary>
        /// <returns></returns>
        public IList<UserAlbumVM> GetAlbums()
        {
            // Fails before calling the service when there is no client or no auth token.
            if (Api == null || string.IsNullOrEmpty(Api.AuthToken))
            {
                throw new ProviderWebException(ProviderWebException.BaseAppSecurityExceptionError,
                    ProviderWebException.ErrorTypes.Security, Resources.BaseAppSecurityExceptionErrorMessage);
            }

            try
            {
                IList<UserAlbumVM> albums = new List<UserAlbumVM>();

                PhotosetCollection albumsList = Api.PhotosetsGetList();

                if (albumsList != null)
                {
                    if (albumsList.Count > 0)
                    {
                        foreach (Photoset flickrSet in albumsList)
                        {
                            albums.Add(new FlickrAlbumVM(flickrSet));
                        }
                    }
                }

                return albums;
            }
            catch (Exception ex)
            {
                // Any service failure, including one from an empty token, reaches the caller as a
                // ProviderWebException through the overridden WrapWebError.
                throw WrapWebError(ProviderWebException.GenericApiError_Code,
                    ProviderWebException.GenericApiError_Message, ex);
            }
        }

        /// <summary>
        /// Set the chosen album
        /// </summary>
        /// <param name="album">The chosen album</param>
        public void SetSelectedAlbum(UserAlbumVM album)
        {
            SelectedAlbum = album;
            return;
        }

        /// <summary>
        /// Gets the chosen album
        /// </summary>
        /// <returns>The chosen album</returns>
        public UserAlbumVM GetSelectedAlbum()
        {
            return SelectedAlbum;
        }

        /// <summary>
        /// Checks the validity of the album name
        /// </summary>
        /// <param name="name">Album name</param>
        /// <returns>returns true if the album name is valid. Otherwise false</returns>
        public bool IsValidName(string name, out string message)
        {
            message = null;

            // An empty name fails with a null message, while a name the Flickr rules reject fails
            // with a translated explanation.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            if (!Ixviro.Web.Social.Flickr.Flickr.IsValidAlbumName(name))
            {
                message = Translator.GetString(Resources.FlickrAlbumNamingMessage);
                return false;
            }

            return true;
        }
		
        /// <summary>
        /// Gets the context of the operation
        /// </summary>
        /// <returns>the context of the operation</returns>
        public OrganizeDocumentContext GetContext()
        {
            OrganizeDocumentContext context = new OrganizeDocumentContext();

            // Default per-file limit of 200 MB (200 × 1024 × 1024 bytes); it applies only when the
            // user status is unknown.
            context.MaxFileWeight = 209715200L;

            foreach (FileFormats format in (new FlickrPublishOperationInfo()).GetSupportedFormats(null))
            {
                context.SupportedFormats.Add(format);
            }

            if (User != null)
            {
                string userMessageBody = null;

                if (User.Status != null)
                {
                    // A known account status replaces the default with the account's remaining
                    // bandwidth and its own per-file maximum.
                    context.MaxEnabledByteSize = User.Status.BandwidthRemaining;
                    context.MaxFileWeight = User.Status.FileSizeMax;

                    if (!User.Status.IsUnlimited)
                    {
                        // Only limited, non-pro accounts get a message; it shows the remaining
                        // bandwidth scaled to a readable unit (for example kilobytes turned into
                        // megabytes) with one decimal.
                        if (!User.Status.IsPro)
                        {
                            double maxWeight = User.Status.BandwidthRemainingKB;

                            FormattingExtensions.WeightInfo weightInfo = FormattingExtensions.GetAdjustedSize(maxWeight, WeightUnits.KiloByte, 1);

                            string weight = weightInfo.Weight.ToString();
                            string unit = Translator.GetString(weightInfo.Unit);

                            userMessageBody = string.Format(Translator.GetString(Resources.UserFlickrStatBasicMessage), weight, unit);
                        }
                    }
                }

                context.UserMessage = userMessageBody;
            }

            return context;
        }
		
        /// <summary>
        ///  Converts the raw list of EngineFileMetaInfo to usable UserDocumentVMs
        /// </summary>
        /// <param name="context">The context of the operation</param>
        /// <param name="rejectedFiles">The rejected file. Null if no file has been rejected</param>
        /// <returns>A list of user documents</returns>
        public IList<UserDocumentVM> GetDocuments(OrganizeDocumentContext context, out IList<RejectedDocumentVM> rejectedFiles)
        {
            try
            {
                IList<UserDocumentVM> documents = new List<UserDocumentVM>();
                List<ServiceProviderBase.PreviewThreadData> tasks = new List<ServiceProviderBase.PreviewThreadData>();
                rejectedFiles = new List<RejectedDocumentVM>();

                // Files are checked in order: missing or unreadable file, unparsable image,
                // unsupported format, too many bytes, too many pixels; the first failure rejects
                // the file and the later checks are skipped.
                foreach (EngineFileMetaInfo file in Files)
                {
                    if (file.File == null || File.Exists(file.FullName) == false)
                    {
                        rejectedFiles.Add(new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.InvalidImageFile));
                        continue;
                    }

                    ImageFileMetaData fileInfo = file.MetaData as ImageFileMetaData;

                    if (fileInfo == null)
                    {
                        // Metadata is parsed only when the file did not already carry it, and the
                        // result is stored on the file so later steps can reuse it.
                        fileInfo = FileMetaDataParser.Parse(file.FullName) as ImageFileMetaData;

                        if (fileInfo == null)
                        {
                            rejectedFiles.Add(new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.InvalidImageFile));
                            continue;
                        }

                        file.File.MetaData = fileInfo;
                    }

                    // With a null context only existence and parsing are checked; format, size and
                    // dimensions are then accepted without limit.
                    if (context != null)
                    {
                        if (context.SupportedFormats.Contains(fileInfo.FileFormat) == false)
                        {
                            rejectedFiles.Add(new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.UnsupportedFormat));
                            continue;
                        }

                        if (context.MaxFileWeight < file.File.File.Length)
                        {
                            rejectedFiles.Add(new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.WeightTooLarge));
                            continue;
                        }

                        if (fileInfo.Width > context.MaxFilePixelSize || fileInfo.Height > context.MaxFilePixelSize)
                        {
                            rejectedFiles.Add(new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.DimensionsTooLarge));
                            continue;
                        }
                    }

                    // Each accepted document starts selected and enabled, and takes the account's
                    // default content type, safety level, search visibility and geo setting.
                    FlickrUserDocumentVM item = new FlickrUserDocumentVM(file)
                    {
                        IsEnabled = true,
                        IsMovable = true,
                        IsSelected = true,
                        ThumbUrl = file.FullName,
                        DocContentType = User.DefaultContentType,
                        DocSafetyLevel = User.DefaultSafetyLevel,
                        IsVisibleInPublicSearch = User.DefaultHiddenFromSearch == HiddenFromSearch.Visible,
                        IsGeoLocationEnabled = User.GeoPermissions.GeoPermissions != GeoPermissionType.None
                    };

                    // Example: a 4000×3000 image exceeds 300×300 and gets a generated preview
                    // path, while a 200×300 image keeps its own path as the thumbnail.
                    if (fileInfo.Width > ThumbSize.Width || fileInfo.Height > ThumbSize.Height)
                    {
                        ServiceProviderBase.PreviewThreadData thumbInfo = new ServiceProviderBase.PreviewThreadData(file, ThumbSize);

                        item.ThumbUrl = thumbInfo.Path;
                        item.IsTemporaryThumb = true;

                        tasks.Add(thumbInfo);
                    }

                    documents.Add(item);
                }

                if (tasks.Count > 0)
                {
                    FlickrPublishingProvider currentInstance = this;

                    // The countdown starts at 1 and gets one extra count per queued preview, so it
                    // cannot reach zero while items are still being queued; the final Signal
                    // releases that starting count and Wait blocks until every preview has
                    // finished.
                    using (CountdownEvent e = new CountdownEvent(1))
                    {
                        foreach (ServiceProviderBase.PreviewThreadData task in tasks)
                        {
                            e.AddCount();
                            ThreadPool.QueueUserWorkItem(
                                state =>
                                {
                                    try
                                    {
                                        currentInstance.ThreadPreviewGenerator(state);
                                    }
                                    finally
                                    {
                                        // Signalling in finally keeps Wait from hanging when a
                                        // preview fails, although ThreadPreviewGenerator already
                                        // catches its own errors.
                                        e.Signal();
                                    }
                                }, task);
                        }

                        e.Signal();
                        e.Wait();
                    }
                }

                return documents;
            }
            catch (Exception ex)
            {
                // Any failure while reading the files, including one from a preview thread,
                // reaches the caller wrapped with the document-checkup code.
                throw WrapWebError(DocumentCheckup_Code, DocumentCheckup_Message, ex);
            }
        }

        /// <summary>
        /// Refreshes the documents in respect to new operation context
        /// </summary>
        /// <param name="documents">The old documents</param>
        /// <param name="context">The new operation context</param>
        /// <returns>The new documents</returns>
        public IList<UserDocumentVM> RefreshDocuments(IList<UserDocumentVM> documents, OrganizeDocumentContext context)
        {
            // Returns a shallow copy of the same documents; the new context is not applied, so
            // documents are not checked again.
            if (documents != null)
            {
                return new List<UserDocumentVM>(documents);
            }

            return null;
        }

        /// <summary>
        /// Set the selected documents
        /// </summary>
        /// <param name="documents">The selected documents</param>
        public void SetSelectedDocuments(IList<UserDocumentVM> documents)
        {
            SelectedDocuments = documents;
            return;
        }

        /// <summary>
        /// Gets selected documents
        /// </summary>
        /// <returns></returns>
        public IList<UserDocumentVM> GetSelectedDocuments()
        {
            return SelectedDocuments;
        }

        private void ThreadPreviewGenerator(object info)
        {
            ServiceProviderBase.PreviewThreadData data = info as ServiceProviderBase.PreviewThreadData;

            if (data == null)
            {
                return;
            }

            try
            {
                // Runs on a pool thread; the path is recorded only after the PNG is written, so
                // Free deletes only files that were created.
                WICBitmapTools.GenerateImagePreview(data.File.FullName, data.Size, data.Path, FileFormats.Png);

                lock (generatedPreview)
                {
                    generatedPreview.Add(data.Path);
                }
            }
            catch (Exception ex)
            {
                // A failed preview is logged as a warning; the document keeps the preview path
                // even though no file was created there.
                ErrorManager.TraceErrorAsync(ex, Resources.UnexpectedError, Resources.FlickrThumbCreationFailureMessage + data.File.FullName, ErrorGravities.Warning);
            }
        }

        public string ProcessingTitle
        {
            get
            {
                return Translator.GetString(Resources.FlickrPublishingProviderProcessingTitle).ToUpperInvariant();
            }
        }

        /// <summary>
        /// Determines if processing order is enabled
        /// </summary>
        public bool IsBatchOrderingEnabled { get; set; }

        /// <summary>
        /// Gets all documents involved in the processing process. Each document will have its own status.
        /// </summary>
        /// <returns>All documents involved in the processing process</returns>
        public IList<BatchDocumentVM> GetBatchDocuments()
        {
            IList<BatchDocumentVM> result = new List<BatchDocumentVM>();

            // A null selection gives an empty list instead of an error.
            foreach (UserDocumentVM item in GetSelectedDocuments() ?? new List<UserDocumentVM>())
            {
                result.Add(new BatchDocumentVM(item));
            }

            return result;
        }

        /// <summary>
        /// Processes the selected documents
        /// </summary>
        /// <param name="documents">Documents which will be processed</param>
        public void ProcessDocuments(IList<BatchDocumentVM> documents)
        {
            // A call made while a batch is running returns at once; otherwise the upload list from
            // any earlier run is emptied.
            if (IsBatchProcessing == false)
            {
                Uploads.Clear();
            }
            else
            {
                return;
            }

            BatchDocuments = documents;

            if (documents == null)
            {
                return;
            }
            else if (documents.Count == 0)
            {
                return;
            }

            // Summary values are reset before the run so that readers never see figures from an
            // earlier batch mixed with this one.
            IsBatchProcessing = true;
            ProcessedFileCount = 0;
            ProcessedFileByteWeight = 0;

            ProcessingDuration = TimeSpan.Zero;

            Stopwatch execTimer = new Stopwatch();

            execTimer.Start();

            // The previous thread pool settings are saved here and restored in finally.
            ThreadUtils.ThreadPoolInfo threadInfo = MultiThreadBatchProgressManager.SetWebThreadContext(MaxThreadCount);

            try
            {
                FlickrPublishingProvider currentInstance = this;

                try
                {
                    // The same countdown pattern as in GetDocuments: an initial count of 1, plus
                    // one per document, released at the end, so Wait returns only after every
                    // upload thread has finished.
                    using (CountdownEvent e = new CountdownEvent(1))
                    {
                        foreach (BatchDocumentVM task in documents)
                        {
                            e.AddCount();
                            ThreadPool.QueueUserWorkItem(
                                state =>
                                {
                                    try
                                    {
                                        currentInstance.ThreadProcessDocument(state);
                                    }
                                    finally
                                    {
                                        e.Signal();
                                    }
                                }, task);
                        }

                        e.Signal();
                        e.Wait();
                    }
                }
                catch (Exception ex)
                {
                    throw WrapWebError(ProcessDocuments_Code, ProcessDocuments_Message, ex);
                }

                try
                {
                    // Album creation waits until after the uploads because the new album needs an
                    // uploaded photo's Id: the first processed document with a non-empty Id is
                    // used. If no upload succeeded, no album is created and its Id stays empty.
                    if (SelectedAlbum.IsNew)
                    {
                        NewFlickrAlbumVM newAlbum = SelectedAlbum as NewFlickrAlbumVM;

                        string descriptionFromDocuments = BatchDocuments.Where(d =>
                        {
                            if (d.State == BatchDocumentVM.States.Processed)
                            {
                                if (string.IsNullOrEmpty(d.Document.Id) == false)
                                {
                                    return true;
                                }
                            }

                            return false;

                        }).Select(d => d.Document.Id).FirstOrDefault();

                        if (string.IsNullOrEmpty(descriptionFromDocuments) == false)
                        {
                            Photoset newAlbumInfo = Api.PhotosetsCreate(newAlbum.Name, newAlbum.Description, descriptionFromDocuments);

                            SelectedAlbum.Id = newAlbumInfo.PhotosetId;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure here is turned into the album-creation error code, which
                    // GetErrorDialog shows as a modal error.
                    throw new ProviderWebException(AlbumCreationFailureErrorCode, ProviderWebException.ErrorTypes.BadRequest, Resources.AlbumCreationFailureErrorMessage, ex);
                }

                // For an existing album the Id is already set; for a new one it is set only when
                // creation succeeded, so an empty Id skips the whole step.
                if (string.IsNullOrEmpty(SelectedAlbum.Id) == false)
                {
                    foreach (BatchDocumentVM doc in BatchDocuments.Where(d =>
                    {
                        if (d.State == BatchDocumentVM.States.Processed)
                        {
                            if (string.IsNullOrEmpty(d.Document.Id) == false)
                            {
                                return true;
                            }
                        }

                        return false;

                    }).ToList())
                    {
                        try
                        {
                            // A failed addition is only traced, so one photo that cannot be added
                            // leaves the others in the album and the document still counts as
                            // processed.
                            Api.PhotosetsAddPhoto(SelectedAlbum.Id, doc.Document.Id);
                        }
                        catch (Exception ex)
                        {
                            Tracer.Info(string.Format(Resources.FlickrUploadAlbumAdditionFailed, doc.Document.Id, SelectedAlbum.Id, ex));
                        }
                    }
                }
            }
            finally
            {
                execTimer.Stop();

                ProcessingDuration = TimeSpan.FromMilliseconds(execTimer.ElapsedMilliseconds);

                MultiThreadBatchProgressManager.SetWebThreadContext(threadInfo);

                // These run even when an exception is propagating, so the summary always describes
                // the documents that were handled before the failure.
                ProcessedDocuments = BatchDocuments.Select(d => d.ToFileExecutionResult()).ToList();

                ProcessedFileCount = BatchDocuments.Count(d => d.State == BatchDocumentVM.States.Processed);

                // The null checks down the chain keep a processed document with no file
                // information from failing the sum; such a document adds nothing to the byte
                // total.
                ProcessedFileByteWeight = BatchDocuments.Where(d =>
                {
                    if (d.State == BatchDocumentVM.States.Processed)
                    {
                        if (d.Document != null)
                        {
                            if (d.Document.File != null)
                            {
                                if (d.Document.File.File != null)
                                {
                                    return true;
                                }
                            }
                        }
                    }

                    return false;

                }).Sum(d => d.Document.File.File.File.Length);

                IsBatchProcessing = false;
            }
        }

        /// <summary>
        /// Aborts the processing of the selected documents.
        /// </summary>
        public void AbortProcessing()
        {
            if (IsBatchProcessing == false)
            {
                return;
            }

            // Documents still waiting are marked Aborted, which makes ThreadProcessDocument skip
            // them once their thread starts.
            foreach (var item in BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Waiting).ToList())
            {
                item.State = BatchDocumentVM.States.Aborted;
            }

            // Uploads already running are stopped through their own clients under the same lock
            // the threads use to add and remove themselves.
            lock (uploadsLock)
            {
                foreach (var item in Uploads)
                {
                    item.AbortUpload();
                }
            }
        }

        /// <summary>
        /// Uploads one document on a pool thread with its own client, registered in Uploads so
        /// that AbortProcessing can stop it. A failed upload is tried again, three times at most;
        /// a document already processed or aborted is left as it is.
        /// </summary>
        private void ThreadProcessDocument(object info)
        {
            var document = info as BatchDocumentVM;

            // The Aborted check is what lets AbortProcessing cancel documents whose threads have
            // not started yet.
            if (document == null || document.State == BatchDocumentVM.States.Processed || document.State == BatchDocumentVM.States.Aborted)
                return;

            document.State = BatchDocumentVM.States.Processing;
            document.Progress = 0;

            // Each upload gets its own client built from the shared credentials, so aborting one
            // upload does not affect the others.
            var api = new Ixviro.Web.Social.Flickr.Flickr(Api.ApiKey, Api.ApiSecret, Api.AuthToken);
            var upload = new FlickrUploadDocument(document, api, ServiceId);
            api.FileProgressChange += Api_FileProgressChange;
            AddUploadDocument(upload);
            try
            {
                var wdoc = (FlickrUserDocumentVM)document.Document;
                var progressInfo = new FileProgressInfo(wdoc.File.FullName, ServiceId, "Upload", 0);

                // Prefix and suffix are joined with newlines only when they are not empty.
                string title = (string.IsNullOrEmpty(wdoc.TitlePrefix) ? "" : wdoc.TitlePrefix + "\n") + wdoc.Title + (string.IsNullOrEmpty(wdoc.TitleSuffix) ? "" : "\n" + wdoc.TitleSuffix);
                string newPhotoId = api.UploadPicture(wdoc.File.FullName, wdoc.File.Format.MimeTypes.FirstOrDefault(), title, wdoc.Description, wdoc.Tags,
                    wdoc.ViewPermission == FlickrPermissionView.Public, false, false, wdoc.DocContentType, wdoc.DocSafetyLevel,
                    wdoc.IsVisibleInPublicSearch ? HiddenFromSearch.Unhidden : HiddenFromSearch.Hidden, progressInfo);

                // A location is sent only when the account allows geo data at all, the document
                // has it enabled and a GPS location exists.
                if (User.GeoPermissions.GeoPermissions != GeoPermissionType.None && wdoc.IsGeoLocationEnabled && wdoc.GpsLocation != null)
                {
                    var coordinates = wdoc.GpsLocation.ToLongitudeLatitude();
                    api.PhotosGeoSetLocation(newPhotoId, coordinates.Latitude, coordinates.Longitude);
                }
                // The new photo Id is stored on the document; ProcessDocuments later reads it to
                // create the album and add photos to it.
                wdoc.Id = newPhotoId;

                document.State = BatchDocumentVM.States.Processed;
            }
            catch (ProcessAbortException ex)
            {
                document.State = BatchDocumentVM.States.Aborted;
                document.Error = ex;
            }
            catch (Exception ex)
            {
                document.State = BatchDocumentVM.States.Error;
                document.Error = ex;
            }
            // Unsubscribing and unregistering happen after both success and failure, because both
            // exceptions are caught above.
            api.FileProgressChange -= Api_FileProgressChange;
            RemoveUploadDocument(upload.Id);

            // If TryCount starts at zero, failures at counts 0 and 1 lead to another attempt, and
            // the third failure (count 2) is final. The retry passes the state guard because Error
            // is neither Processed nor Aborted.
            if (document.State == BatchDocumentVM.States.Error && document.TryCount++ < 2)
                ThreadProcessDocument(info);
        }

        private void Api_FileProgressChange(object sender, EventArgs<FileProgressInfo> e)
        {
            // Raised from upload threads; it forwards each progress report to the shared manager,
            // which updates the matching batch document.
            MultiThreadBatchProgressManager.HandleProgressNotification(BatchDocuments, e.Value, IsBatchOrderingEnabled);
        }

        private void AddUploadDocument(FlickrUploadDocument uploadDocument)
        {
            if (uploadDocument == null) return;

            lock (uploadsLock)
            {
                Uploads.Add(uploadDocument);
            }
        }

        private void RemoveUploadDocument(string uploadDocumentId)
        {
            lock (uploadsLock)
            {
                int i = 0;

                // Removes only the first entry with the given Id; the ids are new GUIDs, so at
                // most one entry matches.
                for (; i < Uploads.Count; i++)
                {
                    if (Uploads[i].Id == uploadDocumentId)
                    {
                        Uploads.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        private void AbortUploadDocument(string uploadDocumentId)
        {
            lock (uploadsLock)
            {
                // The abort runs under the lock, but the removal takes the lock again afterwards
                // in RemoveUploadDocument.
                var uploadDocument = Uploads.Where(u => u.Id == uploadDocumentId).FirstOrDefault();

                if (uploadDocument != null)
                {
                    uploadDocument.AbortUpload();
                }
            }

            RemoveUploadDocument(uploadDocumentId);
        }

        public InteractiveWorkflowVM.DialogErrorInfo GetErrorDialog(Exception ex)
        {
            ProviderWebException pwEx = ex as ProviderWebException;

            if (pwEx != null)
            {
                // Only album-creation failures get a dialog; every other error returns null.
                switch (pwEx.ErrorCode)
                {
                    case AlbumCreationFailureErrorCode:

                        return new InteractiveWorkflowVM.DialogErrorInfo(AlbumCreationFailureErrorCode, InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
                        {
                            Error = pwEx,
                            IsModal = true,
                            Title = Translator.GetString(Resources.TitleErrorNotification),
                            Description = Translator.GetString(Resources.AlbumCreationFailureErrorMessageOnDialog),
                            MessageButtons = UserMessageBoxVM.DialogButtons.Ok
                        };
                }
            }

            return null;
        }

        public bool OnUserDialogResult(InteractiveWorkflowVM.DialogResultInfo results)
        {
            if (results == null)
            {
                return false;
            }

            string type = results.Data;

            // The album-creation result is recognised but nothing is done with it, and the method
            // returns false for every input.
            switch (type)
            {
                case AlbumCreationFailureErrorCode:
                    break;
            }

            return false;
        }

        public IList<FileExecutionResult> ProcessedDocuments
        {
            get;
            private set;
        }

        public int ProcessedFileCount
        {
            get;
            private set;
        }

        public long ProcessedFileByteWeight
        {
            get;
            private set;
        }

        public TimeSpan ProcessingDuration
        {
            get;
            private set;
        }

        protected override ProviderWebException WrapWebError(string code, string message, Exception ex)
        {
            // If the base class does not map the exception, it is still wrapped with the given
            // code and message and an undefined error type.
            return base.WrapWebError(code, message, ex) ?? new ProviderWebException(code, ProviderWebException.ErrorTypes.Undefined, message, ex);
        }

        /// <summary>
        /// Links one batch document to the client uploading it, so the upload can be found by its
        /// Id and stopped.
        /// </summary>
        protected class FlickrUploadDocument
        {
            public string Id
            {
                get;
                private set;
            }

            public BatchDocumentVM Item
            {
                get;
                private set;
            }

            public Ixviro.Web.Social.Flickr.Flickr Uploader
            {
                get;
                private set;
            }

            public string ServiceId
            {
                get;
                private set;
            }

            public FlickrUploadDocument(BatchDocumentVM doc, Ixviro.Web.Social.Flickr.Flickr uploader, string serviceId)
            {
                // A new GUID per upload attempt, so a retried document is registered under a
                // different Id than its failed attempt.
                Guid documentId = Guid.NewGuid();

                this.Id = documentId.ToString();
                this.Item = doc;
                this.Uploader = uploader;
                this.ServiceId = serviceId;
            }

            public void AbortUpload()
            {
                // The abort request names the document's file and service with the "Abort" action,
                // and the upload's own client is asked to stop processing it.
                FileProgressInfo tempProgressInfo = new FileProgressInfo(Item.Document.File.FullName, ServiceId, "Abort", 0);

                Uploader.AbortFileProcess(tempProgressInfo);
            }
        }
    }
}
