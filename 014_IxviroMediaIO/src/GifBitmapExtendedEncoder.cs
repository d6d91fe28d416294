/*
 * Writes a GIF89a image from the palette, repeat count and frames copied out of a
 * GifBitmapExtendedDecoder. Save first derives width, height and colour depth into fields that
 * WriteHeader and WritePalette read, so that must come first. It then writes the header, global
 * colour table and NETSCAPE2.0 looping block, then per frame a graphic control extension, an image
 * descriptor and LZW data, then the trailer, wrapping any exception in a WrappedErrorException.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;
using Ixviro.Core.Exceptions;

namespace Ixviro.Media.IO
{
    public class GifBitmapExtendedEncoder
    {
        private int repeatCount;

        public int RepeatCount
        {
            get { return this.repeatCount; }
            // Negative values clamp to 0, so -3 becomes 0.
            set { this.repeatCount = ((value <= 0) ? 0 : value); }
        }

        protected BitmapPalette Palette { get; set; }
        protected IList<GifBitmapFrame> Frames => this.frames;

        private int width = 100;
        private int height = 100;
        private int colorDepth = 7;
        private readonly IList<GifBitmapFrame> frames = new List<GifBitmapFrame>();

        /// <summary>
        /// Frames are added to this encoder's own list by reference, so later additions to the
        /// decoder's list are not seen.
        /// </summary>
        public GifBitmapExtendedEncoder(GifBitmapExtendedDecoder decoder)
        {
            if (decoder == null)
            {
                throw new InvalidArgumentException("decoder", "decoder");
            }

            this.Palette = decoder.Decoder.Palette;
            this.RepeatCount = decoder.RepeatCount;

            foreach (var frame in decoder.Frames)
            {
                this.Frames.Add(frame);
            }
        }

        public void Save(Stream stream)
        {
            int frameIndex = 0;

            // These checks run outside the try block, so they surface as InvalidArgumentException
            // rather than being wrapped.
            if (this.frames.Count == 0)
            {
                throw new InvalidArgumentException("frames", "frames");
            }

            if (stream == null)
            {
                throw new InvalidArgumentException("stream", "stream");
            }

            try
            {
                // The first frame's size becomes the logical screen size for every frame.
                this.width = this.Frames[0].Frame.PixelWidth;
                this.height = this.Frames[0].Frame.PixelHeight;
                // Bits per palette entry, so 256 colours gives 8 and 4 colours gives 2; a count
                // that is not a power of two rounds up and the table is padded.
                this.colorDepth = 1;
                while ((1 << this.colorDepth) < this.Palette.Colors.Count)
                {
                    this.colorDepth++;
                }

                this.WriteHeader(stream);

                frameIndex = 0;
                foreach (var frame in this.Frames)
                {
                    this.WriteGraphicsControlExtension(stream, frame);
                    WriteImageDescriptor(stream, frame, frameIndex == 0);
                    // The buffer holds one byte per pixel, with a stride equal to the frame's
                    // width.
                    var pixels = new byte[frame.Frame.PixelWidth * frame.Frame.PixelHeight];
                    frame.Frame.CopyPixels(pixels, frame.Frame.PixelWidth, 0);
                    LZWEncoder lzwEncoder = new LZWEncoder(frame.Frame.PixelWidth, frame.Frame.PixelHeight, pixels, 8);
                    lzwEncoder.Encode(stream);
                    frameIndex++;
                }

                // 59 is the GIF trailer that ends the file.
                stream.WriteByte(59);
            }
            catch (Exception exception)
            {
                throw new WrappedErrorException("WriteError", "WriteError", exception);
            }
        }

        private void WriteHeader(Stream stream)
        {
            this.Write(stream, "GIF89a");
            this.Write(stream, this.width);
            this.Write(stream, this.height);
            // 240 sets the global colour table flag and colour resolution bits; the low bits hold
            // depth minus one, so depth 8 gives 247.
            stream.WriteByte(Convert.ToByte(240 | this.colorDepth - 1));
            // Background colour index and pixel aspect ratio, both 0.
            stream.WriteByte(0);
            stream.WriteByte(0);
            this.WritePalette(stream);
            // Application extension whose NETSCAPE2.0 sub-block carries the loop count; Write
            // keeps only the low 16 bits of RepeatCount.
            stream.WriteByte(33);
            stream.WriteByte(255);
            stream.WriteByte(11);
            this.Write(stream, "NETSCAPE2.0");
            stream.WriteByte(3);
            stream.WriteByte(1);
            this.Write(stream, this.RepeatCount);
            stream.WriteByte(0);
        }

        private void WritePalette(Stream stream)
        {
            foreach (var color in this.Palette.Colors)
            {
                stream.WriteByte(color.R);
                stream.WriteByte(color.G);
                stream.WriteByte(color.B);
            }

            // Pads to 2^colorDepth entries with black; 5 colours give depth 3, so 3 zero entries
            // follow.
            for (int i = this.Palette.Colors.Count; i < (1 << this.colorDepth); i++)
            {
                stream.WriteByte(0);
                stream.WriteByte(0);
                stream.WriteByte(0);
            }
        }

        private void WriteGraphicsControlExtension(Stream stream, GifBitmapFrame frame)
        {
            // Graphic control extension with a 4-byte body: disposal method 0 and no transparency,
            // the delay, transparent index 0, then the block terminator.
            stream.WriteByte(33);
            stream.WriteByte(249);
            stream.WriteByte(4);
            int disposalMethod = 0;
            disposalMethod <<= 2;
            stream.WriteByte(Convert.ToByte(disposalMethod));
            this.Write(stream, frame.Delay);
            stream.WriteByte(0);
            stream.WriteByte(0);
        }

        private static void WriteImageDescriptor(Stream stream, GifBitmapFrame frame, bool first)
        {
            // Image separator, left and top of 0, little-endian width and height, and a packed
            // byte of 0: no local colour table or interlacing, so the global palette applies.
            stream.WriteByte(44);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte((byte) frame.Frame.PixelWidth);
            stream.WriteByte((byte) (frame.Frame.PixelWidth >> 8));
            stream.WriteByte((byte) frame.Frame.PixelHeight);
            stream.WriteByte((byte) (frame.Frame.PixelHeight >> 8));
            stream.WriteByte(0);
        }

        /// <summary>
        /// Writes the low 16 bits little-endian; 300 gives 0x2C then 0x01.
        /// </summary>
        private void Write(Stream stream, int data)
        {
            stream.WriteByte((byte) (data & 255));
            stream.WriteByte((byte) ((data >> 8) & 255));
        }

        /// <summary>
        /// Each character is cast to a byte, keeping only its low 8 bits.
        /// </summary>
        private void Write(Stream stream, string data)
        {
            var characters = data.ToCharArray();
            for (int i = 0; i < characters.Length; i++)
            {
                stream.WriteByte((byte)characters[i]);
            }
        }
    }

    /// <summary>
    /// Pairs a bitmap with the delay the encoder writes into its graphic control extension.
    /// </summary>
    public class GifBitmapFrame
    {
        /// <summary>
        /// Gets or sets the Delay.
        /// </summary>
        public short Delay { get; set; }

        /// <summary>
        /// Gets or sets the Frame.
        /// </summary>
        public BitmapFrame Frame { get; set; }
    }
}
