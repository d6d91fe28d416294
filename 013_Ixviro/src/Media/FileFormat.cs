/*
 * Describes media file formats and keeps one shared table of them, built once when the type
 * initializes by asking the per-format GetFormatProperties overload for each FileFormats value.
 * Lookups by enum value, file extension or base format all read that table, and anything not in it
 * comes back as a freshly built Undefined descriptor with all support flags off. The descriptors
 * in the table are shared instances: UpdateFormat and the public setters change them in place for
 * every caller. The nested FormatSignature and ByteSequence types hold the byte patterns attached
 * to a format.
 */
using System;
using System.Collections.Generic;
using Ixviro.Core.Enums;
using System.Drawing.Imaging;
using Ixviro.Core;
using System.Linq;
using System.Diagnostics;

namespace Ixviro.Media
{
    [DebuggerDisplay("{Format} - {MediaType}")]
    public partial class FileFormat
    {
        #region static fields and methods

        /// <summary>
        /// Built by the static initializer before any static member is first used, so every lookup
        /// below sees the full table.
        /// </summary>
        static readonly IDictionary<FileFormats, FileFormat> SupportedProperties = GetSupportedProperties();

        static IDictionary<FileFormats, FileFormat> GetSupportedProperties()
        {
            var properties = new Dictionary<FileFormats, FileFormat>();

            foreach (FileFormats format in
                     Enum.GetValues(typeof (FileFormats)))
            {
                // A value named twice in the enum (an alias such as Jpg for Jpeg) is listed once.
                if (properties.ContainsKey(format))
                {
                    continue;
                }
                // A null result means the format has no descriptor, so it is left out of the table
                // and later resolves to Undefined.
                FileFormat prop = GetFormatProperties(format);
                if (prop == null)
                {
                    continue;
                }
                properties.Add(format, prop);
            }

            return properties;
        }

        /// <summary>
        /// Never returns null; unknown values and values whose descriptor was skipped fall back to
        /// Undefined.
        /// </summary>
        public static FileFormat Get(FileFormats format)
        {
            FileFormat prop;
            if (SupportedProperties.TryGetValue(format, out prop))
            {
                return prop;
            }
            return UndefinedFileFormat;
        }

        /// <summary>
        /// Each read builds a new object, so two Undefined results are never the same reference and
        /// changing one does not affect the other.
        /// </summary>
        public static FileFormat UndefinedFileFormat
        {
            get { return GetFormatProperties(); }
        }

        /// <summary>
        /// The list itself is a new copy on each read, but its items are the shared table
        /// instances.
        /// </summary>
        public static IList<FileFormat> SupportedFormats
        {
            get { return SupportedProperties.Values.ToList(); }
        }

        /// <summary>
        /// Matching ignores case and a single leading dot, so ".PNG", "png" and "Png" look up the
        /// same way.
        /// </summary>
        public static FileFormat GetFromFileExtension(string extension)
        {
            // The Undefined result still receives the input, but GetFormatProperties drops empty
            // strings and "." so its Extensions is empty and DefaultExtension is null.
            if (string.IsNullOrEmpty(extension) || extension == ".")
            {
                return
                    GetFormatProperties(
                        extensions: new List<string>{extension}
                    );
            }

            string lower = extension.ToLower();

            if(lower.StartsWith("."))
            {
                // Only one dot is removed: "..png" becomes ".png", which matches no stored
                // extension.
                lower = lower.Substring(1);
            }

            // The first descriptor in the table's enumeration order that lists the extension wins,
            // so an extension shared by two formats always resolves to the same one of them.
            foreach (FileFormat p in SupportedProperties.Values)
            {
                var extensions = p.Extensions;

                for (int i = 0; i < extensions.Length; i++)
                {
                    var ext = extensions[i];

                    if (lower == ext.ToLower())
                    {
                        return p;
                    }
                }
            }

            // An unknown extension keeps its text, with dots removed and case kept: ".XYZ" gives
            // an Undefined descriptor whose Extensions is ["XYZ"] and DefaultExtension is "XYZ".
            return
                GetFormatProperties(
                    extensions: new List<string>{extension}
                );
        }

        /// <summary>
        /// Returns the keys of every table entry whose BaseFormat equals the argument, as a new
        /// list; it is empty when no entry names that base.
        /// </summary>
        public static IList<FileFormats> GetFormatBasedFormats(FileFormats format)
        {
            // Undefined is rejected up front so it never collects the entries that carry Undefined
            // as their base.
            if(format == FileFormats.Undefined)
            {
                return new List<FileFormats>();
            }

            return SupportedProperties.Where(p => p.Value.BaseFormat == format).Select(p => p.Key).ToList();
        }

