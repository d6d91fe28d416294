using System.Drawing.Imaging;
using Ixviro.Core.Enums;
namespace Ixviro.Media
{
    /// <summary>
    ///     Medya sınıfları için enumeratörleri içerir.
    /// </summary>
    public static class MediaEnums
    {
        /// <summary>
        ///     Dosya formatı enum'unu medya tipi enuma dönüştürür.
        /// </summary>
        public static MediaTypes GetMediaTypeFromFileFormats(FileFormats fileFormat)
        {
            var format = FileFormat.Get(fileFormat);
            // An unknown format yields NONE instead of null.
            return format?.MediaType ?? MediaTypes.NONE;
        }

        /// <summary>
        ///     Dosya formatı enum'unu GDI+ görsel formatı enuma dönüştürür.
        /// </summary>
        public static ImageFormat GetGDIFormatFromFileFormats(FileFormats fileFormat)
        {
            switch (fileFormat)
            {
                case FileFormats.BMP:   return ImageFormat.Bmp;
                case FileFormats.GIF:   return ImageFormat.Gif;
                case FileFormats.JPEG:  return ImageFormat.Jpeg;
                case FileFormats.PNG:   return ImageFormat.Png;
                case FileFormats.TIFF:  return ImageFormat.Tiff;
                // Any format not listed above, including NONE, is encoded as Exif rather than
                // rejected.
                default:                return ImageFormat.Exif;
            }
        }

        /// <summary>
        ///     Dosya formatı enum'unu küçük önizleme formatı enuma dönüştürür.
        /// </summary>
        public static FileFormats GetThumbnailFormatFromFileFormats(FileFormats fileFormat)
        {
            // Relies on the declaration order of FileFormats: every value after PNG takes this
            // branch, and of those only SVG and EMF get PNG thumbnails.
            if (fileFormat > FileFormats.PNG)
            {
                return fileFormat == FileFormats.SVG || fileFormat == FileFormats.EMF
                           ? FileFormats.PNG
                           : FileFormats.JPEG;
            }

            // Values up to PNG are checked one by one below, so inserting a format before PNG in
            // the enum changes which branch it reaches.
            if (fileFormat == FileFormats.PNG)
                return FileFormats.PNG;

            // GIF may carry transparency, so it keeps PNG; every other format here falls back to
            // JPEG.
            return fileFormat == FileFormats.GIF
                       ? FileFormats.PNG
                       : FileFormats.JPEG;
        }
    }
}
