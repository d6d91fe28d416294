/*
 * Builds a descriptive record for each supported file format. GetFormatProperties switches on a
 * FileFormats value and fills a new FileFormat with its media type, byte order, GDI, Silverlight 2
 * and WPF support flags, display name, extensions, MIME types and the byte signatures that begin
 * such files. The private constructor means instances are only created inside the class. Once a
 * case has set its values, two more are derived from them in one place, so no case sets
 * IsWPFDisplaySupported or MetaDataLocation itself. Values without a case yield null, and
 * ForceByteEncoding lets outside code overwrite the byte order afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
namespace Ixviro.Media
{   
    public partial class FileFormat
    {
        // member variables
        private ByteEncodings _byteEncoding;
        // The undefined entry and any entry without a signature start with no magic numbers, so
        // a signature check against them fails instead of throwing.
        private IList<byte[]> _magicNumbers = new List<byte[]>();

        // private constructor
        private FileFormat() { }

        // property definitions
        public ByteEncodings ByteEncoding
        {
            // A format whose case never assigns ByteEncoding reports the ByteEncodings member
            // whose underlying value is zero, because that is the field's default.
            get { return _byteEncoding; }
            // Only this class and its subclasses can assign here; other code has to call
            // ForceByteEncoding.
            protected set { _byteEncoding = value; }
        }
        /// <summary>
        /// Holds one or more alternative byte sequences per format, each in its own array. Gif has
        /// two and Mp3 three, and their lengths run from two bytes (Bitmap, Mp3, WinExe) to sixteen
        /// (Png, Wmv).
        /// </summary>
        public IList<byte[]> MagicNumbers
        {
            // Returns the stored list itself rather than a copy, so a caller who adds to or
            // removes from it changes the signatures of this instance.
            get { return _magicNumbers; }
            // Each case replaces the empty initial list with its own new list, so no two instances
            // share a list.
            protected set { _magicNumbers = value; }
        }

        /// <summary>
        /// Each call creates a new instance. Any property a case doesn't set keeps its default:
        /// flags stay false and strings stay null. For example, Pdf never sets ByteEncoding.
        /// </summary>
        private static FileFormat GetFormatProperties(FileFormats format)
        {
            // Format is set in the initializer before the switch, so every non-null result carries
            // the enum value it was built for.
            FileFormat fileFormat = new FileFormat { Format = format };
            // Each case assigns only what it needs, and anything left unassigned keeps its
            // default. The derivation after the switch runs only when a case matched.
            switch (format)
            {
                // bmp
                case FileFormats.Bitmap:
                    fileFormat.MediaType = MediaTypes.Image;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    // Every case that sets IsGDISupported to true also sets GDIFileFormat to the
                    // matching System.Drawing.Imaging.ImageFormat. Cases where it is false or
                    // unset leave GDIFileFormat null.
                    fileFormat.IsGDISupported = true;
                    fileFormat.GDIFileFormat = System.Drawing.Imaging.ImageFormat.Bmp;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.IsWPFSupported = true;
                    fileFormat.Name = "Windows Bitmap";
                    fileFormat.DefaultExtension = "bmp";
                    // DefaultExtension is always one of the Extensions entries, and neither has a
                    // leading dot. The first entry is not always the default: Jpeg lists "jpeg"
                    // first but defaults to "jpg".
                    fileFormat.Extensions = new string[] { "bmp", "dib" };
                    // A format can list several MIME type aliases. Bitmap has three and Ico has
                    // four.
                    fileFormat.MimeTypes = new string[] { "image/bmp", "image/x-windows-bmp", "application/bmp" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x42, 0x4D } };
                    break;

                // avi
                case FileFormats.Avi:
                    fileFormat.MediaType = MediaTypes.Video;
                    fileFormat.ByteEncoding = ByteEncodings.BigEndian;
                    fileFormat.IsGDISupported = false;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.IsWPFSupported = false;
                    fileFormat.Name = "Windows Video Format";
                    fileFormat.DefaultExtension = "avi";
                    fileFormat.Extensions = new string[] { "avi" };
                    fileFormat.MimeTypes = new string[] { "video/avi" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x52, 0x49, 0x46, 0x46 } };
                    break;
                // gif
                case FileFormats.Gif:
                    fileFormat.MediaType = MediaTypes.Image;
                    // IsAlphaSupported is only set to true here and in the Ico, Png and Tiff
                    // cases; every other format reports false.
                    fileFormat.IsAlphaSupported = true;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsGDISupported = true;
                    fileFormat.GDIFileFormat = System.Drawing.Imaging.ImageFormat.Gif;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.IsWPFSupported = true;
                    fileFormat.Name = "Compuserve Graphics Interchange Format";
                    fileFormat.DefaultExtension = "gif";
                    fileFormat.Extensions = new string[] { "gif" };
                    fileFormat.MimeTypes = new string[] { "image/gif", "image/giff" };
                    // Two six-byte alternatives that differ only at index 4.
                    fileFormat.MagicNumbers = new List<byte[]>{new byte[] { 0x47, 0x49, 0x46, 0x38, 0x37, 0x61 }, new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61 }};
                    break;

                // ico
                case FileFormats.Ico:
                    fileFormat.MediaType = MediaTypes.Image;
                    fileFormat.IsAlphaSupported = true;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsGDISupported = true;
                    fileFormat.GDIFileFormat = System.Drawing.Imaging.ImageFormat.Icon;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.IsWPFSupported = false;
                    fileFormat.Name = "Windows Icon";
                    fileFormat.DefaultExtension = "ico";
                    fileFormat.Extensions = new string[] { "ico" };
                    fileFormat.MimeTypes = new string[] { "image/x-ico", "application/ico", "image/ico", "image/icon" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x00, 0x00, 0x01, 0x00 } };
                    break;

                // jpg
                case FileFormats.Jpeg:
                    fileFormat.MediaType = MediaTypes.Image;
                    fileFormat.ByteEncoding = ByteEncodings.BigEndian;
                    fileFormat.IsGDISupported = true;
                    fileFormat.IsCompressionSupported = true;
                    fileFormat.GDIFileFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                    fileFormat.IsSilverlight2Supported = true;
                    fileFormat.IsWPFSupported = true;
                    // The Jpeg and Tiff cases are the only ones that enable Exif and IPTC, so they
                    // are the only formats whose MetaDataLocation becomes Global.
                    fileFormat.IsExifEnabled = true;
                    fileFormat.IsIPTCEnabled = true;
                    fileFormat.Name = "Joint Photographic Experts Group";
                    fileFormat.DefaultExtension = "jpg";
                    fileFormat.Extensions = new string[] { "jpeg", "jpg", "jpe", "jif" };
                    fileFormat.MimeTypes = new string[] { "image/pjpeg", "image/jpeg", "image/jpg", "image/jpe" };
                    // Two four-byte alternatives that differ only in their last byte.
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[]{ 0xff, 0xd8, 0xff, 0xe0 }, new byte[] { 0xff, 0xd8, 0xff, 0xe1 }};
                    break;

                // mp3
                case FileFormats.Mp3:
                    // No GDI, Silverlight 2 or WPF flag is assigned here, so all of them stay
                    // false, and IsWPFDisplaySupported becomes false too.
                    fileFormat.MediaType = MediaTypes.Audio;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsCompressionSupported = true;
                    fileFormat.Name = "MPEG Layer 3 Audio";
                    fileFormat.DefaultExtension = "mp3";
                    fileFormat.Extensions = new string[] { "mp3" };
                    fileFormat.MimeTypes = new string[] { "audio/mpeg", "audio/mp4", "audio/mp3" };
                    // Three alternatives of unequal length, two bytes, two bytes and three bytes,
                    // so a signature check cannot assume one fixed length per format.
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0xFF, 0xFB }, new byte[] { 0xFF, 0xFA }, new byte[] { 0x49, 0x44, 0x33 } };
                    break;

                // pdf
                case FileFormats.Pdf:
                    // IsWPFSupported is not assigned here, so Pdf ends up with both WPF flags
                    // false.
                    fileFormat.MediaType = MediaTypes.Document;
                    fileFormat.IsGDISupported = false;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.Name = "Portable Document Format";
                    fileFormat.DefaultExtension = "pdf";
                    fileFormat.Extensions = new string[] { "pdf" };
                    fileFormat.MimeTypes = new string[] { "application/pdf", "application/acrobat", "application/x-pdf" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D, 0x31, 0x2E } };
                    break;
                
                // png
                case FileFormats.Png:
                    fileFormat.MediaType = MediaTypes.Image;
                    fileFormat.IsAlphaSupported = true;
                    fileFormat.ByteEncoding = ByteEncodings.BigEndian;
                    fileFormat.IsGDISupported = true;
                    fileFormat.IsCompressionSupported = true;
                    fileFormat.GDIFileFormat = System.Drawing.Imaging.ImageFormat.Png;
                    fileFormat.IsSilverlight2Supported = true;
                    fileFormat.IsWPFSupported = true;
                    fileFormat.Name = "Portable Network Graphics";
                    fileFormat.DefaultExtension = "png";
                    fileFormat.Extensions = new string[] { "png" };
                    fileFormat.MimeTypes = new string[] { "image/png" };
                    // A single sixteen-byte signature, as long as the Wmv one and the longest in
                    // the table.
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52 } };
                    break;

                // swf
                case FileFormats.Swf:
                    // Swf and Xap are the two formats whose media type is EmbedApplication.
                    fileFormat.MediaType = MediaTypes.EmbedApplication;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsGDISupported = false;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.Name = "Shockwave Flash Video Format";
                    fileFormat.DefaultExtension = "swf";
                    fileFormat.Extensions = new string[] { "swf" };
                    fileFormat.MimeTypes = new string[] { "application/x-shockwave-flash" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x46, 0x57, 0x53 }, new byte[] { 0x43, 0x57, 0x53 } };
                    break;

                // tiff
                case FileFormats.Tiff:
                    fileFormat.MediaType = MediaTypes.Image;
                    fileFormat.IsAlphaSupported = true;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsGDISupported = true;
                    fileFormat.IsCompressionSupported = true;
                    fileFormat.GDIFileFormat = System.Drawing.Imaging.ImageFormat.Tiff;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.IsWPFSupported = true;
                    fileFormat.IsExifEnabled = true;
                    fileFormat.IsIPTCEnabled = true;
                    fileFormat.Name = "Tagged Image File Format";
                    fileFormat.DefaultExtension = "tif";
                    fileFormat.Extensions = new string[] { "tif", "tiff" };
                    fileFormat.MimeTypes = new string[] { "image/tif", "image/tiff" };
                    // Two four-byte alternatives while ByteEncoding stays fixed at LittleEndian.
                    // An instance's byte order can be changed later through ForceByteEncoding.
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x49, 0x49, 0x2A, 0x00 }, new byte[] { 0x4D, 0x4D, 0x00, 0x2A } };
                    break;

                // exe
                case FileFormats.WinExe:
                    fileFormat.MediaType = MediaTypes.Executable;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsGDISupported = false;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.Name = "Win32 Application";
                    fileFormat.DefaultExtension = "exe";
                    // Seven entries, with the DefaultExtension "exe" among them.
                    fileFormat.Extensions = new string[] { "exe", "dll", "drv", "sys", "mui", "msstyles", "" };
                    fileFormat.MimeTypes = new string[] { "application/octet-stream" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x4D, 0x5A } };
                    break;

                // wmv
                case FileFormats.Wmv:
                    fileFormat.MediaType = MediaTypes.Video;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsGDISupported = false;
                    fileFormat.IsCompressionSupported = true;
                    fileFormat.IsSilverlight2Supported = true;
                    fileFormat.Name = "Windows Media Video";
                    fileFormat.DefaultExtension = "wmv";
                    fileFormat.Extensions = new string[] { "wmv" };
                    fileFormat.MimeTypes = new string[] { "video/wmv" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x30, 0x26, 0xB2, 0x75, 0x8E, 0x66, 0xCF, 0x11, 0xA6, 0xD9, 0x00, 0xAA, 0x00, 0x62, 0xCE, 0x6C } };
                    break;

                // zip
                case FileFormats.Zip:
                    fileFormat.MediaType = MediaTypes.Archive;
                    fileFormat.IsGDISupported = false;
                    fileFormat.IsCompressionSupported = true;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.Name = "Zip Archive Format";
                    fileFormat.DefaultExtension = "zip";
                    fileFormat.Extensions = new string[] { "zip" };
                    fileFormat.MimeTypes = new string[] { "application/x-zip-compressed" };
                    // Zip and Xap hold equal signature bytes in separate arrays, so the signature
                    // alone does not tell these two formats apart.
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x50, 0x4B, 0x03, 0x04 } };
                    break;
                
                // xap: a zip archive holding a Silverlight application, found through its base format
                case FileFormats.Xap:
                    fileFormat.MediaType = MediaTypes.EmbedApplication;
                    // No other case assigns BaseFormat. Every other format keeps the property's
                    // default.
                    fileFormat.BaseFormat = FileFormats.Zip;
                    fileFormat.IsCompressionSupported = true;
                    fileFormat.Name = "Silverlight Application Package";
                    fileFormat.DefaultExtension = "xap";
                    fileFormat.Extensions = new string[] { "xap" };
                    fileFormat.MimeTypes = new string[] { "application/x-silverlight-app" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x50, 0x4B, 0x03, 0x04 } };
                    break;

                // flv
                case FileFormats.Flv:
                    // No support flag is assigned for Flv, so GDI, Silverlight 2, WPF, alpha and
                    // compression all report false.
                    fileFormat.MediaType = MediaTypes.Video;
                    fileFormat.ByteEncoding = ByteEncodings.BigEndian;
                    fileFormat.Name = "Flash Video Format";
                    fileFormat.DefaultExtension = "flv";
                    fileFormat.Extensions = new string[] { "flv" };
                    fileFormat.MimeTypes = new string[] { "video/x-flv" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x46, 0x4C, 0x56 } };
                    break;
                
                // Any FileFormats value without a case ends up here. It returns null before the
                // derivation below, so callers must check the result for null.
                default:
                    return null;
            }
            // Every format WPF decodes is also displayed by it; Exif or IPTC blocks are global to the file.
            fileFormat.IsWPFDisplaySupported = fileFormat.IsWPFSupported;
            // Worked example: Jpeg has IsExifEnabled true, so it gets Global. Png sets neither
            // flag, so it gets None. Tiff sets both and gets Global.
            fileFormat.MetaDataLocation = (fileFormat.IsExifEnabled || fileFormat.IsIPTCEnabled) ? MetaDataSupports.Global : MetaDataSupports.None;
            return fileFormat;
        }

        /// <summary>
        /// Overwrites the byte order of this one instance through the protected setter. The value
        /// is not checked, and other instances and later results of GetFormatProperties are
        /// unaffected.
        /// </summary>
        public void ForceByteEncoding(ByteEncodings encoding)
        {
            ByteEncoding = encoding;
        }
    }
}
