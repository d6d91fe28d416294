/*
 * Finds PNG image dimensions by reading the stream directly. GetSize rewinds and checks the
 * eight-byte PNG_HEADER signature. It then scans forward byte by byte until the four bytes of
 * CHUNK_HEADER appear in sequence, and reads the two 32-bit values that follow as width and then
 * height. A signature mismatch, or reaching the end of the stream before the marker, raises
 * InvalidFileFormatException.
 */
using System.IO;
using System.Drawing;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Media.IO
{
    public class PngAnalyzer : ImageFileAnalyzer
    {
        #region Constructors

        public PngAnalyzer(Stream stream) : base(stream, FileFormat.Get(FileFormats.Png)) { }
        
        public PngAnalyzer(Stream stream, FileInfo info) : base(stream, FileFormat.Get(FileFormats.Png), info) { }

        #endregion

        #region Private Attributes

        private static readonly byte[] PNG_HEADER = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static readonly byte[] CHUNK_HEADER = { 73, 72, 68, 82 };

        #endregion

        #region Public Methods

        public override Size GetSize()
        {
            GoToStreamBeginning();

            for (var i = 0; i < PNG_HEADER.Length; i++)
            {
                if (FileStream.ReadByte() != PNG_HEADER[i])
                {
                    throw new InvalidFileFormatException(GLanguage.Tools.GetSentence("Msg.InvalidFileFormatNotPng"), GLanguage.Tools.GetSentence("Msg.InvalidPngFileHeader"));
                }
            }

            var chunkDetection = false;
            while (!chunkDetection)
            {
                var nextByte = FileStream.ReadByte();

                if (nextByte == -1)
                {
                    throw new InvalidFileFormatException(GLanguage.Tools.GetSentence("Msg.InvalidFileFormatNotPng"), GLanguage.Tools.GetSentence("Msg.InvalidPngEndOfFileReached"));
                }

                // Any byte other than the marker's first is skipped. After the first byte matches,
                // the rest are compared, and a mismatch part way resumes the scan with the byte
                // after the one that failed.
                if (nextByte != CHUNK_HEADER[0])
                {
                    continue;
                }

                var counter = 1;
                for (; counter < CHUNK_HEADER.Length; counter++)
                {
                    if (FileStream.ReadByte() != CHUNK_HEADER[counter])
                    {
                        break;
                    }
                }

                // counter equals the marker length only when the inner loop ran to completion. A
                // break at the third byte leaves it at 2.
                if (counter == CHUNK_HEADER.Length)
                {
                    chunkDetection = true;
                }
            }

            // Read with the base ReadInt32 directly after the marker, width first.
            var width = ReadInt32();
            var height = ReadInt32();

            return new Size(width, height);
        }

        #endregion

    }
}
