/*
 * Lazily reads the header of an SWF stream to expose whether its body is compressed, the runtime
 * version, the stage size in pixels, the frame rate and the frame count. Each public getter calls
 * Analyze on first use, and that one pass fills every field at once. Analyze rewinds the stream
 * and reads the signature, version and length. For compressed input it moves the reader onto an
 * inflating stream before reading the stage rectangle, rate and count.
 */
using Ixviro.Media.Interfaces;
using Ixviro;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Enums;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace Ixviro.Media.IO
{
    public class SwfAnalyzer : FileAnalyzer, ISizableFileAnalyzer
    {
        /// <summary>
        /// Set only after every field has been read, so a parse that throws leaves it false and the
        /// next getter retries.
        /// </summary>
        private bool isAnalyzed;
        private bool isCompressed;
        private int runtimeVersion;
        private float frameRate;
        private int frameCount;
        private Size mediaSize;

        public bool IsCompressed
        {
            get
            {
                if (!this.isAnalyzed)
                    this.Analyze();
                return this.isCompressed;
            }

            // These setters write only the field, so a value set before the first get is
            // overwritten when a getter triggers Analyze.
            [System.Diagnostics.DebuggerStepThrough]
            protected set
            {
                this.isCompressed = value;
            }
        }

        public int RuntimeVersion
        {
            get
            {
                if (!this.isAnalyzed)
                    this.Analyze();
                return this.runtimeVersion;
            }

            [System.Diagnostics.DebuggerStepThrough]
            protected set
            {
                this.runtimeVersion = value;
            }
        }

        public float FrameRate
        {
            get
            {
                if (!this.isAnalyzed)
                    this.Analyze();
                return this.frameRate;
            }

            [System.Diagnostics.DebuggerStepThrough]
            protected set
            {
                this.frameRate = value;
            }
        }

        public int FrameCount
        {
            get
            {
                if (!this.isAnalyzed)
                    this.Analyze();
                return this.frameCount;
            }

            [System.Diagnostics.DebuggerStepThrough]
            protected set
            {
                this.frameCount = value;
            }
        }

        public Size MediaSize
        {
            get
            {
                if (!this.isAnalyzed)
                    this.Analyze();
                return this.mediaSize;
            }

            [System.Diagnostics.DebuggerStepThrough]
            protected set
            {
                this.mediaSize = value;
            }
        }

        public SwfAnalyzer(Stream stream)
            : base(stream, SwfAnalyzer.GetFileFormat(FileFormats.Swf))
        {
        }

        public SwfAnalyzer(Stream stream, FileInfo info)
            : base(stream, SwfAnalyzer.GetFileFormat(FileFormats.Swf), info)
        {
        }

        private void Analyze()
        {
            try
            {
                // The header starts at offset zero, and earlier reads may have moved the stream.
                this.GoToStreamBeginning();
                SwfReader reader = new SwfReader(this.FileStream);
                // Only the exact, case-sensitive signature "CWS" counts as compressed; any other
                // three bytes are treated as uncompressed.
                this.isCompressed = SwfAnalyzer.AreEqual(SwfAnalyzer.DecodeString(SwfAnalyzer.GetAsciiEncoding(), reader.Read(3)), "CWS");
                this.runtimeVersion = reader.Read();
                // The length is read only to step past it, because in the SWF format the
                // compressed data begins right after this field.
                reader.ReadFileLength();
                if (this.isCompressed)
                {
                    // From here the reader takes its bytes from the inflater, which decompresses
                    // from the file stream's current position.
                    InflaterInputStream inflaterInputStream = SwfAnalyzer.CreateInflaterStream(this.FileStream);
                    reader.BaseStream = inflaterInputStream;
                }
                SwfRect rect = new SwfRect(reader);
                // The size uses only the maximum coordinates, converted from twips; for example,
                // XMax 11000 gives a width of 550.
                this.mediaSize = new Size(SwfAnalyzer.TwipsToPixels(rect.XMax), SwfAnalyzer.TwipsToPixels(rect.YMax));
                ushort fraction = reader.Read();
                ushort whole = reader.Read();
                // The rate is 8.8 fixed point: whole is the whole part and fraction the 256ths. For
                // example, whole = 24 and fraction = 128 give 24.5.
                this.frameRate = whole + fraction / 256f;
                // The frame count is a 16-bit unsigned value, so it ranges from 0 to 65535.
                this.frameCount = reader.ReadUInt16();
                this.isAnalyzed = true;
            }
            catch (InvalidFileFormatException)
            {
                // Format errors are rethrown unchanged so callers keep their type; any other
                // failure is wrapped below.
                throw;
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("SWF_BROKEN", "SWF_BROKEN_DETAIL2", ex);
            }
        }

        /// <summary>
        /// A twip is one twentieth of a pixel, and integer division truncates: 11000 gives 550, and
        /// 19 gives 0.
        /// </summary>
        private static int TwipsToPixels(int b)
        {
            return b / 20;
        }

        /// <summary>
        /// Going through MediaSize makes this trigger the header parse when it has not run yet.
        /// </summary>
        public Size GetSize()
        {
            return this.MediaSize;
        }

        internal static FileFormat GetFileFormat(FileFormats b)
        {
            return FileFormat.Get(b);
        }

        internal static Encoding GetAsciiEncoding()
        {
            return Encoding.ASCII;
        }

        internal static string DecodeString(Encoding b, byte[] bytes)
        {
            return b.GetString(bytes);
        }

        internal static bool AreEqual(string first, string second)
        {
            return first == second;
        }

        internal static InflaterInputStream CreateInflaterStream(Stream source)
        {
            return new InflaterInputStream(source);
        }
    }
}