        /// <summary>
        /// Runs the action on the table's own instance, so the change is seen by every later Get,
        /// lookup by extension and SupportedFormats call, and by references already handed out.
        /// </summary>
        public static void UpdateFormat(FileFormats format, Action<FileFormat> action)
        {
            if(format == FileFormats.Undefined)
            {
                return;
            }
            FileFormat f;
            // A missing format or a null action is ignored without any error.
            if (SupportedProperties.TryGetValue(format, out f) && action != null)
            {
                action.Invoke(f);
            }
        }

        #endregion

        #region properties

        #region Name

        /// <summary>
        /// Identity fields such as the name, format, base, media type, extensions, MIME types and
        /// signatures have protected setters and can only be set inside this class; the support
        /// flags, DefaultExtension, MetaDataLocation and the WIC container GUID are publicly
        /// settable.
        /// </summary>
        string name;
        public string Name
        {
            get { return name; }
            protected set { name = value; }
        }
        #endregion

        #region Format

        FileFormats format;
        public FileFormats Format
        {
            get { return format; }
            protected set { format = value; }
        }
        #endregion

        #region BaseFormat

        FileFormats baseFormat;
        public FileFormats BaseFormat
        {
            get { return baseFormat; }
            protected set { baseFormat = value; }
        }
        #endregion

        #region MediaType

        MediaTypes mediaType;
        public MediaTypes MediaType
        {
            get { return mediaType; }
            protected set { mediaType = value; }
        }
        #endregion

        #region GDIFileFormat

        ImageFormat gdiFileFormat;
        public ImageFormat GDIFileFormat
        {
            get { return gdiFileFormat; }
            protected set { gdiFileFormat = value; }
        }
        #endregion

        #region _DefaultExtension

        /// <summary>
        /// Set independently of Extensions, so it is not required to be one of them.
        /// </summary>
        string _DefaultExtension;
        public string DefaultExtension
        {
            get { return _DefaultExtension; }
            set { _DefaultExtension = value; }
        }
        #endregion

        #region Extension

        string[] extensions;
        public string[] Extensions
        {
            get { return extensions; }
            protected set { extensions = value; }
        }
        #endregion

        #region _MimeType

        string[] mimeTypes;
        public string[] MimeTypes
        {
            get { return mimeTypes; }
            protected set { mimeTypes = value; }
        }
        #endregion

        #region formatSignatures

        IList<FormatSignature> formatSignatures;
        public IList<FormatSignature> FormatSignatures
        {
            get { return formatSignatures; }
            protected set { formatSignatures = value; }
        }
        #endregion

        #region IsSilverlight2Supported

        bool isSilverlight2Supported;
        public bool IsSilverlight2Supported
        {
            get { return isSilverlight2Supported; }
            protected set { isSilverlight2Supported = value; }
        }
        #endregion

        #region IsGDISupported

        bool isGDISupported;
        public bool IsGDISupported
        {
            get { return isGDISupported; }
            set { isGDISupported = value; }
        }
        #endregion

        #region IsWPFSupported

        bool isWPFSupported;
        public bool IsWPFSupported
        {
            get { return isWPFSupported; }
            set { isWPFSupported = value; }
        }
        #endregion

        #region IsWPFDisplaySupported

        bool isWPFDisplaySupported;
        public bool IsWPFDisplaySupported
        {
            get { return isWPFDisplaySupported; }
            set { isWPFDisplaySupported = value; }
        }
        #endregion

        #region IsExifEnabled

        bool isExifEnabled;
        public bool IsExifEnabled
        {
            get { return isExifEnabled; }
            set { isExifEnabled = value; }
        }
        #endregion

        #region IsIPTCEnabled

        bool isIPTCEnabled;
        public bool IsIPTCEnabled
        {
            get { return isIPTCEnabled; }
            set { isIPTCEnabled = value; }
        }
        #endregion

        #region IsCompressionSupported

        bool isCompressionSupported;
        public bool IsCompressionSupported
        {
            get { return isCompressionSupported; }
            set { isCompressionSupported = value; }
        }
        #endregion

        #region IsAlphaSupported

        bool isAlphaSupported;
        public bool IsAlphaSupported
        {
            get { return isAlphaSupported; }
            set { isAlphaSupported = value; }
        }
        #endregion

        #region MetaDataLocation

        MetaDataSupports metaDataLocation;
        public MetaDataSupports MetaDataLocation
        {
            get { return metaDataLocation; }
            set { metaDataLocation = value; }
        } 
        #endregion

        #region WicCodecContainerFormat

        /// <summary>
        /// Null when no WIC container format is recorded, as in every Undefined descriptor.
        /// </summary>
        Guid? wicCodecContainerFormat;
        public Guid? WicCodecContainerFormat
        {
            get { return wicCodecContainerFormat; }
            set { wicCodecContainerFormat = value; }
        }
        #endregion

        #endregion

        #region constructors

        /// <summary>
        /// Private, so descriptors are only created by this class through the GetFormatProperties
        /// overloads.
        /// </summary>
        FileFormat(FileFormats format, MediaTypes mediaType)
        {
            Format = format;
            MediaType = mediaType;
        }

