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
            return (info != null) ? info.MediaType : MediaTypes.Unsupported;
        }

        /// <summary>
        /// Returns GDI+ image format of the corresponding file format.
        /// </summary>
        public static ImageFormat GetGDIFormatFromFileFormats(FileFormats fileFormat)
        {
            // Formats without a listed GDI+ match fall back to Exif.
            switch (fileFormat)
            {
                case FileFormats.BMP:
                    return ImageFormat.Bmp;
                case FileFormats.GIF:
                    return ImageFormat.Gif;
                case FileFormats.JPG:
                    return ImageFormat.Jpeg;
                case FileFormats.PNG:
                    return ImageFormat.Png;
                case FileFormats.TIF:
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
                case FileFormats.GIF:
                case FileFormats.PNG:
                case FileFormats.SWF:
                case FileFormats.XAP:
                    return FileFormats.PNG;

                default:
                    return FileFormats.JPG;
            }
        }
    }
}
