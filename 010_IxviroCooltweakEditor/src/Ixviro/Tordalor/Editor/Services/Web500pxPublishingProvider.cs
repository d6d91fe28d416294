/*
 * Turns a list of files into 500px uploads in two phases. GetDocuments filters the files against
 * the limits from GetContext, builds one editable document per accepted file and writes scaled
 * previews in parallel; the organizer then hands its choice back through SetSelectedDocuments.
 * GetBatchDocuments wraps that choice in batch items, and ProcessDocuments uploads them on
 * thread-pool workers through the Api set up by the base class at login. It blocks until every
 * item finishes, then fills the summary properties. AbortProcessing can run alongside it to cancel
 * items, and Free deletes the previews written earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.IO;
using System.Diagnostics;
using Ixviro.Tordalor.Configuration;
using Ixviro.Tordalor.Localization;
using Ixviro.Media.Metadata.Gps.GeoLocation;
using Ixviro.Web.Social;
using Ixviro.Web.Social.Web500px;
using Ixviro.Tordalor.Editor.Controls.Publishing;
using Ixviro.Media.Metadata;
using Ixviro.Medias.Tools;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;

namespace Ixviro.Tordalor.Editor.Services
{
    /// <summary>
    /// Gestionnaire 500px
    /// </summary>
    public class Web500pxPublishingProvider : Web500pxAuthenticatedServiceProvider, IOrganizeDocumentsProvider, IShowBatchProgressProvider
    {
        #region Fields

        /// <summary>
        /// Taile des thumb générés
        /// </summary>
        static readonly Size ThumbSize = new Size(300, 300);

        /// <summary>
        /// Nb de thread max pour l'envoi des documents
        /// </summary>
        static readonly int MaxThreadCount = 8;

        /// <summary>
        /// Paths of previews that were written successfully, kept so Free can delete them; worker
        /// threads add to it under a lock on the list itself.
        /// </summary>
        readonly IList<String> generatedPreview = new List<String>();
        /// <summary>
        /// Backing list for Files, filled once by the constructor.
        /// </summary>
        readonly IList<FileMetaInfo> files = new List<FileMetaInfo>();

        #endregion

        #region Abstracts

        /// <summary>
        /// Fichiers à publier
        /// </summary>
        protected IList<FileMetaInfo> Files { get { return files; } }

        /// <summary>
        /// Documents sélectionnés dans la dernière étape de l'organiseur
        /// </summary>
        protected IList<UserDocumentVM> SelectedDocuments { get; private set; }

        #endregion

        #region IShowProcessProvider implementation

        public override string Title
        {
            // Translated text, upper-cased with invariant culture rules.
            get { return Translator.GetString("Web500pxPublishingProvider_Title").ToUpperInvariant(); }
        }

        public override string WindowTitle
        {
            get { return InstallSettings.ProductName + " - " + Title; }
        }

        /// <summary>
        /// This id tags the Api client and the progress info passed when aborting an upload.
        /// </summary>
        public override String ServiceId
        {
            get { return "500px.Publishing"; }
        }

        #endregion

        #region IProcess

        /// <summary>
        /// Documents sélectionnés pour l'envoi
        /// </summary>
        protected IList<BatchDocumentVM> BatchDocuments { get; private set; }

        /// <summary>
        /// En cours d'envoi ?
        /// </summary>
        public bool IsBatchProcessing { get; private set; }

        #endregion

        #region IShowProcess implementation

        public string ProcessingTitle
        {
            get { return Translator.GetString("Web500pxPublishingProvider_ProcessTitle").ToUpperInvariant(); }
        }

        public bool IsBatchOrderingEnabled { get; set; }

        /// <summary>
        /// Wraps each selected document in a batch item and returns them in reverse selection
        /// order: a selection of A, B, C yields C, B, A. A null selection gives an empty list.
        /// </summary>
        public IList<BatchDocumentVM> GetBatchDocuments()
        {
            IList<BatchDocumentVM> documents = new List<BatchDocumentVM>();
            foreach (UserDocumentVM document in this.GetSelectedDocuments() ?? new List<UserDocumentVM>())
                documents.Add(new BatchDocumentVM(document));

            documents = documents.Reverse().ToList();

            return documents;
        }

        /// <summary>
        /// Blocks the caller until every queued upload has finished, failed or been aborted. A
        /// second call while a batch runs returns at once.
        /// </summary>
        public void ProcessDocuments(IList<BatchDocumentVM> documents)
        {
            if (IsBatchProcessing)
                return;

            // Stored before the empty check, so AbortProcessing and the progress handler always
            // see the latest list.
            this.BatchDocuments = documents;
            if (documents == null || documents.Count == 0)
                return;

            // Progress from the Api is forwarded while the batch runs and unsubscribed in the
            // finally block.
            this.Api.FileProgressChange += Api_FileProgressChange;

            this.IsBatchProcessing = true;
            ProcessedFileCount = 0;
            ProcessedFileByteWeight = 0;
            ProcessingDuration = TimeSpan.Zero;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Switches the thread pool to the web context with up to MaxThreadCount threads; the
            // previous settings are returned here and restored in the finally block.
            ThreadUtils.ThreadPoolInfo threadInfo = MultiThreadBatchProgressManager.SetWebThreadContext(MaxThreadCount);

            try
            {
            // Envoi des documents
            WaitCallback waitCallback = null;
            // The count starts at 1 so it cannot reach zero while items are still being queued.
            // The Signal after the loop releases that extra count, and Wait then returns only
            // after each worker has signalled. Without it, a fast worker could bring the count to
            // zero, and the next AddCount would throw.
            using (CountdownEvent countDown = new CountdownEvent(1))
            {
                foreach (BatchDocumentVM batch in documents)
                {
                    countDown.AddCount();
                    // One delegate is created on the first pass and reused for every item; the
                    // batch item travels as the work item's state.
                    if (waitCallback == null)
                        waitCallback = (state) =>
                                       {
                                           try
                                           {
                                               ThreadProcessDocument(state);
                                           }
                                           finally
                                           {
                                               countDown.Signal();
                                           }
                                       };
                    ThreadPool.QueueUserWorkItem(waitCallback, batch);
                }
                countDown.Signal();
                countDown.Wait();
            }
            }
            catch (Exception ex)
            {
                // Any failure in the queuing loop is rethrown under a single error code; failures
                // inside an upload are caught per item and never reach this block.
                throw WrapWebError("Web500pxPublishingProvider_00004", "Erreur globale lors du traitement des documents", ex);
            }
            finally
            {
                stopwatch.Stop();

                // The summaries are computed here, so they are filled even when the batch ends
                // with an exception.
                ProcessedDocuments = BatchDocuments.Select(d => d.ToFileExecutionResult()).ToList();
                ProcessedFileCount = BatchDocuments.Count(d => d.State == BatchDocumentVM.States.Processed);
                // Only Processed items count, and only those whose file chain is non-null; for
                // example, two processed files of 2 MB and 3 MB give 5 MB.
                ProcessedFileByteWeight =
                    BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processed && d.Document != null && d.Document.File != null && d.Document.File.File != null).Sum(d => d.Document.File.File.Length);
                ProcessingDuration = TimeSpan.FromMilliseconds(stopwatch.ElapsedMilliseconds);

                MultiThreadBatchProgressManager.SetWebThreadContext(threadInfo);

                this.Api.FileProgressChange -= Api_FileProgressChange;
                IsBatchProcessing = false;
            }
        }

        /// <summary>
        /// Does nothing unless a batch is running. Waiting items are only re-labelled, because
        /// ThreadProcessDocument skips Aborted items when a worker picks them up. Running uploads
        /// are cancelled through the Api by file path and service id, and ThreadProcessDocument
        /// maps the outcome, whether an Aborted result or a ProcessAbortException, to Aborted.
        /// </summary>
        public void AbortProcessing()
        {
            if (!IsBatchProcessing)
                return;

            // maj etat waitting
            foreach (var batch in BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Waiting).ToList())
                batch.State = BatchDocumentVM.States.Aborted;

            // maj etat processing
            foreach (var batch in BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processing).ToList())
                Api.AbortFileProcess(new FileProgressInfo(batch.Document.File.File.FullName, ServiceId, "Upload", 0));
        }

        /// <summary>
        /// Runs on a pool thread for one batch item. Items already Processed or Aborted are
        /// skipped; Error items are not, which lets the retry at the end call this method again.
        /// </summary>
        private void ThreadProcessDocument(object info)
        {
            var batch = info as BatchDocumentVM;
            if (batch == null || batch.State == BatchDocumentVM.States.Processed || batch.State == BatchDocumentVM.States.Aborted)
                return;

            batch.State = BatchDocumentVM.States.Processing;
            batch.Progress = 0;

            try
            {
                // Upload fields come from the 500px document; other document types fail the cast
                // and end up as errors through the generic catch.
                Web500pxUserDocumentVM document = batch.Document as Web500pxUserDocumentVM;

                // description
                string description =
                    (String.IsNullOrEmpty(document.DescriptionPrefix) ? "" : document.DescriptionPrefix + "\n") +
                    document.Description +
                    (String.IsNullOrEmpty(document.DescriptionSuffix) ? "" : "\n" + document.DescriptionSuffix);

                // données pour l'API
                Web500pxFileUploadData data = new Web500pxFileUploadData(document.File.File.FullName)
                {
                    Category = document.Category,
                    Description = description,
                    Privacy = document.Privacy,
                    Title = document.Title,
                    Tags = document.Tags
                };

                // Geolocalisation
                if (document.GpsLocation != null)
                {
                    // Coordinates are sent only when the document has a location.
                    LongitudeLatitude gpsFile = document.GpsLocation.ToLongitudeLatitude();
                    data.Latitude = gpsFile.Latitude;
                    data.Longitude = gpsFile.Longitude;
                }

                // publication
                var uploadInfo = Api.UploadPhoto(data);
                // Maps the API outcome onto the batch state; any state not listed is treated as
                // Aborted.
                switch (uploadInfo.State)
                {
                    case Web500pxFileUploadInfo.States.Processed:
                        batch.State = BatchDocumentVM.States.Processed;
                        break;
                    case Web500pxFileUploadInfo.States.Error:
                        batch.State = BatchDocumentVM.States.Error;
                        break;
                    case Web500pxFileUploadInfo.States.Aborted:
                        batch.State = BatchDocumentVM.States.Aborted;
                        break;
                    default:
                        batch.State = BatchDocumentVM.States.Aborted;
                        break;
                }
                // Copied for every outcome, including success.
                batch.Error = uploadInfo.Error;
            }
            catch (ProcessAbortException ex)
            {
                batch.State = BatchDocumentVM.States.Aborted;
                batch.Error = ex;
            }
            catch (Exception ex)
            {
                batch.State = BatchDocumentVM.States.Error;
                batch.Error = ex;
            }

            // Retries recursively on the same thread. TryCount is compared before it is
            // incremented, so if it starts at 0 the item gets three attempts in all: counts 0 and
            // 1 retry, count 2 stops.
            if (batch.State == BatchDocumentVM.States.Error)
            {
                if (batch.TryCount++ >= 2)
                    return;

                ThreadProcessDocument(info);
            }
        }

        void Api_FileProgressChange(object sender, EventArgs<FileProgressInfo> e)
        {
            // Passes each notification, together with the current batch list and the ordering
            // flag, to the shared progress manager.
            MultiThreadBatchProgressManager.HandleProgressNotification(BatchDocuments, e.Value, IsBatchOrderingEnabled);
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="files">Fichiers à publier</param>
        public Web500pxPublishingProvider(IList<FileMetaInfo> files, bool isCredentialCheckAllowed)
            : base(isCredentialCheckAllowed)
        {
            // An empty list is refused just as a null one is.
            if (files == null || files.Count == 0)
                throw new InvalidArgumentException("Web500pxPublishingProvider_00001", "Aucun fichier à publier n'a été transmis");

            foreach (var file in files)
                Files.Add(file);

            // Batch ordering is on by default; callers can switch it off through the public
            // setter.
            IsBatchOrderingEnabled = true;
        }
        #endregion

        #region IWorkflowServiceProvider Impl.

        /// <summary>
        /// Libère le service
        /// </summary>
        public override void Free()
        {
            // on libère les previews générées durant la manipulation des documents
            foreach (string preview in generatedPreview)
            {
                // Each deletion is tried on its own and failures are ignored, so one locked file
                // does not stop the others from being removed.
                try
                {
                    if (File.Exists(preview))
                        File.Delete(preview);
                }
                catch { }
            }
            // Cleared even when some deletions failed, so those paths are not tried again.
            generatedPreview.Clear();
        }
        #endregion

        #region IOrganizeDocumentsProvider implementation

        /// <summary>
        /// Builds the limits that GetDocuments applies: files up to 50 MiB (52,428,800 bytes) in
        /// the formats the publish operation supports.
        /// </summary>
        public OrganizeDocumentContext GetContext()
        {
            // construction du contexte
            OrganizeDocumentContext context = new OrganizeDocumentContext()
            {
                MaxFileWeight = 50 * 1024 * 1024,
            };

            Web500pxPublishOperationInfo infoOp = new Web500pxPublishOperationInfo();
            foreach (FileFormats fileFormat in infoOp.GetSupportedFormats())
                context.SupportedFormats.Add(fileFormat);

            // The upload quota is applied only when user data with a limit has been loaded. With a
            // limit of 0 and a known renewal date, the message shows that date in the "f" (full
            // date, short time) format; otherwise it shows the remaining count.
            if (this.User != null && this.User.Data != null && this.User.Data.upload_limit != null)
            {
                context.MaxSelectableDocuments = this.User.Data.upload_limit.Value;
                if (User.Data.upload_limit == 0 && User.Data.UploadLimitRenewDate != null)
                    context.UserMessage = String.Format(Translator.GetString("Web500pxPublishingProvider_LimitedSubscriptionDate"), User.Data.UploadLimitRenewDate.Value.ToString("f"));
                else
                    context.UserMessage = String.Format(Translator.GetString("Web500pxPublishingProvider_LimitedSubscription"), User.Data.upload_limit.Value);
            }

            return context;
        }

        /// <summary>
        /// Checks every file, returns one document per accepted file and reports each rejected file
        /// with the first reason that applied. Previews are written in parallel, and the method
        /// returns only after all of them are done. Any failure is rethrown under a single error
        /// code.
        /// </summary>
        public IList<UserDocumentVM> GetDocuments(OrganizeDocumentContext context, out IList<KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>> rejectedFiles)
        {
            try
            {
                IList<UserDocumentVM> result = new List<UserDocumentVM>();
                var previews = new List<PreviewThreadData>();

                rejectedFiles = new List<KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>>();

                // analyse des fichiers
                foreach (FileMetaInfo file in Files)
                {
                    // A missing file record or a file no longer on disk counts as an invalid
                    // image.
                    if (file.File == null || !File.Exists(file.File.FullName))
                    {
                        rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.InvalidImageFile));
                        continue;
                    }

                    ImageFileMetaData metaData = file.MetaData as ImageFileMetaData;
                    if (metaData == null)
                    {
                        // si aucunes infos, lecture du fichier
                        var fileData = FileMetatDataParser.Parse(file.File.FullName);
                        // Metadata read here is stored back on the file, so later calls skip the
                        // parsing.
                        metaData = fileData as ImageFileMetaData;
                        if (metaData == null)
                        {
                            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.InvalidImageFile));
                            continue;
                        }
                        file.MetaData = metaData;
                    }

                    // vérif du contexte
                    if (context != null)
                    {
                        // The checks run in the order format, weight, pixel size; a file that
                        // fails several is reported only for the first.
                        if (!context.SupportedFormats.Contains(metaData.FileFormat))
                        {
                            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.UnsupportedFormat));
                            continue;
                        }

                        if (file.File.Length > context.MaxFileWeight)
                        {
                            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.WeightTooLarge));
                            continue;
                        }

                        if (metaData.Width > context.MaxFilePixelSize || metaData.Height > context.MaxFilePixelSize)
                        {
                            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.DimensionsTooLarge));
                            continue;
                        }
                    }

                    // construction document
                    var documentVM = new Web500pxUserDocumentVM(file)
                    {
                        IsEnabled = true,
                        IsMovable = true,
                        IsSelected = true,
                        ThumbUrl = file.File.FullName
                    };

                    // Images larger than 300 pixels on either side get a preview next to the
                    // original file, named after it: "a.jpg" becomes "a.jpg_thumb.png". Smaller
                    // images use the original file as their thumbnail.
                    if (metaData.Width > ThumbSize.Width || metaData.Height > ThumbSize.Height)
                    {
                        documentVM.ThumbUrl += "_thumb.png";
                        documentVM.IsTemporaryThumb = true;
                        previews.Add(new PreviewThreadData()
                        {
                            File = file,
                            Size = ThumbSize,
                            Path = documentVM.ThumbUrl
                        });
                    }

                    result.Add(documentVM);
                }

                // génération des previews
                if (previews.Count > 0)
                {
                    WaitCallback waitCallback = null;
                    // Same counting pattern as in ProcessDocuments: the initial count of 1 keeps
                    // the event open until all previews are queued.
                    using (CountdownEvent countDown = new CountdownEvent(1))
                    {
                        foreach (PreviewThreadData previewData in previews)
                        {
                            countDown.AddCount();
                            if (waitCallback == null)
                                waitCallback = (state) =>
                                               {
                                                   try
                                                   {
                                                       ThreadPreviewGenerator(state);
                                                   }
                                                   finally
                                                   {
                                                       countDown.Signal();
                                                   }
                                               };
                            ThreadPool.QueueUserWorkItem(waitCallback, previewData);
                        }
                        countDown.Signal();
                        countDown.Wait();
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw WrapWebError("Web500pxPublishingProvider_00002", "Erreur lors du chargement des documents", ex);
            }
        }

        public void SetSelectedDocuments(IList<UserDocumentVM> documents)
        {
            // Stores the organizer's final choice; GetBatchDocuments reads it back.
            SelectedDocuments = documents;
        }

        public IList<UserDocumentVM> GetSelectedDocuments()
        {
            return SelectedDocuments;
        }

        private void ThreadPreviewGenerator(object info)
        {
            PreviewThreadData previewData = info as PreviewThreadData;
            if (previewData == null)
                return;
            try
            {
                // On failure the error is only traced, the path is not recorded, and Free will not
                // try to delete it. The document keeps its thumbnail path either way.
                WICBitmapTools.GenerateImagePreview(previewData.File.File.FullName, previewData.Size, previewData.Path);
                // Several workers add to the shared list at once, hence the lock.
                lock (generatedPreview)
                    generatedPreview.Add(previewData.Path);
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, "Web500pxPublishingProvider_00003", "Erreur lors de la génération de la preview du document " + previewData.File.File.FullName);
            }
        }
        #endregion

        #region IShowBatchProgressProvider implementation

        /// <summary>
        /// These four values are filled at the end of each ProcessDocuments run.
        /// </summary>
        public IList<FileExecutionResult> ProcessedDocuments { get; private set; }
        public int ProcessedFileCount { get; private set; }
        public long ProcessedFileByteWeight { get; private set; }
        public TimeSpan ProcessingDuration { get; private set; }

        #endregion
    }
}
