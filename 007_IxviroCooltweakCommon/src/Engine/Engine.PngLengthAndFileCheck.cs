/*
 * Measures how large an image would be once re-encoded as PNG under a chosen compression mode, and
 * decides whether a file entry can be handled by a command. GetPngFileLengthByMode either passes a
 * palette size to ConvertToPng8 or re-encodes every decoded frame losslessly with WPF's
 * PngBitmapEncoder into memory, returns the byte count and rewinds the input. IsProcessableFile
 * walks a chain of null and format checks and shows a message box only when the format is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

using Ixviro.Cooltweak.Configuration;

using Ixviro.Core.Enums;

namespace Ixviro.Cooltweak.Common.Engine
{
    public partial class Engine : IDisposable
    {
        /// <summary>
        /// The input stream must be seekable, because it is rewound before decoding and again
        /// before returning, so callers can read it from the start afterwards.
        /// </summary>
        private long GetPngFileLengthByMode(Stream image,
            PngFileCompressionInfo.Modes mode)
        {
            int pixelFormat;
            long length;

            // pixelFormat carries a palette color count, with 0 meaning no palette reduction; the
            // Wpf palette modes pass their own underlying enum value as that count.
            switch (mode)
            {
                case PngFileCompressionInfo.Modes.PngQuantPalette256:
                    pixelFormat = 256;
                    break;
                case PngFileCompressionInfo.Modes.WpfPalette16:
                case PngFileCompressionInfo.Modes.WpfPalette32:
                case PngFileCompressionInfo.Modes.WpfPalette64:
                case PngFileCompressionInfo.Modes.WpfPalette128:
                case PngFileCompressionInfo.Modes.WpfPalette256:
                    pixelFormat = (int)mode;
                    break;
                default:
                    pixelFormat = 0;
                    break;
            }

            if (pixelFormat > 0)
            {
                // The converted stream is disposed as soon as its length has been read.
                using (Stream pngImage = ConvertToPng8(image,
                    pixelFormat))
                {
                    length = pngImage.Length;
                }
            }
            else
            {
                // Rewinding first lets decoding start at byte 0, whatever position earlier reads
                // left behind.
                image.Seek(0,
                    SeekOrigin.Begin);

                PngBitmapEncoder encoder =
                    new PngBitmapEncoder();

                // PreservePixelFormat keeps the source pixel format, so the size reflects a
                // lossless re-encode of the image as it is.
                BitmapDecoder bitmapDecoder =
                    BitmapDecoder.Create(image,
                    BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.None);

                foreach (BitmapFrame bitmapFrame in bitmapDecoder.Frames)
                {
                    encoder.Frames.Add(bitmapFrame);
                }

                // The encoded result is written to memory and kept only long enough to read its
                // length.
                using (Stream outStream = new MemoryStream())
                {
                    encoder.Save(outStream);

                    length = outStream.Length;
                }
            }

            image.Seek(0,
                SeekOrigin.Begin);

            return length;
        }

        /// <summary>
        /// Returns false for a null entry, null file, null command or missing format.
        /// </summary>
        public static bool IsProcessableFile(EngineFileMetaInfo efile, CommandInfo command)
        {
            if (efile != null)
            {
                if (efile.File == null)
                {
                    return false;
                }

                if (command == null)
                {
                    return false;
                }

                if (efile.File.Format == null)
                {
                    ShowMessage(Properties.Resources.BaseInputFilesNotFound);
                    return false;
                }

                // With no operations, the only requirement is that the entry holds a file.
                if (command.Operations.Count <= 0)
                {
                    return efile.File.File != null;
                }

                // The file's format is checked; every operation of the command must support it.
                if (command.GetSupportedFormats(new List<FileFormats>
                    { efile.File.Format.Format }).Count != 1)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A message box on its own, so that the file checks above run where WPF does not.
        /// </summary>
        private static void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }
    }
}
