/*
 * Loads PDF page count, version and media size eagerly from each constructor through LoadFileInfo.
 * Every loaded getter still checks DataLoaded, so a load that did not complete is tried again on
 * access. GetSize serves ISizableFileAnalyzer from MediaSize. DocumentBoxes is returned without
 * that check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Extensions;
using Ixviro.Media.Interfaces;

namespace Ixviro.Media.IO
{
    public partial class PdfAnalyzer : FileAnalyzer, ISizableFileAnalyzer
    {
        #region Built-in Attributes

        private bool DataLoaded;

        private int pageCount;
        private string version;
        private Size mediaSize;
        private readonly IList<Rectangle> documentBoxes = new List<Rectangle>();

        #endregion Built-in Attributes

        #region Constructors

        public PdfAnalyzer(Stream stream)
            : base(stream, FileFormat.Get(FileFormats.PDF))
        {
            // Because loading happens here, construction itself fails if LoadFileInfo throws.
            LoadFileInfo();
        }

        public PdfAnalyzer(Stream stream, FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.PDF), info)
        {
            LoadFileInfo();
        }

        #endregion

        #region Built-in Getters & Setters

        public int PageCount
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return pageCount;
            }
            protected set { pageCount = value; }
        }

        public string Version
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return version;
            }
            protected set { version = value; }
        }

        public Size MediaSize
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return mediaSize;
            }
            protected set { mediaSize = value; }
        }

        public IList<Rectangle> DocumentBoxes
        {
            // Returns the same list instance every time and, unlike the other getters, never
            // triggers a load.
            get { return documentBoxes; }
        }

        #endregion Built-in Getters & Setters

        #region Public Methods

        public Size GetSize()
        {
            return MediaSize;
        }

        #endregion Public Methods

        #region Private Methods

        private bool GoToLocation(string location)
        {
            // Converts the text with Encoding.Default before delegating to the byte-array
            // overload. The resulting code page depends on the platform, so characters outside
            // ASCII may produce different bytes on different machines.
            return GoToLocation(Encoding.Default.GetBytes(location));
        }

        #endregion

    }
}
