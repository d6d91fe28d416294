/*
 * Finishes one processed file for the engine: it applies pending metadata overrides, then puts the
 * working file back into its original format or recompresses it, and rewrites its metadata when
 * needed. It then places the result by output mode: a save dialog, an overwrite beside or over the
 * original, or custom move and rename rules. Last, it copies attributes and dates from the
 * original onto the output. ApplyFileOutputOptions drives the steps in that order and calls
 * WriteFileMetadata and SaveFileAs. Each step reads what the one before left on currentFile and
 * commandResults, so the order matters.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media;
using Ixviro.Media.IO;
using Ixviro.Medias.Tools;

namespace Ixviro.Cooltweak.Common.Engine {
    public partial class Engine : IDisposable {

        /// <summary>
        /// Works on two snapshots of the same job: initialFile describes the original on disk and
        /// currentFile the working copy, whose path and format change as the steps run. The result
        /// path is written to commandResults.OutputFilePath. The final attribute and date step
        /// depends on that path.
        /// </summary>
        private void ApplyFileOutputOptions(EngineFileMetaInfo initialFile, EngineFileMetaInfo currentFile, CommandResult commandResults, OutputInfo outputOptions, ActionContext context) {
            // The three flags carry decisions from the metadata and format steps down to the
            // single metadata write near the end.
            var isUnchanged = false;
            var writeMetadata = false;
            var formatProcessed = false;

            // With no output options the working file is left where it is and the original is not
            // touched.
            if (outputOptions == null)
                return;

            if (outputOptions.OutputMode == OutputInfo.OutputModes.NoOutputFile)
                return;

            // A file counts as unchanged when no metadata override is pending on it; otherwise the
            // overrides are applied to its metadata, which is then written into the file.
            isUnchanged = currentFile.MetaDataOverrides.Count == 0;
            writeMetadata = !isUnchanged;

            if (!isUnchanged) {
                try {
                    // A failure here is only traced, so processing goes on with whatever metadata
                    // the file already has.
                    currentFile.ApplyMetaDataOverrides();
                } catch (Exception ex) {
                    Tracer.Error(
                        "Unable to Apply File Output Image Configuration",
                        ex, true);
                }
            }

            #region Original Format Processors
            // The current format is kept when any completed conversion operation ran, or when the
            // file still has the initial file's format; otherwise it is converted back to the
            // initial format below.
            var keepCurrentFormat = commandResults.Operations.Count(o =>
                                        (o.ExecutionState == ExecutionStates.Success ||
                                         o.ExecutionState == ExecutionStates.DoneWithWarning) &&
                                        o.Parameters.OperationType == OperationTypes.Conversion) > 0 ||
                                    initialFile.Format.Format == currentFile.Format.Format;

            // Recompression needs a compression setting (none keeps the same compression) and a
            // format that supports compression; the format checked is the one the file will end up
            // in.
            var compressionRequired = outputOptions.CompressionOptions != null &&
                                      (keepCurrentFormat ? currentFile.Format : initialFile.Format).IsCompressionSupported;

            // Worked case: the original is a PNG, the working file is a JPEG, and no conversion
            // succeeded, so keepCurrentFormat is false. With CompressionOptions set and PNG
            // supporting compression, the inner test sends the file to ApplyPngCompressRule.
            // Without CompressionOptions it falls to the plain conversion branch. Only image media
            // types are handled; other media pass through unchanged.
            if (!keepCurrentFormat || compressionRequired) {
                if (currentFile.Format.MediaType == MediaTypes.Image) {
                    // Setting this stops the later WriteFileMetadata pass, because this step
                    // already receives the metadata or the changed flag itself.
                    formatProcessed = true;

                    if (keepCurrentFormat || compressionRequired) {
                        var targetFormat = keepCurrentFormat ? currentFile.Format.Format : initialFile.Format.Format;

                        if (targetFormat == FileFormats.Jpeg)
                            currentFile = ApplyJpegCompressRule(currentFile, outputOptions.CompressionOptions, !isUnchanged);
                        else if (targetFormat == FileFormats.Png)
                            currentFile = ApplyPngCompressRule(currentFile, outputOptions.CompressionOptions, !isUnchanged);
                    }
                    else {
                        // The conversion writes to a sibling ".tmp" file so that the source stream
                        // can stay open for reading while the output is produced.
                        var tempFilePath = currentFile.FullName + ".tmp";
                        var saveFormat = initialFile.Format.Format;

                        FileStream originalFormatStream = new FileStream(currentFile.FullName, FileMode.Open,
                                                                             FileAccess.Read);
                        try {
                            // The first attempt encodes straight to the original format. If that
                            // returns false, the install settings may name a fallback encoder
                            // format, which is tried once with the same open stream and temp path.
                            if (!ConvertBitmapFormat(originalFormatStream, tempFilePath, saveFormat, currentFile.MetaData)) {
                                var saveAsFormat = InstallSettings.GetFileFormatEncoderFallbackMapping(saveFormat);

                                if (saveAsFormat == FileFormats.Undefined) {
                                    throw new WrappedErrorException("Saving the file In Original Format not implemented",
                                        string.Format("Unknown save as format: {0}", saveFormat), null);
                                }

                                // From here on saveFormat holds the fallback, so the format
                                // recorded on the file below is the one actually written, not the
                                // original.
                                saveFormat = saveAsFormat;

                                if (!ConvertBitmapFormat(originalFormatStream, tempFilePath, saveFormat, currentFile.MetaData))
                                    throw new WrappedErrorException("Saving the file In Original Format not implemented",
                                        string.Format("No save as option from {0} to {1}", saveFormat, initialFile.Format.Format), null);
                            }
                        } finally {
                            // The stream is released even when an exception is thrown, so the
                            // working file is not left locked for the delete below.
                            if (originalFormatStream != null) {
                                originalFormatStream.Dispose();
                            }
                        }

                        // The delete must come first because File.Move throws when the destination
                        // exists. The converted temp file then takes over the working file's path.
                        File.Delete(currentFile.FullName);
                        File.Move(tempFilePath, currentFile.FullName);

                        // Later steps (the Overwrite extension choice and the metadata checks)
                        // read currentFile.Format, so it has to reflect the new encoding.
                        currentFile.File.Format = FileFormat.Get(saveFormat);
                    }
                }
            }
            #endregion

            if (writeMetadata) {
                if (formatProcessed)
                    writeMetadata = false;

                // WriteFileMetadata re-encodes through WPF, so formats with no metadata location
                // or no WPF codec support skip that pass.
                if (currentFile.Format.MetaDataLocation == MetaDataSupports.None ||
                    !currentFile.Format.IsWPFSupported)
                    writeMetadata = false;
            }

            if (writeMetadata)
                WriteFileMetadata(currentFile);

            // NoOutputFile already returned above. Any other mode not listed here leaves the
            // working file in place and the output path unchanged.
            switch (outputOptions.OutputMode) {
                case OutputInfo.OutputModes.Ask: {
                    SaveFileAs(initialFile, currentFile, commandResults);
                    break;
                }

                case OutputInfo.OutputModes.Overwrite: {
                    // With the same format the original is replaced outright. Otherwise the
                    // original is left in place and the output goes beside it, e.g. photo.bmp
                    // converted to PNG is saved as photo.png, replacing any file already there.
                    if (initialFile.Format.Format == currentFile.Format.Format) {
                        File.Delete(initialFile.FullName);
                        File.Move(currentFile.FullName, initialFile.FullName);
                        commandResults.OutputFilePath = initialFile.FullName;
                    }
                    else {
                        var saveFilePath = initialFile.File.File.FullName.Replace(initialFile.File.File.Extension,
                                                                                        "." + currentFile.Format.DefaultExtension);

                        File.Delete(saveFilePath);
                        File.Move(currentFile.FullName, saveFilePath);
                        commandResults.OutputFilePath = saveFilePath;
                    }
                    break;
                }

                case OutputInfo.OutputModes.Custom: {
                    string originalDirectory = null;
                    string originalFileName = null;
                    string destinationDirectory = null;
                    string destinationFileName = null;

                    if (outputOptions.OriginalFileMoveRule != null) {
                        // The move rule's directory is resolved against the original file's
                        // folder, so a relative rule lands next to the source.
                        DirectoryPathInfo pathInfo = DirectoryPathInfo.GetFromPath(outputOptions.OriginalFileMoveRule.DirectoryPath);
                        if (pathInfo != null) {
                            originalDirectory = pathInfo.GetFullPath(initialFile.File.File.DirectoryName);
                        }
                    }

                    if (outputOptions.OriginalFileRenameRule != null &&
                        !string.IsNullOrEmpty(outputOptions.OriginalFileRenameRule.Pattern)) {
                        // The pattern is resolved with the file and its index in the batch, then
                        // normalized into a valid file name using "_" as the replacement.
                        originalFileName = RenameOutputRule.GetResolvedString(outputOptions.OriginalFileRenameRule.Pattern,
                                                     new RenameOutputRule.FileContextInfo(initialFile, context.FileIndex)).GetNormalizedFileName("_");
                    }

                    destinationDirectory = GetFileDestinationDirectory(initialFile, currentFile, outputOptions, context);
                    destinationFileName = GetFileDestinationFileName(initialFile, currentFile, outputOptions, context);

                    // The original file is moved to its configured folder, renamed if a pattern
                    // produced a name, and any other file already at that path is deleted first;
                    // an original whose new path is its own (as Windows compares paths) stays put.
                    if (!string.IsNullOrEmpty(originalDirectory)) {
                        // A missing target folder is created first, because File.Move does not
                        // create directories.
                        var info = new DirectoryInfo(originalDirectory);
                        if (!info.Exists) {
                            Directory.CreateDirectory(originalDirectory);
                        }

                        var originalFilePath = Path.Combine(info.FullName,
                                                                  string.IsNullOrEmpty(originalFileName)
                                                                      ? initialFile.File.File.Name
                                                                      : originalFileName);

                        var isSameFile = string.Equals(Path.GetFullPath(originalFilePath), initialFile.File.File.FullName, StringComparison.OrdinalIgnoreCase);
                        if (File.Exists(originalFilePath) && !isSameFile) {
                            File.Delete(originalFilePath);
                        }

                        try {
                            if (!isSameFile)
                                File.Move(initialFile.File.File.FullName, originalFilePath);
                        }
                        catch (Exception ex) {
                            throw new WrappedErrorException("Unable to move the file",
                                                            string.Format("Source File Path: {0} Destination File Path: {1}",
                                                                          initialFile.File.File.FullName, originalFilePath), ex);
                        }

                        // The original's new location becomes the output path for now. It is
                        // replaced below if the processed file is also placed somewhere.
                        commandResults.OutputFilePath = originalFilePath;
                    }
                    else if (!string.IsNullOrEmpty(originalFileName)) {
                        // With only a rename rule the original stays in its own folder under the
                        // new name.
                        var renamedFilePath = Path.Combine(initialFile.File.File.DirectoryName, originalFileName);

                        var isSameFile = string.Equals(Path.GetFullPath(renamedFilePath), initialFile.File.File.FullName, StringComparison.OrdinalIgnoreCase);
                        if (File.Exists(renamedFilePath) && !isSameFile) {
                            File.Delete(renamedFilePath);
                        }

                        try {
                            if (!isSameFile)
                                File.Move(initialFile.File.File.FullName, renamedFilePath);
                        }
                        catch (Exception ex) {
                            throw new WrappedErrorException("Unable to move the file",
                                                            string.Format("Source File Path: {0} Destination File Path: {1}",
                                                                          initialFile.File.File.FullName, renamedFilePath), ex);
                        }

                        commandResults.OutputFilePath = renamedFilePath;
                    }

                    // The processed file is moved to the destination folder under the destination
                    // name, or under the original's name when none is given.
                    if (!string.IsNullOrEmpty(destinationDirectory)) {
                        var info = new DirectoryInfo(destinationDirectory);
                        if (!info.Exists) {
                            Directory.CreateDirectory(destinationDirectory);
                        }

                        var destFilePath = Path.Combine(info.FullName,
                                                              string.IsNullOrEmpty(destinationFileName)
                                                                  ? initialFile.File.File.Name
                                                                  : destinationFileName);

                        // Threading based Unique File Generator
                        object lockToken = UniqueFileCheckerLock;
                        var lockTaken = false;

                        try {
                            // The lock is held across both picking a free name and the move.
                            // Otherwise two threads holding the same lock could pick the same free
                            // name before either file exists.
                            Monitor.Enter(lockToken, ref lockTaken);
                            destFilePath = GetFileUniqueName(destFilePath);

                            try {
                                File.Move(currentFile.FullName, destFilePath);
                            }
                            catch (Exception ex) {
                                throw new WrappedErrorException("Unable to move the file",
                                                                string.Format("Old File Path: {0} New File Path: {1}",
                                                                              currentFile.FullName, destFilePath), ex);
                            }
                        }
                        finally {
                            // lockTaken is only true once Monitor.Enter succeeded, so the lock is
                            // released only when it was actually acquired.
                            if (lockTaken) Monitor.Exit(lockToken);
                        }

                        // The destination path overrides any path set by the original-file rules,
                        // so the processed file is what the result reports.
                        commandResults.OutputFilePath = destFilePath;
                    }
                    else if (!string.IsNullOrEmpty(destinationFileName)) {
                        // With only a destination name the processed file goes into the original's
                        // folder under that name, again made unique under the same lock.
                        var destFilePath = Path.Combine(initialFile.File.File.DirectoryName, destinationFileName);

                        object lockToken = UniqueFileCheckerLock;
                        var lockTaken = false;

                        try {
                            Monitor.Enter(lockToken, ref lockTaken);
                            destFilePath = GetFileUniqueName(destFilePath);

                            try {
                                File.Move(currentFile.FullName, destFilePath);
                            }
                            catch (Exception ex) {
                                throw new WrappedErrorException("Unable to move the file",
                                                                string.Format("Old File Path: {0} New File Path: {1}",
                                                                              currentFile.FullName, destFilePath), ex);
                            }
                        }
                        finally {
                            if (lockTaken) Monitor.Exit(lockToken);
                        }

                        commandResults.OutputFilePath = destFilePath;
                    }
                    // If no move, rename or destination rule produced anything, this mode changes
                    // no path and the working file stays where it is.
                    break;
                }
            }

            // OutputFilePath is read after every mode has run; in Ask mode a cancelled dialog adds
            // no output path, so this line then depends on whatever path the results already hold.
            var finalFile = new FileInfo(commandResults.OutputFilePath);

            // Failures while copying attributes or dates are swallowed, so the output still counts
            // as produced even when these settings cannot be applied.
            if (outputOptions.IsFileAttributePreserved) {
                try {
                    // Attributes are copied first and IsReadOnly after them. Once the read-only
                    // flag is set, the date writes below act on a read-only file.
                    finalFile.Attributes = initialFile.File.File.Attributes;
                    finalFile.IsReadOnly = initialFile.File.File.IsReadOnly;
                }
                catch { }
            }

            if (outputOptions.IsFileDatePreserved) {
                try {
                    finalFile.CreationTime = initialFile.File.File.CreationTime;
                    finalFile.CreationTimeUtc = initialFile.File.File.CreationTimeUtc;
                    // The last-write and last-access times are taken from the original's creation
                    // time, not from its own write or access times. All of the output's dates
                    // therefore equal the original's creation time.
                    finalFile.LastWriteTime = initialFile.File.File.CreationTime;
                    finalFile.LastAccessTime = initialFile.File.File.CreationTime;
                    finalFile.LastWriteTimeUtc = initialFile.File.File.CreationTimeUtc;
                    finalFile.LastAccessTimeUtc = initialFile.File.File.CreationTimeUtc;
                }
                catch { }
            }
        }


        /// <summary>
        /// Re-encodes the file with its metadata (the overrides applied above) written in.
        /// </summary>
        private void WriteFileMetadata(EngineFileMetaInfo currentFile) {
            try {
                // The decoder uses BitmapCacheOption.None, so frames may still read from
                // readStream. This is why the encoder saves inside this using block, before the
                // stream is closed.
                using (Stream readStream = new FileStream(currentFile.FullName, FileMode.Open, FileAccess.Read)) {
                    var decoder = BitmapDecoder.Create(readStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                    // The encoder matches the file's current format, so the frames are re-encoded
                    // into the same format with the metadata attached.
                    var encoder = WpfBitmapTools.GetBitmapEncoder(currentFile.Format.Format);

                    foreach (var img in decoder.Frames) {
                        encoder.Frames.Add(img);
                    }

                    WpfBitmapTools.WriteMetaData(currentFile.MetaData, encoder, currentFile.Format.Format, InstallSettings.ProductName);

                    // The output goes to a ".output" sibling because the source file is still open
                    // for reading at this point.
                    using (
                        Stream saveStream = new FileStream(
                            currentFile.FullName + ".output",
                            FileMode.Create, FileAccess.Write)) {
                        encoder.Save(saveStream);
                    }
                }

                // The re-encoded copy replaces the working file only after both streams are
                // closed. The delete comes first because File.Move will not overwrite.
                File.Delete(currentFile.FullName);
                File.Move(currentFile.FullName + ".output", currentFile.FullName);
            }
            catch (Exception ex) {
                // The error is wrapped with the format attached and only traced, not rethrown. The
                // working file keeps its earlier content, and the output step goes on without the
                // new metadata.
                var e = new WrappedErrorException("System",
                    "Error Occurred whilst updating the image meta data, maybe image doesn't support configured format",
                    ex);

                e.Data.Add("Format", currentFile.Format.Format);
                Tracer.Error(
                    "Error Occurred whilst updating the image meta data, maybe image doesn't support configured format",
                    e, false);
            }
        }

        /// <summary>
        /// Asks the user where to save the file, or deletes it and cancels the result.
        /// </summary>
        private void SaveFileAs(EngineFileMetaInfo initialFile, EngineFileMetaInfo currentFile, CommandResult commandResults) {
            var saveDiag = new Microsoft.Win32.SaveFileDialog();
            saveDiag.AddExtension = true;
            // The dialog adds this extension to a name typed without one. The extension follows
            // the current format, which may differ from the original's.
            saveDiag.DefaultExt = "." + currentFile.Format.DefaultExtension;
            // The suggested name is the original's full path with its extension removed, so the
            // dialog opens on the original's base name.
            saveDiag.FileName = initialFile.File.File.FullName.Replace(initialFile.File.File.Extension, "");
            saveDiag.InitialDirectory = initialFile.File.File.DirectoryName;
            saveDiag.OverwritePrompt = true;
            saveDiag.Title = Translator.GetString("FileDialogSaveImageTitle");
            saveDiag.ValidateNames = true;

            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmed. A
            // null result is treated like a cancel.
            if (saveDiag.ShowDialog() == true) {
                // OverwritePrompt has already asked the user to confirm replacing the file. The
                // existing file is deleted because File.Move throws when the destination exists.
                if (File.Exists(saveDiag.FileName)) {
                    File.Delete(saveDiag.FileName);
                }

                File.Move(currentFile.FullName, saveDiag.FileName);
                commandResults.OutputFilePath = saveDiag.FileName;
            }
            else {
                // On cancel the working file is deleted and the whole result is marked
                // Aborted.
                File.Delete(currentFile.FullName);
                // No output path is set on this branch, so OutputFilePath keeps any value it had
                // before the dialog.
                commandResults.ExecutionState = ExecutionStates.Aborted;
            }
        }
    }
}
