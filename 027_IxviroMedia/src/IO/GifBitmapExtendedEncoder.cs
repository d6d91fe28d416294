using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixviro.Core.Exceptions;

namespace Ixviro.Media.IO {
    /// <summary>
    /// Gif file encoder
    /// </summary>
    public class GifBitmapExtendedEncoder {
        private readonly IList<GifBitmapFrame> _frames = new List<GifBitmapFrame>();
        private BitmapPalette _palette;
        private Int32 _repeatCount;

        private Int32 _width = 100;
        private Int32 _height = 100;
        private Int32 _colorDepth = 7;

        /// <summary>
        /// Initializes a new GifBitmapExtendedEncoder
        /// </summary>
        /// <param name="decoder">The decoder.</param>
        public GifBitmapExtendedEncoder(GifBitmapExtendedDecoder decoder) {
            if (decoder == null)
                throw new InvalidArgumentException("decoder", Resources.Messages.gifbit_NotGif);

            Palette = decoder.Decoder.Palette;
            RepeatCount = decoder.RepeatCount;

            foreach (var frame in decoder.Frames)
                Frames.Add(frame);
        }

        /// <summary>
        /// Gets or sets repeat count
        /// </summary>
        /// <value>The repeat count.</value>
        public Int32 RepeatCount {
            get { return _repeatCount; }
            // Negative values are stored as 0, which GIF readers treat as loop forever.
            set { _repeatCount = value <= 0 ? 0 : value; }
        }

        /// <summary>
        /// Gets palette
        /// </summary>
        protected BitmapPalette Palette {
            get { return _palette; }
            set { _palette = value; }
        }

        /// <summary>
        /// Gets frames
        /// </summary>
        protected IList<GifBitmapFrame> Frames {
            get { return _frames; }
        }

        /// <summary>
        /// Saves the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <exception cref="InvalidArgumentException">
        /// </exception>
        /// <exception cref="WrappedErrorException"></exception>
        public void Save(Stream stream) {
            if (_frames.Count == 0)
                throw new InvalidArgumentException("frames", Resources.Messages.gifbit_FrameMissing);

            if (stream == null)
                throw new InvalidArgumentException("stream", Resources.Messages.com_StreamNull);

            try {

                // The logical screen size comes from the first frame.
                _width = Frames[0].Frame.PixelWidth;
                _height = Frames[0].Frame.PixelHeight;
                // Log base 2 of the palette size, for example 256 colours gives 8. A count that
                // is not a power of two rounds up and the table is padded.
                _colorDepth = 1;
                while ((1 << _colorDepth) < Palette.Colors.Count)
                    _colorDepth++;

                // header
                WriteHeader(stream);

                var frameCounter = 0;
                foreach (var frame in Frames) {
                    // grapic control ext
                    WriteGraphicControlBlock(stream, frame);
                    // image descriptor
                    WriteImageDescriptor(stream, frame, frameCounter == 0/*first frame*/);

                    // Get image data in Stream format
                    byte[] pixels = new byte[frame.Frame.PixelWidth * frame.Frame.PixelHeight];
                    frame.Frame.CopyPixels(pixels, frame.Frame.PixelWidth, 0);
                    // A minimum code size of 8 matches the 8-bit pixel indices.
                    var encoder = new LZWEncoder(frame.Frame.PixelWidth, frame.Frame.PixelHeight, pixels, 8);
                    encoder.Encode(stream);

                    frameCounter++;
                }

                // trailer
                stream.WriteByte((byte)0x3b);

            } catch (Exception ex) {
                throw new WrappedErrorException("data", Resources.Messages.gifb_EncodeFailed, ex);
            }
        }

        #region private methods
        private void WriteHeader(Stream stream) {
            // header
            WriteChars(stream, "GIF89a");

            // logical screen descriptor
            WriteShort(stream, _width);
            WriteShort(stream, _height);

            // 0xF0 sets the global table flag and a colour resolution of 7. The low bits, depth-1,
            // declare a table of 2^depth entries; WriteColorTable pads the palette to that size.
            stream.WriteByte(Convert.ToByte(0xf0 | (_colorDepth - 1)));
            stream.WriteByte((byte)0);
            stream.WriteByte((byte)0);

            // global color table
            WriteColorTable(stream);

            // Netscape extension
            stream.WriteByte((byte)0x21);
            stream.WriteByte((byte)0xff);
            stream.WriteByte((byte)0x0b);
            WriteChars(stream, "NETSCAPE2.0"); // netscape extension
            stream.WriteByte((byte)3); // block size
            stream.WriteByte((byte)1); // loop subblock id
            WriteShort(stream, RepeatCount);
            stream.WriteByte((byte)0); // block terminator
        }

        private void WriteColorTable(Stream stream) {
            foreach (var color in Palette.Colors) {
                stream.WriteByte(color.R);
                stream.WriteByte(color.G);
                stream.WriteByte(color.B);
            }
            for (var i = Palette.Colors.Count; i < (1 << _colorDepth); i++) {
                stream.WriteByte((byte)0);
                stream.WriteByte((byte)0);
                stream.WriteByte((byte)0);
            }
        }

        private void WriteGraphicControlBlock(Stream stream, GifBitmapFrame frame) {
            stream.WriteByte((byte)0x21); // marker
            stream.WriteByte((byte)0xf9); // GCE label
            // Fixed GCE layout: packed byte, 2-byte delay, transparent index, terminator.
            stream.WriteByte((byte)4);                 // data block size
            var transparentFlag = 0;
            var disposalMethod = 0;
            // Disposal 0 and no transparency, so both stay zero.
            disposalMethod <<= 2;
            stream.WriteByte(Convert.ToByte(disposalMethod | transparentFlag));
            var transparentColorIndex = 0;

            // delay
            WriteShort(stream, frame.Delay);
            stream.WriteByte(Convert.ToByte(transparentColorIndex));
            stream.WriteByte((byte)0);
        }

        private void WriteImageDescriptor(Stream stream, GifBitmapFrame frame, Boolean isFirstFrame) {
            stream.WriteByte((byte)0x2c); // image separator
            WriteShort(stream, 0);          // left
            WriteShort(stream, 0);          // top
            WriteShort(stream, frame.Frame.PixelWidth);
            WriteShort(stream, frame.Frame.PixelHeight);

            // Both branches write 0: no local colour table and no interlace, so every frame uses
            // the global table.
            if (isFirstFrame)
                stream.WriteByte((byte)0);
            else
                stream.WriteByte(Convert.ToByte(0));
        }

        /// <summary>
        /// Little-endian. Bits above 16 are dropped, so 65536 is written as 0.
        /// </summary>
        private void WriteShort(Stream stream, Int32 value) {
            stream.WriteByte(Convert.ToByte(value & 0xff));
            stream.WriteByte(Convert.ToByte(value >> 8 & 0xff));
        }

        /// <summary>
        /// Each char is cast to one byte, so only ASCII text is written as intended.
        /// </summary>
        private void WriteChars(Stream stream, String value) {
            var values = value.ToCharArray();
            for (var i = 0; i < values.Length; i++)
                stream.WriteByte((Byte)values[i]);
        }
        #endregion
    }
}
