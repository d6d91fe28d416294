/*
 * Publishes a set of image files to a Picasa album in three stages driven by the UI: choosing or
 * naming an album, turning the files into selectable documents with thumbnails, and uploading the
 * chosen documents in parallel. The constructor fills the file list. GetDocuments reads that list,
 * filters each file against an OrganizeDocumentContext and writes oversized thumbnails on pool
 * threads. ProcessDocuments then uploads BatchDocuments through Api on pool threads, and each
 * worker writes its document's state and error. SelectedAlbum must be set before ProcessDocuments
 * runs, and Free deletes the preview files recorded along the way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Publishing;
using Ixviro.Cooltweak.Localization;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Media.Metadata;
using Ixviro.Medias.Tools;
using Ixviro.Web.Social;
using Ixviro.Web.Social.Google.Picasa;
using Ixviro.Web.Social.Google.Photos;
using ServiceProviderBase=Ixviro.Cooltweak.UI.Services.ServiceProviderBase;
using Ixviro.Cooltweak.Common;
using Ixviro.Media.IO.Parsers;

namespace Ixviro.Cooltweak.UI.Services.Picasa
{
    public class PicasaPublishingProvider : PicasaAuthenticatedServiceProvider, IChooseAlbumProvider,
                                            IOrganizeDocumentsProvider, IShowBatchProgressProvider,
                                            IProcessSummaryProvider
    {
        /// <summary>
        /// Passed to ThreadUtils.SetThreadPoolInfo for the length of an upload batch only; the
        /// returned setting is handed back afterwards.
        /// </summary>
        private static readonly int MaxThreadCount = 6;

        #region Constantes

        /// <summary>
        /// Images wider or taller than this get a generated PNG preview instead of being shown from
        /// the original file.
        /// </summary>
        private static readonly Size ThumbSize = new Size(300, 300);

        #endregion

        #region Accesseurs

        protected UserAlbumVM SelectedAlbum { get; private set; }
        /// <summary>
        /// Exposes the list filled once by the constructor; GetDocuments walks it on every call.
        /// </summary>
        protected IList<EngineFileMetaInfo> Files { get { return files; } }
        protected IList<UserDocumentVM> SelectedDocuments { get; private set; }
        protected IList<BatchDocumentVM> BatchDocuments { get; private set; }

        public override string Title { get { return Translator.GetString("PicasaPublishingProvider_Title").ToUpperInvariant(); } }

        public override string WindowTitle { get { return InstallSettings.ProductName + " - " + Title; } }

        public override string ServiceId { get { return "Picasa.Publishing"; } }

        public bool IsBatchProcessing { get; private set; }

        #endregion

        #region Membres

        /// <summary>
        /// Paths of the preview PNGs written by ThreadPreviewGenerator. Worker threads append to it
        /// under a lock on the list itself, and Free deletes the files and empties it.
        /// </summary>
        private readonly IList<string> generatedPreview = new List<string>();
        private readonly IList<EngineFileMetaInfo> files = new List<EngineFileMetaInfo>();

        #endregion

        #region Constructeurs

        /// <summary>
        /// A null or empty file list throws, so a provider always has at least one file to offer.
        /// </summary>
        public PicasaPublishingProvider(IList<EngineFileMetaInfo> files, bool isCredentialCheckAllowed)
            : base(isCredentialCheckAllowed)
        {
            #region Vérifications des paramètres

            if (files == null || files.Count == 0)
            {
                throw new InvalidArgumentException("PicasaPublishingProvider_00001",
                    "Aucun fichier à publier n'a été transmis");
            }

            #endregion

            // Copies the entries into the provider's own list rather than keeping the caller's
            // list.
            foreach (var _file in files) { Files.Add(_file); }

            // Uploads start with ordering turned on; the flag is passed to every progress
            // notification.
            IsBatchOrderingEnabled = true;
        }

        #endregion

        #region Méthodes

        #region ServiceProviderBase Members

        /// <summary>
        /// Deletes each recorded preview; a file that is missing is skipped and a delete that
        /// throws is ignored, so one locked file does not stop the rest.
        /// </summary>
        public override void Free()
        {
            foreach (var _prevPath in generatedPreview)
            {
                try
                {
                    if (File.Exists(_prevPath)) { File.Delete(_prevPath); }
                }
                catch { }
            }

            generatedPreview.Clear();
        }

        #endregion

        #region ChooseAlbumViewModel Members

        /// <summary>
        /// Récupère la liste des albums en cours de l'utilisateur
        /// </summary>
        public IList<UserAlbumVM> GetAlbums()
        {
            // Api is only available once the base class has authenticated, so calling this too
            // early throws a security error instead of a null reference.
            if (Api == null)
            {
                throw new ProviderWebException("PicasaPublishingProvider_00002", ProviderWebException.ErrorTypes.Security,
                    "Impossible d'utiliser la méthode GetAlbums sans être authentifié");
            }

            try
            {
                var result = new List<UserAlbumVM>();

                // Each album returned by the service is wrapped in a PicasaAlbumVM; any failure,
                // including during enumeration, is rethrown through WrapWebError.
                foreach (var _album in Api.GetAlbums())
                {
                    result.Add(new PicasaAlbumVM(_album));
                }

                return result;
            }
            catch (Exception e)
            {
                throw WrapWebError("PicasaPublishingProvider_00003", "Erreur lors de la collecte des albums de l'utilisateur", e);
            }
        }

        /// <summary>
        /// Modifie l'album sélectionné
        /// </summary>
        public void SetSelectedAlbum(UserAlbumVM album)
        {
            SelectedAlbum = album;
        }

        /// <summary>
        /// Récupère l'album sélectionné
        /// </summary>
        public UserAlbumVM GetSelectedAlbum()
        {
            return SelectedAlbum;
        }

        /// <summary>
        /// Valide le nom d'un nouveau album
        /// </summary>
        public bool IsValidName(string name, out string message)
        {
            message = null;

            // The empty check runs first, so PicasaAPI.IsValidAlbumName never sees null or an
            // empty string.
            if (string.IsNullOrEmpty(name) || !PicasaAPI.IsValidAlbumName(name))
            {
                message = Translator.GetString("PublishWindow_WarningInvalidNewAlbumTitle");
                return false;
            }

            return true;
        }
        #endregion

        #region OrganizeDocumentViewModel Members

        public OrganizeDocumentContext GetContext()
        {
            // The weight limit is 15 × 1024 × 1024 = 15,728,640 bytes. The document limit leaves
            // room in the chosen album: an album already holding 250 items allows 750 more, and
            // with no album chosen the whole 1000 is offered.
            var result = new OrganizeDocumentContext
            {
                MaxFileWeight = 15 * 1024 * 1024,
                MaxSelectableDocuments = 1000 - (SelectedAlbum?.ItemCount ?? 0)
            };

            //  Initialisation des formats supportés à partir de l'objet d'opération
            var _info = new PicasaPublishOperationInfo();
            // Formats come from the publish operation's list, so GetDocuments rejects exactly what
            // the upload side cannot handle.
            foreach (var _format in _info.GetSupportedFormats(null)) { result.SupportedFormats.Add(_format); }

            return result;
        }

        /// <summary>
        /// Sorts every file into either a ready document or a rejection with a reason. It returns
        /// only after all the previews it started have finished.
        /// </summary>
        public IList<UserDocumentVM> GetDocuments(OrganizeDocumentContext context, out IList<RejectedDocumentVM> rejectedFiles)
        {
            try
            {
                var result = new List<UserDocumentVM>();
                var previews = new List<PreviewThreadData>();
                rejectedFiles = new List<RejectedDocumentVM>();

                // Each file ends up in exactly one of the two lists; the checks run in a fixed
                // order and the first one that fails decides the reason.
                foreach (var _file in Files)
                {
                    //  Doit exister
                    if (_file.File == null || !File.Exists(_file.FullName))
                    {
                        rejectedFiles.Add(new RejectedDocumentVM(_file, OrganizeDocumentsFileErrors.InvalidImageFile));
                        continue;
                    }

                    //  Chargement des métas data si non fournies
                    var _meta = _file.MetaData as ImageFileMetaData;
                    if (_meta == null)
                    {
                        // Metadata is parsed only when none was supplied; anything other than
                        // image metadata counts as an invalid image.
                        var _data = FileMetaDataParser.Parse(_file.FullName);
                        _meta = _data as ImageFileMetaData;

                        if (_meta == null)
                        {
                            rejectedFiles.Add(new RejectedDocumentVM(_file, OrganizeDocumentsFileErrors.InvalidImageFile));
                            continue;
                        }

                        // Storing the parsed metadata on the file lets later calls skip parsing it
                        // again.
                        _file.File.MetaData = _meta;
                    }

                    //  Contexte vide, on ajoute et passe au suivant
                    if (context != null)
                    {
                        #region Analyse de base

                        //  Format
                        if (!context.SupportedFormats.Contains(_meta.FileFormat))
                        {
                            // With a context, the format is checked first, then the byte size,
                            // then the pixel dimensions; a null context skips all three checks.
                            rejectedFiles.Add(new RejectedDocumentVM(_file, OrganizeDocumentsFileErrors.UnsupportedFormat));
                            continue;
                        }

                        //  Poids
                        if (_file.File.File.Length > context.MaxFileWeight)
                        {
                            rejectedFiles.Add(new RejectedDocumentVM(_file, OrganizeDocumentsFileErrors.WeightTooLarge));
                            continue;
                        }

                        //  Taille
                        if (_meta.Width > context.MaxFilePixelSize || _meta.Height > context.MaxFilePixelSize)
                        {
                            rejectedFiles.Add(new RejectedDocumentVM(_file, OrganizeDocumentsFileErrors.DimensionsTooLarge));
                            continue;
                        }

                        #endregion
                    }

                    //  Souci du fichier
                    var _doc = new PicasaUserDocumentVM(_file)
                    {
                        IsEnabled = true,
                        IsMovable = true,
                        IsSelected = true,
                        ThumbUrl = _file.FullName
                    };

                    //  Est-ce sans issue : en cas d'image volumineuse, on affecte le chemin vers l'icone FileName_Thumb
                    if (_meta.Width > ThumbSize.Width || _meta.Height > ThumbSize.Height)
                    {
                        // For example a 4000×3000 file "a.jpg" gets the ThumbUrl
                        // "a.jpg_thumb.png", while a 300×200 file keeps pointing at itself,
                        // because only a side strictly above 300 needs a preview.
                        _doc.ThumbUrl += "_thumb.png";
                        _doc.IsTemporaryThumb = true;
                        previews.Add(new PreviewThreadData { File = _file, Size = ThumbSize, Path = _doc.ThumbUrl });
                    }

                    result.Add(_doc);
                }

                //  On génère les previews des documents nécessitant une génération
                if (previews.Count > 0)
                {
                    // One delegate is built and reused for every work item; each run signals the
                    // countdown in a finally block, so an exception inside the generator still
                    // releases the wait.
                    WaitCallback _callback = null;
                    // The countdown starts at 1 so that Wait cannot return while items are still
                    // being queued; the extra count is removed by the Signal after the loop.
                    using (var ctrlEvent = new CountdownEvent(1))
                    {
                        foreach (var _prev in previews)
                        {
                            ctrlEvent.AddCount();

                            if (_callback == null)
                            {
                                _callback =
                                    delegate (object state)
                                    {
                                        try { ThreadPreviewGenerator(state); }
                                        finally { ctrlEvent.Signal(); }
                                    };
                            }

                            ThreadPool.QueueUserWorkItem(_callback, _prev);
                        }
                        ctrlEvent.Signal();
                        // Blocks until every preview has been attempted, so each ThumbUrl refers
                        // to a finished file or to a failed attempt.
                        ctrlEvent.Wait();
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                throw WrapWebError("PicasaPublishingProvider_00004", "Erreur lors du chargement des documents", e);
            }
        }

        /// <summary>
        /// The documents stay as they are: a new list holding the same documents, or null.
        /// </summary>
        public IList<UserDocumentVM> RefreshDocuments(IList<UserDocumentVM> documents, OrganizeDocumentContext context)
        {
            return documents == null ? null : new List<UserDocumentVM>(documents);
        }

        /// <summary>
        /// Modifie les documents selectionnés
        /// </summary>
        public void SetSelectedDocuments(IList<UserDocumentVM> documents)
        {
            SelectedDocuments = documents;
        }

        /// <summary>
        /// Récupère les documents sélectionnés
        /// </summary>
        public IList<UserDocumentVM> GetSelectedDocuments()
        {
            return SelectedDocuments;
        }

        /// <summary>
        /// Runs on a pool thread. The path is recorded only when generation succeeds, and errors
        /// are traced rather than rethrown, so one bad image does not stop the others.
        /// </summary>
        private void ThreadPreviewGenerator(object info)
        {
            var _work = info as PreviewThreadData;
            if (_work == null) { return; }

            try
            {
                WICBitmapTools.GenerateImagePreview(_work.File.FullName, _work.Size, _work.Path, FileFormats.Png);
                lock (generatedPreview) { generatedPreview.Add(_work.Path); }
            }
            catch (Exception e)
            {
                ErrorManager.TraceErrorAsync(e, "FacebookPublishingProvider_00005",
                    "Erreur lors de la génération de la preview du document " + _work.File.FullName,
                    ErrorGravities.High);
            }
        }
        #endregion

        #region ProcessSummaryProvider Members

        public string ProcessingTitle { get { return Translator.GetString("PicasaPublishingProvider_ProcessTitle").ToUpperInvariant(); } }

        /// <summary>
        /// Récupère les documents à afficher dans le résumé de traitement
        /// </summary>
        public IList<BatchDocumentVM> GetBatchDocuments()
        {
            // If no documents have been selected, the summary is an empty list rather than null.
            IList<BatchDocumentVM> result = new List<BatchDocumentVM>();

            foreach (var _doc in GetSelectedDocuments() ?? new List<UserDocumentVM>())
            {
                result.Add(new BatchDocumentVM(_doc));
            }

            return result;
        }

        /// <summary>
        /// Permet d'ordonnancer les documents avant de les traiter, si le booléen est positionné à true
        /// </summary>
        public bool IsBatchOrderingEnabled { get; set; }

        /// <summary>
        /// Lance le traitement d'une liste de documents
        /// </summary>
        public void ProcessDocuments(IList<BatchDocumentVM> documents)
        {
            // A second call made while a batch is running returns at once without touching the
            // current batch.
            if (IsBatchProcessing) { return; }

            // BatchDocuments is set before the empty check, so even an empty batch replaces the
            // previous list that AbortProcessing and progress handling read.
            BatchDocuments = documents;
            if (documents == null || documents.Count == 0) { return; }

            //  Gestion de l'event
            Api.FileProgressChange += Api_FileProgressChange;

            IsBatchProcessing = true;
            ProcessedFileCount = 0;
            ProcessedFileByteWeight = 0;
            ProcessingDuration = TimeSpan.Zero;

            var ctrlWatch = new System.Diagnostics.Stopwatch();
            ctrlWatch.Start();

            try
            {
                //  Création de l'album si besoin
                try
                {
                    // A new album is created before any upload so that its Id is known; the worker
                    // threads read SelectedAlbum.Id for every document.
                    if (SelectedAlbum.IsNew)
                    {
                        var _new = SelectedAlbum as NewPicasaAlbumVM;
                        var _album = Api.CreateAlbum(_new.Name, _new.Description,
                            _new.SelectedPrivacy.Key.ConvertTo(PicasaPrivacies.Priv));
                        SelectedAlbum.Id = _album.Properties.Id;
                    }
                }
                catch (Exception e)
                {
                    throw WrapWebError("PicasaPublishingProvider_00006", "Erreur lors de la création du nouvel album", e);
                }

                //  On traite ensuite tous les documents
                var _oldPool = ThreadUtils.SetThreadPoolInfo(MaxThreadCount, null);
                try
                {
                    try
                    {
                        WaitCallback _callback = null;
                        using (var ctrlEvent = new CountdownEvent(1))
                        {
                            // Uses the same countdown pattern as preview generation: a starting
                            // count of 1, one count per document and a final Signal before Wait,
                            // so the method returns only after every document's worker has ended.
                            foreach (var _doc in documents)
                            {
                                ctrlEvent.AddCount();

                                if (_callback == null)
                                {
                                    _callback =
                                        delegate (object state)
                                        {
                                            try { ThreadProcessDocument(state); }
                                            finally { ctrlEvent.Signal(); }
                                        };
                                }

                                ThreadPool.QueueUserWorkItem(_callback, _doc);
                            }

                            ctrlEvent.Signal();
                            ctrlEvent.Wait();
                        }
                    }
                    catch (Exception e)
                    {
                        throw WrapWebError("PicasaPublishingProvider_00007", "Erreur globale lors du traitements des documents", e);
                    }
                }
                finally { ThreadUtils.SetThreadPoolInfo(_oldPool); }
            }
            finally
            {
                ctrlWatch.Stop();

                //  Récupération des résultats
                ProcessedDocuments = BatchDocuments.Select(d => d.ToFileExecutionResult()).ToList();
                ProcessedFileCount = BatchDocuments.Count(d => d.State == BatchDocumentVM.States.Processed);
                // Only processed documents whose full file chain is present count; for example two
                // processed files of 2 MB and 3 MB give 5 MB, whatever the failed ones weigh.
                ProcessedFileByteWeight =
                    BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processed
                        && d.Document != null && d.Document.File != null && d.Document.File.File != null)
                        .Sum(d => d.Document.File.File.File.Length);
                ProcessingDuration = TimeSpan.FromMilliseconds(ctrlWatch.ElapsedMilliseconds);

                //  Nettoyage de l'event
                Api.FileProgressChange -= Api_FileProgressChange;
                IsBatchProcessing = false;
            }
        }

        /// <summary>
        /// Interrompt un traitement batch
        /// </summary>
        public void AbortProcessing()
        {
            // Aborting without a running batch does nothing.
            if (!IsBatchProcessing) { return; }

            //  On remet en aborted tous les documents en attente
            foreach (var _doc in
                BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Waiting).ToList())
            {
                // Documents that are still waiting are marked Aborted, and ThreadProcessDocument
                // returns at once when it later meets one of them.
                _doc.State = BatchDocumentVM.States.Aborted;
            }

            //  Ensuite, on indique l'abandon des documents en mode processing
            foreach (var _doc in
                BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processing).ToList())
            {
                // Uploads already running are cancelled through the API, identified by file path,
                // this provider's ServiceId and the "Upload" operation.
                Api.AbortFileProcess(new FileProgressInfo(_doc.Document.File.FullName, ServiceId, "Upload", 0));
            }
        }

        /// <summary>
        /// Uploads one batch document on a pool thread and maps the outcome onto its state. After
        /// an error the method calls itself again until TryCount reaches 2: starting from 0 that
        /// gives three attempts in all.
        /// </summary>
        private void ThreadProcessDocument(object info)
        {
            var _doc = info as BatchDocumentVM;
            // Documents that are already finished or aborted are left untouched, so aborting
            // before a worker starts skips the upload.
            if (_doc == null || _doc.State == BatchDocumentVM.States.Processed
                || _doc.State == BatchDocumentVM.States.Aborted)
                return;

            _doc.State = BatchDocumentVM.States.Processing;
            _doc.Progress = 0;

            try
            {
                var _picasa = _doc.Document as PicasaUserDocumentVM;

                //  On calcule le texte à envoyer
                string _summary = (string.IsNullOrEmpty(_picasa.SummaryPrefix) ? "" : _picasa.SummaryPrefix + "\n" ) +
                    _picasa.Summary + (string.IsNullOrEmpty(_picasa.SummarySuffix) ? "" : "\n" + _picasa.SummarySuffix);

                //  Publication
                var _result = Api.AddDocumentToAlbum(SelectedAlbum.Id, new PicasaFileUploadData
                {
                    Comment = _picasa.Comment,
                    FilePath = _picasa.File.FullName,
                    MimeType = _picasa.File.Format.MimeTypes.FirstOrDefault(),
                    Summary = _summary,
                    Latitude = _picasa.GpsLocation == null ? (double?)null : _picasa.GpsLocation.ToLongitudeLatitude().Latitude,
                    Longitude = _picasa.GpsLocation == null ? (double?)null : _picasa.GpsLocation.ToLongitudeLatitude().Longitude
                });

                //  Analyse du résultat
                switch (_result.State)
                {
                    // Any state other than Aborted, Error or Finished is treated as Aborted.
                    case FileUploadInfo.States.Aborted:
                        _doc.State = BatchDocumentVM.States.Aborted;
                        break;

                    case FileUploadInfo.States.Error:
                        _doc.State = BatchDocumentVM.States.Error;
                        break;

                    case FileUploadInfo.States.Finished:
                        _doc.State = BatchDocumentVM.States.Processed;
                        break;

                    default:
                        _doc.State = BatchDocumentVM.States.Aborted;
                        break;
                }
                //  On trace l'erreur sous-jacente si la publication a échoué
                _doc.Error = _result.Error;
            }
            catch (ProcessAbortException e)
            {
                // An abort raised during the call is recorded as Aborted, so it is not retried.
                _doc.State = BatchDocumentVM.States.Aborted;
                _doc.Error = e;
            }
            catch (Exception e)
            {
                _doc.State = BatchDocumentVM.States.Error;
                _doc.Error = e;
            }

            //  Traitements suite à une erreur d'upload
            if (_doc.State == BatchDocumentVM.States.Error)
            {
                // The post-increment compares the old count: with 0 or 1 the document is tried
                // again; with 2 it stays in Error.
                if (_doc.TryCount++ >= 2) { return; }
                ThreadProcessDocument(info);
            }
        }

        void Api_FileProgressChange(object sender, EventArgs<FileProgressInfo> e)
        {
            // Hands each progress event to the shared manager together with the whole batch and
            // the ordering flag.
            MultiThreadBatchProgressManager.HandleProgressNotification(BatchDocuments, e.Value, IsBatchOrderingEnabled);
        }

        public IList<FileExecutionResult> ProcessedDocuments { get; private set; }
        public int ProcessedFileCount { get; private set; }
        public long ProcessedFileByteWeight { get; private set; }
        public TimeSpan ProcessingDuration { get; private set; }
        #endregion

        #endregion
    }
}
