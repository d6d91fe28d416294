/*
 * Turns a list of local image files into documents for the Web500px API and uploads them. The
 * constructor copies the files. GetContext sets the upload limits, and GetDocuments checks each
 * file against them. For large images, GetDocuments also writes thumbnails in parallel and records
 * their paths so Free can delete them. After the selection is stored, GetBatchDocuments wraps it
 * in reverse order. ProcessDocuments then uploads the batch on pool threads, forwards Api progress
 * events and fills the summary properties. AbortProcessing works only while ProcessDocuments is
 * running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Web.Social;
using Ixviro.Web.Social.Web500px;
using Ixviro.Media.Metadata;
using System.Windows;
using System.IO;
using Ixviro.Medias.Tools;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using System.Threading;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.UI.Controls.Publishing;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Web.Social.Exceptions;
using Ixviro.Web;
using System.Diagnostics;
using Ixviro.Cooltweak.Common;
using Ixviro.Media.IO.Parsers;

namespace Ixviro.Cooltweak.UI.Services.Web500px {
    public partial class Web500pxPublishingProvider : Web500pxAuthenticatedServiceProvider, IOrganizeDocumentsProvider, ICheckSettingsProvider, IAuthenticationProvider, IShowBatchProgressProvider, IProcessSummaryProvider, IWorkflowBase {

        #region Constant

        /// <summary>
        /// An image wider or taller than this gets a generated preview file; a smaller image uses
        /// the original file as its thumbnail.
        /// </summary>
        private static readonly Size ThumbSize = new Size(300, 300);
        /// <summary>
        /// Passed to MultiThreadBatchProgressManager.SetWebThreadContext for the length of one
        /// ProcessDocuments run; the previous context is restored afterwards.
        /// </summary>
        private static readonly Int32 MaxThreadCount = 8;

        #endregion

        #region Fields

        /// <summary>
        /// The list of already generated preview image for cleaning.
        /// </summary>
        private readonly IList<String> generatedPreview = new List<String>();

        #endregion

        #region Properties

        /// <summary>
        /// Holds a copy of the constructor's list, so later changes to the caller's list do not
        /// reach GetDocuments.
        /// </summary>
        protected IList<EngineFileMetaInfo> Files { get { return files; } }
        private readonly IList<EngineFileMetaInfo> files = new List<EngineFileMetaInfo>();

        /// <summary>
        /// The selected documents for processing.
        /// </summary>
        protected IList<UserDocumentVM> SelectedDocuments { get; private set; }

        /// <summary>
        /// The documents created with <see cref="GetBatchDocuments"/>.
        /// </summary>
        protected IList<BatchDocumentVM> BatchDocuments { get; private set; }

        /// <summary>
        /// Set before upload threads start and cleared in ProcessDocuments' finally block. A second
        /// ProcessDocuments call during a run does nothing, and AbortProcessing does nothing
        /// outside a run.
        /// </summary>
        public Boolean IsBatchProcessing { get; private set; }

        #endregion

        #region IAuthenticationProvider Members

        /// <summary>
        /// Gets the title of the provider.
        /// </summary>
        /// <value>The title.</value>
        public override String Title { get { return Translator.GetString("Web500pxPanel.Title.TXT").ToUpperInvariant(); } }

        public override String WindowTitle { get { return InstallSettings.ProductName + " - " + Language.TranslatableStrings.SOCIAL + " - " + Title; } }

        #endregion

        #region ISocialServiceProvider Members

        public override String ServiceId { get { return Web500pxAPI.ServiceID; } }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Throws InvalidArgumentException when files is null or empty, so Files always holds at
        /// least one entry.
        /// </summary>
        public Web500pxPublishingProvider(IList<EngineFileMetaInfo> files, Boolean isCredentialCheckAllowed) : base(isCredentialCheckAllowed) {

            if (files == null || files.Count == 0) {
                throw new InvalidArgumentException("files", "ArgumentNullOrEmpty");
            }

            foreach (var file in files) {
                Files.Add(file);
            }

            // Batch ordering starts enabled; the flag is handed to HandleProgressNotification with
            // every progress event.
            IsBatchOrderingEnabled = true;
        }

        #endregion

        #region Methods

        #region IWorkflowServiceProvider Members

        /// <summary>
        /// <see cref="IWorkflowServiceProvider.Free"/>
        /// </summary>
        public override void Free() {

            // Each delete has its own empty catch, so a locked or vanished preview does not stop
            // the rest from being removed.
            foreach (var file in generatedPreview) {
                try {
                    if (File.Exists(file)) {
                        File.Delete(file);
                    }
                }
                catch { }
            }

            // Emptied after the loop, so a second Free call has nothing left to delete.
            generatedPreview.Clear();
        }

        #endregion

        #region IWorkflow Members

        /// <summary>
        /// <see cref="ICheckSettingsProvider.HandleUserDialogResult"/>
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public override Boolean HandleUserDialogResult(InteractiveWorkflowVM.DialogResultInfo result) {

            // A null result counts as not handled.
            if (result == null) {
                return false;
            }

            // Only the "NoUserUse" message is handled here: Retry restarts the workflow and Close
            // quits. Other messages and buttons go to the base class, and true is returned only
            // for the two handled buttons.
            if (result.MessageId != "NoUserUse") {
                return base.HandleUserDialogResult(result);
            }

            switch (result.Button) {
                case UserMessageBoxVM.DialogButtons.Retry:
                    OnWorkflowRestartRequest(null);
                    break;
                case UserMessageBoxVM.DialogButtons.Close:
                    OnWorkflowQuitRequest();
                    break;
                default:
                    return base.HandleUserDialogResult(result);
            }

            return true;
        }

        #endregion

        #region ICheckSettingsProvider Members

        /// <summary>
        /// The only check is whether Api exists; an empty list means no settings problem was found.
        /// </summary>
        public IList<CheckSettingsVM.MessageTypes> CheckUserSettings() {

            var list = new List<CheckSettingsVM.MessageTypes>();

            if (Api == null) {
                list.Add(CheckSettingsVM.MessageTypes.Web500pxMandatoryPermissionMissing);
            }

            return list;
        }

        #endregion

        #region IOrganizeDocumentsProvider Members

        /// <summary>
        /// 52428800 bytes is 50 × 1024 × 1024, which GetDocuments uses as the per-file weight
        /// limit.
        /// </summary>
        private const Int64 contextUploadLimit = 52428800;

        public OrganizeDocumentContext GetContext() {

            var context = new OrganizeDocumentContext { MaxFileWeight = contextUploadLimit };

            foreach (var format in new Web500pxPublishOperationInfo().GetSupportedFormats(null)) {
                context.SupportedFormats.Add(format);
            }

            // upload_limit becomes the selectable document count. A nonzero limit shows the
            // remaining count. A zero limit shows the quota-exceeded message only when a renew
            // date is known, formatted as day.month.year.
            if (User != null && User.User != null && User.User.upload_limit.HasValue) {

                context.MaxSelectableDocuments = User.User.upload_limit.Value;
                if (User.User.upload_limit.Value != 0) {
                    context.UserMessage = String.Format(Translator.GetString("PHOTO_UPLOAD_LIMIT"), User.User.upload_limit.Value);
                }
                else if (User.User.UploadLimitRenewDate.HasValue) {
                    context.UserMessage = String.Format(Translator.GetString("DENIED_UPLOAD_QUOTA_EXCEEDED"), User.User.UploadLimitRenewDate.Value.ToString("dd.MM.yyyy"));
                }
            }

            return context;
        }

        /// <summary>
        /// Each file is rejected at the first failing check, in this order: missing file, metadata
        /// not readable as an image, unsupported format, too heavy, too many pixels. The last three
        /// checks are skipped when context is null. Thumbnails are generated before returning, so
        /// the returned ThumbUrl paths exist unless generation failed.
        /// </summary>
        public IList<UserDocumentVM> GetDocuments(OrganizeDocumentContext context, out IList<RejectedDocumentVM> rejectedFiles) {

            try {

                IList<UserDocumentVM> files = new List<UserDocumentVM>();
                var generatePreviews = new List<PreviewThreadData>();

                rejectedFiles = new List<RejectedDocumentVM>();

                foreach (var f in Files) {

                    if (f.File == null || !File.Exists(f.FullName)) {
                        rejectedFiles.Add(new RejectedDocumentVM(f, OrganizeDocumentsFileErrors.InvalidImageFile));
                        continue;
                    }

                    // Metadata parsed here is stored on f.File, so the parse is not repeated for
                    // the same file object.
                    var metaData = f.MetaData as ImageFileMetaData;
                    if (metaData == null) {
                        metaData = FileMetaDataParser.Parse(f.FullName) as ImageFileMetaData;
                        if (metaData == null) {
                            rejectedFiles.Add(new RejectedDocumentVM(f, OrganizeDocumentsFileErrors.InvalidImageFile));
                            continue;
                        }
                        f.File.MetaData = metaData;
                    }

                    if (context != null) {

                        if (!context.SupportedFormats.Contains(metaData.FileFormat)) {
                            rejectedFiles.Add(new RejectedDocumentVM(f, OrganizeDocumentsFileErrors.UnsupportedFormat));
                            continue;
                        }

                        // Example: with the 50 MiB limit, a 60,000,000-byte file exceeds 52428800
                        // and is rejected as WeightTooLarge.
                        if (f.File.File.Length > context.MaxFileWeight) {
                            rejectedFiles.Add(new RejectedDocumentVM(f, OrganizeDocumentsFileErrors.WeightTooLarge));
                            continue;
                        }

                        if (metaData.Width > context.MaxFilePixelSize || metaData.Height > context.MaxFilePixelSize) {
                            rejectedFiles.Add(new RejectedDocumentVM(f, OrganizeDocumentsFileErrors.DimensionsTooLarge));
                            continue;
                        }
                    }

                    // The thumbnail first points at the original file and is replaced below when
                    // the image exceeds ThumbSize.
                    var doc = new Web500pxUserDocumentVM(f) {
                        IsEnabled = true,
                        IsMovable = true,
                        IsSelected = true,
                        ThumbUrl = f.FullName,
                    };

                    // Example: a 1200×800 image exceeds 300 in both dimensions and gets a preview;
                    // a 300×200 image does not and keeps the original file as its thumbnail.
                    if (metaData.Width > ThumbSize.Width || metaData.Height > ThumbSize.Height) {
                        // The preview path is assigned to the document before the file exists; the
                        // file itself is written after the loop by ThreadPreviewGenerator.
                        var previewData = new PreviewThreadData(f, ThumbSize);
                        doc.ThumbUrl = previewData.Path;
                        doc.IsTemporaryThumb = true;
                        generatePreviews.Add(previewData);
                    }

                    files.Add(doc);
                }

                if (generatePreviews.Count > 0) {
                    // The count starts at 1 so it cannot reach zero while work is still being
                    // queued. Each queued item adds one and signals in its finally block, and the
                    // Signal after the loop removes the starting count. Example: three previews
                    // take the count 1→4, and four signals bring it to 0, releasing Wait.
                    using (var pool = new CountdownEvent(1)) {
                        foreach (var info in generatePreviews) {
                            pool.AddCount();
                            ThreadPool.QueueUserWorkItem(state => {
                                try {
                                    ThreadPreviewGenerator(state);
                                }
                                finally {
                                    pool.Signal();
                                }
                            }, info);
                        }

                        pool.Signal();
                        pool.Wait();
                    }
                }

                return files;

            }
            catch (Exception ex) {
                // Any failure, including a parse or file error, is rethrown wrapped with the
                // file-fetch message.
                throw WrapWebError("List Photos", Language.TranslatableStrings.FILE_FETCH_FILE_ERROR, ex);
            }
        }

        /// <summary>
        /// Returns a new list holding the same document objects; a null input gives null.
        /// </summary>
        public IList<UserDocumentVM> RefreshDocuments(IList<UserDocumentVM> documents, OrganizeDocumentContext context) {

            if (documents != null) {
                return new List<UserDocumentVM>(documents);
            }

            return null;
        }

        public void SetSelectedDocuments(IList<UserDocumentVM> documents) {

            SelectedDocuments = documents;
        }

        public IList<UserDocumentVM> GetSelectedDocuments() {

            return SelectedDocuments;
        }

        /// <summary>
        /// Runs on a pool thread. An existing preview file is not regenerated but is still
        /// recorded, so Free deletes it.
        /// </summary>
        private void ThreadPreviewGenerator(Object info) {

            var data = info as PreviewThreadData;
            if (data == null) {
                return;
            }

            try {
                if (!File.Exists(data.Path)) {
                    WICBitmapTools.GenerateImagePreview(data.File.FullName, data.Size, data.Path, FileFormats.Undefined);
                }
                // Several pool threads add to this list at once, so access is locked; Free reads
                // it after generation has finished.
                lock (generatedPreview) {
                    generatedPreview.Add(data.Path);
                }
            }
            catch (Exception ex) {
                // Errors are traced instead of thrown, so one failed preview does not fail
                // GetDocuments; its path is then not recorded for deletion.
                ErrorManager.TraceErrorAsync(ex, Language.TranslatableStrings.SERIOUS_ERROR, Language.TranslatableStrings.Web500px_ERROR_GENERATE_PREVIEW + data.File.FullName, ErrorGravities.Error);
            }
        }

        #endregion

        #region IShowBatchProgressProvider Members

        public String ProcessingTitle { get { return Translator.GetString("Web500pxPanel.Publish.Title.TXT").ToUpperInvariant(); } }

        public Boolean IsBatchOrderingEnabled { get; set; }

        /// <summary>
        /// A null selection gives an empty batch. The order is reversed, so a selection [A, B, C]
        /// becomes the batch [C, B, A].
        /// </summary>
        public IList<BatchDocumentVM> GetBatchDocuments() {

            IList<BatchDocumentVM> batch = new List<BatchDocumentVM>();

            foreach (var doc in GetSelectedDocuments() ?? new List<UserDocumentVM>()) {
                batch.Add(new BatchDocumentVM(doc));
            }

            batch = batch.Reverse().ToList();

            return batch;
        }

        /// <summary>
        /// BatchDocuments is assigned before the empty check, so AbortProcessing and the progress
        /// handler always see the latest batch.
        /// </summary>
        public void ProcessDocuments(IList<BatchDocumentVM> documents) {
            if (!IsBatchProcessing) {

                BatchDocuments = documents;

                if (documents == null || documents.Count == 0) {
                    return;
                }

                // Summary values are reset so they never mix totals from an earlier run.
                ProcessedFileCount = 0;
                ProcessedFileByteWeight = 0;
                ProcessingDuration = new TimeSpan(0);
                var processTimer = new Stopwatch();

                // Subscribed before any upload starts and removed in finally, so progress is
                // forwarded only during this run.
                Api.FileProgressChange += Api_FileProgressChange;
                IsBatchProcessing = true;

                processTimer.Start();

                // The previous context is kept and restored in finally, whether the uploads
                // succeed or throw.
                var oldContext = MultiThreadBatchProgressManager.SetWebThreadContext(MaxThreadCount);

                try {

                    // Start parallel threads and processs documents

                    using (var pool = new CountdownEvent(1)) {

                        // Same countdown pattern as the previews. The caller blocks until every
                        // document is finished, including retries, because ThreadProcessDocument
                        // retries on its own thread.
                        foreach (var doc in documents) {
                            pool.AddCount();
                            ThreadPool.QueueUserWorkItem(state => {
                                try {
                                    ThreadProcessDocument(state);
                                }
                                finally {
                                    pool.Signal();
                                }
                            }, doc);
                        }

                        pool.Signal();
                        pool.Wait();
                    }
                }
                catch (Exception ex) {
                    throw WrapWebError(Language.TranslatableStrings.WIN_ERROR, Language.TranslatableStrings.FILE_UPLOAD_ERROR_GENERIC, ex);
                }
                finally {

                    processTimer.Stop();
                    // Computed in finally, so the summary reflects partial results even when the
                    // batch throws.
                    ProcessedDocuments = BatchDocuments.Select(d => d.ToFileExecutionResult()).ToList();
                    ProcessedFileCount = BatchDocuments.Count(d => d.State == BatchDocumentVM.States.Processed);
                    // Only documents in Processed state count, and a document whose file chain has
                    // a null link is skipped instead of throwing.
                    ProcessedFileByteWeight = BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processed && d.Document != null && d.Document.File != null && d.Document.File.File != null).Sum(d => d.Document.File.File.File.Length);

                    Api.FileProgressChange -= Api_FileProgressChange;
                    ProcessingDuration = TimeSpan.FromMilliseconds(processTimer.ElapsedMilliseconds);
                    MultiThreadBatchProgressManager.SetWebThreadContext(oldContext);

                    IsBatchProcessing = false;
                }
            }
        }

        public void AbortProcessing() {

            if (!IsBatchProcessing) {
                return;
            }

            // Waiting documents become Aborted; ThreadProcessDocument skips them when their pool
            // item runs.
            foreach (var doc in BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Waiting).ToList()) {
                doc.State = BatchDocumentVM.States.Aborted;
            }

            // Documents already uploading are not changed here. Api is asked to abort their file,
            // identified by full path, which can end in a ProcessAbortException in
            // ThreadProcessDocument.
            foreach (var doc in BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processing).ToList()) {
                Api.AbortFileProcess(new FileProgressInfo(doc.Document.File.FullName, ServiceId, "conversionaborted", 0));
            }
        }

        /// <summary>
        /// Uploads one document on a pool thread; a document already processed or aborted is left
        /// as it is. Failures are kept in the document's State and Error, and a failed upload is
        /// tried again, three times at most.
        /// </summary>
        private void ThreadProcessDocument(object info) {

            var batch = info as BatchDocumentVM;
            // Besides the State rules in the summary, a null or non-batch argument is ignored.
            if (batch == null || batch.State == BatchDocumentVM.States.Processed || batch.State == BatchDocumentVM.States.Aborted) {
                return;
            }

            batch.State = BatchDocumentVM.States.Processing;
            // Progress is reset on every attempt, so a retry starts again from zero.
            batch.Progress = 0;

            try {
                var document = (Web500pxUserDocumentVM)batch.Document;

                // Prefix and suffix are joined with newlines only when they are not empty.
                var description = (String.IsNullOrEmpty(document.DescriptionPrefix) ? "" : document.DescriptionPrefix + "\n") +
                    document.Description +
                    (String.IsNullOrEmpty(document.DescriptionSuffix) ? "" : "\n" + document.DescriptionSuffix);

                var data = new Web500pxFileUploadData(document.File.FullName) {
                    Category = document.Category,
                    Description = description,
                    Privacy = document.Privacy,
                    Title = document.Title,
                    Tags = document.Tags
                };

                // Coordinates are set only when the document has a location; otherwise the upload
                // data keeps its defaults.
                if (document.GpsLocation != null) {
                    var coordinates = document.GpsLocation.ToLongitudeLatitude();
                    data.Latitude = coordinates.Latitude;
                    data.Longitude = coordinates.Longitude;
                }

                var uploadInfo = Api.UploadPhoto(data);
                // Processed, Success and Finished all count as processed. Error stays an error,
                // and any other state is treated as aborted. The returned Error is copied in every
                // case.
                switch (uploadInfo.State) {
                    case FileUploadInfo.States.Processed:
                    case FileUploadInfo.States.Success:
                    case FileUploadInfo.States.Finished:
                        batch.State = BatchDocumentVM.States.Processed;
                        break;
                    case FileUploadInfo.States.Error:
                        batch.State = BatchDocumentVM.States.Error;
                        break;
                    default:
                        batch.State = BatchDocumentVM.States.Aborted;
                        break;
                }
                batch.Error = uploadInfo.Error;
            }
            catch (ProcessAbortException ex) {
                // An abort becomes Aborted rather than Error, so it is never retried below.
                batch.State = BatchDocumentVM.States.Aborted;
                batch.Error = ex;
            }
            catch (Exception ex) {
                batch.State = BatchDocumentVM.States.Error;
                batch.Error = ex;
            }

            // TryCount is read before it is incremented. Starting from 0: the first failure
            // compares 0<2 and retries, the second compares 1<2 and retries, and the third
            // compares 2<2 and stops, giving three attempts in all.
            if (batch.State == BatchDocumentVM.States.Error && batch.TryCount++ < 2) {
                ThreadProcessDocument(info);
            }
        }

        /// <summary>
        /// Occurs when file processing progress
        /// </summary>
        /// <param name="sender"><see cref="Api"/></param>
        /// <param name="e">The <see cref="FileProgressInfo"/> as <see cref="EventArgs&lt;T&gt;.Value"/> instance containing the event data.</param>
        private void Api_FileProgressChange(object sender, EventArgs<FileProgressInfo> e) {
            // Raised on whichever thread Api uses. The whole batch and the ordering flag are
            // handed to the manager, which matches the notification to its document.
            MultiThreadBatchProgressManager.HandleProgressNotification(BatchDocuments, e.Value, IsBatchOrderingEnabled);
        }

        #endregion

        #region IProcessSummaryProvider Members

        /// <summary>
        /// ProcessedDocuments and the three values below are filled in ProcessDocuments' finally
        /// block and stay unset until the first non-empty run ends.
        /// </summary>
        public IList<FileExecutionResult> ProcessedDocuments { get; private set; }

        public Int32 ProcessedFileCount { get; private set; }

        public Int64 ProcessedFileByteWeight { get; private set; }

        public TimeSpan ProcessingDuration { get; private set; }

        #endregion

        #endregion
    }
}
