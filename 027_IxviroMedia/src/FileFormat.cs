using System.Collections.Generic;
using System.Linq;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
namespace Ixviro.Media
{   
    /// <summary>
    /// Describes one recognised file type. Instances are made only inside this class and are shared
    /// by every caller of Get and SupportedFormats, so the public setters and ForceByteEncoding
    /// change the entry for the whole process.
    /// </summary>
    public class FileFormat
    {
        // member variables
        private string _name;
        private FileFormats _format;
        private FileFormats _baseFormat;
        private MediaTypes _mediaType;
        private ByteEncodings _byteEncoding;
        private System.Drawing.Imaging.ImageFormat _gdiFileFormat;
        private string _defaultExtension;
        private string[] _extensions;
        private string[] _mimeTypes;
        private IList<byte[]> _magicNumbers;
        private bool _isSilverlight2Supported;
        private bool _isGDISupported;
        private bool _isWPFSupported;
        private bool _isExifEnabled;
        private bool _isIPTCEnabled;
        private bool _isCompressionSupported;

        // static initializer for purposes of setting up the format dictionary for Get(FileFormat) and GetFromFileExtension(string)
        private static readonly IDictionary<FileFormats, FileFormat> _fileFormatDictionary = GetFileFormatDictionary();

        // properties
        public static IList<FileFormat> SupportedFormats
        {
            // Builds a new list on every call, so callers can't add or remove registered formats.
            // The order follows the dictionary's enumeration, not the order the formats were
            // listed in.
            get { return _fileFormatDictionary.Values.ToList(); }
        }

        // private constructor
        private FileFormat() { }

        // property definitions
        public string Name
        {
            get { return _name; }
            protected set { _name = value; }
        }
        public FileFormats Format
        {
            get { return _format; }
            protected set { _format = value; }
        }
        public FileFormats BaseFormat
        {
            get { return _baseFormat; }
            protected set { _baseFormat = value; }
        }
        public MediaTypes MediaType
        {
            get { return _mediaType; }
            protected set { _mediaType = value; }
        }
        public ByteEncodings ByteEncoding
        {
            get { return _byteEncoding; }
            protected set { _byteEncoding = value; }
        }
        public System.Drawing.Imaging.ImageFormat GDIFileFormat
        {
            get { return _gdiFileFormat; }
            protected set { _gdiFileFormat = value; }
        }
        public string DefaultExtension
        {
            get { return _defaultExtension; }
            set { _defaultExtension = value; }
        }
        public string[] Extensions
        {
            get { return _extensions; }
            protected set { _extensions = value; }
        }
        public string[] MimeTypes
        {
            get { return _mimeTypes; }
            protected set { _mimeTypes = value; }
        }
        public IList<byte[]> MagicNumbers
        {
            get { return _magicNumbers; }
            protected set { _magicNumbers = value; }
        }
        public bool IsSilverlight2Supported
        {
            get { return _isSilverlight2Supported; }
            protected set { _isSilverlight2Supported = value; }
        }
        public bool IsGDISupported
        {
            get { return _isGDISupported; }
            set { _isGDISupported = value; }
        }
        public bool IsWPFSupported
        {
            get { return _isWPFSupported; }
            set { _isWPFSupported = value; }
        }
        public bool IsExifEnabled
        {
            get { return _isExifEnabled; }
            set { _isExifEnabled = value; }
        }
        public bool IsIPTCEnabled
        {
            get { return _isIPTCEnabled; }
            set { _isIPTCEnabled = value; }
        }
        public bool IsCompressionSupported
        {
            get { return _isCompressionSupported; }
            set { _isCompressionSupported = value; }
        }

