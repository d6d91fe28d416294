/*
 * Holds what was read from an animated GIF (colour table flag and size, repeat count, frames and
 * the wrapped GifBitmapDecoder), which GifBitmapExtendedEncoder copies; private helpers read
 * little-endian integers and byte signatures from a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace Ixviro.Media.IO
{
    public class GifBitmapExtendedDecoder
    {
        private readonly IList<GifBitmapFrame> frames;

        public bool IsGlobalColorTableEnabled { get; private set; }
        public int GlobalColorTableSize { get; private set; }
        public short RepeatCount { get; private set; }
        public IList<GifBitmapFrame> Frames => this.frames;

        public GifBitmapDecoder Decoder { get; set; }

        /// <summary>
        /// Reads length bytes as a little-endian number, weighting byte i by 256 to the power i;
        /// bytes 0x2C then 0x01 give 300.
        /// </summary>
        private long GetValue(Stream stream, int length)
        {
            int index;
            long value = 0L;
            for (index = 0; index < length; index++)
            {
                value += (long) Math.Pow(256.0, index)*stream.ReadByte();
            }
            return value;
        }

        /// <summary>
        /// Consumes bytes while they match test in order; true once all match, false on a mismatch
        /// or end of stream, with read bytes not put back.
        /// </summary>
        private bool TestFor(Stream stream, params byte[] test)
        {
            int readByte;
            int position = 0;
            while ((readByte = stream.ReadByte()) >= 0)
            {
                if ((byte) readByte != test[position])
                {
                    return false;
                }
                position++;
                if (position == test.Length)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
