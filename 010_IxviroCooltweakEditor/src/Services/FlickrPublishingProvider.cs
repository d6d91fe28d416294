/*
 * Publishes a set of image files to Flickr as a multi-step workflow. GetDocuments checks each file
 * against the limits from GetContext and builds thumbnails on pool threads, recording their paths
 * so Free can delete them. SetSelectedAlbum and SetSelectedDocuments store the user's choices,
 * which GetBatchDocuments and ProcessDocuments later read. ProcessDocuments uploads every batch
 * document in parallel, creates a new album from the first uploaded photo when one was chosen, and
 * adds the uploaded photos to the album. It then fills the summary properties, and AbortProcessing
 * works on the batch list that ProcessDocuments stored.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Ixviro.Cooltweak.Communications;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Dialogs;
using Ixviro.Cooltweak.Editor.Controls.Publishing;
using Ixviro.Cooltweak.Editor.Controls.Publishing.DialogBoxes;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Cooltweak.Localization;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Media.Metadata;
using Ixviro.Medias.Tools;
using Ixviro.Web.Social;
using Ixviro.Web.Social.Flickr;

#endregion

namespace Ixviro.Cooltweak.Editor.Services
{
  /// <summary>
  /// The base is asked for write-level authorization, which the uploads and album calls below
  /// require.
  /// </summary>
  public class FlickrPublishingProvider : FlickrAuthenticatedServiceProvider, ICheckSettingsProvider, IAuthenticationProvider, IChooseAlbumProvider, IOrganizeDocumentsProvider, IShowBatchProgressProvider
  {

    #region cons / dest
    /// <summary>
    /// A null or empty list is rejected. The FileMetaInfo objects themselves are shared with the
    /// caller, and GetDocuments may set their MetaData.
    /// </summary>
    public FlickrPublishingProvider(IList<FileMetaInfo> files, bool isCredentialCheckAllowed)
      : base(AuthLevel.Write, isCredentialCheckAllowed)
    {
      if (files == null || files.Count == 0)
        throw new InvalidArgumentException("FlickrPublishingProvider_00001", "Aucun fichier à publier n'a été transmis");

      foreach (FileMetaInfo info in files)
        Files.Add(info);

      // This flag is passed to the progress manager with every progress notification.
      IsBatchOrderingEnabled = true;
    }

    public const string AlbumCreationFailureErrorCode = "AlbumCreationFailure";

    /// <summary>
    /// Deletes only the thumbnails that were actually written. Delete errors are swallowed so one
    /// locked file does not stop the rest, and the list is cleared so a second call does nothing.
    /// </summary>
    public override void Free()
    {
      foreach (string emptyTempFile in generatedPreview)
      {
        try
        {
          if (File.Exists(emptyTempFile))
            File.Delete(emptyTempFile);
        }
        catch
        {
        }
      }
      generatedPreview.Clear();
    }

    #endregion

    #region protected
    protected Ixviro.Cooltweak.Editor.Controls.Publishing.UserAlbumVM SelectedAlbum { get; private set; }

    protected IList<FileMetaInfo> Files { get { return files; } }

    /// <summary>
    /// Written from thread-pool workers, so additions take a lock on the list itself.
    /// </summary>
    private readonly IList<string> generatedPreview = new List<string>();
    private readonly IList<FileMetaInfo> files = new List<FileMetaInfo>();

    protected IList<UserDocumentVM> SelectedDocuments { get; private set; }

    protected IList<BatchDocumentVM> BatchDocuments { get; private set; }
    #endregion

    public override string Title { get { return Translator.GetString("FlickrPublishingProvider_Title").ToUpperInvariant(); } }

    public override string WindowTitle { get { return InstallSettings.ProductName + " - " + Title; } }

    public override string ServiceId { get { return "Flickr.Publishing"; } }

    #region ICheckSettingsProvider
    /// <summary>
    /// Gives an empty list when geotagging is allowed on the account, or a single geo-settings
    /// message when its permission is None.
    /// </summary>
    public IList<CheckSettingsVM.MessageTypes> CheckUserSettings()
    {
      IList<CheckSettingsVM.MessageTypes> messageTypes = new List<CheckSettingsVM.MessageTypes>();


      if (User.GeoPermissions.GeoPermissions == GeoPermissionType.None)
        messageTypes.Add(CheckSettingsVM.MessageTypes.FlickrGeoSettings);

      return messageTypes;
    }

    #endregion

    #region IChooseAlbumProvider
    /// <summary>
    /// Needs an authenticated Api. A null or empty photoset collection yields an empty list, and
    /// any failure is wrapped with its own error code.
    /// </summary>
    public IList<UserAlbumVM> GetAlbums()
    {
      if (Api == null || string.IsNullOrEmpty(Api.AuthToken))
        throw new ProviderWebException("FlickrPublishingProvider_00002", ProviderWebException.ErrorTypes.Security, "Impossible d'utiliser la méthode GetAlbums sans être authentifié");

      try
      {
        var albums = new List<UserAlbumVM>();
        PhotosetCollection collection = Api.PhotosetsGetList();
        if (collection != null && collection.Count > 0)
        {
          foreach (Photoset ps in collection)
            albums.Add(new FlickrAlbumVM(ps));
        }
        return albums;
      }
      catch (Exception e)
      {
        throw WrapWebError("FlickrPublishingProvider_00003", "Erreur lors de la collecte des albums", e);
      }
    }

    public void SetSelectedAlbum(Ixviro.Cooltweak.Editor.Controls.Publishing.UserAlbumVM album)
    {
      SelectedAlbum = album;
    }

    public Ixviro.Cooltweak.Editor.Controls.Publishing.UserAlbumVM GetSelectedAlbum()
    {
      return SelectedAlbum;
    }

    /// <summary>
    /// A null or empty name, or one that Flickr.IsValidAlbumName rejects, gives false and a
    /// localized warning. On success the message stays null.
    /// </summary>
    public bool IsValidName(string name, out string message)
    {
      message = null;
      if (string.IsNullOrEmpty(name) || !Flickr.IsValidAlbumName(name))
      {
        message = Translator.GetString("PublishWindow_WarningInvalidNewAlbumTitle");
        return false;
      }

      return true;
    }
    #endregion

    #region IOrganizeDocumentsProvider
    public OrganizeDocumentContext GetContext()
    {
      // 200 * 1024 * 1024 = 209,715,200 bytes. This default applies only when no user status is
      // known; otherwise the account's FileSizeMax replaces it.
      var context = new OrganizeDocumentContext { MaxFileWeight = 200 * 1024 * 1024 };

      FlickrPublishOperationInfo operation = new FlickrPublishOperationInfo();
      foreach (FileFormats format in operation.GetSupportedFormats())
        context.SupportedFormats.Add(format);

      if (User != null && User.Status != null)
      {
        string userMessage = null;
        // Only accounts that are neither unlimited nor pro get a remaining-bandwidth message,
        // shown as an adjusted weight plus a translated unit key.
        if (!User.Status.IsUnlimited && !User.Status.IsPro)
        {
          FormattingExtensions.WeightInfo remaining = User.Status.BandwidthRemainingKB.GetAdjustedSize();
          userMessage = string.Format(Translator.GetString("FlickrPublishingProvider_RemainingBandwidthInfo"), remaining.Weight, Translator.GetString(remaining.Unit));
        }

        context.MaxEnabledByteSize = User.Status.BandwidthRemaining;
        context.MaxFileWeight = User.Status.FileSizeMax;
        context.UserMessage = userMessage;
      }

      return context;
    }

    /// <summary>
    /// Each file passes, in order, an existence check, image-metadata parsing, format, byte weight
    /// and pixel dimensions. The first failed check records its reason and skips the file. When
    /// context is null, only the first two checks apply.
    /// </summary>
    public IList<UserDocumentVM> GetDocuments(OrganizeDocumentContext context, out IList<KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>> rejectedFiles)
    {
      try
      {
        var documents = new List<UserDocumentVM>();

        var previewThreadData = new List<PreviewThreadData>();
        rejectedFiles = new List<KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>>();
        foreach (FileMetaInfo info in Files)
        {
          if (info.File == null || !System.IO.File.Exists(info.File.FullName))
          {
            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(info, OrganizeDocumentsFileErrors.InvalidImageFile));
            continue;
          }

          var imageMetadata = info.MetaData as ImageFileMetaData;
          if (imageMetadata == null)
          {
            FileMetaData metaData = FileMetatDataParser.Parse(info.File.FullName);
            imageMetadata = metaData as ImageFileMetaData;
            if (imageMetadata == null)
            {
              rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(info, OrganizeDocumentsFileErrors.InvalidImageFile));
              continue;
            }

            // The parsed metadata is cached on the shared FileMetaInfo, so later calls skip the
            // parse.
            info.MetaData = imageMetadata;
          }

          if (context != null)
          {
            if (!context.SupportedFormats.Contains(imageMetadata.FileFormat))
            {
              rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(info, OrganizeDocumentsFileErrors.UnsupportedFormat));
              continue;
            }

            if (info.File.Length > context.MaxFileWeight)
            {
              rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(info, OrganizeDocumentsFileErrors.WeightTooLarge));
              continue;
            }

            if (imageMetadata.Width > context.MaxFilePixelSize || imageMetadata.Height > context.MaxFilePixelSize)
            {
              rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(info, OrganizeDocumentsFileErrors.DimensionsTooLarge));
              continue;
            }
          }

          // Upload defaults come from the account's preferences. Public search visibility is true
          // only when the default is Unhidden.
          var document = new FlickrUserDocumentVM(info)
          {
            IsEnabled = true,
            IsMovable = true,
            IsSelected = true,
            ThumbUrl = info.File.FullName,
            DocContentType = User.DefaultContentType,
            DocSafetyLevel = User.DefaultSafetyLevel,
            IsVisibleInPublicSearch = User.DefaultHiddenFromSearch == HiddenFromSearch.Unhidden,
            IsGeoLocationEnabled = User.GeoPermissions.GeoPermissions != GeoPermissionType.None
          };

          // Images over 300 in either dimension get a PNG thumbnail beside the original; for
          // example a 4000x3000 photo.jpg gets photo.jpg_thumb.png. Smaller images use the
          // original file as their thumbnail.
          if (imageMetadata.Width > ThumbSize.Width || imageMetadata.Height > ThumbSize.Height)
          {
            document.ThumbUrl = info.File.FullName + "_thumb.png";
            document.IsTemporaryThumb = true;
            previewThreadData.Add(new PreviewThreadData { File = info, Size = ThumbSize, Path = document.ThumbUrl });
          }
          documents.Add(document);
        }
        if (previewThreadData.Count > 0)
        {
          WaitCallback waitCallback = null;
          // The count starts at 1 so it cannot reach zero while work is still being queued. With
          // three previews it rises to 4, the Signal after the loop drops it to 3, and each
          // worker's finally brings it to 0, which releases Wait.
          using (var countdown = new CountdownEvent(1))
          {
            foreach (var threadData in previewThreadData)
            {
              countdown.AddCount();
              // One lambda is built on first use and shared by every queued item.
              if (waitCallback == null)
                waitCallback = state => { try { ThreadPreviewGenerator(state); } finally { countdown.Signal(); } };
              ThreadPool.QueueUserWorkItem(waitCallback, threadData);
            }
            countdown.Signal();
            countdown.Wait();
          }
        }

        return documents;
      }
      catch (Exception e)
      {
        throw WrapWebError("FlickrPublishingProvider_00004", "Erreur lors du chargement des documents", e);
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
    /// Errors are traced at low gravity and not rethrown, so one failing preview neither stops the
    /// others nor fails GetDocuments. A path is recorded only after the preview was generated.
    /// </summary>
    private void ThreadPreviewGenerator(object info)
    {
      var data = info as PreviewThreadData;
      if (data == null)
        return;

      try
      {
        WICBitmapTools.GenerateImagePreview(data.File.File.FullName, data.Size, data.Path, FileFormats.Png);
        lock (generatedPreview)
          generatedPreview.Add(data.Path);
      }
      catch (Exception ex)
      {
        ErrorManager.TraceErrorAsync(ex, "FlickrPublishingProvider_00005", "Erreur lors de la génération de la preview du document " + data.File.File.FullName, ErrorGravities.Low);
      }
    }

    #endregion
    #region IShowBatchProgressProvider
    public string ProcessingTitle { get { return Translator.GetString("FlickrPublishingProvider_ProcessTitle").ToUpperInvariant(); } }

    public bool IsBatchOrderingEnabled { get; set; }

    /// <summary>
    /// A null selection gives an empty batch list.
    /// </summary>
    public IList<BatchDocumentVM> GetBatchDocuments()
    {
      IList<BatchDocumentVM> result = new List<BatchDocumentVM>();

      foreach (UserDocumentVM document in GetSelectedDocuments() ?? new List<UserDocumentVM>())
      {
        result.Add(new BatchDocumentVM(document));
      }

      return result;
    }

    /// <summary>
    /// A call made while a batch is running is ignored. BatchDocuments is set before the empty
    /// check so that AbortProcessing and progress notifications see the current list. A null or
    /// empty list returns without touching the summary.
    /// </summary>
    public void ProcessDocuments(IList<BatchDocumentVM> documents)
    {
      if (IsBatchProcessing)
        return;

      BatchDocuments = documents;

      if (documents == null || documents.Count == 0)
        return;

      IsBatchProcessing = true;

      ProcessedFileCount = 0;
      ProcessedFileByteWeight = 0;
      ProcessingDuration = TimeSpan.Zero;

      var stopwatch = new Stopwatch();
      stopwatch.Start();

      // Raises the web thread context to MaxThreadCount; the returned info restores the previous
      // setting in the finally block.
      ThreadUtils.ThreadPoolInfo threadPoolInfo = MultiThreadBatchProgressManager.SetWebThreadContext(MaxThreadCount);
      try
      {
        try
        {
          WaitCallback waitCallback = null;
          // Uses the same countdown pattern as GetDocuments, so the album steps below run only
          // after every upload thread has finished.
          using (var countdown = new CountdownEvent(1))
          {
            foreach (var document in documents)
            {
              countdown.AddCount();
              if (waitCallback == null)
                waitCallback = state => { try { ThreadProcessDocument(state); } finally { countdown.Signal(); } };


              ThreadPool.QueueUserWorkItem(waitCallback, document);
            }
            countdown.Signal();
            countdown.Wait();
          }
        }
        catch (Exception e)
        {
          throw WrapWebError("FlickrPublishingProvider_00006", "Erreur globale lors du traitement des documents", e);
        }

        try
        {
          // SelectedAlbum must already be set. A new album is created with the first processed
          // photo that has an Id as its primary photo; if no upload succeeded, no album is made.
          // Failures get AlbumCreationFailureErrorCode, which GetErrorDialog turns into a modal
          // dialog.
          if (SelectedAlbum.IsNew)
          {
            string photoId = BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processed && !string.IsNullOrEmpty(d.Document.Id)).Select(d => d.Document.Id).FirstOrDefault();
            if (!string.IsNullOrEmpty(photoId))
            {
              NewFlickrAlbumVM newAlbum = (NewFlickrAlbumVM)SelectedAlbum;
              Photoset result = Api.PhotosetsCreate(newAlbum.Name, newAlbum.Description, photoId);
              SelectedAlbum.Id = result.PhotosetId;
            }
          }
        }
        catch (Exception e)
        {
          var wexe = new ProviderWebException(AlbumCreationFailureErrorCode, ProviderWebException.ErrorTypes.BadRequest, "Erreur lors de la création du nouvel album", e);
          throw wexe;
        }

        // Every processed photo, including the one used to create the album, is added in turn.
        // Each failure is only traced, so the remaining photos still get added.
        if (!string.IsNullOrEmpty(SelectedAlbum.Id))
        {
          foreach (var document in BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processed && !string.IsNullOrEmpty(d.Document.Id)).ToList())
          {
            try
            {
              Api.PhotosetsAddPhoto(SelectedAlbum.Id, document.Document.Id);
            }
            catch (Exception exe)
            {
              Tracer.Info(string.Format("Erreur lors de l'ajout du document uploadé #{0} dans l'album #{1}: {2}", document.Document.Id, SelectedAlbum.Id, exe));
            }
          }
        }
      }
      finally
      {
        stopwatch.Stop();
        // The summary is built in the finally block, so it is filled even when album creation
        // throws. The byte weight sums the file lengths of processed documents only.
        ProcessedDocuments = BatchDocuments.Select(d => d.ToFileExecutionResult()).ToList();
        ProcessedFileCount = BatchDocuments.Count(d => d.State == BatchDocumentVM.States.Processed);
        ProcessedFileByteWeight = BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processed && d.Document != null && d.Document.File != null && d.Document.File.File != null).Sum(d => d.Document.File.File.Length);
        ProcessingDuration = TimeSpan.FromMilliseconds(stopwatch.ElapsedMilliseconds);
        MultiThreadBatchProgressManager.SetWebThreadContext(threadPoolInfo);
        IsBatchProcessing = false;
      }
    }
    /// <summary>
    /// Waiting documents are marked Aborted, so ThreadProcessDocument returns at once when their
    /// queued item runs. Running uploads are asked to abort through Api by file path, and end up
    /// Aborted via ProcessAbortException.
    /// </summary>
    public void AbortProcessing()
    {
      if (!IsBatchProcessing)
        return;

      foreach (var doc in BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Waiting).ToList())
        doc.State = BatchDocumentVM.States.Aborted;

      foreach (var doc in BatchDocuments.Where(d => d.State == BatchDocumentVM.States.Processing).ToList())
        Api.AbortFileProcess(new FileProgressInfo(doc.Document.File.File.FullName, ServiceId, "Upload", 0));
    }

    /// <summary>
    /// Each call builds its own Flickr client from Api's key, secret and token, and routes that
    /// client's progress events to Api_FileProgressChange for the length of the upload.
    /// </summary>
    private void ThreadProcessDocument(object info)
    {
      var document = info as BatchDocumentVM;

      if (document == null || document.State == BatchDocumentVM.States.Processed || document.State == BatchDocumentVM.States.Aborted)
        return;

      document.State = BatchDocumentVM.States.Processing;
      document.Progress = 0;


      var api = new Flickr(Api.ApiKey, Api.ApiSecret, Api.AuthToken);
      api.FileProgressChange += Api_FileProgressChange;
      try
      {
        var wdoc = (FlickrUserDocumentVM)document.Document;
        var progressInfo = new FileProgressInfo(wdoc.File.File.FullName, ServiceId, "Upload", 0);

        // Prefix, title and suffix are joined with newlines and empty parts are dropped; for
        // example prefix "A", title "B" and no suffix give "A\nB".
        string title = (string.IsNullOrEmpty(wdoc.TitlePrefix) ? "" : wdoc.TitlePrefix + "\n") + wdoc.Title + (string.IsNullOrEmpty(wdoc.TitleSuffix) ? "" : "\n" + wdoc.TitleSuffix);
        // The upload sends the first MIME type of the file's format, and maps public-search
        // visibility onto Hidden or Unhidden.
        string newPhotoId = api.UploadPicture(wdoc.File.File.FullName, wdoc.File.Format.MimeTypes.FirstOrDefault(), title, wdoc.Description, wdoc.Tags, wdoc.IsVisibleForPublic, wdoc.IsVisibleForFamily, wdoc.IsVisibleForFriends, wdoc.DocContentType, wdoc.DocSafetyLevel,
                                               wdoc.IsVisibleInPublicSearch ? HiddenFromSearch.Unhidden : HiddenFromSearch.Hidden, progressInfo);

        /* géoloc ?*/
        if (User.GeoPermissions.GeoPermissions != GeoPermissionType.None && wdoc.GpsLocation != null)
        {
          // Location is sent only when the account allows geotagging and the document has GPS
          // data. The API takes latitude before longitude.
          var coordinates = wdoc.GpsLocation.ToLongitudeLatitude();
          api.PhotosGeoSetLocation(newPhotoId, coordinates.Latitude, coordinates.Longitude);
        }
        // The album steps in ProcessDocuments only consider documents that have this Id and are in
        // the Processed state.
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
      // The handler is detached before any retry, so a retry attaches it to its own new client.
      api.FileProgressChange -= Api_FileProgressChange;

      if (document.State == BatchDocumentVM.States.Error)
      {
        // The post-increment compares the count before the increment. Starting from 0, a failed
        // document is retried at counts 0 and 1, which makes three attempts at most. A retry is
        // not skipped, because the Error state is not in the early-return check.
        if (document.TryCount++ < 2)
          ThreadProcessDocument(info);
      }
    }

    /// <summary>
    /// Progress from any worker thread is forwarded with the whole batch list and the ordering
    /// flag.
    /// </summary>
    private void Api_FileProgressChange(object sender, EventArgs<FileProgressInfo> e)
    {
      MultiThreadBatchProgressManager.HandleProgressNotification(BatchDocuments, e.Value, IsBatchOrderingEnabled);
    }

    private static readonly Size ThumbSize = new Size(300, 300);
    /// <summary>
    /// Caps the number of uploads that run at once.
    /// </summary>
    private static readonly int MaxThreadCount = 8;
    #endregion

    #region IWorkflowServiceProvider
    /// <summary>
    /// Only an album-creation failure maps to a dialog, a modal Ok box with localized text. Every
    /// other error returns null.
    /// </summary>
    public InteractiveWorkflowVM.DialogErrorInfo GetErrorDialog(Exception ex)
    {
      var e = ex as ProviderWebException;
      if (e != null)
      {
        switch (e.ErrorCode)
        {
          case AlbumCreationFailureErrorCode:
            return new InteractiveWorkflowVM.DialogErrorInfo(AlbumCreationFailureErrorCode, InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
            {
              Error = e,
              IsModal = true,
              Title = Translator.GetString("FlickrPublishingProvider_AlbumCreationFailure_Title"),
              Description = Translator.GetString("FlickrPublishingProvider_AlbumCreationFailure_Description"),
              MessageButtons = UserMessageBoxVM.DialogButtons.Ok
            };
        }
      }

      return null;
    }

    /// <summary>
    /// Gives false for every input, including null and the album-creation code.
    /// </summary>
    public bool OnUserDialogResult(InteractiveWorkflowVM.DialogResultInfo results)
    {
      if (results == null)
        return false;

      switch (results.Data)
      {
        case AlbumCreationFailureErrorCode:
          return false;
      }

      return false;
    }
    #endregion

    #region IProcessSummaryProvider
    public IList<FileExecutionResult> ProcessedDocuments { get; private set; }

    public int ProcessedFileCount { get; private set; }

    public long ProcessedFileByteWeight { get; private set; }

    public TimeSpan ProcessingDuration { get; private set; }
    #endregion

    public bool IsBatchProcessing { get; private set; }

    /// <summary>
    /// When the base returns null, an Undefined-type exception is built instead, so callers can
    /// throw the result without a null check.
    /// </summary>
    protected override ProviderWebException WrapWebError(string code, string message, Exception ex)
    {
      ProviderWebException wwex = base.WrapWebError(code, message, ex);
      return wwex ?? new ProviderWebException(code, ProviderWebException.ErrorTypes.Undefined, message, ex);
    }
  }

}
