/*
 * Works out where output files go and what they are named, finds a free file name, writes
 * format-converted bitmaps, and recompresses JPEG files in place. The directory and the file name
 * are each chosen from the output mode by separate methods. JPEG recompression picks a quality
 * level from the compression option; for a size target it binary-searches quality by test-encoding
 * the same open stream many times, rewinding it before and after each trial.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Media;
using Ixviro.Media.Metadata;
using Ixviro.Medias.Tools;

namespace Ixviro.Cooltweak.Common.Engine
{
    public partial class Engine : IDisposable
    {
        /// <summary>
        /// Custom places the file in the move rule's folder if one is set, and Overwrite places it
        /// in the source's own folder. Ask and NoOutputFile yield an empty string, and any other
        /// mode throws.
        /// </summary>
        private String GetFileDestinationDirectory(EngineFileMetaInfo initialFile, EngineFileMetaInfo currentFile, OutputInfo outputOptions, ActionContext context)
        {
            DirectoryPathInfo destinationDirectory;

            switch (outputOptions.OutputMode)
            {
                case OutputInfo.OutputModes.Custom:
                    if (outputOptions.NewFileMoveRule != null && !String.IsNullOrEmpty(outputOptions.NewFileMoveRule.DirectoryPath))
                    {
                        destinationDirectory = DirectoryPathInfo.GetFromPath(outputOptions.NewFileMoveRule.DirectoryPath);

                        // When no move folder is set, the file stays next to its source.
                        // Otherwise the folder is resolved from the source's folder (a relative
                        // folder lies under it).
                        if (destinationDirectory != null)
                            return destinationDirectory.GetFullPath(initialFile.FullName);
                        else
                            return Path.GetDirectoryName(initialFile.FullName);
                    }
                    else
                        return Path.GetDirectoryName(initialFile.FullName);

                case OutputInfo.OutputModes.Overwrite:
                    return Path.GetDirectoryName(initialFile.FullName);

                case OutputInfo.OutputModes.Ask:
                case OutputInfo.OutputModes.NoOutputFile:
                    return "";

                default:
                    throw new InvalidArgumentException("OutputMode", String.Format("OutputMode {0} is not supported.", outputOptions.OutputMode));
            }
        }

        /// <summary>
        /// The name depends on the mode and on whether the format changed between the initial and
        /// the current file. Every path except the no-pattern one ends in Trim('_'), which strips
        /// leading and trailing underscores, so "_photo_" becomes "photo".
        /// </summary>
        private String GetFileDestinationFileName(EngineFileMetaInfo initialFile, EngineFileMetaInfo currentFile, OutputInfo outputOptions, ActionContext context)
        {
            String destinationFileName;
            String reulstFileName = null;

            switch (outputOptions.OutputMode)
            {
                case OutputInfo.OutputModes.Custom:
                    // With no rename rule and an unchanged format, the source name is kept as is.
                    if (outputOptions.NewFileRenameRule == null && initialFile.Format.Format == currentFile.Format.Format)
                        reulstFileName = Path.GetFileName(initialFile.FullName);
                    else if (outputOptions.NewFileRenameRule == null || String.IsNullOrEmpty(outputOptions.NewFileRenameRule.Pattern))
                        return initialFile.File.File.Name.Replace(initialFile.File.File.Extension, "." + currentFile.Format.DefaultExtension);
                    else
                    {
                        destinationFileName = outputOptions.NewFileRenameRule.Pattern;
                        // When the format changes, both the literal old extension and the
                        // extension pattern steps in the rule are rewritten to the new
                        // extension.
                        if (initialFile.Format.Format != currentFile.Format.Format)
                        {
                            destinationFileName = destinationFileName.Replace(initialFile.File.File.Extension, "." + currentFile.Format.DefaultExtension);
                            foreach (String step in RenameOutputRule.RenammingPatterns[RenameOutputRule.RenamePatterns.Extension])
                                destinationFileName = destinationFileName.Replace(RenameOutputRule.GetKeywordMarkup(step), currentFile.Format.DefaultExtension);
                        }

                        // The patterns left in the rule are filled from the source file's
                        // metadata for this file index.
                        reulstFileName = RenameOutputRule.GetResolvedString(destinationFileName, new RenameOutputRule.FileContextInfo(initialFile, context.FileIndex));
                    }
                    break;

                // Overwrite reuses the source name, so together with the source folder the output
                // replaces the original path.
                case OutputInfo.OutputModes.Overwrite:
                    reulstFileName = Path.GetFileName(initialFile.FullName);
                    break;

                // These modes produce no name here, matching the empty directory from
                // GetFileDestinationDirectory.
                case OutputInfo.OutputModes.Ask:
                case OutputInfo.OutputModes.NoOutputFile:
                    reulstFileName = "";
                    break;

                default:
                    throw new InvalidArgumentException("OutputMode", String.Format("OutputMode {0} is not supported.", outputOptions.OutputMode));
            }

            return reulstFileName.Trim('_');
        }

        /// <summary>
        /// If the path is free it is returned unchanged. Otherwise a counter from 1 is inserted
        /// before the extension until no file exists, so with "out\a.jpg" and "out\a1.jpg" both
        /// taken the result is "out\a2.jpg". Another process could create the file between this
        /// check and its use.
        /// </summary>
        internal static String GetFileUniqueName(String destinationPath)
        {
            String originalFilePath = Path.GetDirectoryName(destinationPath);
            // The "{0}" placeholder marks where String.Format later puts the counter.
            String uniquePart = Path.GetFileNameWithoutExtension(destinationPath) + "{0}" + Path.GetExtension(destinationPath);
            String uniqueFilePath = destinationPath;

            Int32 i = 1;
            while (File.Exists(uniqueFilePath))
                uniqueFilePath = Path.Combine(originalFilePath, String.Format(uniquePart, i++));

            return uniqueFilePath;
        }

        /// <summary>
        /// Returns false when the converter returns null or an empty stream, and in that case
        /// nothing is written. On success the destination is created or truncated and the converted
        /// bytes are copied to it.
        /// </summary>
        private Boolean ConvertBitmapFormat(FileStream data, string destinationPath, FileFormats destinationFormat, FileMetaData metadata)
        {
            // The source stream is rewound so that conversion reads from the first byte.
            if (data.Length > 0) data.Seek(0, SeekOrigin.Begin);

            using (MemoryStream memoryStream = WpfBitmapTools.ConvertBitmap(data, destinationFormat, metadata, InstallSettings.ProductName))
            {
                if (memoryStream != null)
                {
                    if (memoryStream.Length == 0) return false;

                    memoryStream.Seek(0, SeekOrigin.Begin);
                    using (FileStream fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write))
                    {
                        Int32 b;
                        while ((b = memoryStream.ReadByte()) != -1)
                            fileStream.WriteByte((Byte)b);
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Re-encodes the file as JPEG at a quality picked from the options, writes it to a side
        /// file named with ".original" appended, and then swaps that file in for the source. The
        /// same object is returned, with its format set to JPEG.
        /// </summary>
        private EngineFileMetaInfo ApplyJpegCompressRule(EngineFileMetaInfo file, FileOutputCompressionInfo options, Boolean isMetaAdded)
        {
            String originalFilePath = file.FullName + ".original";
            Boolean converted = false;

            using (FileStream inputStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
            {
                // The decoder is created with no caching, so the input stream must stay open until
                // the frames have been saved by the encoder.
                BitmapDecoder tinyDecode = JpegBitmapDecoder.Create(inputStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);

                if (tinyDecode != null)
                {
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();

                    foreach (BitmapFrame f in tinyDecode.Frames)
                        encoder.Frames.Add(f);

                    switch (options.CompressionOption)
                    {
                        // Options not listed below leave QualityLevel at the encoder's default.
                        case FileOutputCompressionInfo.CompressionOptions.BestQuality:
                            encoder.QualityLevel = 100;
                            break;
                        case FileOutputCompressionInfo.CompressionOptions.Auto:
                            encoder.QualityLevel = 90;
                            break;

                        case FileOutputCompressionInfo.CompressionOptions.Weight:

                            // Weight is a byte-size target that is passed to the binary search
                            // below. The search leaves the stream rewound, and the extra seek
                            // ensures the frames are encoded from the start of the stream.
                            encoder.QualityLevel = GetJpegCompressionFactor(inputStream, options.Weight);

                            inputStream.Seek(0, SeekOrigin.Begin);
                            break;
                        case FileOutputCompressionInfo.CompressionOptions.Manual:
                            // Manual takes the first encoder setting whose format is JPEG. If none
                            // exists or it is not a JpegFileCompressionInfo, quality falls back to
                            // 90, the same as Auto.
                            JpegFileCompressionInfo currentOption = (options.Encoders.Where(f => f.Format == FileFormats.Jpeg)).FirstOrDefault() as JpegFileCompressionInfo;
                            encoder.QualityLevel = currentOption != null ? currentOption.Quality : 90;
                            break;
                    }

                    if (isMetaAdded)
                        WpfBitmapTools.WriteMetaData(file.MetaData, encoder, FileFormats.Jpeg, InstallSettings.ProductName);

                    using (FileStream newStream = new FileStream(originalFilePath, FileMode.Create, FileAccess.Write))
                    {
                        encoder.Save(newStream);
                    }

                    converted = true;
                }
            }

            // The swap runs only after the using block has closed the input stream, because the
            // source file cannot be deleted while it is still open for reading.
            if (converted)
            {
                File.Delete(file.FullName);
                File.Move(originalFilePath, file.FullName);

                // Recompression always produces JPEG, so the stored format is updated to match.
                file.File.Format = FileFormat.Get(FileFormats.Jpeg);
            }

            return file;
        }

        /// <summary>
        /// Binary search over quality 0 to 100 for the highest level whose encoded size is below
        /// maxWeight. From min 0 and max 100 the first try is 50. If that result is too large, max
        /// becomes 50 and the next try is 25. If 25 fits, min becomes 25 and the next try is 25 +
        /// Math.Round(12.5) = 37, because the default rounding goes to the even number.
        /// </summary>
        private Int32 GetJpegCompressionFactor(Stream image, Int64 maxWeight)
        {
            Int32 validQualityLevel = 100;
            Int32 result = 100;

            Int32 lastvalidQualityLevel = 0;
            Int32 minQualityLevel = 0;
            Int32 maxQualityLevel = 100;

            Int64 currentFileLenght = 0;

            Int32 i = 0;

            while (true)
            {
                validQualityLevel = minQualityLevel + (Int32)Math.Round((maxQualityLevel - minQualityLevel) / 2d);

                // A repeated midpoint means the range has stopped shrinking, so the best fitting
                // level found so far is returned.
                if (validQualityLevel == lastvalidQualityLevel)
                    return result;

                lastvalidQualityLevel = validQualityLevel;

                currentFileLenght = GetJpegFileLengthByFactor(image, validQualityLevel);

                // An exact size match ends the search at once.
                if (currentFileLenght == maxWeight)
                    return validQualityLevel;
                else if (currentFileLenght >= maxWeight)
                    maxQualityLevel = Math.Min(100, validQualityLevel);
                else
                {
                    result = validQualityLevel;
                    // Once a level has fit, the lower bound is at least 1, so later midpoints
                    // never go back to 0.
                    minQualityLevel = Math.Max(1, validQualityLevel);
                }

                // This caps the search at seven trial encodes, since i is checked after each one.
                if (i++ >= 6)
                    return result;
            }
        }

        /// <summary>
        /// Decodes the stream and re-encodes every frame into memory at the given quality, then
        /// returns the byte count. The stream is rewound before decoding and again afterwards, so
        /// that repeated calls and the caller's own decoder all read from the start.
        /// </summary>
        private Int64 GetJpegFileLengthByFactor(Stream image, Int32 factor)
        {
            Int64 fileSize = 0;

            image.Seek(0, SeekOrigin.Begin);

            BitmapDecoder tinyDecode = JpegBitmapDecoder.Create(image, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);

            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.QualityLevel = factor;

            foreach (BitmapFrame f in tinyDecode.Frames)
                encoder.Frames.Add(f);

            using (MemoryStream outputStream = new MemoryStream())
            {
                encoder.Save(outputStream);
                fileSize = outputStream.Length;
            }

            image.Seek(0, SeekOrigin.Begin);

            return fileSize;
        }
    }
}