        /// <summary>
        /// Builds an Undefined descriptor; the optional list only fills Extensions and
        /// DefaultExtension, and every other member is set to its off or empty value.
        /// </summary>
        static FileFormat GetFormatProperties
        (
            IList<string> extensions = null
        )
        {
            string[] arr = new string[0];
            string defaultExtension = null;
            if (extensions != null)
            {
                // Drops null, empty and "." entries, removes every dot (so "tar.gz" becomes
                // "targz") and removes exact duplicates with a case-sensitive comparison: [".Jpg",
                // "jpg", "."] gives ["Jpg", "jpg"].
                arr = (from s in extensions
                       where !string.IsNullOrEmpty(s) && s != "."
                       select s.Replace(".", "")).Distinct().ToList().ToArray();

                // The first surviving entry becomes the default, "Jpg" in that example, or null
                // when nothing survives.
                defaultExtension = arr.FirstOrDefault();
            }

            FileFormat p = new FileFormat(FileFormats.Undefined, MediaTypes.Undefined);

            p.Name = "Undefined";
            p.BaseFormat = FileFormats.Undefined;
            p.GDIFileFormat = null;
            p.DefaultExtension = defaultExtension;
            p.WicCodecContainerFormat = null;

            //General Infos
            p.IsSilverlight2Supported = false;
            p.IsGDISupported = false;
            p.IsWPFSupported = false;
            p.IsWPFDisplaySupported = false;
            p.IsExifEnabled = false;
            p.IsIPTCEnabled = false;
            p.IsCompressionSupported = false;
            p.IsAlphaSupported = false;
            p.MetaDataLocation = MetaDataSupports.None;

            p.Extensions = arr;
            // Empty arrays and lists instead of null, so callers can enumerate Extensions,
            // MimeTypes and FormatSignatures on an Undefined descriptor without a null check.
            p.MimeTypes = new string[0];

            p.FormatSignatures = new List<FormatSignature>();

            return p;
        }

        #endregion

        #region nested types

        /// <summary>
        /// A named signature made of ByteSequence entries, with an optional note, version and byte
        /// encoding.
        /// </summary>
        public class FormatSignature
        {
            string name;
            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            string note;
            public string Note
            {
                get { return note; }
                set { note = value; }
            }

            string version;
            public string Version
            {
                get { return version; }
                set { version = value; }
            }

            ByteEncodings byteEncoding;
            public ByteEncodings ByteEncoding
            {
                get { return byteEncoding; }
                set { byteEncoding = value; }
            }

            /// <summary>
            /// Created with the object and never replaced; the setter copies into it instead of
            /// storing the caller's list.
            /// </summary>
            protected IList<ByteSequence> sequences = new List<ByteSequence>();
            public IList<ByteSequence> Sequences
            {
                get { return sequences; }
                set
                {
                    // Assigning a list replaces the contents with copies of its items, and
                    // assigning null leaves the list empty rather than null.
                    sequences.Clear();
                    if (value == null)
                    {
                        return;
                    }
                    foreach (ByteSequence s in value)
                    {
                        Sequences.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// A run of nullable bytes with an offset and a maximum offset; both offsets default to 0.
        /// </summary>
        public class ByteSequence
        {
            int offset;
            public int Offset
            {
                get { return offset; }
                set { offset = value; }
            }

            int maxOffset;
            public int MaxOffset
            {
                get { return maxOffset; }
                set { maxOffset = value; }
            }

            /// <summary>
            /// Created with the object; like Sequences above, the setter clears it and copies the
            /// items, and null leaves it empty.
            /// </summary>
            protected IList<byte?> sequence = new List<byte?>();
            public IList<byte?> Sequence
            {
                get { return sequence; }
                set
                {
                    sequence.Clear();
                    if (value == null)
                    {
                        return;
                    }
                    foreach (byte? b in value)
                    {
                        sequence.Add(b);
                    }
                }
            }

            public ByteSequence(int offset = 0, int maxOffset = 0)
            {
                Offset = offset;
                MaxOffset = maxOffset;
            }

            /// <summary>
            /// The nullable overload keeps null entries as they are; a null enumerable leaves
            /// Sequence empty while the offsets are still set.
            /// </summary>
            public ByteSequence(IEnumerable<byte?> bytes, int offset = 0, int maxOffset = 0)
                : this(offset, maxOffset)
            {
                if (bytes == null)
                {
                    return;
                }
                foreach (byte? b in bytes)
                {
                    Sequence.Add(b);
                }
            }

            /// <summary>
            /// Plain bytes are converted one by one to byte?, so a sequence built this way never
            /// contains null entries.
            /// </summary>
            public ByteSequence(IEnumerable<byte> bytes, int offset = 0, int maxOffset = 0)
                : this(offset, maxOffset)
            {
                if (bytes == null)
                {
                    return;
                }
                foreach (byte b in bytes)
                {
                    Sequence.Add(b);
                }
            }
        }

        #endregion
    }
}
