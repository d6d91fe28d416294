/*
 * Prepares image files for publishing to Tumblr. It keeps a copy of the files it is given, filters
 * them against an OrganizeDocumentContext, wraps the accepted ones as selectable document view
 * models, and renders PNG thumbnails for images larger than 300 by 300. GetContext supplies the
 * supported formats. GetDocuments does the filtering and waits for every thumbnail produced on the
 * thread pool, and the caller hands back its choice through SetSelectedDocuments. Thumbnails that
 * were actually written are recorded so Free can delete them; login and API access come from the
 * base class.
 */
namespace Ixviro.Tordalor.Editor.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using Ixviro.Tordalor.Configuration;
    using Ixviro.Tordalor.Editor.Controls.Publishing;
    using Ixviro.Core;
    using Ixviro.Core.Exceptions;
    using Ixviro.Media.Metadata;
    using Ixviro.Medias.Tools;
    using Ixviro.Messaging;
    using Ixviro.Web.Social;
    using Ixviro.Web.Social.Tumblr;

    public class TumblrPublishingProvider : TumblrAuthenticatedServiceProvider, IOrganizeDocumentsProvider
    {
        #region readonly static variables
        /// <summary>
        /// An image wider or taller than this gets a generated thumbnail. A 300 by 300 image keeps
        /// the original file as its thumbnail.
        /// </summary>
        private static readonly Size ThumbSize = new Size(300, 300);
        #endregion

        #region private fields
        /// <summary>
        /// Holds the paths of thumbnails actually written. Pool threads add to it under a lock, and
        /// Free empties it.
        /// </summary>
        private readonly IList<string> generatedPreview = new List<string>();
        private readonly IList<FileMetaInfo> files = new List<FileMetaInfo>();
        #endregion

        #region protected properties

        protected IList<FileMetaInfo> Files
        {
            get { return files;}
        }

        #endregion

        protected IList<UserDocumentVM> SelectedDocuments { get; private set; }
        protected IList<BatchDocumentVM> BatchDocuments { get; private set; }

        #region public properties
        public override string Title
        {
            get { return Translator.GetString("TumblrPublishingProvider_Title").ToUpperInvariant(); }
        }

        public override string WindowTitle
        {
            get { return InstallSettings.ProductName + " - " + Title; }
        }

        public override string ServiceId
        {
            get { return "Tumblr.Publishing"; }
        }

        public bool IsBatchProcessing { get; private set; }

        #endregion

        #region constructors
        /// <summary>
        /// A null or empty list throws. Otherwise the files are copied into Files, so later changes
        /// to the caller's list do not affect this provider.
        /// </summary>
        public TumblrPublishingProvider(IList<FileMetaInfo> files, bool isCredentialCheckAllowed)
            : base(isCredentialCheckAllowed)
        {
            if (files == null || files.Count == 0)
            {
                throw new InvalidArgumentException("TumblrPublishingProvider_00001", "Aucun fichier à publier n'a été transmis"); 
            }

            foreach (var item in files)
            {
                Files.Add(item);
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Deletion errors are swallowed per file, so one undeletable thumbnail does not stop the
        /// rest from being removed. The list is cleared afterwards in every case.
        /// </summary>
        public override void Free()
        {
            foreach (var file in generatedPreview)
            {
                try
                {
                    if (File.Exists(file)) File.Delete(file);
                }
                catch
                {
                }
            }

            generatedPreview.Clear();
        }

        public OrganizeDocumentContext GetContext()
        {
            var result = new OrganizeDocumentContext();

            // Formats come from a fresh TumblrPublishOperationInfo queried with null. The numeric
            // limits keep their maximum defaults.
            var poInfo = new TumblrPublishOperationInfo();
            foreach (var format in poInfo.GetSupportedFormats(null))
            {
                result.SupportedFormats.Add(format);
            }

            return result;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure decides the rejection reason: missing
        /// file, unreadable image metadata, unsupported format, length above MaxFileWeight, then
        /// width or height above MaxFilePixelSize. A null context skips all checks except the first
        /// two. Every remaining file becomes an enabled, movable, selected document. The method
        /// returns only after every thumbnail has been attempted, and any exception is rethrown
        /// wrapped with code TumblrPublishingProvider_00002.
        /// </summary>
        public IList<UserDocumentVM> GetDocuments(OrganizeDocumentContext context, out IList<KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>> rejectedFiles)
        {
            try
            {
                var userDocuments = new List<UserDocumentVM>();
                var threadInfo = new List<PreviewThreadData>();
                rejectedFiles = new List<KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>>();
                foreach (var file in Files)
                {
                    if (file.File == null || !System.IO.File.Exists(file.File.FullName))
                    {
                        rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.InvalidImageFile));
                        continue;
                    }

                    var mData = file.MetaData as ImageFileMetaData;
                    if (mData == null)
                    {
                        // Metadata that is missing or is not image metadata is parsed from disk. A
                        // successful parse is stored back on the file, so later calls skip
                        // parsing.
                        var parsed = FileMetatDataParser.Parse(file.File.FullName);
                        mData = parsed as ImageFileMetaData;
                        if (mData == null)
                        {
                            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.InvalidImageFile));
                            continue;
                        }
                        else
                        {
                            // consume meta data computing
                            file.MetaData = (FileMetaData)mData;
                        }
                    }

                    if (context != null)
                    {
                        if (!context.SupportedFormats.Contains(mData.FileFormat))
                        {
                            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.UnsupportedFormat));
                            continue;
                        }

                        // Length is in bytes, and only strictly larger files are rejected, so a
                        // file exactly at MaxFileWeight passes.
                        if (file.File.Length > context.MaxFileWeight)
                        {
                            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.WeightTooLarge));
                            continue;
                        }

                        if (mData.Width > context.MaxFilePixelSize || mData.Height > context.MaxFilePixelSize)
                        {
                            rejectedFiles.Add(new KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>(file, OrganizeDocumentsFileErrors.DimensionsTooLarge));      
                            continue;
                        }
                    }

                    var fileInfoVm = new TumblrUserDocumentVM(file)
                                         {
                                             IsEnabled = true, 
                                             IsMovable = true, 
                                             IsSelected = true,
                                             ThumbUrl = file.File.FullName
                                         };
                    // Example: a 400 by 200 image exceeds the 300 width, so its thumbnail path
                    // becomes the original full path plus _thumb.png, and it is marked temporary
                    // and queued. A 300 by 300 image keeps the original path.
                    if (mData.Width > ThumbSize.Width || mData.Height > ThumbSize.Height)
                    {
                        fileInfoVm.ThumbUrl += "_thumb.png";
                        fileInfoVm.IsTemporaryThumb = true;

                        threadInfo.Add(new PreviewThreadData
                        {
                            File = file, 
                            Size= ThumbSize, 
                            Path = fileInfoVm.ThumbUrl
                        });
                    }

                    userDocuments.Add(fileInfoVm);
                }

                // compute all previews if necessary
                if (threadInfo.Count > 0)
                {
                    // One delegate is created lazily and reused for every queued item. It signals
                    // the countdown in finally, even when generation throws.
                    WaitCallback previewGenerator = null;

                    // The countdown starts at 1 so it cannot reach zero while items are still
                    // being queued. Each item adds one, and the initial count is released after
                    // the loop, so Wait returns only once every queued item has signalled.
                    using (var countdownEvent = new CountdownEvent(1))
                    {
                        foreach (var documentInfo in threadInfo)
                        {
                            countdownEvent.AddCount();

                            if(previewGenerator == null)
                            {
                                previewGenerator =
                                    state =>
                                        {
                                            try
                                            {
                                                ThreadPreviewGenerator(state);
                                            }
                                            finally
                                            {
                                                countdownEvent.Signal();
                                            }
                                        };
                            }

                            ThreadPool.QueueUserWorkItem(previewGenerator, documentInfo);
                        }
                          
                        countdownEvent.Signal();
                        // This blocks the calling thread until every thumbnail has finished. The
                        // event is disposed only after every worker's Signal has run.
                        countdownEvent.Wait();
                    }
                }

                return userDocuments;
            }
            catch (Exception ex)
            {
                throw WrapWebError("TumblrPublishingProvider_00002", "Erreur lors du chargement des documents", ex);
            }
        }

        /// <summary>
        /// Stores the caller's list reference as is. GetSelectedDocuments returns that same list,
        /// or null until this has been called.
        /// </summary>
        public void SetSelectedDocuments(IList<UserDocumentVM> documents)
        {
            SelectedDocuments = documents;
        }
        public IList<UserDocumentVM> GetSelectedDocuments()
        {
            return SelectedDocuments;
        }
        #endregion

        #region private methods

        private void ThreadPreviewGenerator(object info)
        {
            var thInfo = info as PreviewThreadData;
            if (thInfo == null) return;

            try
            {
                // Writes a PNG preview at the precomputed path. The path is recorded only after
                // the write returns, so Free deletes only files produced here.
                WICBitmapTools.GenerateImagePreview(thInfo.File.File.FullName, thInfo.Size, thInfo.Path, Ixviro.Core.Enums.FileFormats.Png);
                lock (generatedPreview)
                {
                    generatedPreview.Add(thInfo.Path);
                }
            }
            catch (Exception ex)
            {
                // Failures are traced asynchronously and not rethrown, so one bad image does not
                // stop GetDocuments from returning.
                ErrorManager.TraceErrorAsync(ex, "TumblrPublishingProvider_00003", "Erreur lors de la génération de la preview du document "+thInfo.File.File.FullName);
            }
        }
        #endregion
    }
}
