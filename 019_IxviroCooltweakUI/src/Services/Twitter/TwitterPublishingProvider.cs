/*
 * Publishes a set of image files to Twitter as one upload plus one status per image. The
 * constructor copies the files. GetContext supplies format and size limits, and GetDocuments turns
 * the files into documents, rejecting those that fail, with thumbnails for large images built on
 * the thread pool. Selected documents are wrapped by GetBatchDocuments, and ProcessDocuments
 * uploads and tweets each one in parallel, routing Api progress events and filling the summary
 * properties. Worker threads share the generatedPreview list under a lock, and BatchDocuments is
 * read by the progress handler and AbortProcessing while a batch runs; Free deletes the generated
 * thumbnails.
 */
namespace Ixviro.Cooltweak.UI.Services.Twitter
{
    using Ixviro.Cooltweak.Common;
    using Ixviro.Cooltweak.Configuration;
    using Ixviro.Cooltweak.Web;
    using Ixviro.Cooltweak.UI.Controls.Publishing;
    using Ixviro.Core.Enums;
    using Ixviro.Core.Exceptions;
    using Ixviro.Core;
    using Ixviro.Core.Utils;
    using Ixviro.Media.IO.Parsers;
    using Ixviro.Media.Metadata.Gps;
    using Ixviro.Media.Metadata;
    using Ixviro.Medias.Tools;
    using Ixviro.Web.Social.Twitter;
    using Ixviro.Web.Social;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;

