using System;
using System.Drawing;
using System.IO;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media.Interfaces;

namespace Ixviro.Media.IO
{
    /// <summary>
    /// Gif file analyzer
    /// </summary>
    public class GifAnalyzer : ImageFileAnalyzer
    {
        /// <summary>
        /// Initializes a new GifAnalyzer
        /// </summary>
        /// <param name="stream">The data stream.</param>
        public GifAnalyzer(Stream stream) 
            : base(stream, FileFormat.Get(FileFormats.Gif))
        { }

        /// <summary>
        /// Initializes a new GifAnalyzer
        /// </summary>
        /// <param name="stream">The data stream.</param>
        /// <param name="info">The info.</param>
        public GifAnalyzer(Stream stream, FileInfo info) 
            : base(stream, FileFormat.Get(FileFormats.Gif), info)
        { }

        /// <summary>
        /// Gets size of media
        /// </summary>
        /// <returns>
        /// A new Size object that contains size info
        /// </returns>
        public override Size GetSize()
        {
            GoToStreamBeginning();
            //Welcome message(signature?)
            for (var index = 0; index < 6; index++)
            {
                if (FileStream.ReadByte() == -1)
                    throw new InvalidFileFormatException("stream", Resources.Messages.gifa_UnExpectedEOF);
            }

            Int16 width = ReadInt16();
            Int16 height = ReadInt16();

            return new Size(width, height);
        }
    }
}
