/*
 * Reads application packages stored as zip archives that must contain an AppManifest.xaml entry.
 * Validate checks the file signature and then looks the manifest up in the zip central directory
 * through ZipFile. The three public properties extract lazily: the first read calls Extract, which
 * walks the entries in order with ZipInputStream, copies the manifest bytes into memory, parses
 * them as XML and reads three attributes off the root element. Neither zip reader owns the
 * underlying FileStream, so the stream stays open between Validate and Extract. Each library call
 * goes through a small static internal wrapper.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Ixviro.Core.Enums;
using System.Xml.Linq;
using System.Xml;
using Ixviro.Core.Exceptions;
using Ixviro.Core;

namespace Ixviro.Media.IO
{
    public class XapAnalyzer : FileAnalyzer
    {
        /// <summary>
        /// Extract matches this name with a case-sensitive ordinal comparison against each entry's
        /// full path, so only a root-level entry spelled exactly this way is found.
        /// </summary>
        const string _APP_MANIFEST = "AppManifest.xaml";
/// <summary>
/// Set only after a full successful extraction, so a failed Extract leaves it false and the next
/// property read tries again.
/// </summary>
private bool _filesExtracted;
        private string _runtimeVersion;
        private string _entryPointAssembly;
        /// <summary>
        /// Extract writes this public field directly, and reading the field itself does not trigger
        /// the lazy extraction that the EntryPointType property performs.
        /// </summary>
        public string entryPointType;
        public string RuntimeVersion
        {
            get {
                if (!_filesExtracted) {
                    Extract();
                }
                return _runtimeVersion;
            }
            protected set {
                this._runtimeVersion = value;
            }
        }

        public string EntryPointAssembly
        {
            get {
                if (!_filesExtracted) {
                    Extract();
                }
                return _entryPointAssembly;
            }
            protected set {
                this._entryPointAssembly = value;
            }
        }

        public string EntryPointType
        {
            get {
                if (!_filesExtracted) {
                    Extract();
                }
                return entryPointType;
            }
            protected set {
                this.entryPointType = value;
            }
        }

        public XapAnalyzer(Stream stream)
            : base(stream, GetFileFormat(FileFormats.Xap))
        {
            
        }

        public XapAnalyzer(Stream stream, FileInfo info)
            : base(stream, GetFileFormat(FileFormats.Xap), info)
        {
            
        }

        /// <summary>
        /// Returns false for a bad signature or a missing or directory-only manifest entry; errors
        /// from reading the archive are thrown as WrappedErrorException rather than returned as
        /// false.
        /// </summary>
        protected override bool Validate()
        {
            if (!this.IsValidFileSignature())
            {
                return false;
            }
            else
            {
                try {
                ZipFile zipFile = GetZipFile(FileStream);
                // Without this, closing the ZipFile would also close the analyzer's FileStream,
                // which Extract needs later.
                SetStreamOwner(zipFile, false);
                ZipFile newZipFile = zipFile;
                bool result;
                ZipEntry manifestEntry = GetEntry(newZipFile, _APP_MANIFEST);
                // An entry with this name that is a directory fails IsFile and is treated as
                // absent.
                if (manifestEntry == null || !IsFile(manifestEntry))
                {
                    CloseZipFile(newZipFile);
                    result = false;
                }
                else
                {
                    CloseZipFile(newZipFile);
                    result = true;
                }
                   
               
                return result;

            }
            catch (Exception e) {
                throw GetException("Error", "An error occurred while validating the file", e);
            }
            }
        }

        #region Methods

        /// <summary>
        /// Fills all three manifest values in one pass; InvalidFileFormatException passes through
        /// unchanged, while any other failure is wrapped.
        /// </summary>
        private void Extract()
        {
            byte[] rawContent = default(byte[]);
            try {
                // ZipInputStream reads forward from the current position, and earlier reads such
                // as Validate's ZipFile can leave the stream elsewhere, so the stream is rewound
                // first.
                this.GoToStreamBeginning();

            ZipInputStream zipInputStream = GetZipInputStream(FileStream);
            // Not owning the stream lets the Dispose in the finally block release the zip reader
            // while leaving FileStream open.
            SetStreamOwner(zipInputStream, false);
            ZipInputStream newZipInputStream = zipInputStream;
            try {
                ZipEntry zipEntry = GetNextEntry(newZipInputStream);

                while (zipEntry != null)
                {
                    // The loop stops when the names are equal, leaving the input stream positioned
                    // at the manifest entry's data.
                    if (!IsNotEqual(GetZipEntryName(zipEntry), _APP_MANIFEST))
                        break;
                    else
                    {
                        zipEntry = GetNextEntry(newZipInputStream);
                    }
                }

                // A null entry here means every entry was read without a match.
                if (zipEntry == null)
                {
                    throw GetException("No app manifest file found on zip file.", "File does not contain a valid Silverlight application manifest file.");
                }
                else
                {
                    // ZipInputStream reads end at the boundary of the current entry, so the copy
                    // captures only the manifest's bytes.
                    rawContent = ReadEntryContent(newZipInputStream);
                    using (MemoryStream stream = GetMemoryStream(rawContent))
                    {
                        using (XmlReader reader = GetXmlReader(stream))
                        {
                            // The cast requires the document's first node to be an element; a
                            // leading comment would raise InvalidCastException, which the outer
                            // catch wraps.
                            XElement appElem = (XElement)GetFirstNode(GetXmlDocument(reader));
                            // If an attribute is absent, GetAttribute returns null and reading its
                            // Value throws, which the outer catch wraps as an extraction error.
                            RuntimeVersion = GetAttributeValue(GetAttribute(appElem, GetXName("RuntimeVersion")));
                            EntryPointAssembly = GetAttributeValue(GetAttribute(appElem, GetXName("EntryPointAssembly")));
                            this.entryPointType = GetAttributeValue(GetAttribute(appElem, GetXName("EntryPointType")));

                            }
                    }
                }
                }finally {
                    if (newZipInputStream != null) {
                        Dispose(newZipInputStream);
                    }
                }

                // Set only once every attribute has been read, so a partial read is never marked
                // complete.
                _filesExtracted = true;
            }
            catch (InvalidFileFormatException) 	{
       
                // Rethrown as is so that a missing manifest still surfaces as a format error
                // rather than a generic one.
                throw;
            }
            catch (Exception e) {
                throw GetException("Error", "An error occurred while extracting the manifest file", e);
            }
        }
        #endregion
        static internal FileFormat GetFileFormat(FileFormats fileFormat) {
            return FileFormat.Get(fileFormat);
        }
        static internal ZipFile GetZipFile(Stream baseStream) {
            return new ZipFile(baseStream);
        }
        static internal void SetStreamOwner(ZipFile zipFile, bool isStreamOwner) {
            zipFile.IsStreamOwner = isStreamOwner;
        }
        static internal ZipEntry GetEntry(ZipFile zipFile, string name) {
            return zipFile.GetEntry(name);
        }
        static internal bool IsFile(ZipEntry zipEntry) {
            return zipEntry.IsFile;
        }
        static internal void CloseZipFile(ZipFile zipFile) {
            zipFile.Close();
        }
        /// <summary>
        /// The three-argument overload wraps an inner exception, while the two-argument overload
        /// below creates a format error with no inner exception.
        /// </summary>
        static internal WrappedErrorException GetException(string title, string message, Exception innerError) {
            return new WrappedErrorException(title, message, innerError);
        }
        static internal ZipInputStream GetZipInputStream(Stream baseInputStream) {
            return new ZipInputStream(baseInputStream);
        }
        /// <summary>
        /// Typed on InflaterInputStream, the base class of ZipInputStream, so the ZipInputStream
        /// from Extract can be passed in.
        /// </summary>
        static internal void SetStreamOwner(InflaterInputStream zipInputStream, bool isStreamOwner) {
            zipInputStream.IsStreamOwner = isStreamOwner;
        }
        static internal ZipEntry GetNextEntry(ZipInputStream zipInputStream) {
            return zipInputStream.GetNextEntry();
        }
        static internal string GetZipEntryName(ZipEntry zipEntry) {
            return zipEntry.Name;
        }
        /// <summary>
        /// Uses the string inequality operator, which is an ordinal, case-sensitive comparison.
        /// </summary>
        static internal bool IsNotEqual(string value, string comparand) {
            return value != comparand;
        }
        static internal InvalidFileFormatException GetException(string title, string message) {
            return new InvalidFileFormatException(title, message);
        }
        static internal long GetZipEntrySize(ZipEntry zipEntry) {
            return zipEntry.Size;
        }
        /// <summary>
        /// Stream.Read may return fewer bytes than count, and returns 0 at the end of the stream.
        /// </summary>
        static internal int Read(Stream stream, byte[] buffer, int offset, int count) {
            return stream.Read(buffer, offset, count);
        }
        /// <summary>
        /// Copies from the current position to the end of the stream and returns the bytes as a new
        /// array.
        /// </summary>
        private static byte[] ReadEntryContent(Stream entryStream) {
            using (MemoryStream content = new MemoryStream()) {
                entryStream.CopyTo(content);
                return content.ToArray();
            }
        }
        static internal MemoryStream GetMemoryStream(byte[] buffer) {
            return new MemoryStream(buffer);
        }
        static internal XmlReader GetXmlReader(Stream input) {
            return XmlReader.Create(input);
        }
        static internal XDocument GetXmlDocument(XmlReader reader) {
            return XDocument.Load(reader);
        }
        static internal XNode GetFirstNode(XContainer parent) {
            return parent.FirstNode;
        }
        /// <summary>
        /// The implicit string-to-XName conversion gives a name with no namespace, so only
        /// unqualified attributes match.
        /// </summary>
        static internal XName GetXName(string name) {
            return name;
        }
        static internal XAttribute GetAttribute(XElement parent, XName name) {
            return parent.Attribute(name);
        }
        static internal string GetAttributeValue(XAttribute attribute) {
            return attribute.Value;
        }
        static internal void Dispose(IDisposable disposable) {
            disposable.Dispose();
        }
    }
}
