/*
 * Wraps the WPF GIF decoder and reads from the raw stream the values it does not expose: the
 * global colour table flag and size, the loop count and each frame's delay. All of the work
 * happens in the constructor, which needs a seekable stream and pairs the n-th delay found with
 * the n-th decoded frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using Ixviro.Core.Exceptions;
using Ixviro;

namespace Ixviro.Media.IO {
    /// <summary>
    /// Gif decoder
    /// </summary>
    public class GifBitmapExtendedDecoder {
        private readonly IList<GifBitmapFrame> _frames = new List<GifBitmapFrame>();
        private Boolean _isGlobalColorTableEnabled;
        private Int32 _globalColorTableSize;
        private Int16 _repeatCount;
        private GifBitmapDecoder _decoder;

        /// <summary>
        /// Initializes a new GifBitmapExtendedDecoder
        /// </summary>
        /// <param name="data">The data.</param>
        public GifBitmapExtendedDecoder(Stream data) {
            if (data == null)
                throw new InvalidArgumentException("data", Resources.Messages.com_StreamNull);

            // as yields null for any image that is not a GIF, which is then rejected below. Errors
            // thrown by Create itself occur outside the try and are not wrapped.
            Decoder = BitmapDecoder.Create(data, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None) as GifBitmapDecoder;

            if (Decoder == null)
                throw new InvalidArgumentException("data", Resources.Messages.gifbit_NotGif);
            try {
                // Offset 10 is the packed field of the logical screen descriptor. It follows the
                // six-byte header and the two 16-bit screen dimensions.
                data.Seek(10, SeekOrigin.Begin);

                var x = (byte)data.ReadByte();
                var hasGlobalColorTable = (x & 0x80) == 0x80;
                IsGlobalColorTableEnabled = hasGlobalColorTable;
                // The table holds 2^(N+1) entries of three bytes each, where N is the low three
                // bits. N = 7 gives 256 entries and a 768-byte skip from the current position.
                var colors = (x & 0x7) + 1;

                GlobalColorTableSize = hasGlobalColorTable ? (Int32)Math.Pow(2, colors) : 0;
                if (GlobalColorTableSize > 0)
                    data.Seek(GlobalColorTableSize * 3, SeekOrigin.Current);

                var position = data.Position;
                // 0x21 0xFF opens an application extension. The size byte and the 11-byte
                // identifier (12 bytes) are skipped, the sub-block size and its id byte are read,
                // and the remaining sub-block bytes give the little-endian repeat count.
                if (FindPattern(data, new byte[] { 0x21, 0xff })) {
                    data.Seek(12, SeekOrigin.Current);
                    var blockSize = (byte)data.ReadByte();
                    data.ReadByte();
                    RepeatCount = (Int16)ReadNumber(data, blockSize - 1);
                } else {
                    // FindPattern reads to the end of the stream when it fails, so the position is
                    // restored before the delay scan.
                    data.Seek(position, SeekOrigin.Begin);
                }

                var delays = new List<Int16>();
                // 0x21 0xF9 0x04 opens a graphic control extension. Its packed byte is skipped and
                // the next two bytes hold the delay, so 0x0A 0x00 gives 10.
                while (FindPattern(data, new byte[] { 0x21, 0xf9, 0x04 })) {
                    data.Seek(1, SeekOrigin.Current);
                    delays.Add((Int16)ReadNumber(data, 2));
                }

                int index = 0;
                foreach (var frame in Decoder.Frames) {
                    // Frames beyond the number of delays found get a delay of 0.
                    Frames.Add(new GifBitmapFrame() {
                        Frame = frame,
                        Delay = index < delays.Count ? delays[index++] : (Int16)0
                    });
                }
            } catch (Exception ex) {
                throw new WrappedErrorException("data", Resources.Messages.gifb_DecodeError, ex);
            }
        }

        /// <summary>
        /// is global color table enabled?
        /// </summary>
        public Boolean IsGlobalColorTableEnabled {
            get { return _isGlobalColorTableEnabled; }
            private set { _isGlobalColorTableEnabled = value; }
        }

        /// <summary>
        /// Gets glogal color table size
        /// </summary>
        public Int32 GlobalColorTableSize {
            get { return _globalColorTableSize; }
            private set { _globalColorTableSize = value; }
        }

        /// <summary>
        /// Gets repeat conunt
        /// </summary>
        public Int16 RepeatCount {
            get { return _repeatCount; }
            private set { _repeatCount = value; }
        }

        /// <summary>
        /// Gets frames
        /// </summary>
        public IList<GifBitmapFrame> Frames {
            get { return _frames; }
        }

        /// <summary>
        /// Gets apapted decoder
        /// </summary>
        public GifBitmapDecoder Decoder {
            get { return _decoder; }
            set { _decoder = value; }
        }

        /// <summary>
        /// Little-endian: byte i is weighted by 256^i.
        /// </summary>
        private Int64 ReadNumber(Stream stream, Int32 bytes) {
            Int64 result = 0;
            for (var i = 0; i < bytes; i++)
                result += (Int64)(Math.Pow(256, i) * stream.ReadByte());
            return result;
        }

        /// <summary>
        /// Returns true with the stream just past the last pattern byte, or false at end of stream.
        /// A mismatching byte resets the match to the first pattern byte and is not itself tested
        /// as a new start.
        /// </summary>
        private Boolean FindPattern(Stream stream, Byte[] pattern) {
            int patternIndex = 0;
            int input = 0;
            do {
                input = stream.ReadByte();
                if (input < 0)
                    return false;
                byte b = (byte)input;
                if (b == pattern[patternIndex]) {
                    patternIndex++;
                    if (patternIndex == pattern.Length)
                        return true;
                } else
                    patternIndex = 0;
            } while (input >= 0);
            return false;
        }
    }
}
