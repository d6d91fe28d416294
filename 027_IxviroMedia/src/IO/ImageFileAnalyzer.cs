using System.Drawing;
using System.IO;

using Ixviro.Media.Interfaces;

namespace Ixviro.Media.IO { 
    /// <summary>
    /// Image file analyzer
    /// </summary>
    public abstract class ImageFileAnalyzer : FileAnalyzer,ISizableFileAnalyzer {
        /// <summary>
        /// Initializes a new ImageFileAnalyzer
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="format">The target format.</param>
        public ImageFileAnalyzer(Stream stream, FileFormat format) : base(stream, format)
        {}

        /// <summary>
        /// Initializes a new ImageFileAnalyzer
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="format">The target format.</param>
        /// <param name="info">The physical info.</param>
        public ImageFileAnalyzer(Stream stream, FileFormat format, FileInfo info) : base(stream, format, info)
        { }

        /// <summary>
        /// Gets size of image by reading data stream
        /// </summary>
        public Size MediaSize {
            get { return GetSize(); }
        }

        /// <summary>
        /// Gets size of image by reading data stream
        /// </summary>
        /// <returns>
        /// A new Size object that contains size info of a file
        /// </returns>
        public abstract Size GetSize();
    }
}