        // private methods
        private static IDictionary<FileFormats, FileFormat> GetFileFormatDictionary()
        {
            // predefine a list of all file formats, and build dictionaries of those using the GetFileFormat(FileFormats) method
            IList<FileFormats> fileFormats = new List<FileFormats> { 
                FileFormats.Ascii, 
                FileFormats.Zip, 
                FileFormats.Bmp, 
                FileFormats.Gif, 
                FileFormats.Jpg, 
                FileFormats.Tiff, 
                FileFormats.Png, 
                FileFormats.Ico, 
                FileFormats.Mpeg1Layer3,
                FileFormats.Avi,
                FileFormats.Wmv,
                FileFormats.Pdf, 
                FileFormats.Swf,
                FileFormats.Raw,
                FileFormats.Exe
            };
            // Only formats named in the list above are registered. Adding a case to GetFileFormat
            // without adding its enum value to the list leaves the format unreachable through Get
            // and GetFromFileExtension. A value listed twice would make Add throw while the type
            // initialises.
            IDictionary<FileFormats, FileFormat> dictionary = new Dictionary<FileFormats, FileFormat>();
            foreach (FileFormats fformat in fileFormats)
            {
                FileFormat fileFormat = GetFileFormat(fformat);
                // GetFileFormat returns null for enum values it has no case for, and those values
                // are left out of the dictionary.
                if (fileFormat != null)
                {
                    dictionary.Add(fformat, GetFileFormat(fformat));
                }
            }

            // return the dictionary
            return dictionary;
        }
        /// <summary>
        /// Each call creates a new instance. Any property a case doesn't set keeps its default:
        /// flags stay false and strings stay null. For example, Ascii has no DefaultExtension and
        /// Pdf never sets ByteEncoding.
        /// </summary>
        private static FileFormat GetFileFormat(FileFormats format)
        {
            FileFormat fileFormat = new FileFormat { Format = format };
            switch (format)
            {
                // bmp
                case FileFormats.Bmp:
                    fileFormat.MediaType = MediaTypes.Picture;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsGDISupported = true;
                    fileFormat.GDIFileFormat = System.Drawing.Imaging.ImageFormat.Bmp;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.IsWPFSupported = true;
                    fileFormat.Name = "Windows Bitmap";
                    fileFormat.DefaultExtension = ".bmp";
                    fileFormat.Extensions = new string[] { ".bmp", ".dib" };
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
                    fileFormat.DefaultExtension = ".avi";
                    fileFormat.Extensions = new string[] { ".avi" };
                    fileFormat.MimeTypes = new string[] { "video/avi" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x46, 0x4C, 0x56 } };
                    break;
                // Text has empty extension and content type lists, so GetFromFileExtension can
                // never return it.
                case FileFormats.Ascii:
                    fileFormat.MediaType = MediaTypes.Unknown;
                    fileFormat.Name = "Generic Text Based Format";
                    fileFormat.Extensions = new string[] {};
                    fileFormat.MimeTypes = new string[] {};
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 } };
                    break;

