/*
 * Reads pixel dimensions from a PNG stream. GetSize rewinds, checks the leading signature bytes,
 * scans forward for a four-byte marker and then reads the two integers after it as width and
 * height.
 */
using System.Drawing;
using System.IO;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

// ReSharper disable once CheckNamespace
namespace Ixviro.Media.IO
{
    public class PngAnalyzer : ImageFileAnalyzer
    {
        private static readonly byte[] Signature = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static readonly byte[] EndSignature = new byte[] { 73, 72, 68, 82 };

        public PngAnalyzer(Stream stream) : base(stream, FileFormat.Get(FileFormats.Png))
        {
        }

        public PngAnalyzer(Stream stream, FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.Png), info)
        {
        }

        public override Size GetSize()
        {
            GoToStreamBeginning();
            for (var index = 0; index < Signature.Length; index++)
            {
                // Any byte that differs from the signature rejects the stream with
                // InvalidFileFormatException.
                if (FileStream.ReadByte() != Signature[index])
                    throw new InvalidFileFormatException("GUE_003", "GUE_004");
            }

            var found = false;
            while (!found)
            {
                var current = FileStream.ReadByte();
                // Reaching the end of the stream before the marker is found is also a format
                // error.
                if (current == -1)
                    throw new InvalidFileFormatException("GUE_001", "GUE_002");

                if (current != EndSignature[0])
                    continue;

                int matched;
                for (matched = 1; matched < EndSignature.Length; matched++)
                {
                    // A mismatch consumes that byte and returns the search to looking for the
                    // marker's first byte.
                    if (FileStream.ReadByte() != EndSignature[matched])
                        break;
                }

                if (matched == EndSignature.Length)
                    found = true;
            }

            // The stream now sits just past the marker, and ReadInt32 decides the byte order of
            // both values.
            var width = ReadInt32();
            var height = ReadInt32();
            return new Size(width, height);
        }
    }
}
