/*
 * Turns a fixed set of image files into Twitter documents and publishes them as tweets with media.
 * GetDocuments filters the files against the limits from GetContext, builds one
 * TwitterUserDocumentVM per accepted file, and generates preview images on thread-pool threads,
 * blocking until all of them are done. The caller then hands the chosen documents back through
 * SetSelectedDocuments. GetBatchDocuments wraps that selection, and ProcessDocuments uploads each
 * item on the thread pool, retrying errors, while progress events from the shared Api are routed
 * to the batch list. When the batch ends, the summary properties are filled from the document
 * states, and Free deletes the preview files recorded along the way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;

using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Logging;
using Ixviro.Core.Utils;
using Ixviro.Core.Utils.Extensions;
using Ixviro.Core.WebServices;
using Ixviro.Core.Enums;

using Ixviro.Web.Social;
using Ixviro.Web.Social.Twitter;

using Ixviro.Medias.Tools;

using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;

using Ixviro.Tordalor.Configuration;
using Ixviro.Tordalor.Configuration.Serialization;
using Ixviro.Tordalor.Editor.ViewModels;
using Ixviro.Tordalor.Editor.Dialogs;
using Ixviro.Tordalor.Editor.Helpers;
using Ixviro.Tordalor.Editor.Localization;
using Ixviro.Tordalor.Editor.Controls;
using Ixviro.Tordalor.Editor.Controls.Publishing;

using Ixviro.Messaging.Objects;

namespace Ixviro.Tordalor.Editor.Services
{
    /// <summary>
    /// Gère la publication de documents sur Twitter
    /// </summary>
    public class TwitterPublishingProvider : TwitterAuthenticatedServiceProvider, ICheckSettingsProvider, IAuthenticationProvider, IOrganizeDocumentsProvider, IShowBatchProgressProvider, IProcessSummaryProvider
    {
        #region Properties

        /// <summary>
        /// 300 pixels x 300 pixels
        /// </summary>
        private static readonly System.Windows.Size ThumbSize = new System.Windows.Size(300, 300);

        /// <summary>
        /// Upper bound handed to MultiThreadBatchProgressManager.SetWebThreadContext for the
        /// duration of ProcessDocuments; the previous context is put back afterwards.
        /// </summary>
        private static readonly Int32 MaxThreadCount = 8;

        /// <summary>
        /// Exposes the provider's own list filled in the constructor, so adding or removing entries
        /// in the caller's list later does not change what GetDocuments sees.
        /// </summary>
        protected IList<FileMetaInfo> Files { get { return this.files; } }

        protected IList<UserDocumentVM> SelectedDocuments { get; private set; }
        
        protected IList<BatchDocumentVM> BatchDocuments { get; private set; }
        
        /// <summary>
        /// The localized title is upper-cased with the invariant culture, so the casing does not
        /// depend on the current UI culture.
        /// </summary>
        public override String Title { get { return Translator.GetString("TwitterPublishingProvider_Title").ToUpperInvariant(); } }

        public override String WindowTitle { get { return InstallSettings.ProductName + " - " + this.Title; } }
                
        public override String ServiceId { get { return "Twitter.Publishing"; } }
        
        /// <summary>
        /// True only while ProcessDocuments is running; it makes a second call during a batch
        /// return at once and lets AbortProcessing act only during a batch.
        /// </summary>
        public Boolean IsBatchProcessing { get; private set; }

        #endregion

        #region Initialisation

        /// <summary>
        /// Paths of previews that ThreadPreviewGenerator actually wrote; several pool threads add
        /// to it under a lock on this list, and Free empties it.
        /// </summary>
        private readonly IList<String> generatedPreview = new List<String>();

        private readonly IList<FileMetaInfo> files = new List<FileMetaInfo>();
        
        /// <summary>
        /// A null or empty list is rejected with InvalidArgumentException, so later steps always
        /// have at least one input file.
        /// </summary>
        public TwitterPublishingProvider(IList<FileMetaInfo> files, Boolean isCredentialCheckAllowed) : base(isCredentialCheckAllowed)
        {
            if (files == null || files.Count == 0)
            {
                throw new InvalidArgumentException("TwitterPublishingProvider_00001", "Aucun fichier à publier n'a été transmis");
            }

            // Entries are copied one by one into the provider's own list; the FileMetaInfo objects
            // themselves stay shared with the caller, and GetDocuments may set their MetaData.
            foreach (var file in files)
            {
                this.Files.Add(file);
            }
            
            // Progress ordering is on by default; the flag is passed with every progress
            // notification in Api_FileProgressChange.
            this.IsBatchOrderingEnabled = true;
        }
        
        /// <summary>
        /// Cleanup is best effort: each recorded preview is deleted if it still exists, and any
        /// failure is swallowed so that one failing delete does not stop the others. The list is
        /// cleared afterwards, so a second call does nothing.
        /// </summary>
        public override void Free()
        {
            foreach (var file in this.generatedPreview)
            {
                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                catch
                {
                    //Ne rien faire
                }
            }

            this.generatedPreview.Clear();
        }
        
        #endregion

        #region CheckSettingsProvider
        
        /// <summary>
        /// Verifie les paramètres utilisateur
        /// </summary>
        /// <returns></returns>
        public IList<Editor.Controls.Publishing.CheckSettingsVM.MessageTypes> CheckUserSettings()
        {
            // An empty list means there is no warning to show.
            IList<Editor.Controls.Publishing.CheckSettingsVM.MessageTypes> results = new List<Editor.Controls.Publishing.CheckSettingsVM.MessageTypes>();

            // Only an explicit false produces the geolocation warning; when the user's setting has
            // no value, nothing is reported.
            if (this.User.Data.IsGeoEnabled.HasValue && this.User.Data.IsGeoEnabled.Value == false)
            {
                results.Add(Editor.Controls.Publishing.CheckSettingsVM.MessageTypes.TwitterGeoSettings);
            }

            return results;
        }
        
        #endregion

        #region IOrganizeDocumentsProvider Members

        /// <summary>
        /// Builds the filter that GetDocuments applies: the supported formats come from
        /// TwitterPublishOperationInfo, and the byte limit starts at a built-in default.
        /// </summary>
        public OrganizeDocumentContext GetContext()
        {
            var context = new OrganizeDocumentContext { MaxFileWeight = 52428800 };

            OperationInfo operationInfo = new TwitterPublishOperationInfo();

            foreach (var format in operationInfo.GetSupportedFormats(null))
            {
                context.SupportedFormats.Add(format);
            }

            // When the authenticated user's configuration is loaded, its photo_size_limit replaces
            // the default byte limit.
            if (this.User != null && this.User.Configuration != null)
            {
                context.MaxFileWeight = this.User.Configuration.photo_size_limit;
            }

            return context;
        }

        /// <summary>
        /// Returns one document per accepted file, in input order, and lists every rejected file
        /// with the first check it failed. The checks run in this order: the file exists, then its
        /// image metadata can be read (and is cached on the FileMetaInfo when parsed here), then,
        /// only when a context is given, the format, the byte size and the pixel size. Any
        /// exception is rethrown wrapped by WrapWebError.
        /// </summary>
        public IList<UserDocumentVM> GetDocuments(OrganizeDocumentContext context, out IList<KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>> rejectedFiles)
        {
            try
            {
                var results = new List<UserDocumentVM>(); 

                //Définition des fichiers qui seront finalement retournés
                var datas = new List<ServiceProviderBase.PreviewThreadData>();

                //Les fichiers rejetés par le filtre
                rejectedFiles = new List<KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>>();

                //Filtrage des fichiers
                foreach (var file in Files)
                {
                    //Vérifier que le fichier est bien un fichier valide
                    if (file.File == null || !System.IO.File.Exists(file.File.FullName))
                    {
                        // A missing file is reported as InvalidImageFile, the same code used when
                        // its metadata cannot be parsed.
                        rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.InvalidImageFile));

                        continue;
                    }

                    //Déserializer les infos du fichiers
                    var mediaInfo = file.MetaData as ImageFileMetaData;

                    //Si les métadonnées ne sont pas disponibles
                    if (mediaInfo == null)
                    {
                        //Essayer de les charger à la volé
                        mediaInfo = FileMetatDataParser.Parse(file.File.FullName) as ImageFileMetaData;

                        //Si le chargement a échoué, aller au fichier suivant
                        if (mediaInfo == null)
                        {
                            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.InvalidImageFile));

                            continue;
                        }

                        //Enregistrer les métadonnées
                        file.MetaData = mediaInfo;
                    }

                    //Vérification si il y a un filtrage des fichiers
                    if (context != null)
                    {
                        //Vérifier que le format est supporté par twitter
                        if (context.SupportedFormats.Contains(mediaInfo.FileFormat) == false)
                        {
                            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.UnsupportedFormat));

                            continue;
                        }

                        // The comparison is in bytes against the context limit, so a file exactly
                        // at the limit is accepted.
                        if (file.File.Length > context.MaxFileWeight)
                        {
                            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.WeightTooLarge));

                            continue;
                        }

                        // The pixel limit applies to each side separately. With a limit of, say,
                        // 4096, a 5000 x 100 image is rejected even though its area is small.
                        if (mediaInfo.Width > context.MaxFilePixelSize || mediaInfo.Height > context.MaxFilePixelSize)
                        {
                            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.DimensionsTooLarge));

                            continue;
                        }
                    }

                    #region Définition d'un document utilisateur sur twitter

                    // Every accepted document starts enabled, movable and selected, and shows the
                    // original file as its thumbnail until the size check below swaps in a
                    // generated preview. Geolocation is on only when the user's setting is
                    // explicitly true.
                    var userDocument = new TwitterUserDocumentVM(file)
                    {
                        IsEnabled = true,
                        IsMovable = true,
                        IsSelected = true,
                        ThumbUrl = file.File.FullName,
                        IsGeoLocationEnabled = this.User.Data.IsGeoEnabled.HasValue && this.User.Data.IsGeoEnabled.Value,
                    };

                    //Si le fichier est plus grand que la taille de la preview
                    if (mediaInfo.Width > ThumbSize.Width || mediaInfo.Height > ThumbSize.Height)
                    {
                        //Ajouter thumb à la fin afin de ne pas générer le thumb dans le même fichier que le document
                        userDocument.ThumbUrl += "_thumb.png";

                        //Forcer la validation de l'existance du thumb
                        userDocument.IsTemporaryThumb = true;

                        //Déclarer la génération du thumb
                        datas.Add(new ServiceProviderBase.PreviewThreadData { File = file, Size = ThumbSize, Path = userDocument.ThumbUrl });
                    }

                    #endregion

                    // The document is added whether or not a preview was scheduled. A 1200 x 800
                    // photo exceeds 300 on one side, so it gets a generated preview at its own
                    // path plus the suffix. A 300 x 200 photo keeps the original file as its
                    // thumbnail.
                    results.Add(userDocument);
                }

                //Vérifier
                if (datas.Count > 0)
                {
                    #region Création des thumb

                    // One delegate is created on the first item and reused for all of them; it
                    // captures the countdown below and signals it in finally, so a preview that
                    // throws still releases the wait.
                    WaitCallback actionCallback = null;

                    // The countdown starts at 1 so it cannot reach zero while items are still
                    // being queued; otherwise a fast work item could drop it to zero and make the
                    // next AddCount throw. The extra count is released by the Signal after the
                    // loop, and Wait then blocks until every queued preview has finished. Example:
                    // three previews raise the count from 1 to 4; the three item signals plus the
                    // final one bring it back to 0.
                    using (var mutex = new CountdownEvent(1))
                    {
                        //Démarrage de chacun des threads
                        foreach (var data in datas)
                        {
                            mutex.AddCount();

                            if (actionCallback == null)
                            {
                                actionCallback = (state) =>
                                    {
                                        try
                                        {
                                            ThreadPreviewGenerator(state);
                                        }
                                        finally
                                        {
                                            mutex.Signal();
                                        }
                                    };
                            }
                            
                            System.Threading.ThreadPool.QueueUserWorkItem(actionCallback, data);
                        }

                        //Indiquer qu'il n'y aura plus de thread
                        mutex.Signal();

                        //Attendre que tout les threads se soient terminés
                        mutex.Wait();

                    }

                    #endregion
                }

                // This is reached only after every preview has been attempted; preview errors are
                // traced, not thrown, so their documents are still returned with the preview path
                // set.
                return results;
            }
            catch (Exception ex)
            {
                // Every failure in the filtering or the preview scheduling is surfaced under this
                // same error code.
                throw WrapWebError("TwitterPublishingProvider_00002", "Erreur lors du chargement des documents", ex);
            }
        }

        /// <summary>
        /// Stores the caller's list reference as is; GetBatchDocuments reads it later.
        /// </summary>
        public void SetSelectedDocuments(IList<UserDocumentVM> documents)
        {
            this.SelectedDocuments = documents;
        }

        public IList<UserDocumentVM> GetSelectedDocuments()
        {
            return this.SelectedDocuments;
        }

        /// <summary>
        /// Pool callback for one preview; state that is not a PreviewThreadData is ignored. The
        /// path is recorded for Free only after GenerateImagePreview returns without throwing.
        /// </summary>
        private void ThreadPreviewGenerator(Object info)
        {
            var data = info as ServiceProviderBase.PreviewThreadData;

            if (data == null)
            {
                return;
            }

            try
            {
                WICBitmapTools.GenerateImagePreview(data.File.File.FullName, data.Size, data.Path, FileFormats.JPEG);

                // The lock is needed because several previews can finish at the same time, and
                // List<T> does not support concurrent Add.
                lock (this.generatedPreview)
                {
                    this.generatedPreview.Add(data.Path);
                }
            }
            catch (Exception ex)
            {
                // The error is traced at low gravity and not rethrown, so one bad image does not
                // fail the whole GetDocuments call.
                ErrorManager.TraceErrorAsync(ex, "TwitterPublishingProvider_00003", "Erreur lors de la génération de la preview du document " + data.File.File.FullName, ErrorGravities.Low); 
            }
        }
        #endregion

        #region IBatchProcessProvider Members

        public String ProcessingTitle { get { return Translator.GetString("TwitterPublishingProvider_ProcessTitle").ToUpperInvariant(); } }

        public Boolean IsBatchOrderingEnabled { get; set; }

        /// <summary>
        /// Creates one BatchDocumentVM per selected document, in the same order; when nothing has
        /// been selected yet, the result is an empty list rather than null.
        /// </summary>
        public IList<BatchDocumentVM> GetBatchDocuments()
        {
            IList<BatchDocumentVM> results = new List<BatchDocumentVM>();

            foreach (UserDocumentVM document in this.GetSelectedDocuments() ?? new List<UserDocumentVM>())
            {
                results.Add(new BatchDocumentVM(document));
            }

            return results;
        }

        /// <summary>
        /// Traite la liste des documents à envoyer à twitter
        /// </summary>
        /// <param name="documents"></param>
        public void ProcessDocuments(IList<BatchDocumentVM> documents)
        {
            // A call made while a batch is running returns immediately, without touching
            // BatchDocuments.
            if (this.IsBatchProcessing)
            {
                return;
            }

            // BatchDocuments is what AbortProcessing and Api_FileProgressChange read while the
            // batch runs.
            this.BatchDocuments = documents;

            // A null or empty batch returns before subscribing or resetting anything, so the
            // summary properties keep the values from the previous batch.
            if (documents == null || documents.Count == 0)
            {
                return;
            }

            //Souscrire pour la mise à jour de la progression d'envoi d'un fichier vers twitter
            this.Api.FileProgressChange += this.Api_FileProgressChange;
            
            this.IsBatchProcessing = true;
            
            // The counters are reset here and recomputed in finally from the final document
            // states.
            this.ProcessedFileCount = 0;
            this.ProcessedFileByteWeight = 0;
            this.ProcessingDuration = TimeSpan.Zero;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // The call returns the previous context, so finally can restore it even when the batch
            // throws.
            var oldContext = MultiThreadBatchProgressManager.SetWebThreadContext(MaxThreadCount);

            try
            {
                WaitCallback actionCallback = null;

                // Uses the same countdown scheme as the preview generation. The initial count of 1
                // keeps Wait from returning before all documents are queued, and each callback
                // signals in finally. The method therefore returns only after every document has
                // finished, been aborted or used up its retries.
                using (var mutex = new CountdownEvent(1))
                {
                    //Démarrage de chacun des threads
                    foreach (var document in documents)
                    {
                        mutex.AddCount();

                        if (actionCallback == null)
                        {
                            actionCallback = (state) =>
                                {
                                    try
                                    {
                                        ThreadProcessDocument(state);
                                    }
                                    finally
                                    {
                                        mutex.Signal();
                                    }
                                }; 
                        }
                        
                        System.Threading.ThreadPool.QueueUserWorkItem(actionCallback, document);
                    }

                    //Indiquer qu'il n'y aura plus de thread
                    mutex.Signal();

                    //Attendre que tout les threads se soient terminés
                    mutex.Wait();
                }

            }
            catch (Exception ex)
            {
                // Wraps errors raised by the queuing or the waiting itself; per-document errors
                // are caught inside ThreadProcessDocument and never reach this point.
                throw WrapWebError("TwitterPublishingProvider_00004", "Erreur globale lors du traitement des documents", ex);
            }
            finally 
            {
                sw.Stop();

                // The summary is built in finally, so it is also set when the batch ends with an
                // exception. ProcessedFileCount counts only Processed items, and the byte weight
                // adds up the file lengths of those items whose Document.File.File chain is
                // complete. Example: Processed files of 1,000 and 2,500 bytes plus one Error item
                // give a count of 2 and a weight of 3,500.
                this.ProcessedDocuments = documents.Select(d => d.ToFileExecutionResult()).ToList();

                //Vérifier le nombre de documents traités
                this.ProcessedFileCount = documents.Count(d => d.State == BatchDocumentVM.States.Processed);

                //Vérifier le poids de fichier traité
                this.ProcessedFileByteWeight = documents.Where(d => d.State == BatchDocumentVM.States.Processed && d.Document != null && d.Document.File != null && d.Document.File.File != null).Sum(d => d.Document.File.File.Length);

                // ElapsedMilliseconds is a whole number of milliseconds, so any fraction of a
                // millisecond is dropped.
                this.ProcessingDuration = TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds);

                //Rétablir le contexte de document
                MultiThreadBatchProgressManager.SetWebThreadContext(oldContext);

                //Se désabonner du notificateur de mise à jour du progress bar
                this.Api.FileProgressChange -= this.Api_FileProgressChange;

                // Cleared last, after the handler is detached, so AbortProcessing keeps working
                // until the summary and the thread context are restored.
                this.IsBatchProcessing = false;
            }
        }

        /// <summary>
        /// Does nothing outside a batch. Waiting documents are marked Aborted, so
        /// ThreadProcessDocument returns at once when their pool thread picks them up. Documents
        /// already Processing are asked to stop through the Api, with a FileProgressInfo built from
        /// the same path, service id and "Upload" values that the upload started with.
        /// </summary>
        public void AbortProcessing()
        {
            //Vérifier qu'il y a actuellement un process en cours
            if (this.IsBatchProcessing == false)
            {
                return;
            }

            // ToList takes a snapshot, since document states keep changing on pool threads while
            // this loop runs.
            var documents = this.BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Waiting).ToList();

            //Définir tout les documents non démarré à avorté
            foreach (var document in documents)
            {
                document.State = BatchDocumentVM.States.Aborted;
            }

            //Récupérer la liste des documents en cours
            foreach (var document in this.BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processing).ToList())
            {
                this.Api.AbortFileProcess(new FileProgressInfo(document.Document.File.File.FullName, this.ServiceId, "Upload"));
            }
        }

        /// <summary>
        /// Processes one document on a pool thread. Items already Processed or Aborted are skipped,
        /// which is how AbortProcessing cancels documents that have not started yet.
        /// </summary>
        private void ThreadProcessDocument(Object info)
        {
            var document = info as BatchDocumentVM;

            if (document == null || document.State == BatchDocumentVM.States.Processed || document.State == BatchDocumentVM.States.Aborted)
            {
                return;
            }

            document.State = BatchDocumentVM.States.Processing;
            document.Progress = 0;

            try
            {
                var userDocument = document.Document as TwitterUserDocumentVM;

                // The prefix and the suffix are joined with single spaces only when they are
                // present. For example, prefix "#a", message "hi" and no suffix give "#a hi".
                var tweetWithImage = new TwitterFileUploadData(userDocument.File.File.FullName)
                {
                    Message = (String.IsNullOrEmpty(userDocument.MessagePrefix) ? "" : userDocument.MessagePrefix + " ") + userDocument.Message + (String.IsNullOrEmpty(userDocument.MessageSuffix) ? "" : " " + userDocument.MessageSuffix),
                };

                //Si il y a une position
                if (userDocument.GpsLocation != null)
                {
                    // Coordinates are added only when the document has a GPS location; otherwise
                    // Latitude and Longitude are left as they are.
                    var coordinate = userDocument.GpsLocation.ToLongitudeLatitude();

                    tweetWithImage.Latitude = coordinate.Latitude;
                    tweetWithImage.Longitude = coordinate.Longitude;
                }

                // Built from the file path, ServiceId and "Upload"; AbortProcessing builds one
                // from the same values when it asks the Api to stop this upload.
                tweetWithImage.ProgressInfo = new FileProgressInfo(tweetWithImage.FilePath, this.ServiceId, "Upload");

                //Envoyer le tweet
                var uploadInfo = this.Api.SendTweetWithMedia(tweetWithImage);

                //Vérifier si le fichier a été traité
                switch (uploadInfo.State)
                {
                    case FileUploadInfo.States.Aborted:
                        {
                            document.State = BatchDocumentVM.States.Aborted;
                            break;
                        }

                    case FileUploadInfo.States.Error:
                        {
                            document.State = BatchDocumentVM.States.Error;
                            break;
                        }

                    // Planned is the only upload state counted as success; any state not listed
                    // here falls to default and is treated as Aborted.
                    case FileUploadInfo.States.Planned:
                        {
                            document.State = BatchDocumentVM.States.Processed;
                            break;
                        }

                    default:
                        {
                            document.State = BatchDocumentVM.States.Aborted;
                            break;
                        }
                }

                //Copier l'erreur éventuelle
                document.Error = uploadInfo.Error;
            }
            catch (ProcessAbortException pex)
            {
                // An abort raised during the upload is recorded as Aborted, not Error, so it is
                // not retried.
                document.State = BatchDocumentVM.States.Aborted;
                document.Error = pex;
            }
            catch (Exception ex)
            {
                document.State = BatchDocumentVM.States.Error;
                document.Error = ex;
            }

            // Only Error leads to a retry. The retry re-enters this method on the same pool
            // thread, so the countdown is signaled only once, when the last attempt returns.
            // TryCount is compared before it is incremented: starting from 0, the first two errors
            // retry and the third stops, giving at most three attempts.
            if (document.State == BatchDocumentVM.States.Error)
            {
                //Ajouter un nouvel essai
                if (document.TryCount++ < 2)
                {
                    this.ThreadProcessDocument(info);
                }
            }
        }

        /// <summary>
        /// Traitement des notifications signalant la mise à jour de progression d'envoi d'un document
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Api_FileProgressChange(Object sender, Core.Utils.EventArgs<Web.Social.FileProgressInfo> e)
        {
            // Runs on whichever thread raises the event. It is attached only during
            // ProcessDocuments and forwards the progress together with the current batch list and
            // the ordering flag.
            MultiThreadBatchProgressManager.HandleProgressNotification(this.BatchDocuments, e.Value, this.IsBatchOrderingEnabled);
        }

        #endregion
        
        #region IProcessSummaryProvider Members

        /// <summary>
        /// Set in the finally block of ProcessDocuments; it stays null until a non-empty batch has
        /// run.
        /// </summary>
        public IList<FileExecutionResult> ProcessedDocuments { get; private set; }

        public Int32 ProcessedFileCount { get; private set; }

        public Int64 ProcessedFileByteWeight { get; private set; }

        public TimeSpan ProcessingDuration { get; private set; }

        #endregion
    }
}
