using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using Ixviro.Cooltweak.Common.Media;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Helpers;
using Ixviro.Media;
using Ixviro.Media.IO;

namespace Ixviro.Cooltweak.Common.Engine {
    public partial class Engine : IDisposable {

        private void ApplyFileOutputOptions(EngineFileMetaInfo initialFile, EngineFileMetaInfo currentFile, CommandResult commandResults, OutputInfo outputOptions, ActionContext context) {
            var isUnchanged = false;
            var writeMetadata = false;
            var formatProcessed = false;

            if (outputOptions == null)
                return;

            if (outputOptions.Mode == OutputInfo.OutputModes.InMemoryOnly)
                return;

            // A file counts as unchanged only when saving is not forced and no rename or move was
            // recorded on it.
            isUnchanged = !outputOptions.ForceSave && currentFile.FileRenamedOrMoved.Count == 0;
            // Metadata is still rewritten for an unchanged file while a live bitmap handler exists
            // for it.
            writeMetadata = !isUnchanged ||
                            (currentFile.NewBitmapHandler != null && !currentFile.NewBitmapHandler.IsDisposed);

            if (isUnchanged) {
                currentFile.NewInfo.BitmapHandler = null;
            }
            else {
                // Without ForceSave the pending bitmap handler is disposed before any new one is
                // built from the file on disk.
                if (!outputOptions.ForceSave && currentFile.NewBitmapHandler != null) {
                    currentFile.NewBitmapHandler.Dispose();
                }

                if (currentFile.FileRenamedOrMoved.Count > 0) {
                    if (currentFile.NewBitmapHandler == null) {
                        // The handler is rebuilt from the file on disk with the initial output
                        // format, and its modified date and revision entry are set to now.
                        currentFile.NewInfo.BitmapHandler = new BitmapHandler(currentFile.NewInfo.FileInfo.FullName,
                                                                              initialFile.NewInfo.OutputFormat.Format, 0, 0, 1);
                        currentFile.NewInfo.MetaData.ModifiedDate = DateTime.Now;
                        currentFile.NewInfo.MetaData.Revision.Dates.Add(0, DateTime.Now);
                    }

                    try {
                        currentFile.ApplyNewBitmap();
                    } catch (Exception ex) {
                        LogHelper.Default.LogError(
                            "Unable to Apply File Output Image Configuration",
                            ex, true);
                    }
                }
            }

            #region Original Format Processors
            // The current format is kept when any completed ConvertFile operation ran, or when the
            // file already has the output format recorded for the initial file; otherwise it is
            // converted back to the initial format below.
            var keepCurrentFormat = commandResults.OperationResults.Count(o =>
                                        (o.CommandState == ExecutionStates.Complete ||
                                         o.CommandState == ExecutionStates.CompleteWithWarnings) &&
                                        o.InitialMessages.OperationType == OperationTypes.ConvertFile) > 0 ||
                                    initialFile.NewInfo.OutputFormat.Format == currentFile.Format.Format;

            // Recompression needs a compression setting that is not KeepSameCompression and a
            // format that supports compression; the format checked is the one the file will end up
            // in.
            var compressionRequired = outputOptions.Compression != null &&
                                      outputOptions.Compression.Mode != FileOutputCompressionInfo.CompressionOptions.KeepSameCompression &&
                                      (keepCurrentFormat ? currentFile.Format : initialFile.NewInfo.OutputFormat).IsCompressionSupported;

            if (!keepCurrentFormat || compressionRequired) {
                var mediaType = currentFile.Format.MediaType;

                if (mediaType == MediaTypes.Image) {
                    formatProcessed = true;

                    // With keepCurrentFormat false, this branch is reached only when compression
                    // is required, and then the initial file's format is recompressed, so a format
                    // change and recompression are never both done here.
                    if (keepCurrentFormat || compressionRequired) {
                        var targetFormat = keepCurrentFormat ? currentFile.Format.Format : initialFile.Format.Format;

                        if (targetFormat == FileFormats.Jpeg)
                            currentFile = ApplyJpegCompressRule(currentFile, outputOptions.Compression, !isUnchanged);
                        else if (targetFormat == FileFormats.Png)
                            currentFile = ApplyPngCompressRule(currentFile, outputOptions.Compression, !isUnchanged);
                    }
                    else {
                        // The conversion writes to a sibling ".tmp" file while the source stream
                        // is still open; the original is only replaced after the stream is
                        // disposed in the finally block.
                        var tempFilePath = currentFile.FilePath + ".tmp";
                        var saveFormat = initialFile.Format.Format;

                        Stream originalFormatStream = ImageHelper.OpenStream(currentFile.FilePath, FileMode.Open,
                                                                             FileAccess.Read);
                        try {
                            // A false result means the initial format cannot be written directly;
                            // one retry is made with its save-as format, and an Unknown save-as
                            // format or a second failure throws.
                            if (!ConvertBitmapFormat(originalFormatStream, tempFilePath, saveFormat, currentFile.NewBitmapHandler)) {
                                var saveAsFormat = saveFormat.GetSaveAsFormat();

                                if (saveAsFormat == FileFormats.Unknown) {
                                    throw new WrappedErrorException("Saving the file In Original Format not implemented",
                                        string.Format("Unknown save as format: {0}", saveFormat));
                                }

                                saveFormat = saveAsFormat;

                                if (!ConvertBitmapFormat(originalFormatStream, tempFilePath, saveFormat, currentFile.NewBitmapHandler))
                                    throw new WrappedErrorException("Saving the file In Original Format not implemented",
                                        string.Format("No save as option from {0} to {1}", saveFormat, initialFile.Format.Format));
                            }
                        } finally {
                            if (originalFormatStream != null) {
                                originalFormatStream.Dispose();
                            }
                        }

                        ImageHelper.RemoveFile(currentFile.FilePath);
                        ImageHelper.MoveFile(tempFilePath, currentFile.FilePath);

                        // The recorded output format follows the format actually written, which
                        // may be the save-as fallback rather than the initial format.
                        currentFile.NewInfo.OutputFormat = FileFormat.Get(saveFormat);
                    }
                }
            }
            #endregion

            if (writeMetadata) {
                // A format conversion or recompression already re-encoded the file, so the
                // separate metadata pass is skipped.
                if (formatProcessed)
                    writeMetadata = false;

                // Formats without metadata support, or whose image metadata cannot be saved, are
                // never re-encoded just for metadata.
                if (currentFile.Format.MetaDataSupport == MetaDataSupports.None ||
                    !currentFile.Format.IsImageMetaDataSaveSupported)
                    writeMetadata = false;
            }

            if (writeMetadata) {
                try {
                    using (Stream readStream = ImageHelper.OpenStream(currentFile.FilePath, FileMode.Open, FileAccess.Read)) {
                        var decoder = ImageHelper.GetBitmapDecoder(readStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                        var encoder = currentFile.Format.Format.GetBitmapEncoder();

                        // All frames are copied so that multi-frame images keep every frame when
                        // only metadata changes.
                        foreach (var img in decoder.Frames) {
                            encoder.Frames.Add(img);
                        }

                        currentFile.NewBitmapHandler.EncodeMetadataFormat(encoder, currentFile.Format.Format, InstallSettings.ProductName);

                        // The result is written to a ".output" sibling and only swapped in once
                        // the read stream is closed, since the source cannot be replaced while it
                        // is still open.
                        using (
                            Stream saveStream = ImageHelper.OpenStream(
                                currentFile.FilePath + ".output",
                                FileMode.Create, FileAccess.Write)) {
                            encoder.Save(saveStream);
                        }
                    }

                    ImageHelper.RemoveFile(currentFile.FilePath);
                    ImageHelper.MoveFile(currentFile.FilePath + ".output", currentFile.FilePath);
                }
                catch (Exception ex) {
                    var e = new WrappedErrorException("System",
                        "Error Occurred whilst updating the image meta data, maybe image doesn't support configured format",
                        ex);

                    e.Data.Add("Format", currentFile.Format.Format);
                    LogHelper.Default.LogError(
                        "Error Occurred whilst updating the image meta data, maybe image doesn't support configured format",
                        e, false);
                }
            }

            switch (outputOptions.Mode) {
                case OutputInfo.OutputModes.Set: {
                    var saveDiag = new Microsoft.Win32.SaveFileDialog();
                    saveDiag.AddExtension = true;
                    saveDiag.DefaultExt = "." + currentFile.Format.Extension;
                    // Replace removes every occurrence of the extension text in the full path, not
                    // only the trailing one.
                    saveDiag.FileName = initialFile.NewInfo.FileInfo.FullName.Replace(initialFile.NewInfo.FileInfo.Extension, "");
                    saveDiag.InitialDirectory = initialFile.NewInfo.FileInfo.DirectoryName;
                    saveDiag.OverwritePrompt = true;
                    saveDiag.Title = Translator.GetString("FileDialogSaveImageTitle");
                    saveDiag.ValidateNames = true;

                    var result = saveDiag.ShowDialog();

                    if (result == true) {
                        if (File.Exists(saveDiag.FileName)) {
                            ImageHelper.RemoveFile(saveDiag.FileName);
                        }

                        ImageHelper.MoveFile(currentFile.FilePath, saveDiag.FileName);
                        commandResults.AddOutputFilePath(saveDiag.FileName);
                    }
                    else {
                        // On cancel the working file is deleted and the whole result is marked
                        // Cancelled.
                        ImageHelper.RemoveFile(currentFile.FilePath);
                        commandResults.State = ExecutionStates.Cancelled;
                    }
                    break;
                }

                case OutputInfo.OutputModes.OriginalFile: {
                    // With the same format the original is overwritten; otherwise the result is
                    // written beside it with the new extension and the original stays in place.
                    if (initialFile.Format.Format == currentFile.Format.Format) {
                        ImageHelper.RemoveFile(initialFile.FilePath);
                        ImageHelper.MoveFile(currentFile.FilePath, initialFile.FilePath);
                        commandResults.AddOutputFilePath(initialFile.FilePath);
                    }
                    else {
                        // The path is built by text replacement of the extension, so the same
                        // substring caveat as the save dialog applies.
                        var saveFilePath = initialFile.NewInfo.FileInfo.FullName.Replace(initialFile.NewInfo.FileInfo.Extension,
                                                                                        "." + currentFile.Format.Extension);

                        ImageHelper.RemoveFile(saveFilePath);
                        ImageHelper.MoveFile(currentFile.FilePath, saveFilePath);
                        commandResults.AddOutputFilePath(saveFilePath);
                    }
                    break;
                }

                case OutputInfo.OutputModes.PresetFile: {
                    string originalDirectory = null;
                    string originalFileName = null;
                    string destinationDirectory = null;
                    string destinationFileName = null;

                    if (outputOptions.OriginalFileOptions != null) {
                        DirectoryPathInfo pathInfo = outputOptions.OriginalFileOptions.Folder.PathInfo;
                        if (pathInfo != null) {
                            originalDirectory = pathInfo.GetFullPath(initialFile.NewInfo.FileInfo.DirectoryName);
                        }
                    }

                    if (outputOptions.OriginalFileRenameOptions != null &&
                        !string.IsNullOrEmpty(outputOptions.OriginalFileRenameOptions.Pattern)) {
                        // Tokens from the file index are formatted into the pattern, and
                        // characters not allowed in file names become "_".
                        originalFileName = PathHelper.GetValidFileName(
                            FileNameFormatter.Format(outputOptions.OriginalFileRenameOptions.Pattern,
                                                     initialFile.GetFileNameTokens(context.FileIndex)), "_");
                    }

                    destinationDirectory = GetFileDestinationDirectory(initialFile, currentFile, outputOptions, context);
                    destinationFileName = GetFileDestinationFileName(initialFile, currentFile, outputOptions, context);

                    // The original file is moved to its configured folder, renamed if a pattern
                    // produced a name, and any file already at that path is deleted first.
                    if (!string.IsNullOrEmpty(originalDirectory)) {
                        var info = new DirectoryInfo(originalDirectory);
                        if (!info.Exists) {
                            ImageHelper.CreateDirectory(originalDirectory);
                        }

                        var originalFilePath = PathHelper.Combine(info.FullName,
                                                                  string.IsNullOrEmpty(originalFileName)
                                                                      ? initialFile.NewInfo.FileInfo.Name
                                                                      : originalFileName);

                        if (File.Exists(originalFilePath)) {
                            ImageHelper.RemoveFile(originalFilePath);
                        }

                        try {
                            ImageHelper.MoveFile(initialFile.NewInfo.FileInfo.FullName, originalFilePath);
                        }
                        catch (Exception ex) {
                            throw new WrappedErrorException("Unable to move the file",
                                                            string.Format("Source File Path: {0} Destination File Path: {1}",
                                                                          initialFile.NewInfo.FileInfo.FullName, originalFilePath), ex);
                        }

                        commandResults.AddOutputFilePath(originalFilePath);
                    }
                    else if (!string.IsNullOrEmpty(originalFileName)) {
                        var renamedFilePath = PathHelper.Combine(initialFile.NewInfo.FileInfo.DirectoryName, originalFileName);

                        if (File.Exists(renamedFilePath)) {
                            ImageHelper.RemoveFile(renamedFilePath);
                        }

                        try {
                            ImageHelper.MoveFile(initialFile.NewInfo.FileInfo.FullName, renamedFilePath);
                        }
                        catch (Exception ex) {
                            throw new WrappedErrorException("Unable to move the file",
                                                            string.Format("Source File Path: {0} Destination File Path: {1}",
                                                                          initialFile.NewInfo.FileInfo.FullName, renamedFilePath), ex);
                        }

                        commandResults.AddOutputFilePath(renamedFilePath);
                    }

                    // Unlike the original file, the processed file never overwrites anything;
                    // GetFileUniqueName picks a free name instead.
                    if (!string.IsNullOrEmpty(destinationDirectory)) {
                        var info = new DirectoryInfo(destinationDirectory);
                        if (!info.Exists) {
                            ImageHelper.CreateDirectory(destinationDirectory);
                        }

                        var destFilePath = PathHelper.Combine(info.FullName,
                                                              string.IsNullOrEmpty(destinationFileName)
                                                                  ? initialFile.NewInfo.FileInfo.Name
                                                                  : destinationFileName);

                        // Threading based Unique File Generator
                        object lockToken = UniqueFileCheckerLock;
                        var lockTaken = false;

                        try {
                            // The lock makes the unique-name lookup and the move one step, so two
                            // files processed in parallel cannot both pick the same free name and
                            // overwrite each other.
                            Monitor.Enter(lockToken, ref lockTaken);
                            destFilePath = GetFileUniqueName(destFilePath);

                            // The move stays inside the lock because the chosen name is only
                            // reserved once the file exists at that path.
                            try {
                                ImageHelper.MoveFile(currentFile.FilePath, destFilePath);
                            }
                            catch (Exception ex) {
                                throw new WrappedErrorException("Unable to move the file",
                                                                string.Format("Old File Path: {0} New File Path: {1}",
                                                                              currentFile.FilePath, destFilePath), ex);
                            }
                        }
                        finally {
                            if (lockTaken) Monitor.Exit(lockToken);
                        }

                        commandResults.AddOutputFilePath(destFilePath);
                    }
                    else if (!string.IsNullOrEmpty(destinationFileName)) {
                        var destFilePath = PathHelper.Combine(initialFile.NewInfo.FileInfo.DirectoryName, destinationFileName);

                        object lockToken = UniqueFileCheckerLock;
                        var lockTaken = false;

                        try {
                            Monitor.Enter(lockToken, ref lockTaken);
                            destFilePath = GetFileUniqueName(destFilePath);

                            try {
                                ImageHelper.MoveFile(currentFile.FilePath, destFilePath);
                            }
                            catch (Exception ex) {
                                throw new WrappedErrorException("Unable to move the file",
                                                                string.Format("Old File Path: {0} New File Path: {1}",
                                                                              currentFile.FilePath, destFilePath), ex);
                            }
                        }
                        finally {
                            if (lockTaken) Monitor.Exit(lockToken);
                        }

                        commandResults.AddOutputFilePath(destFilePath);
                    }
                    break;
                }
            }

            // OutputFilePath is read after every mode has run; in Set mode a cancelled dialog adds
            // no output path, so this line then depends on whatever path the results already hold.
            var finalFile = new FileInfo(commandResults.OutputFilePath);

            // Attribute and date copies are best effort; any failure is ignored and the file keeps
            // the values it got from the move.
            if (outputOptions.KeepFileAttributes) {
                try {
                    finalFile.Attributes = initialFile.NewInfo.FileInfo.Attributes;
                    finalFile.IsReadOnly = initialFile.NewInfo.FileInfo.IsReadOnly;
                }
                catch { }
            }

            if (outputOptions.KeepFileDates) {
                try {
                    finalFile.CreationTime = initialFile.NewInfo.FileInfo.CreationTime;
                    finalFile.CreationTimeUtc = initialFile.NewInfo.FileInfo.CreationTimeUtc;
                    // Last write and last access are both set from the original creation time, not
                    // from its own write or access times, so all three dates end up equal on the
                    // output file.
                    finalFile.LastWriteTime = initialFile.NewInfo.FileInfo.CreationTime;
                    finalFile.LastAccessTime = initialFile.NewInfo.FileInfo.CreationTime;
                    finalFile.LastWriteTimeUtc = initialFile.NewInfo.FileInfo.CreationTimeUtc;
                    finalFile.LastAccessTimeUtc = initialFile.NewInfo.FileInfo.CreationTimeUtc;
                }
                catch { }
            }
        }

    }
}
