using System.Drawing.Imaging;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Enums;
using Ixviro.Media.IO;

namespace Ixviro.Media
{
    /// <summary>
    /// Class containing static information about media file types.
    /// </summary>
    public static class MediaEnums
    {
        /// <summary>
        /// Returns the media type of the corresponding file format.
        /// </summary>
        public static MediaTypes GetMediaTypeFromFileFormats(FileFormats fileFormat)
        {
            var info = FileFormat.Get(fileFormat);
            return (info != null) ? info.MediaType : MediaTypes.Undefined;
        }

        /// <summary>
        /// Returns GDI+ image format of the corresponding file format.
        /// </summary>
        public static ImageFormat GetGDIFormatFromFileFormats(FileFormats fileFormat)
        {
            // Formats without a listed GDI+ match fall back to Exif.
            switch (fileFormat)
            {
                case FileFormats.Bitmap:
                    return ImageFormat.Bmp;
                case FileFormats.Gif:
                    return ImageFormat.Gif;
                case FileFormats.Jpeg:
                    return ImageFormat.Jpeg;
                case FileFormats.Png:
                    return ImageFormat.Png;
                case FileFormats.Tiff:
                    return ImageFormat.Tiff;
                default:
                    return ImageFormat.Exif;
            }
        }

        /// <summary>
        /// Returns the thumbnail format of the corresponding file format.
        /// </summary>
        public static FileFormats GetThumbnailFormatFromFileFormats(FileFormats fileFormat)
        {
            // GIF, PNG, SWF and XAP thumbnails use PNG; all other formats get JPG.
            switch (fileFormat)
            {
                case FileFormats.Gif:
                case FileFormats.Png:
                case FileFormats.Swf:
                case FileFormats.Xap:
                    return FileFormats.Png;

                default:
                    return FileFormats.Jpeg;
            }
        }
    }
}