                // gif
                case FileFormats.Gif:
                    fileFormat.MediaType = MediaTypes.Picture;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsGDISupported = true;
                    fileFormat.GDIFileFormat = System.Drawing.Imaging.ImageFormat.Gif;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.IsWPFSupported = true;
                    fileFormat.Name = "Compuserve Graphics Interchange Format";
                    fileFormat.DefaultExtension = ".gif";
                    fileFormat.Extensions = new string[] { ".gif" };
                    fileFormat.MimeTypes = new string[] { "image/gif", "image/giff" };
                    // Each entry in MagicNumbers is a separate alternative signature, so a format
                    // can be recognised by more than one header.
                    fileFormat.MagicNumbers = new List<byte[]>{new byte[] { 0x47, 0x49, 0x46, 0x38, 0x37, 0x61 }, new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61 }};
                    break;

                // ico
                case FileFormats.Ico:
                    fileFormat.MediaType = MediaTypes.Picture;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsGDISupported = true;
                    fileFormat.GDIFileFormat = System.Drawing.Imaging.ImageFormat.Icon;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.IsWPFSupported = false;
                    fileFormat.Name = "Windows Icon";
                    fileFormat.DefaultExtension = ".ico";
                    fileFormat.Extensions = new string[] { ".ico" };
                    fileFormat.MimeTypes = new string[] { "image/x-ico", "application/ico", "image/ico", "image/icon" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x00, 0x00, 0x01, 0x00 } };
                    break;

                // jpg
                case FileFormats.Jpg:
                    fileFormat.MediaType = MediaTypes.Picture;
                    fileFormat.ByteEncoding = ByteEncodings.BigEndian;
                    fileFormat.IsGDISupported = true;
                    fileFormat.IsCompressionSupported = true;
                    fileFormat.GDIFileFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                    fileFormat.IsSilverlight2Supported = true;
                    fileFormat.IsWPFSupported = true;
                    fileFormat.IsExifEnabled = true;
                    fileFormat.IsIPTCEnabled = true;
                    fileFormat.Name = "Joint Photographic Experts Group";
                    fileFormat.DefaultExtension = ".jpg";
                    // The default extension is not the first entry in Extensions, so code that
                    // needs the preferred extension should read DefaultExtension instead.
                    fileFormat.Extensions = new string[] { ".jpeg", ".jpg", ".jpe", ".jif" };
                    fileFormat.MimeTypes = new string[] { "image/pjpeg", "image/jpeg", "image/jpg", "image/jpe" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[]{ 0xff, 0xd8, 0xff, 0xe0 }, new byte[] { 0xff, 0xd8, 0xff, 0xe1 }};
                    break;

                // mp3
                case FileFormats.Mpeg1Layer3:
                    fileFormat.MediaType = MediaTypes.Audio;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsCompressionSupported = true;
                    fileFormat.Name = "MPEG Layer 3 Audio";
                    fileFormat.DefaultExtension = ".mp3";
                    fileFormat.Extensions = new string[] { ".mp3" };
                    fileFormat.MimeTypes = new string[] { "audio/mpeg", "audio/mp4", "audio/mp3" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0xFF, 0xFB }, new byte[] { 0xFF, 0xFA }, new byte[] { 0x49, 0x44, 0x33 } };
                    break;

                // pdf
                case FileFormats.Pdf:
                    fileFormat.MediaType = MediaTypes.Compound;
                    fileFormat.IsGDISupported = false;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.Name = "Portable Document Format";
                    fileFormat.DefaultExtension = ".pdf";
                    fileFormat.Extensions = new string[] { ".pdf" };
                    fileFormat.MimeTypes = new string[] { "application/pdf", "application/acrobat", "application/x-pdf" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D, 0x31, 0x2E } };
                    break;
                
                // png
                case FileFormats.Png:
                    fileFormat.MediaType = MediaTypes.Picture;
                    fileFormat.ByteEncoding = ByteEncodings.BigEndian;
                    fileFormat.IsGDISupported = true;
                    fileFormat.IsCompressionSupported = true;
                    fileFormat.GDIFileFormat = System.Drawing.Imaging.ImageFormat.Png;
                    fileFormat.IsSilverlight2Supported = true;
                    fileFormat.IsWPFSupported = true;
                    fileFormat.Name = "Portable Network Graphics";
                    fileFormat.DefaultExtension = ".png";
                    fileFormat.Extensions = new string[] { ".png" };
                    fileFormat.MimeTypes = new string[] { "image/png" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52 } };
                    break;

                // swf
                case FileFormats.Swf:
                    fileFormat.MediaType = MediaTypes.Compound;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsGDISupported = false;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.Name = "Shockwave Flash Video Format";
                    fileFormat.DefaultExtension = ".swf";
                    fileFormat.Extensions = new string[] { ".swf" };
                    fileFormat.MimeTypes = new string[] { "application/x-shockwave-flash" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x46, 0x57, 0x53 }, new byte[] { 0x43, 0x57, 0x53 } };
                    break;

                // tiff
                case FileFormats.Tiff:
                    fileFormat.MediaType = MediaTypes.Picture;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsGDISupported = true;
                    fileFormat.IsCompressionSupported = true;
                    fileFormat.GDIFileFormat = System.Drawing.Imaging.ImageFormat.Tiff;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.IsWPFSupported = true;
                    fileFormat.IsExifEnabled = true;
                    fileFormat.IsIPTCEnabled = true;
                    fileFormat.Name = "Tagged Image File Format";
                    fileFormat.DefaultExtension = ".tif";
                    fileFormat.Extensions = new string[] { ".tif", ".tiff" };
                    fileFormat.MimeTypes = new string[] { "image/tif", "image/tiff" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x49, 0x49, 0x2A, 0x00 }, new byte[] { 0x4D, 0x4D, 0x00, 0x2A } };
                    break;

                // exe
                case FileFormats.Exe:
                    fileFormat.MediaType = MediaTypes.Executable;
                    fileFormat.ByteEncoding = ByteEncodings.LittleEndian;
                    fileFormat.IsGDISupported = false;
                    fileFormat.IsSilverlight2Supported = false;
                    fileFormat.Name = "Win32 Application";
                    fileFormat.DefaultExtension = ".exe";
                    // The empty string in this list can never be matched through
                    // GetFromFileExtension, which rejects null and empty input before searching.
                    fileFormat.Extensions = new string[] { ".exe", ".dll", ".drv", ".sys", ".mui", ".msstyles", "" };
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
                    fileFormat.DefaultExtension = ".wmv";
                    fileFormat.Extensions = new string[] { ".wmv" };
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
                    fileFormat.DefaultExtension = ".zip";
                    fileFormat.Extensions = new string[] { ".zip" };
                    fileFormat.MimeTypes = new string[] { "application/x-zip-compressed" };
                    fileFormat.MagicNumbers = new List<byte[]> { new byte[] { 0x50, 0x4B, 0x03, 0x04 } };
                    break;
                
                // Returning null here is what the dictionary builder relies on to skip unhandled
                // enum values.
                default:
                    return null;
            }
            return fileFormat;
        }

        // public methods
        public static FileFormat Get(FileFormats format)
        {
            FileFormat value;
            if (_fileFormatDictionary.TryGetValue(format, out value))
            {
                return value;
            }
            return null;
        }
        public static FileFormat GetFromFileExtension(string extension)
        {
            // Null or empty input throws instead of returning null. Only an extension that is
            // present but unknown gives null.
            if (string.IsNullOrEmpty(extension))
            {
                throw new InvalidArgumentException("fileExtension", @"A valid file extension string must be passed in order to return a valid file format.");                
            }
            // The first registered format whose list contains the extension wins. The comparison
            // expects the leading dot, so "jpg" does not match ".jpg".
            foreach (FileFormat format in _fileFormatDictionary.Values)
            {
                foreach (string ext in format.Extensions)
                {
                    // ToLower uses the current culture, so matching ignores case. For example,
                    // ".JPG" finds the same entry as ".jpg".
                    if (extension.ToLower() == ext.ToLower())
                    {
                        return format;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the registered formats whose BaseFormat equals the given value. The result is
        /// always a new list and never null.
        /// </summary>
        public static IList<FileFormats> GetFormatBasedFormats(FileFormats format)
        {
            // if the enum was unspecified, return an empty, rather then null, list
            if (format == FileFormats.Unspecified)
                return new List<FileFormats>();

            // return a list of all file formats that are based off the specified format
            return _fileFormatDictionary.Where(f => f.Value.BaseFormat == format).Select(f => f.Key).ToList();
        }
        /// <summary>
        /// This changes the shared instance, so every later caller of Get for this format sees the
        /// new encoding.
        /// </summary>
        public void ForceByteEncoding(ByteEncodings encoding)
        {
            ByteEncoding = encoding;
        }
    }
}
