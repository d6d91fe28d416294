/*
 * Wraps one bitmap frame in an in-memory ICO file that holds a single PNG-compressed image.
 * Convert first re-encodes the frame as PNG, then writes the ICO header and a single directory
 * entry, and appends the PNG bytes. The two helper methods turn numbers into little-endian byte
 * arrays for the directory entry's multi-byte fields.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixviro.Medias.Tools
{
    /// <summary>
    /// Bir PNG çerçevesini tek resimli ICO verisine dönüştürür.
    /// </summary>
    public static class PngToIcoConverter
    {
        public static byte[] Convert(BitmapFrame frame)
        {
            // The frame is re-encoded as PNG whatever its source format, and the byte count of the
            // result is needed for the size field below.
            byte[] bytes = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(frame);
                encoder.Save(memoryStream);
                bytes = memoryStream.ToArray();
            }
            using (MemoryStream memoryStream = new MemoryStream())
            {
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(1);
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(1);
                memoryStream.WriteByte(0);
                // The casts keep only the low 8 bits, so a 256-pixel side is written as 0, which
                // the ICO format reads as 256.
                memoryStream.WriteByte((byte)frame.PixelWidth);
                memoryStream.WriteByte((byte)frame.PixelHeight);
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(1);
                memoryStream.WriteByte(0);
                PixelFormat format = frame.Format;
                memoryStream.Write(PngToIcoConverter.GetBytesFromInt16(format.BitsPerPixel), 0, 2);
                // The size field is the length of the embedded PNG data, not of the whole output.
                memoryStream.Write(PngToIcoConverter.GetBytesFromInt32(bytes.Length), 0, 4);
                // 22 is the number of bytes written before the image data: 12 single bytes, 2 for
                // bits per pixel, 4 for size and 4 for this offset, so the PNG starts right after
                // it.
                memoryStream.WriteByte(22);
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(0);
                memoryStream.Write(bytes, 0, bytes.Length);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Low byte first, for example 32 gives {32, 0}; bits above 16 are dropped.
        /// </summary>
        private static byte[] GetBytesFromInt16(int value)
        {
            return new byte[2]
            {
        (byte) value,
        (byte) (value >> 8 & byte.MaxValue)
            };
        }

        /// <summary>
        /// Little-endian, for example 1234 (0x4D2) gives {210, 4, 0, 0}.
        /// </summary>
        private static byte[] GetBytesFromInt32(int value)
        {
            return new byte[4]
            {
        (byte) value,
        (byte) (value >> 8 & byte.MaxValue),
        (byte) (value >> 16 & byte.MaxValue),
        (byte) (value >> 24 & byte.MaxValue)
            };
        }
    }
}
