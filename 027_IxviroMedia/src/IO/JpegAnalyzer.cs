using System;
using System.Drawing;
using System.IO;
using Ixviro.Core.Enums;
using Ixviro.Media.Interfaces;

namespace Ixviro.Media.IO
{
    /// <summary>
    /// Jpeg Analyzer
    /// </summary>
    public class JpegAnalyzer : ImageFileAnalyzer
    {
        /// <summary>
        /// Initializes a new JpegAnalyzer
        /// </summary>
        /// <param name="stream">The data stream.</param>
        public JpegAnalyzer(Stream stream)
            : base(stream, FileFormat.Get(FileFormats.Jpeg)) 
        { }

        /// <summary>
        /// Initializes a new JpegAnalyzer
        /// </summary>
        /// <param name="stream">The data stream.</param>
        /// <param name="info">Physical file info</param>
        public JpegAnalyzer(Stream stream, FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.Jpeg), info)
        { }

        /// <summary>
        /// Gets size of media
        /// </summary>
        /// <returns>
        /// A new Size object that contains size info
        /// </returns>
        public override Size GetSize()
        {
            // 65536 bytes covers the largest segment length a 16-bit field allows.
            byte[] buff = new byte[65536];
            GoToStreamBeginning();

            // Start of Image
            if (255 != FileStream.ReadByte() || 216 != FileStream.ReadByte())
                throw new FormatException();

            // Walks the marker segments from the start of the image. It stops at the first byte
            // that is not 0xFF where a marker is expected.
            while (255 == FileStream.ReadByte())
            {
                int marker = FileStream.ReadByte();
                // The big-endian length includes its own 2 bytes, hence -2.
                int blockSize = ((FileStream.ReadByte() << 8) | FileStream.ReadByte()) - 2;
                FileStream.Read(buff, 0, blockSize);
                // SOF0, 1, 2 and 9 start with a precision byte, then big-endian height and width.
                if (0xC0 == marker || 0xC1 == marker || 0xC2 == marker || 0xC9 == marker)
                {
                    int height = (buff[1] << 8) | buff[2];
                    int width = (buff[3] << 8) | buff[4];

                    return new Size(width, height);
                }
            }

            GoToStreamBeginning();
            FileStream.ReadByte();

            while (255 == FileStream.ReadByte())
            {
                int marker = FileStream.ReadByte();
                int blockSize = ((FileStream.ReadByte() << 8) | FileStream.ReadByte()) - 2;
                FileStream.Read(buff, 0, blockSize);
                // Reads width and height at offsets 8 to 11 of an APP0 segment whose byte 7 is
                // zero.
                if (0xE0 == marker && 0x00 == buff[7])
                {
                    int width = (buff[8] << 8) | buff[9];
                    int height = (buff[10] << 8) | buff[11];

                    return new Size(width, height);
                }
            }

            throw new FormatException();
        }
    }
}
