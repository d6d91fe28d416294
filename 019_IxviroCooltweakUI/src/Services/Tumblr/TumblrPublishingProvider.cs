/*
 * Supplies the Tumblr publishing workflow with the image documents to organize. The constructor
 * copies the given files. GetDocuments checks that each file exists and parses its image metadata;
 * when a context is given, it also checks format, byte size and pixel limits, and each failure
 * becomes a rejected entry with its reason. Images larger than 300x300 get JPEG thumbnails built
 * in parallel on the thread pool, and the paths are recorded so Free can delete them. Selected
 * documents are simply stored and handed back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Cooltweak.UI.Controls.Publishing;
using Ixviro.Medias.Tools;
using Ixviro.Media.Metadata;
using Ixviro.Web.Social.Tumblr;
using Ixviro.Media.IO.Parsers;

namespace Ixviro.Cooltweak.UI.Services.Tumblr
{
	public class TumblrPublishingProvider : TumblrAuthenticatedServiceProvider, IOrganizeDocumentsProvider
	{
		private static readonly Size ThumbSize = new Size(300, 300);
		/// <summary>
		/// Thumbnail files written by the preview workers; several pool threads append to it at
		/// once, so adds happen under a lock, and Free empties it.
		/// </summary>
		private readonly IList<string> generatedPreview = new List<string>();
		private readonly IList<EngineFileMetaInfo> files = new List<EngineFileMetaInfo>();

		protected IList<EngineFileMetaInfo> Files
		{
			get { return files; }
		}

		protected IList<UserDocumentVM> SelectedDocuments { get; private set; }
		protected IList<BatchDocumentVM> BatchDocuments { get; private set; }

		public override string Title
		{
			get { return Translator.GetString("service_tumblr").ToUpperInvariant(); }
		}

		public override string WindowTitle
		{
			get
			{
				return InstallSettings.ProductName +
				       "window_title_3" +
				       Title;
			}
		}

		public override string ServiceId
		{
			get { return "Tumblr"; }
		}

		public bool IsBatchProcessing { get; private set; }

		public TumblrPublishingProvider(IList<EngineFileMetaInfo> files, bool isCredentialCheckAllowed)
			: base(isCredentialCheckAllowed)
		{
			// Rejects null or empty input, so Files holds at least one entry after construction.
			if (files == null || files.Count == 0)
				throw new InvalidArgumentException("files", "common_lbl_no_item_has_selected_items");

			foreach (var file in files)
				Files.Add(file);
		}

		public override void Free()
		{
			// Each delete is tried on its own; a failure is swallowed so the rest are still tried,
			// and the list is cleared regardless.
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
				}
			}
			this.generatedPreview.Clear();
		}

		public OrganizeDocumentContext GetContext()
		{
			var context = new OrganizeDocumentContext();
			// Only the supported formats are filled in here from a fresh operation info.
			foreach (var item in new TumblrPublishOperationInfo().GetSupportedFormats(null))
			{
				context.SupportedFormats.Add(item);
			}
			return context;
		}

		public IList<UserDocumentVM> GetDocuments(OrganizeDocumentContext context, out IList<RejectedDocumentVM> rejectedFiles)
		{
			try
			{
				IList<UserDocumentVM> items = new List<UserDocumentVM>();
				var threadData = new List<ServiceProviderBase.PreviewThreadData>();
				rejectedFiles = new List<RejectedDocumentVM>();
				foreach (EngineFileMetaInfo file in Files)
				{
					var fileInfo = file.File;
					if (fileInfo == null)
					{
						rejectedFiles.Add(new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.InvalidImageFile));
						continue;
					}

					if (!File.Exists(file.FullName))
					{
						rejectedFiles.Add(new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.InvalidImageFile));
						continue;
					}

					var imageProperties = file.MetaData as ImageFileMetaData;
					if (imageProperties == null)
					{
						// When no image metadata is cached, the file is parsed and the result is
						// stored on the file info so later calls reuse it.
						imageProperties = FileMetaDataParser.Parse(file.FullName) as ImageFileMetaData;

						if (imageProperties == null) // problem with selected file
						{
							rejectedFiles.Add(new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.InvalidImageFile));
							continue;
						}

						fileInfo.MetaData = imageProperties;
					}

					// A null context skips the format, byte size and dimension checks entirely.
					if (context != null)
					{
						if (!context.SupportedFormats.Contains(imageProperties.FileFormat))
						{
							rejectedFiles.Add(new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.UnsupportedFormat));
							continue;
						}

						if (fileInfo.File.Length > context.MaxFileWeight)
						{
							rejectedFiles.Add(new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.WeightTooLarge));
							continue;
						}

						// Either side over the limit rejects; e.g. with a limit of 4000, a
						// 5000x3000 image is rejected.
						if (imageProperties.Width > context.MaxFilePixelSize || imageProperties.Height > context.MaxFilePixelSize)
						{
							rejectedFiles.Add(new RejectedDocumentVM(file, OrganizeDocumentsFileErrors.DimensionsTooLarge));
							continue;
						}
					}

					var doc = new TumblrUserDocumentVM(file)
						{
						    IsEnabled = true,
						    IsMovable = true,
						    IsSelected = true,
						    ThumbUrl = file.FullName
						};

					// E.g. a 400x200 image exceeds the 300-pixel width and gets a generated
					// thumbnail, while a 300x300 image uses the original file as its thumb.
					if (imageProperties.Width > ThumbSize.Width || imageProperties.Height > ThumbSize.Height)
					{
						var thread = new ServiceProviderBase.PreviewThreadData(file, ThumbSize);
						threadData.Add(thread);
						// The path is assigned before the file exists; the worker queued below
						// writes it.
						doc.ThumbUrl = thread.Path;
						doc.IsTemporaryThumb = true;
					}

					items.Add(doc);
				}

				if(threadData.Count > 0)
				{
					// The count starts at 1 so it can't reach zero while workers are still being
					// queued; that extra count is released after the loop, so Wait returns only
					// after every worker has signalled.
					using(var preview = new CountdownEvent(1))
					{
						foreach (var data in threadData)
						{
							preview.AddCount();
							ThreadPool.QueueUserWorkItem(state =>
							                             	{
							                             		try
							                             		{
							                             			ThreadPreviewGenerator(state);
							                             		}
							                             		finally
							                             		{
							                             			// Signalling in finally keeps a failing worker from
							                             			// leaving Wait blocked forever.
							                             			preview.Signal();
							                             		}
							                             	}, data);
						}
						preview.Signal();
						preview.Wait();
					}
				}
				return items;
			}
			catch (Exception ex)
			{
				// Any failure, including from validation or parsing, is rethrown wrapped as a
				// thumbnail loading error.
				throw WrapWebError("ThumbErrorLoading", "enErrorImageThumbnail", ex);
			}
		}

		public IList<UserDocumentVM> RefreshDocuments(IList<UserDocumentVM> documents, OrganizeDocumentContext context)
		{
			// Returns a shallow copy without checking again against the context.
			return documents == null ? null : new List<UserDocumentVM>(documents);
		}

		public void SetSelectedDocuments(IList<UserDocumentVM> documents)
		{
			SelectedDocuments = documents;
		}

		public IList<UserDocumentVM> GetSelectedDocuments()
		{
			return SelectedDocuments;
		}

		private void ThreadPreviewGenerator(object info)
		{
			var thread = info as ServiceProviderBase.PreviewThreadData;
			if(thread == null)
				return;
			try
			{
				WICBitmapTools.GenerateImagePreview(thread.File.FullName, thread.Size, thread.Path, FileFormats.Jpeg);
				lock (generatedPreview)
				{
					generatedPreview.Add(thread.Path);
				}
			}
			catch (Exception ex)
			{
				// A failed preview is only logged; the document still points at the unwritten
				// thumb path, and that path is not recorded for cleanup.
				ErrorManager.TraceErrorAsync(ex, "ErrorImageThumbnail", "enErrorImageThumbnail" + thread.File.FullName, ErrorGravities.Normal);
			}
		}
	}
}
