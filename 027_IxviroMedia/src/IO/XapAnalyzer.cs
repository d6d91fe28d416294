/*
 * Inspects a XAP package, read as a ZIP archive, for its application manifest. Validate accepts
 * the stream only when the file signature matches and the archive holds a file entry with the
 * manifest's name. LoadFileInfo runs lazily from the three getters. It streams through the archive
 * to that entry, parses it as XML, and reads the runtime version, entry point assembly and entry
 * point type from attributes of its first node.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Enums;

namespace Ixviro.Media.IO
{
    public class XapAnalyzer : FileAnalyzer
    {
        #region Built-in Attributes

        private bool DataLoaded;

        private String runtimeVersion;
        private String entryPointAssembly;
        public String entryPointType;

        #endregion Built-in Attributes

        #region Constructors

        public XapAnalyzer(Stream stream)
            : base(stream, FileFormat.Get(FileFormats.XAP))
        {
        }

        public XapAnalyzer(Stream stream, FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.XAP), info)
        {
        }

        #endregion

        #region Built-in Getters & Setters

        public string RuntimeVersion
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return runtimeVersion;
            }
            protected set { runtimeVersion = value; }
        }

        public string EntryPointAssembly
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return entryPointAssembly;
            }
            protected set { entryPointAssembly = value; }
        }

        public string EntryPointType
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return entryPointType;
            }
            protected set { entryPointType = value; }
        }

        #endregion Built-in Getters & Setters

        #region Private Methods

        protected override bool Validate()
        {
            if (!this.IsValidFileSignature())
            {
                return false;
            }

            try
            {
                var zip = new ZipFile(FileStream);
                // Without this, closing the ZipFile would also close the analyzer's FileStream,
                // which later reads depend on.
                zip.IsStreamOwner = false;
                var zipFile = zip;

                var entry = zipFile.GetEntry(GLanguage.Tools.GetSentence("Xap.AppManifestXml"));

                // A directory entry with the manifest's name counts as missing.
                if (entry == null || !entry.IsFile)
                {
                    zipFile.Close();

                    return false;
                }

                zipFile.Close();

                return true;
            }
            catch (Exception e)
            {
                // Errors from opening or reading the archive are wrapped rather than turned into a
                // false result.
                var ex = new WrappedErrorException(GLanguage.Tools.GetSentence("Msg.Exception"), GLanguage.Tools.GetSentence("Msg.UnknownError"), e);
                throw ex;
            }
        }

        private void LoadFileInfo()
        {
            try
            {
                GoToStreamBeginning();
                // Reads entries in order from the rewound stream, and leaves FileStream open when
                // disposed.
                using (var entryStream = new ZipInputStream(FileStream) { IsStreamOwner = false })
                {
                    var entry = entryStream.GetNextEntry();

                    // Names are compared exactly against the localized manifest name, so an entry
                    // under another path or letter case does not match.
                    while (entry != null && entry.Name != GLanguage.Tools.GetSentence("Xap.AppManifestXml"))
                    {
                        entry = entryStream.GetNextEntry();
                    }

                    if (entry == null)
                    {
                        throw new InvalidFileFormatException(GLanguage.Tools.GetSentence("Msg.InvalidFileFormatNotXap"), GLanguage.Tools.GetSentence("Msg.NoAppManifestXmlFoundInXap"));
                    }

                    // Once positioned on the entry, the ZipInputStream yields that entry's
                    // decompressed bytes, which the XmlReader parses.
                    using (var reader = XmlReader.Create(entryStream))
                    {
                        var doc = XDocument.Load(reader);

                        // The first node must be the element carrying the attributes, otherwise
                        // the cast throws. A missing attribute makes Attribute return null, so
                        // .Value throws. Both end up wrapped below.
                        var appData = (XElement)doc.FirstNode;
                        runtimeVersion = appData.Attribute(GLanguage.Tools.GetSentence("Xap.RuntimeVersion")).Value;
                        entryPointAssembly = appData.Attribute(GLanguage.Tools.GetSentence("Xap.EntryPointAssembly")).Value;
                        entryPointType = appData.Attribute(GLanguage.Tools.GetSentence("Xap.EntryPointType")).Value;
                    }
                }

                // Set only after all three values were read.
                this.DataLoaded = true;
            }
            catch (InvalidFileFormatException)
            {
                throw;
            }
            catch (Exception e)
            {
                var ex = new WrappedErrorException(GLanguage.Tools.GetSentence("Msg.Exception"), GLanguage.Tools.GetSentence("Msg.UnknownError"), e);
                throw ex;
            }
        }
        #endregion Private Methods
    }
}
