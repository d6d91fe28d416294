/*
 * Recompresses a PNG file in place according to the output compression options, first choosing a
 * compression mode and then applying it. Full colour (WpfPng24) leaves the pixels as they are. The
 * WpfPalette modes reduce the image to an indexed palette with WPF. The remaining mode runs a
 * quantizer executable that is unpacked from embedded resources. After that step,
 * ApplyPngCompressRule decodes the resulting file again and re-encodes it as PNG, adding metadata
 * if asked. Each rewrite goes to a sidecar path first, then replaces the original and marks the
 * file's format as PNG. For Weight mode, candidate modes are tried in turn and the first whose
 * size from GetPngFileLengthByMode fits the weight is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Reflection;

namespace Ixviro.Cooltweak.Common.Engine
{
    using Configuration;
    using Media;
    using Media.IO;
    using Medias.Tools;
    using Constants = Resources.Constants;

    /// <summary>
    /// Engine class for CoolTweak.
    /// </summary>
    public partial class Engine : IDisposable
    {
        /// <summary>
        /// Apply PNG Compression File Compress Rule.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="options"></param>
        /// <param name="isMetaAdded"></param>
        /// <returns></returns>
        private EngineFileMetaInfo ApplyPngCompressRule(EngineFileMetaInfo file, FileOutputCompressionInfo options, bool isMetaAdded)
        {
            // Re-encoded output is written here rather than over the source, because the source
            // stays open for reading while the encoder saves; for example "a.png" becomes
            // "a.png.predict".
            string outFile = file.FullName + ".predict";
            PngBitmapEncoder encoder = null;
            bool isModified = false;
            PngFileCompressionInfo.Modes mode;

            switch (options.CompressionOption)
            {
                case FileOutputCompressionInfo.CompressionOptions.BestQuality:
                    mode = PngFileCompressionInfo.Modes.WpfPng24;
                    break;
                case FileOutputCompressionInfo.CompressionOptions.Weight:
                    // Opens the current file read-only so GetPngCompressionMode can measure
                    // candidate modes against options.Weight; the stream is closed before anything
                    // below rewrites the file.
                    using (var imageStream = File.Open(file.FullName, FileMode.Open, FileAccess.Read))
                    {
                        mode = GetPngCompressionMode(imageStream, options.Weight);
                    }
                    break;
                case FileOutputCompressionInfo.CompressionOptions.Manual:
                    // Without a PNG entry of its own (the options ensure only a JPEG one), the
                    // default mode below.
                    var pngOption = options.Encoders.Where(f => f.Format == Core.Enums.FileFormats.Png).FirstOrDefault() as PngFileCompressionInfo;
                    mode = pngOption != null ? pngOption.Mode : PngFileCompressionInfo.Modes.PngQuantPalette256;
                    break;
                case FileOutputCompressionInfo.CompressionOptions.Auto:
                default:
                    // Auto and any option not listed above fall back to the external quantizer
                    // mode.
                    mode = PngFileCompressionInfo.Modes.PngQuantPalette256;
                    break;
            }

            #region Apply Compress Mode

            // The mode step may replace the file on disk; WpfPng24 leaves the pixels untouched, so
            // for it only the re-encode below changes the file.
            switch (mode)
            {
                case PngFileCompressionInfo.Modes.WpfPng24:
                    break;
                case PngFileCompressionInfo.Modes.WpfPalette16:
                case PngFileCompressionInfo.Modes.WpfPalette32:
                case PngFileCompressionInfo.Modes.WpfPalette64:
                case PngFileCompressionInfo.Modes.WpfPalette128:
                case PngFileCompressionInfo.Modes.WpfPalette256:
                    // (int)mode is handed over as the palette colour count, so each WpfPalette
                    // member's underlying value is the number of colours requested.
                    file = ConvertToPng8(file, (int)mode);
                    break;
                default:
                    // PngQuantPalette256 and any unlisted mode go to the external quantizer, with
                    // speed 6.
                    file = CompressPngFileWithPngQuant(file, 6);
                    break;
            }

            #endregion

            // Reopens file.FullName, which by now may hold the quantized output, and decodes it
            // while keeping its pixel format.
            using (var imageStream = File.Open(file.FullName, FileMode.Open, FileAccess.Read))
            {
                BitmapDecoder decoder =
                    BitmapDecoder.Create(imageStream, BitmapCreateOptions.PreservePixelFormat,
                                         BitmapCacheOption.None);
                // With BitmapCacheOption.None, pixels are read from imageStream only when needed,
                // so the encoder must save while this using block still holds the stream open.
                if (decoder != null)
                {
                    encoder = new PngBitmapEncoder();

                    foreach (var frame in decoder.Frames)
                    {
                        // Copies every decoded frame as it is; the pixel data passes through
                        // unchanged and only the PNG container, plus any metadata, is rewritten.
                        encoder.Frames.Add(frame);
                    }
                    if (isMetaAdded)
                    {
                        WpfBitmapTools.WriteMetaData(file.MetaData, encoder, Core.Enums.FileFormats.Png, InstallSettings.ProductName);
                    }

                    using (var stream = File.Open(outFile, FileMode.Create, FileAccess.Write))
                    {
                        encoder.Save(stream);
                    }

                    // Set only after Save returns; if anything before it throws, the original file
                    // is left in place.
                    isModified = true;
                }
            }

            if (isModified)
            {
                // The original is deleted before the move because File.Move fails when the target
                // exists; the read stream is already closed at this point.
                File.Delete(file.FullName);
                File.Move(outFile, file.FullName);

                file.File.Format = FileFormat.Get(Core.Enums.FileFormats.Png);
            }
            return file;
        }

        /// <summary>
        /// Get PNG Compression Mode.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="maxWeight"></param>
        /// <returns></returns>
        private PngFileCompressionInfo.Modes GetPngCompressionMode(Stream image, long maxWeight)
        {
            // Candidates run from least to most palette reduction: WpfPng24 keeps full colour,
            // then 256 colours down to 16. The first whose size fits maxWeight wins, so the result
            // is the lightest change that fits.
            foreach (var modes in new List<PngFileCompressionInfo.Modes>()
                {
                    PngFileCompressionInfo.Modes.WpfPng24,
                    PngFileCompressionInfo.Modes.WpfPalette256,
                    PngFileCompressionInfo.Modes.WpfPalette128,
                    PngFileCompressionInfo.Modes.WpfPalette64,
                    PngFileCompressionInfo.Modes.WpfPalette32,
                    PngFileCompressionInfo.Modes.WpfPalette16
                })
            {
                // Every candidate is measured against the same stream. For example, with maxWeight
                // 50000 and sizes 80000, 52000 and 47000 for WpfPng24, WpfPalette256 and
                // WpfPalette128, the method returns WpfPalette128.
                if (GetPngFileLengthByMode(image, modes) <= maxWeight)
                {
                    return modes;
                }
            }
            // Reached when even 16 colours exceed maxWeight, for example with a zero or negative
            // weight, so the external quantizer becomes the fallback.
            return PngFileCompressionInfo.Modes.PngQuantPalette256;
        }

        #region Extreme Png Compress

        /// <summary>
        /// Compress Png with PngQuant and convert it to 
        /// PNG8 image format. 
        /// </summary>
        /// <param name="file"></param>
        /// <param name="speed"></param>
        /// <returns></returns>
        private EngineFileMetaInfo CompressPngFileWithPngQuant(EngineFileMetaInfo file, int speed)
        {
            // Builds a new folder path for each call from the temp path,
            // Constants.DownloaderTempPath and a dashless GUID. The trailing backslash lets tool
            // file names be appended directly.
            string toolkitDir = string.Concat(Path.GetTempPath(), Constants.DownloaderTempPath, Guid.NewGuid().ToString("N"), @"\");

            try
            {
                Directory.CreateDirectory(toolkitDir);

                // Writes the executable and its two library files from embedded resources; each
                // resource name is Constants.PngQuantPath, a dot, then the file name.
                foreach (var fileLib in new List<string>() { Constants.PngQuantExeFile, Constants.PngQuantPngLibFile, Constants.PngQuantZLibFile })
                {
                    var resourceName = Constants.PngQuantPath + "." + fileLib;
                    using (var fileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {
                        var buffer = new byte[fileStream.Length];
                        fileStream.Read(buffer, 0, buffer.Length);
                        File.WriteAllBytes(toolkitDir + fileLib, buffer);
                    }
                }
                // Runs without a shell or window; the source path is quoted so paths containing
                // spaces reach the tool as a single argument.
                using (var process = Process.Start(new ProcessStartInfo()
                {
                    FileName = toolkitDir + Constants.PngQuantExeFile,
                    Arguments = string.Format("--force --speed {0} \"{1}\"", speed, file.FullName),
                    RedirectStandardError = false,
                    RedirectStandardOutput = false,
                    RedirectStandardInput = false,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }))
                {
                    // Waits at most 15 seconds; after that the method carries on whether or not
                    // the process has finished.
                    process.WaitForExit(15 * 1000);
                }

                // The quantized result is looked for at the source path plus ".png"; for example
                // "a.png" gives "a.png.png".
                var compressedPathFile = file.FullName + ".png";

                // If no output appeared, for example after a timeout or a tool failure, the source
                // file and its format stay unchanged.
                if (File.Exists(compressedPathFile))
                {
                    File.Delete(file.FullName);
                    File.Move(compressedPathFile, file.FullName);
                    file.File.Format = FileFormat.Get(Core.Enums.FileFormats.Png);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on success and on a swallowed exception alike, removing the extracted tool
                // files along with the folder.
                if (Directory.Exists(toolkitDir))
                {
                    Directory.Delete(toolkitDir, true);
                }
            }

            return file;
        }

        #endregion

        #region Convert To Png8

        /// <summary>
        /// Convert PNG to an indexed PNG8 image with the given color count.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="colorCount"></param>
        /// <returns></returns>
        private EngineFileMetaInfo ConvertToPng8(EngineFileMetaInfo file, int colorCount)
        {
            bool isModified = false;
            // Uses the same ".predict" sidecar naming as ApplyPngCompressRule, then replaces the
            // source with it below.
            var outFile = file.FullName + ".predict";
            using (var imageStream = File.Open(file.FullName, FileMode.Open, FileAccess.Read))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(imageStream, BitmapCreateOptions.PreservePixelFormat,
                                                             BitmapCacheOption.None);
                // Only the first frame is converted and written, so any further frames are
                // dropped.
                var first = decoder.Frames.First();
                // Re-encoding is skipped only when the decoder palette already has exactly
                // colorCount entries; a true-colour image has no palette and is always converted.
                if (decoder.Palette == null || decoder.Palette.Colors == null || decoder.Palette.Colors.Count != colorCount)
                {
                    FormatConvertedBitmap curBmp = new FormatConvertedBitmap();
                    curBmp.BeginInit();
                    curBmp.DestinationFormat = PixelFormats.Indexed8;
                    curBmp.Source = first;
                    // BitmapPalette derives a palette of at most colorCount colours from the
                    // frame's own pixels, and Indexed8 then maps each pixel to that palette.
                    curBmp.DestinationPalette = new BitmapPalette(first, colorCount);
                    curBmp.EndInit();
                    var encoder = new PngBitmapEncoder();

                    encoder.Frames.Add(BitmapFrame.Create(curBmp));

                    using (var stream = File.Open(outFile, FileMode.Create, FileAccess.Write))
                    {
                        encoder.Save(stream);
                    }

                    isModified = true;
                }
            }

            if (isModified)
            {
                // Same delete-then-move swap as in ApplyPngCompressRule, done after the read
                // stream is closed.
                File.Delete(file.FullName);
                File.Move(outFile, file.FullName);
                file.File.Format = FileFormat.Get(Core.Enums.FileFormats.Png);
            }

            return file;
        }

        /// <summary>
        /// Convert Stream Type To an indexed Png8 Type with the given color count
        /// </summary>
        /// <param name="image"></param>
        /// <param name="colorCount"></param>
        /// <returns></returns>
        private Stream ConvertToPng8(Stream image, int colorCount)
        {
            Stream outResult = new MemoryStream();
            // Rewinds first so repeated calls on one stream, one per candidate mode, each decode
            // from the start.
            image.Seek(0, SeekOrigin.Begin);

            BitmapDecoder decoder = BitmapDecoder.Create(image, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);

            var first = decoder.Frames.First();
            if (decoder.Palette == null || decoder.Palette.Colors == null || decoder.Palette.Colors.Count != colorCount)
            {
                FormatConvertedBitmap curBmp = new FormatConvertedBitmap();
                curBmp.BeginInit();
                curBmp.DestinationFormat = PixelFormats.Indexed8;
                curBmp.Source = first;
                curBmp.DestinationPalette = new BitmapPalette(first, colorCount);
                curBmp.EndInit();
                var encoder = new PngBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(curBmp));

                outResult = new MemoryStream();

                // After Save the returned stream is positioned at its end, so its Length gives the
                // encoded size, but it must be rewound before it is read.
                encoder.Save(outResult);
            }
            else
            {
                // Already in that palette, the file stays as it is: its own bytes give the size.
                image.Seek(0, SeekOrigin.Begin);
                image.CopyTo(outResult);
            }

            // The returned MemoryStream is new and belongs to the caller; the input stream is not
            // disposed here.
            return outResult;
        }


        #endregion


    }


}
