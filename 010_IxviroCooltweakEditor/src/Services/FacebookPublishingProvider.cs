/*
 * Publishes a batch of image files to a Facebook album through the authenticated Api inherited
 * from the base provider. The workflow calls its interfaces in order: the album is chosen, the
 * input files are filtered into documents with temporary thumbnails, and those documents are
 * uploaded in parallel on thread-pool threads. Progress events from Api are forwarded to the batch
 * documents, and once processing ends the summary counters are filled in. SelectedAlbum,
 * SelectedDocuments and BatchDocuments are the state carried between these steps, and Free deletes
 * the thumbnails that were generated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Publishing;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Medias.Tools;
using Ixviro.Media.Metadata;
using Ixviro.Web.Social;
using Ixviro.Cooltweak.Editor.Controls.Dialogs;
using Ixviro.Core;

namespace Ixviro.Cooltweak.Editor.Services
{
  /// <summary>
  ///   Service provider permettant la publication de fichiers sur Facebook
  /// </summary>
  public class FacebookPublishingProvider : FacebookAuthenticatedServiceProvider, ICheckSettingsProvider, IAuthenticationProvider, IChooseAlbumProvider, IOrganizeDocumentsProvider, IShowBatchProgressProvider, IUserInteractiveProvider, IProcessSummaryProvider
  {
    #region ErrorCodes

    /// <summary>
    /// Shared by ProcessDocuments, which throws with this code, and by GetErrorDialog and
    /// OnUserDialogResult, which match on it to offer the retry dialog.
    /// </summary>
    private const string AlbumCreationFailureErrorCode = "AlbumCreationFailure";

    #endregion

    #region Featuring members

    public override string Title
    {
      // Upper-cased translated title, which WindowTitle also reuses.
      get { return Translator.GetString("FacebookPublishingProvider_Title").ToUpperInvariant(); }
    }

    public override string WindowTitle
    {
      get { return InstallSettings.ProductName + " - " + Title; }
    }

    public override string ServiceId
    {
      // Also sent as the service identifier when an in-flight upload is aborted in
      // AbortProcessing.
      get { return "Facebook.Publishing"; }
    }

    #endregion

    #region Services

    #region IAuthenticationProvider

    #region protected members

    /// <summary>
    /// Tries three mappings in turn and keeps the first non-null result: the base mapping of the
    /// raw exception, then the base mapping of the web exception wrapped by a Facebook
    /// WebExceptionWrapper, then a mapping of FacebookApiException error types. Anything still
    /// unmapped becomes an Undefined error that keeps the original exception.
    /// </summary>
    protected override ProviderWebException WrapWebError(string code, string message, Exception ex)
    {
      var exception = base.WrapWebError(code, message, ex);

      if (exception == null)
      {
        var webWrapper = ex as Ixviro.Web.Social.Facebook.WebExceptionWrapper;
        if (webWrapper != null && webWrapper.ActualWebException != null)
          exception = base.WrapWebError(code, message, webWrapper.ActualWebException);

        if (exception == null)
        {
          var fbException = ex as Ixviro.Web.Social.Facebook.FacebookApiException;

          if (fbException != null)
          {
            // invalid_token or expired_token becomes a Security error, client and request errors
            // become BadResponse, and any other Facebook error type becomes BadRequest.
            if (fbException.ErrorType == "invalid_token" || fbException.ErrorType == "expired_token")
              exception = new ProviderWebException(code, ProviderWebException.ErrorTypes.Security, message);
            else if (fbException.ErrorType == "invalid_request" || fbException.ErrorType == "invalid_client" || fbException.ErrorType == "unauthorized_client")
              exception = new ProviderWebException(code, ProviderWebException.ErrorTypes.BadResponse, message);
            else
              exception = new ProviderWebException(code, ProviderWebException.ErrorTypes.BadRequest, message, ex);
          }
        }
      }

      return exception ?? new ProviderWebException(code, ProviderWebException.ErrorTypes.Undefined, message, ex);
    }

    #endregion

    #endregion

    #region ICheckSettingsProvider

    public IList<CheckSettingsVM.MessageTypes> CheckUserSettings()
    {
      IList<CheckSettingsVM.MessageTypes> result = new List<CheckSettingsVM.MessageTypes>();

      // A null privacy setting adds no message, so the list is empty both when the setting is
      // unknown and when it is EveryOne.
      if (User.ApplicationPrivacySettings != null && User.ApplicationPrivacySettings.Value != FacebookPrivacies.EveryOne)
        result.Add(CheckSettingsVM.MessageTypes.FacebookAppPrivacy);

      return result;
    }

    #endregion

    #region IChooseAlbumProvider

    #region protected members

    /// <summary>
    /// Set by SetSelectedAlbum during the album step and later read by GetContext, ProcessDocuments
    /// and ThreadProcessDocument.
    /// </summary>
    protected UserAlbumVM SelectedAlbum { get; private set; }

    #endregion

    public IList<UserAlbumVM> GetAlbums()
    {
      // A null Api means no authentication has taken place, so this is reported as a Security
      // error rather than a failed call.
      if (Api == null)
        throw new ProviderWebException(
          "FacebookServiceProvider_00002",
          ProviderWebException.ErrorTypes.Security,
          "Impossible d'utiliser la méthode GetAlbums sans être authentifié");

      try
      {
        var result = new List<UserAlbumVM>();
        var apiResult = Api.GetAlbums();

        if (apiResult != null && apiResult.Count > 0)
        {
          foreach (var album in apiResult)
          {
            // An album is kept if uploads are enabled. Profile and Wall albums are also kept when
            // uploads are disabled, unless they are named "Cover Photos". For example, a Profile
            // album without upload named "Cover Photos" is dropped, while the same album under any
            // other name is listed.
            if (album.IsUploadEnabled || album.Type == FacebookAlbumInfo.AlbumTypes.Type_Profile || album.Type == FacebookAlbumInfo.AlbumTypes.Type_Wall)
            {
              if (album.IsUploadEnabled || album.Name != "Cover Photos")
                result.Add(new FacebookAlbumVM(album));
            }
          }
        }

        return result;
      }
      catch (Exception ex)
      {
        // Any failure, including one raised while building the view models, is converted through
        // WrapWebError.
        throw WrapWebError("FacebookServiceProvider_00003", "Erreur lors de la collecte des albums", ex);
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

    public bool IsValidName(string name, out string message)
    {
      message = null;
      // On success message stays null. On failure it holds the translated warning to show the
      // user.
      if (string.IsNullOrEmpty(name) || !FacebookAPI.IsValidAlbumName(name))
      {
        message = Translator.GetString("PublishWindow_WarningInvalidNewAlbumTitle");
        return false;
      }

      return true;
    }

    #endregion

    #region IOrganizeDocumentsProvider

    /// <summary>
    /// Paths of thumbnails that were actually written. Thread-pool workers add to it, so access is
    /// locked, and Free deletes the files it lists.
    /// </summary>
    private readonly IList<string> generatedPreview = new List<string>();

    public OrganizeDocumentContext GetContext()
    {
      var context = new OrganizeDocumentContext
                    {
                      MaxFileWeight = 15728640 /* 15Mo */,
                      MaxSelectableDocuments = 1000 - (SelectedAlbum == null ? 0 : SelectedAlbum.ItemCount),
                    };

      var operationInfo = new FacebookPublishOperationInfo();
      // The formats come from the publish operation info, so documents are accepted only in
      // formats that the upload path declares it supports.
      foreach (var supportedFormat in operationInfo.GetSupportedFormats(null))
        context.SupportedFormats.Add(supportedFormat);

      return context;
    }

    /// <summary>
    /// Each input file either becomes a selected document or is added to rejectedFiles with the
    /// first check it fails: missing file, unparsable image, unsupported format, weight, then pixel
    /// size. When context is null only the first two checks apply. Oversized thumbnails are
    /// generated in parallel before the method returns.
    /// </summary>
    public IList<UserDocumentVM> GetDocuments(OrganizeDocumentContext context, out IList<KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>> rejectedFiles)
    {
      try
      {
        var resultDocuments = new List<UserDocumentVM>();
        var threadInfoList = new List<PreviewThreadData>();

        rejectedFiles = new List<KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>>();

        foreach (var file in files)
        {
          if (file.File == null || !File.Exists(file.File.FullName))
          {
            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.InvalidImageFile));
            continue;
          }

          var metaData = file.MetaData as ImageFileMetaData;

          if (metaData == null)
          {
            // Metadata is parsed only when the file has none, and the result is stored back on the
            // file so later calls skip the parse.
            var parsedMetaData = FileMetatDataParser.Parse(file.File.FullName);
            metaData = parsedMetaData as ImageFileMetaData;

            if (metaData == null)
            {
              rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.InvalidImageFile));
              continue;
            }

            file.MetaData = metaData;
          }

          if (context != null)
          {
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

          var userDocument = new FacebookUserDocumentVM(file)
          {
            IsEnabled = true,
            IsMovable = true,
            IsSelected = true,
            ThumbUrl = file.File.FullName,
          };

          // Images larger than ThumbSize on either axis get a separate PNG preview written next to
          // the source. For example, "photo.jpg" at 4000×3000 gets the ThumbUrl
          // "photo.jpg_thumb.png". Smaller images use the original file as their thumbnail.
          if (metaData.Width > ThumbSize.Width || metaData.Height > ThumbSize.Height)
          {
            userDocument.ThumbUrl += "_thumb.png";
            userDocument.IsTemporaryThumb = true;

            threadInfoList.Add(new PreviewThreadData { File = file, Size = ThumbSize, Path = userDocument.ThumbUrl });
          }

          resultDocuments.Add(userDocument);
        }

        if (threadInfoList.Count > 0)
        {
          WaitCallback threadPreview = null;
          // The count starts at 1 so that Wait cannot return while items are still being queued.
          // Each item adds one, each worker signals in its finally block, and the extra Signal
          // after the loop releases the initial count.
          using (var countdown = new CountdownEvent(1))
          {
            foreach (var itemInfo in threadInfoList)
            {
              countdown.AddCount();

              if (threadPreview == null)
              {
                // A single delegate is built and reused for every item. It captures the countdown,
                // and the finally block makes sure a failing preview still lets Wait return.
                threadPreview = delegate(object state)
                                {
                                  try
                                  {
                                    ThreadPreviewGenerator(state);
                                  }
                                  finally
                                  {
                                    countdown.Signal();
                                  }
                                };
              }

              ThreadPool.QueueUserWorkItem(threadPreview, itemInfo);
            }

            countdown.Signal();
            // Blocks until every preview has been attempted, so the returned documents never point
            // to a thumbnail that is still being written.
            countdown.Wait();
          }
        }

        return resultDocuments;
      }
      catch (Exception ex)
      {
        throw WrapWebError("FacebookPublishingProvider_00005", "Erreur lors du chargement des documents", ex);
      }
    }

    /// <summary>
    /// Stores the user's choice. GetBatchDocuments later reads it back to build the upload batch.
    /// </summary>
    public void SetSelectedDocuments(IList<UserDocumentVM> documents)
    {
      SelectedDocuments = documents;
    }

    public IList<UserDocumentVM> GetSelectedDocuments()
    {
      return SelectedDocuments;
    }

    /// <summary>
    /// Runs on a pool thread. A failed preview is traced as a warning and not rethrown, so the
    /// document is still returned. Its path is then left out of generatedPreview and Free does not
    /// touch it.
    /// </summary>
    private void ThreadPreviewGenerator(object info)
    {
      var data = info as PreviewThreadData;
      if (data == null)
        return;

      try
      {
        WICBitmapTools.GenerateImagePreview(data.File.File.FullName, data.Size, data.Path, Core.Enums.FileFormats.Png);
        lock (generatedPreview)
          generatedPreview.Add(data.Path);
      }
      catch (Exception ex)
      {
        ErrorManager.TraceErrorAsync(ex,
          "FacebookPublishingProvider_00006", "Erreur lors de la génération de la preview du document " + data.File.File.FullName,
          Core.Enums.ErrorGravities.Warning);
      }
    }

    #endregion

    #region IShowBatchProgressProvider

    protected IList<UserDocumentVM> SelectedDocuments { get; private set; }

    protected IList<BatchDocumentVM> BatchDocuments { get; private set; }

    public string ProcessingTitle
    {
      get { return Translator.GetString("FacebookPublishingProvider_ProcessTitle").ToUpperInvariant(); }
    }

    public bool IsBatchOrderingEnabled { get; set; }

    public bool IsBatchProcessing { get; private set; }

    public IList<BatchDocumentVM> GetBatchDocuments()
    {
      IList<BatchDocumentVM> result = new List<BatchDocumentVM>();
      // A null selection yields an empty batch rather than an exception.
      foreach (var document in GetSelectedDocuments() ?? new List<UserDocumentVM>())
      {
        result.Add(new BatchDocumentVM(document));
      }

      return result;
    }

    /// <summary>
    /// Uploads the documents in parallel and fills the summary properties in every case, including
    /// when album creation fails or an exception escapes. The IsBatchProcessing flag makes a second
    /// call during a run return at once.
    /// </summary>
    public void ProcessDocuments(IList<BatchDocumentVM> documents)
    {
      // Eviter une execution parallèle
      if (IsBatchProcessing)
        return;

      // Assigned before the empty check so that AbortProcessing and the progress handler always
      // see the batch of the latest call.
      BatchDocuments = documents;

      if (documents == null || documents.Count == 0) // Rien à executer
        return;

      // The subscription is removed in the outer finally block, so progress events never reach a
      // batch that is no longer running.
      Api.FileProgressChange += Api_FileProgressChange;
      IsBatchProcessing = true;

      ProcessedFileCount = 0;
      ProcessedFileByteWeight = 0;
      ProcessingDuration = TimeSpan.Zero;

      var chrono = new System.Diagnostics.Stopwatch();
      chrono.Start();

      try
      {
        // Creation de l'album  
        try
        {
          // A new album is created here, before any upload, and its returned Id is written onto
          // SelectedAlbum so that every worker uploads into it.
          if (SelectedAlbum.IsNew)
          {
            var album = SelectedAlbum as NewFacebookAlbumVM;

            var albumInfo = Api.CreateAlbum(
              album.Name, album.Description,
              album.SelectedPrivacy.Key.ConvertTo(default(FacebookPrivacies)));

            SelectedAlbum.Id = albumInfo.Id;
          }
        }
        catch (Exception ex)
        {
          // Every creation failure is reported under AlbumCreationFailureErrorCode, which is what
          // lets GetErrorDialog offer to go back to album selection.
          var exception = new ProviderWebException(
            AlbumCreationFailureErrorCode,
            ProviderWebException.ErrorTypes.BadRequest, 
            "Erreur lors de la création du nouvel album", ex);

          throw exception;
        }

        // Switches to a web thread context sized by MaxThreadCount (8) for the uploads, and the
        // finally block restores the previous context even when an error occurs.
        var currentThreadContext = MultiThreadBatchProgressManager.SetWebThreadContext(MaxThreadCount);
        try
        {
          WaitCallback threadPreview = null;
          // The countdown follows the same pattern as in GetDocuments: an initial count of 1, one
          // count per document, and a final Signal, so Wait returns only after every document's
          // worker has finished.
          using (var countdown = new CountdownEvent(1))
          {
            foreach (var document in documents)
            {
              countdown.AddCount();

              if (threadPreview == null)
              {
                threadPreview = delegate(object state)
                                {
                                  try
                                  {
                                    ThreadProcessDocument(state);
                                  }
                                  finally
                                  {
                                    countdown.Signal();
                                  }
                                };
              }

              ThreadPool.QueueUserWorkItem(threadPreview, document);
            }

            countdown.Signal();
            countdown.Wait();
          }
        }  
        catch (Exception ex)
        {
          throw WrapWebError("FacebookServiceProvider_00006", "Erreur globale lors du traitement des documents", ex);
        }
        finally
        {
          MultiThreadBatchProgressManager.SetWebThreadContext(currentThreadContext);
        }

      }
      finally
      {
        chrono.Stop();
        // The summary is computed from document states after all workers have finished. Only
        // documents in the Processed state count toward the file count and the byte total, and
        // documents with no underlying file are skipped in the byte sum.
        this.ProcessedDocuments = BatchDocuments.Select(d => d.ToFileExecutionResult()).ToList();
        this.ProcessedFileCount = BatchDocuments.Count(d => d.State == BatchDocumentVM.States.Processed);
        this.ProcessedFileByteWeight = BatchDocuments
          .Where(d => d.State == BatchDocumentVM.States.Processed &&
                      d.Document != null && d.Document.File != null && d.Document.File.File != null)
          .Sum(d => d.Document.File.File.Length);

        ProcessingDuration = TimeSpan.FromMilliseconds(chrono.ElapsedMilliseconds);

        Api.FileProgressChange -= Api_FileProgressChange;
        IsBatchProcessing = false;
      }
    }

    public void AbortProcessing()
    {
      if (!IsBatchProcessing)
        return;

      // Waiting documents are marked Aborted, and ThreadProcessDocument returns without uploading
      // any document it finds in that state.
      foreach (var document in BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Waiting).ToList())
        document.State = BatchDocumentVM.States.Aborted;

      // Uploads already in progress are cancelled through the Api, identified by file path,
      // ServiceId and the "Upload" operation. The list is copied first because the states can
      // change while iterating.
      foreach (var document in BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processing).ToList())
        Api.AbortFileProcess(
          new FileProgressInfo(
            document.Document.File.File.FullName,
            ServiceId,
            "Upload",
            0
          )
        );
    }

    /// <summary>
    /// Uploads one batch document and maps the upload outcome onto its state. States other than
    /// Success, Error and Canceled are treated as Aborted. A ProcessAbortException sets Aborted and
    /// any other exception sets Error, with the cause kept in Error.
    /// </summary>
    private void ThreadProcessDocument(object info)
    {
      var internalDocument = info as BatchDocumentVM;
      if (internalDocument == null || 
        internalDocument.State == BatchDocumentVM.States.Processed || 
        internalDocument.State == BatchDocumentVM.States.Aborted)
        return;

      internalDocument.State = BatchDocumentVM.States.Processing;
      internalDocument.Progress = 0;

      try
      {
        var document = internalDocument.Document as FacebookUserDocumentVM;

        var uploadInfo = Api.AddDocumentToAlbum(
          SelectedAlbum.Id,
          new FacebookFileUploadData(document.File.File.FullName)
          {
            Description = document.Comment,
            Title =
              (String.IsNullOrEmpty(document.DescriptionPrefix) 
               ? "" 
               : document.DescriptionPrefix + "\n")
              +
              document.Description
              +
              (String.IsNullOrEmpty(document.DescriptionSuffix) 
               ? "" 
               : "\n" + document.DescriptionSuffix),
          });
        document.Id = uploadInfo.OnlineFileId;

        switch (uploadInfo.State)
        {
          case FileUploadInfo.States.Canceled:
            internalDocument.State = BatchDocumentVM.States.Aborted;
            break;
          case FileUploadInfo.States.Error:
            internalDocument.State = BatchDocumentVM.States.Error;
            break;
          case FileUploadInfo.States.Success:
            internalDocument.State = BatchDocumentVM.States.Processed;
            break;
          default:
            internalDocument.State = BatchDocumentVM.States.Aborted;
            break;
        }

        internalDocument.Error = uploadInfo.Error;
      }
      catch (Ixviro.Core.Exceptions.ProcessAbortException abortEx)
      {
        internalDocument.State = BatchDocumentVM.States.Aborted;
        internalDocument.Error = abortEx;
      }
      catch (Exception ex)
      {
        internalDocument.State = BatchDocumentVM.States.Error;
        internalDocument.Error = ex;
      }

      // Resultat en erreur: on retente
      if (internalDocument.State == BatchDocumentVM.States.Error)
      {
        // The count is compared before it is incremented. Starting from 0, failures at counts 0
        // and 1 retry and the failure at count 2 stops, which allows three attempts in total on
        // the same thread.
        if (internalDocument.TryCount++ >= 2)
          return;

        // On retente
        ThreadProcessDocument(info);
      }
    }

    void Api_FileProgressChange(object sender, Ixviro.Core.Utils.EventArgs<FileProgressInfo> e)
    {
      // Progress reports arrive from the Api and are routed to the matching batch documents,
      // respecting the ordering option.
      MultiThreadBatchProgressManager.HandleProgressNotification(BatchDocuments, e.Value, IsBatchOrderingEnabled);
    }

    #endregion

    #region IUserInteractiveProvider

    /// <summary>
    /// Only the album-creation failure produces a dialog. It is modal with Yes and No buttons, and
    /// No has its own label. Every other exception returns null.
    /// </summary>
    public InteractiveWorkflowVM.DialogErrorInfo GetErrorDialog(Exception ex)
    {
      var providerException = ex as ProviderWebException;
      if (providerException != null)
      {
        switch (providerException.ErrorCode)
        {
          case AlbumCreationFailureErrorCode:
            {
              var dialog = new InteractiveWorkflowVM.DialogErrorInfo(
                AlbumCreationFailureErrorCode,
                InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
                             {
                               Error = providerException,
                               IsModal = true,
                               Title = Translator.GetString("FacebookPublishingProvider_AlbumCreationFailureTitle"),
                               Description = Translator.GetString("FacebookPublishingProvider_AlbumCreationFailureDescription"),
                               MessageButtons = UserMessageBoxVM.DialogButtons.Yes | UserMessageBoxVM.DialogButtons.No,
                             };
              dialog.ButtonsLabels.Add(UserMessageBoxVM.DialogButtons.No, Translator.GetString("FacebookPublishingProvider_AlbumFailureNoAbort"));

              return dialog;
            }
        }
      }

      return null;
    }
    /// <summary>
    /// Yes goes back to the album step and turns the result data into "Action.ReInit", then returns
    /// false. No ends the workflow and returns true. A null result or any other data returns false.
    /// </summary>
    public bool OnUserDialogResult(InteractiveWorkflowVM.DialogResultInfo results)
    {
      if (results == null)
        return false;

      switch (results.Data)
      {
        case AlbumCreationFailureErrorCode:
          {
            if (results.Button == UserMessageBoxVM.DialogButtons.Yes)
            {
              this.OnGoBackToStep(WorkflowItemBaseVM.WorkflowSteps.ChooseAlbum);
              // Arretter le traitement en cours si il l'avait pas déjà été
              results.Data = "Action.ReInit";
            }
            else
            {
              this.OnEndWorkflow();
              /// Inutile de continuer le traitement: on arrete les eventuels traitements en attente
              return true;
            }
          }
          break;
      }

      return false;
    }

    #endregion

    #region IProcessSummaryProvider

    public IList<FileExecutionResult> ProcessedDocuments { get; private set; }

    public int ProcessedFileCount { get; private set; }

    public long ProcessedFileByteWeight { get; private set; }

    public TimeSpan ProcessingDuration { get; private set; }

    /// <summary>
    /// Pixel limit above which a separate thumbnail is generated.
    /// </summary>
    private static readonly System.Windows.Size ThumbSize = new System.Windows.Size(300, 300);

    /// <summary>
    /// Passed to SetWebThreadContext for the duration of a batch.
    /// </summary>
    private static readonly int MaxThreadCount = 8;

    #endregion

    #endregion

    #region Constructor

    /// <summary>
    /// Requests only the publish and offline-access permissions. The files are copied into a
    /// private list, and construction fails when the list is null or empty, so every later step has
    /// at least one file to work on.
    /// </summary>
    public FacebookPublishingProvider(IList<FileMetaInfo> files, bool isCredentialCheckAllowed)
      : base(
        new List<FacebookPermissions>
          {
            FacebookPermissions.Publish_Actions, // Seule permission nécessaire: on ne demande pas de voir les albums photos)
            FacebookPermissions.Offline_Access, // Permet de renouveller le token en cas d'expiration
          }, isCredentialCheckAllowed)
    {
      if (files == null || files.Count == 0)
        throw new Ixviro.Core.Exceptions.InvalidArgumentException("FacebookPublishingProvider_00001", "Aucun fichier à publier n'a été transmis");

      foreach (var file in files)
        this.files.Add(file);

      // Ordering is enabled by default.
      IsBatchOrderingEnabled = true;
    }

    /// <summary>
    /// Deletes every generated thumbnail and ignores failures on individual files, so one locked
    /// file does not stop the cleanup. The list is cleared afterwards so a second call does
    /// nothing.
    /// </summary>
    public override void Free()
    {
      foreach (var filePath in generatedPreview)
      {
        try
        {
          if (File.Exists(filePath))
            File.Delete(filePath);
        }
        catch { }
      }
      generatedPreview.Clear();
    }

    #endregion

    #region Private members

    /// <summary>
    /// Filled once by the constructor and read by GetDocuments, which can also attach parsed
    /// metadata to these entries.
    /// </summary>
    private readonly IList<FileMetaInfo> files = new List<FileMetaInfo>();

    protected IList<FileMetaInfo> Files { get { return this.files; } }

    #endregion
  }
}