    public class TwitterPublishingProvider : TwitterAuthenticatedServiceProvider,
                                             IOrganizeDocumentsProvider,
                                             ICheckSettingsProvider,
                                             IShowBatchProgressProvider,
                                             IProcessSummaryProvider
    {

        #region Constants & Fields

        /// <summary>
        /// Images wider or taller than this get a generated preview at this size; smaller ones use
        /// the original file as their thumbnail.
        /// </summary>
        private static readonly Size ThumbSize = new Size(300, 300);
        /// <summary>
        /// Passed to MultiThreadBatchProgressManager.SetWebThreadContext for the duration of
        /// ProcessDocuments; the previous context is restored afterwards.
        /// </summary>
        private static readonly int MaxThreadCount = 8;

        #endregion

        #region Properties

        #region Internal

        /// <summary>
        /// Returns the same list instance as the backing field, so the constructor's adds through
        /// this property fill that field.
        /// </summary>
        protected IList<EngineFileMetaInfo> Files
        {
            get
            {
                return files;
            }
        }
        /// <summary>
        /// Null until SetSelectedDocuments is called; GetBatchDocuments treats null as an empty
        /// selection.
        /// </summary>
        protected IList<UserDocumentVM> SelectedDocuments { get; private set; }

        /// <summary>
        /// Holds the list from the last ProcessDocuments call made while no batch was running, even
        /// when that list is null or empty; the progress handler and AbortProcessing read it.
        /// </summary>
        protected IList<BatchDocumentVM> BatchDocuments { get; private set; }

        #endregion

        #region Public

        public override string Title
        {
            get
            {
                return Translator.GetString(FormultarTitleResources.SHARE_PICTURE_ON_X).ToUpperInvariant();
            }
        }

        public override string WindowTitle
        {
            get
            {
                return InstallSettings.ProductName + Resources.TitleProductSeperator + Title;
            }
        }

        public override string ServiceId
        {
            get
            {
                // Also tags every FileProgressInfo created for uploads and abort requests, so
                // progress and aborts are matched to this provider.
                return "TwitterPublishingProvider.id";
            }
        }

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Paths of thumbnails that were written successfully; pool threads add to it under a lock,
        /// and Free deletes and clears them.
        /// </summary>
        private readonly IList<string> generatedPreview = new List<string>();
        private readonly IList<EngineFileMetaInfo> files = new List<EngineFileMetaInfo>();

        #endregion

        #region Constructors

        /// <summary>
        /// Copies the entries into its own list, so later changes to the caller's list do not
        /// affect this provider; a null or empty list throws before anything is stored.
        /// </summary>
        public TwitterPublishingProvider(IList<EngineFileMetaInfo> files, bool isCredentialCheckAllowed)
            : base(isCredentialCheckAllowed)
        {
            if (files == null || files.Count == 0)
                throw new InvalidArgumentException("files", "process info.files");

            foreach (var file in files)
                Files.Add(file);

            // Passed on with each progress notification to
            // MultiThreadBatchProgressManager.HandleProgressNotification.
            IsBatchOrderingEnabled = true;
        }

        #endregion

        #region Methods

        #region Lifetime control

        /// <summary>
        /// Each delete is tried on its own and failures are swallowed, so one locked file does not
        /// stop the rest; the list is cleared either way, so failed deletes are not tried again.
        /// </summary>
        public override void Free()
        {
            foreach (var item in generatedPreview)
            {
                try
                {
                    if (File.Exists(item))
                    {
                        File.Delete(item);
                    }
                }
                catch
                {
                }
            }

            generatedPreview.Clear();
        }

        #endregion

        #region User settings Methods

        /// <summary>
        /// Only an explicit true for IsGeoEnabled adds the geo message; null or false returns an
        /// empty list.
        /// </summary>
        public IList<CheckSettingsVM.MessageTypes> CheckUserSettings()
        {
            IList<CheckSettingsVM.MessageTypes> result = new List<CheckSettingsVM.MessageTypes>();

            bool? isGeoEnabled = User.User.IsGeoEnabled;

            // Geo check
            if (isGeoEnabled.HasValue && isGeoEnabled.Value)
                result.Add(CheckSettingsVM.MessageTypes.TwitterGeoSettings);

            return result;
        }

        #endregion

        #region IOrganizeDocumentsProvider Members

        /// <summary>
        /// The weight limit defaults to 50 * 1024 * 1024 = 52,428,800 bytes and is replaced by
        /// photo_size_limit when a user configuration is available; MaxFilePixelSize is not set
        /// here and keeps the context's default.
        /// </summary>
        public OrganizeDocumentContext GetContext()
        {
            OrganizeDocumentContext context = new OrganizeDocumentContext
            {
                MaxFileWeight = 50 * 1024 * 1024,
            };

            foreach (var format in new TwitterPublishOperationInfo().GetSupportedFormats(null))
                context.SupportedFormats.Add(format);

            if (User != null)
            {
                if (User.Configuration != null)
                    context.MaxFileWeight = User.Configuration.photo_size_limit;
            }

            return context;
        }

        /// <summary>
        /// Checks each file in order: missing file, not parseable as an image, unsupported format,
        /// too heavy, too large in pixels. The first failure rejects the file, and the last three
        /// checks run only when context is non-null. Any exception, including one from preview
        /// generation, is rethrown through WrapWebError.
        /// </summary>
        public IList<UserDocumentVM> GetDocuments(OrganizeDocumentContext context, out IList<RejectedDocumentVM> rejectedFiles)
        {
            try
            {
                IList<PreviewThreadData> threadData = new List<PreviewThreadData>();
                IList<UserDocumentVM> files = new List<UserDocumentVM>();

                rejectedFiles = new List<RejectedDocumentVM>();

                foreach (var metaInfo in Files)
                {
                    ImageFileMetaData metaData;
                    TwitterUserDocumentVM doc;

                    // A null File and a missing file on disk get the same InvalidImageFile reason
                    // as a file that does not parse as an image.
                    if (metaInfo.File == null || !File.Exists(metaInfo.FullName))
                    {
                        rejectedFiles.Add(new RejectedDocumentVM(metaInfo, OrganizeDocumentsFileErrors.InvalidImageFile));
                        continue;
                    }

                    metaData = metaInfo.MetaData as ImageFileMetaData;

                    if (metaData == null)
                    {
                        metaData = FileMetaDataParser.Parse(metaInfo.FullName) as ImageFileMetaData;

                        if (metaData == null)
                        {
                            // Only images allowed
                            rejectedFiles.Add(new RejectedDocumentVM(metaInfo, OrganizeDocumentsFileErrors.InvalidImageFile));
                            continue;
                        }

                        // Stores the parsed metadata on metaInfo.File.
                        metaInfo.File.MetaData = metaData;
                    }

                    if (context != null)
                    {
                        if (!context.SupportedFormats.Contains(metaData.FileFormat))
                        {
                            rejectedFiles.Add(new RejectedDocumentVM(metaInfo, OrganizeDocumentsFileErrors.UnsupportedFormat));
                            continue;
                        }

                        // Compares the byte length against the limit; for example a 60 MiB file
                        // under the default 50 MiB limit is rejected with WeightTooLarge.
                        if (metaInfo.File.File.Length > context.MaxFileWeight)
                        {
                            rejectedFiles.Add(new RejectedDocumentVM(metaInfo, OrganizeDocumentsFileErrors.WeightTooLarge));
                            continue;
                        }

                        if (metaData.Width > context.MaxFilePixelSize ||
                            metaData.Height > context.MaxFilePixelSize)
                        {
                            rejectedFiles.Add(new RejectedDocumentVM(metaInfo, OrganizeDocumentsFileErrors.DimensionsTooLarge));
                            continue;
                        }
                    }

                    // Every accepted document starts enabled, movable and selected, with the
                    // original file as its thumbnail.
                    doc = new TwitterUserDocumentVM(metaInfo)
                    {
                        IsEnabled = true,
                        IsMovable = true,
                        IsSelected = true,
                        ThumbUrl = metaInfo.FullName,
                        IsGeoLocationEnabled = User.User.IsGeoEnabled ?? false,
                        MaxStatusLength = User.GetStatusMaxLength(true),
                    };

                    // For example a 4000x3000 image exceeds 300 on both sides, so its thumbnail
                    // switches to the preview path and is marked temporary, while a 300x200 image
                    // keeps the original. The path is assigned before the preview file exists; it
                    // is written below.
                    if (metaData.Width > ThumbSize.Width ||
                        metaData.Height > ThumbSize.Height)
                    {
                        PreviewThreadData data = new PreviewThreadData(metaInfo, ThumbSize);

                        doc.ThumbUrl = data.Path;
                        doc.IsTemporaryThumb = true;

                        threadData.Add(data);
                    }

                    files.Add(doc);
                }

                if (threadData.Count > 0)
                {
                    // The count starts at 1 so it cannot reach zero while items are still being
                    // queued. Each item adds one, and each worker signals in finally so a failure
                    // still counts down. With three previews the count goes 1 to 4, the workers
                    // bring it back to 1, and the final Signal reaches 0 and releases Wait.
                    using (var evt = new CountdownEvent(1))
                    {
                        foreach (var data in threadData)
                        {
                            evt.AddCount();
                            ThreadPool.QueueUserWorkItem(state =>
                                {
                                    try
                                    {
                                        ThreadPreviewGenerator(state);
                                    }
                                    finally
                                    {
                                        evt.Signal();
                                    }
                                },
                                data);
                        }

                        evt.Signal();
                        evt.Wait();
                    }
                }

                return files;
            } catch (Exception ex)
            {
                throw WrapWebError(FormultarActions.TwitterGetDocumentsError, FormultarCommonErrors.CannotAccessWebservices, ex);
            }
        }

        /// <summary>
        /// Returns a new list holding the same document objects, or null for null input; context is
        /// not used.
        /// </summary>
        public IList<UserDocumentVM> RefreshDocuments(IList<UserDocumentVM> documents, OrganizeDocumentContext context)
        {
            if (documents != null)
                return new List<UserDocumentVM>(documents);

            return null;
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
        /// Failures are traced at low gravity and swallowed, so the document keeps the preview path
        /// as its thumbnail even when nothing was written. The path is recorded only after a
        /// successful write, so Free deletes only files this code produced; the lock is needed
        /// because several pool threads add at once.
        /// </summary>
        private void ThreadPreviewGenerator(object info)
        {
            PreviewThreadData data = info as PreviewThreadData;

            if (data == null)
                return;

            try
            {
                WICBitmapTools.GenerateImagePreview(data.File.FullName, data.Size, data.Path, FileFormats.Undefined);
                lock (generatedPreview)
                    generatedPreview.Add(data.Path);
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, FormultarActions.GeneratePreviewError, FormultarCommonErrors.CannotGeneratePreview + data.File.FullName, ErrorGravities.Low);
            }
        }

        #endregion

        #region IShowBatchProgressProvider Members

        public string ProcessingTitle { get { return Translator.GetString(TwitterActions.PublishingPicturesOnTwitter).ToUpperInvariant(); } }

        public bool IsBatchProcessing { get; private set; }

        public bool IsBatchOrderingEnabled { get; set; }

        /// <summary>
        /// Wraps each selected document in a new BatchDocumentVM; with no selection the result is
        /// empty.
        /// </summary>
        public IList<BatchDocumentVM> GetBatchDocuments()
        {
            IList<BatchDocumentVM> result = new List<BatchDocumentVM>();

            foreach (var doc in GetSelectedDocuments() ?? new List<UserDocumentVM>())
                result.Add(new BatchDocumentVM(doc));

            return result;
        }

        /// <summary>
        /// Blocks until every document has finished. A call made while a batch is running returns
        /// without doing anything; a null or empty list only replaces BatchDocuments and leaves the
        /// summary values as they were.
        /// </summary>
        public void ProcessDocuments(IList<BatchDocumentVM> documents)
        {
            ThreadUtils.ThreadPoolInfo previousContext;

            if (!IsBatchProcessing)
            {
                BatchDocuments = documents;

                if (documents != null && documents.Count != 0)
                {
                    #region Setup

                    #region Progress initialize

                    // Subscribed before any work starts so every upload's progress reaches the
                    // batch manager; the finally block removes it.
                    Api.FileProgressChange += new EventHandler<EventArgs<FileProgressInfo>>(Api_FileProgressChange);

                    #endregion

                    // While true, AbortProcessing acts and further ProcessDocuments calls are
                    // ignored; the finally block resets it.
                    IsBatchProcessing = true;

                    #region Progress Info

                    ProcessedFileCount = 0;
                    ProcessedFileByteWeight = 0;
                    ProcessingDuration = TimeSpan.Zero;
                    Stopwatch sw = new Stopwatch();

                    #endregion

                    sw.Start();

                    #endregion

                    // The returned context is kept so the finally block can restore it even when
                    // processing throws.
                    previousContext = MultiThreadBatchProgressManager.SetWebThreadContext(MaxThreadCount);

                    try
                    {
                        #region Work
                        // Same countdown pattern as in GetDocuments: the initial count of 1 is
                        // released only after every document has been queued.
                        using (CountdownEvent evt = new CountdownEvent(1))
                        {
                            foreach (BatchDocumentVM document in documents)
                            {
                                evt.AddCount();
                                ThreadPool.QueueUserWorkItem(state =>
                                    {
                                        try
                                        {
                                            ThreadProcessDocument(state);
                                        }
                                        finally
                                        {
                                            evt.Signal();
                                        }
                                    },
                                    document);
                            }

                            evt.Signal();
                            evt.Wait();
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Per-document failures are caught inside ThreadProcessDocument, so this
                        // mainly covers queueing and waiting; the finally block still restores
                        // state and fills the summary.
                        throw WrapWebError(TwitterActions.TwitterBatchShareError, FormultarCommonErrors.CannotAccessWebservices, ex);
                    }
                    finally
                    {
                        #region Progress yield

                        sw.Stop();

                        // ElapsedMilliseconds is whole milliseconds, so fractions are dropped.
                        ProcessingDuration = TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds);

                        Api.FileProgressChange -= new EventHandler<EventArgs<FileProgressInfo>>(Api_FileProgressChange);

                        MultiThreadBatchProgressManager.SetWebThreadContext(previousContext);

                        #endregion

                        #region Results
                        // Computed only after Wait returns, so no worker is still changing states.
                        // The byte total counts only Processed documents whose file chain is fully
                        // non-null.
                        ProcessedDocuments = BatchDocuments.Select(d=>d.ToFileExecutionResult()).ToList();
                        ProcessedFileCount = BatchDocuments.Count(d => d.State == BatchDocumentVM.States.Processed);
                        ProcessedFileByteWeight = BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processed && d.Document != null && d.Document.File != null && d.Document.File.File != null).Sum(d => d.Document.File.File.File.Length);
                        #endregion

                        #region Completion

                        IsBatchProcessing = false;
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Documents still Waiting are marked Aborted, which ThreadProcessDocument checks on entry
        /// and then skips. Documents already Processing get an abort request through the Api
        /// instead; each ToList takes a snapshot while workers keep changing states.
        /// </summary>
        public void AbortProcessing()
        {
            if (!IsBatchProcessing)
                return;

            foreach (BatchDocumentVM document in BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Waiting).ToList())
            {
                document.State = BatchDocumentVM.States.Aborted;
            }

            foreach (BatchDocumentVM document in BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processing).ToList())
            {
                Api.AbortFileProcess(new FileProgressInfo(document.Document.File.FullName, ServiceId, FormultarActions.SendTweet, 0));
            }
        }

        /// <summary>
        /// Runs on a pool thread for one document: it uploads the media, then posts a status that
        /// references the uploaded media id, and retries on error.
        /// </summary>
        private void ThreadProcessDocument(object info)
        {
            if (info is BatchDocumentVM)
            {
                BatchDocumentVM doc = (BatchDocumentVM)info;
                TwitterUserDocumentVM twitterDoc;
                TwitterFileUploadData upInfo;
                TwitterFileUploadInfo status;
                FileUploadInfo.States state;
                string statusString;
                GeoLocation.LongitudeLatitude pos;
                int maxSize;
                double? latitude, longitude;

                // Only try processing if not previously processed
                if (doc.State == BatchDocumentVM.States.Processed || doc.State == BatchDocumentVM.States.Aborted)
                    return;

                doc.State = BatchDocumentVM.States.Processing;
                doc.Progress = 0;

                try
                {
                    #region Prepare

                    twitterDoc = doc.Document as TwitterUserDocumentVM;
                    upInfo = new TwitterFileUploadData(twitterDoc.File.FullName);

                    upInfo.ProgressInfo = new FileProgressInfo(upInfo.FilePath, ServiceId, FormultarActions.UploadMedia, 0);

                    #endregion

                    #region Upload

                    status = Api.UploadMedia(upInfo);
                    state = status.State;

                    // Success maps to Processed and Error to Error; any other upload state counts
                    // as Aborted.
                    switch (state)
                    {
                        case FileUploadInfo.States.Success:
                            doc.State = BatchDocumentVM.States.Processed;
                            break;
                        case FileUploadInfo.States.Error:
                            doc.State = BatchDocumentVM.States.Error;
                            break;
                        default:
                            doc.State = BatchDocumentVM.States.Aborted;
                            break;
                    }

                    // Copied whatever the outcome, so a successful upload stores status.Error too.
                    doc.Error = status.Error;

                    #endregion

                    if (doc.State == BatchDocumentVM.States.Processed)
                    {
                        #region Status creation

                        // For example prefix "Hi", message "look" and suffix "#x" give "Hi look
                        // #x"; an empty prefix or suffix adds no space.
                        statusString = (string.IsNullOrEmpty(twitterDoc.MessagePrefix) ? "" : twitterDoc.MessagePrefix + " ");
                        statusString += twitterDoc.Message + (string.IsNullOrEmpty(twitterDoc.MessageSuffix) ? "" : " " + twitterDoc.MessageSuffix);
                        maxSize = User.GetStatusMaxLength(true);

                        // Only strings longer than the user's status limit are cut, word by word,
                        // with TwitterConstants.StatusEllipsis.
                        if (statusString.Length > maxSize)
                            statusString = statusString.WordWiseCut(maxSize, TwitterConstants.StatusEllipsis);

                        #endregion

                        #region Publishing

                        // Coordinates are sent only when the document has a GPS location, and the
                        // location flag is true only when both values are present.
                        if (twitterDoc.GpsLocation == null)
                        {
                            latitude = null;
                            longitude = null;
                        }
                        else
                        {
                            pos = twitterDoc.GpsLocation.ToLongitudeLatitude();
                            latitude = pos.Latitude;
                            longitude = pos.Longitude;
                        }

                        // Publish status
                        if (Api.SendTweet(statusString, twitterDoc.IsSensitive, null, latitude, longitude,
                            latitude.HasValue && longitude.HasValue, null, new List<string>() { status.Media.MediaId }) == null)
                        {
                            // A null result from SendTweet is turned into an exception, which the
                            // catch below records as Error, so the retry uploads the media again.
                            throw new Exception(Translator.GetString(TwitterActions.TwitterPublishStatusError));
                        }

                        #endregion
                    }
                }
                catch (ProcessAbortException ex)
                {
                    // Abort exceptions mark the document Aborted, which the retry check below
                    // ignores.
                    doc.State = BatchDocumentVM.States.Aborted;
                    doc.Error = ex;
                }
                catch (Exception ex)
                {
                    doc.State = BatchDocumentVM.States.Error;
                    doc.Error = ex;
                }

                // Errors retry by calling this method again on the same thread; the Error state
                // passes the entry check. A document whose TryCount starts at 0 gets three
                // attempts, since the third failure makes the count 3.
                if (doc.State == BatchDocumentVM.States.Error)
                {
                    if (++doc.TryCount < 3)
                        ThreadProcessDocument(info);
                }

            }
        }

        /// <summary>
        /// Runs on whichever thread the Api raises the event and forwards the notification,
        /// together with the current batch list, to the shared progress manager.
        /// </summary>
        private void Api_FileProgressChange(object sender, EventArgs<FileProgressInfo> e)
        {
            MultiThreadBatchProgressManager.HandleProgressNotification(BatchDocuments, e.Value, IsBatchOrderingEnabled);
        }

        #endregion

        #region IProcessSummaryProvider Members

        /// <summary>
        /// Null until the first non-empty batch finishes; set in ProcessDocuments' finally block,
        /// even after a failure.
        /// </summary>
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

        #endregion

        #endregion
    }
}
