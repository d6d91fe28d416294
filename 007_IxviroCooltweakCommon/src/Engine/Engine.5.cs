using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

using Ixviro.CoolTweak.Localization;

using Ixviro.Cooltweak.Configuration;

using Ixviro.Core.Enums;

namespace Ixviro.Cooltweak.Common.Engine
{
    public partial class Engine : IDisposable
    {
        /// <summary>
        /// Returns the byte size the image would have under the given mode, by encoding it in
        /// memory. The input stream must be seekable, and it is rewound to the start before
        /// returning.
        /// </summary>
        private long GetPngFileLengthByMode(Stream image,
            PngFileCompressionInfo.Modes mode)
        {
            int pixelFormat;
            long length;

            switch (mode)
            {
                case PngFileCompressionInfo.Modes.Png8:
                    pixelFormat = 256;
                    break;
                case PngFileCompressionInfo.Modes.Colors16:
                case PngFileCompressionInfo.Modes.Colors32:
                case PngFileCompressionInfo.Modes.Colors64:
                case PngFileCompressionInfo.Modes.Colors128:
                case PngFileCompressionInfo.Modes.Colors256:
                    // These modes use their enum value directly as the colour count passed to
                    // ConvertToPng8.
                    pixelFormat = (int)mode;
                    break;
                default:
                    // Any other mode takes the lossless re-encoding path below.
                    pixelFormat = 0;
                    break;
            }

            if (pixelFormat > 0)
            {
                using (Stream pngImage = ConvertToPng8(image,
                    pixelFormat))
                {
                    length = pngImage.Length;
                }
            }
            else
            {
                // Rewind so the decoder reads from the first byte whatever earlier reads left
                // behind.
                image.Seek(0,
                    SeekOrigin.Begin);

                PngBitmapEncoder encoder =
                    new PngBitmapEncoder();

                BitmapDecoder bitmapDecoder =
                    BitmapDecoder.Create(image,
                    BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.None);

                // Every frame is copied so the measured size covers the whole image, not just the
                // first frame.
                foreach (BitmapFrame bitmapFrame in bitmapDecoder.Frames)
                {
                    encoder.Frames.Add(bitmapFrame);
                }

                using (Stream outStream = new MemoryStream())
                {
                    encoder.Save(outStream);

                    length = outStream.Length;
                }
            }

            // Rewound again so the caller can reuse the stream after measuring.
            image.Seek(0,
                SeekOrigin.Begin);

            return length;
        }

        public static bool IsProcessableFile(EngineFileMetaInfo efile, CommandInfo command)
        {
            if (efile != null)
            {
                if (efile.EngineType == null)
                {
                    return false;
                }

                if (command == null)
                {
                    return false;
                }

                if (efile.EngineType.FileFormats == null)
                {
                    MessageBox.Show(Messages.baseinputfilesnotfound);
                    return false;
                }

                // With no base executables, the only requirement is that the entry holds at least
                // one file.
                if (command.BaseExecutableFileList.Count <= 0)
                {
                    return efile.Files.Count > 0;
                }

                // Only the first file format is checked; the command must match exactly one
                // result.
                if (command.FilterBy(new List<FileFormats>
                    { efile.EngineType.FileFormats[0] }).Count != 1)
                {
                    return false;
                }

                return true;
            }

            return false;
        }
    }
}
