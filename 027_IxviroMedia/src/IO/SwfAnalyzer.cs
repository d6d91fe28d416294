/*
 * Reads the SWF header on first access to any property. It reads the three-byte signature, which
 * is compared with a localized compressed signature to set IsCompressed, then the runtime version
 * byte, the file length, the display rectangle through BitReader, the frame rate and the frame
 * count. Each getter calls LoadFileInfo until one run completes and sets DataLoaded. Sizes arrive
 * in twips and ConvertToPixel divides them down to pixels. GetSize exposes MediaSize for
 * ISizableFileAnalyzer. Format errors pass through unchanged and anything else is wrapped.
 */
using System;
using System.IO;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Ixviro.Media.Interfaces;

namespace Ixviro.Media.IO
{
    public class SwfAnalyzer : FileAnalyzer, ISizableFileAnalyzer
    {
        #region Built-in Attributes

        private bool DataLoaded;

        private bool isCompressed;
        private int runtimeVersion;
        private float frameRate;
        private int frameCount;
        private System.Drawing.Size mediaSize;

        #endregion Built-in Attributes

        #region Constructors

        public SwfAnalyzer(Stream stream)
            : base(stream, FileFormat.Get(FileFormats.SWF))
        {
        }

        public SwfAnalyzer(Stream stream, FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.SWF), info)
        {
        }

        #endregion

        #region Built-in Getters & Setters

        public bool IsCompressed
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return isCompressed;
            }
            protected set { isCompressed = value; }
        }

        public int RuntimeVersion
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return runtimeVersion;
            }
            protected set { runtimeVersion = value; }
        }

        public float FrameRate
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return frameRate;
            }
            protected set { frameRate = value; }
        }

        public int FrameCount
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return frameCount;
            }
            protected set { frameCount = value; }
        }

        public System.Drawing.Size MediaSize
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return mediaSize;
            }
            protected set { mediaSize = value; }
        }

        #endregion Built-in Getters & Setters

        #region Auxiliary Methods

        private void LoadFileInfo()
        {
            try
            {
                // Rewinding first makes the header read start at offset zero even if other code
                // has moved the shared FileStream.
                GoToStreamBeginning();
                var reader = new SwfReader(FileStream);

                // Swf file signature
                string signature = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(3));
                // Only equality with the localized compressed signature sets the flag; every other
                // three-byte value leaves it false.
                IsCompressed = (signature == GLanguage.Tools.GetSentence("Swf.CompressedSignature"));

                // Swf runtime version
                RuntimeVersion = reader.ReadByte();

                // File length
                reader.ReadUInt32();

                // Swf is compressed
                if (isCompressed)
                {
                    // Wraps the same FileStream once reader has consumed the eight uncompressed
                    // header bytes: 3 of signature, 1 of version and 4 of length. The reads below
                    // all go through reader and its BitReader.
                    var inflater = new InflaterInputStream(FileStream);
                    reader.ReadBytes(inflater);
                }

                // Display size
                var r = new BitReader(reader);
                // Width and height come from the rectangle read by BitReader, and each is
                // converted from twips. For example, 11000 twips wide gives 550 pixels.
                MediaSize = new System.Drawing.Size(ConvertToPixel(r.ReadWidth()), ConvertToPixel(r.ReadHeight()));

                // FPS
                ushort fpsa = reader.ReadByte();
                // Frame rate is 8.8 fixed point with the fractional byte first; bytes 128 then 24
                // give 24.5.
                ushort fpsb = reader.ReadByte();
                FrameRate = fpsb + fpsa / 256f;

                // Frame count
                FrameCount = reader.ReadByte() | (reader.ReadByte() << 8);

                // Reached only when every read succeeded. An exception leaves DataLoaded false, so
                // the next getter tries again.
                this.DataLoaded = true;
            }
            catch (InvalidFileFormatException)
            {
                throw;
            }
            catch (Exception e)
            {

                var ex = new WrappedErrorException(GLanguage.Tools.GetSentence("Msg.Exception"), GLanguage.Tools.GetSentence("Msg.UnknownError"), e);
                throw ex;
            }
        }

        /// <summary>
        /// Method for converting twip measure to pixel.
        /// </summary>
        private static int ConvertToPixel(int value)
        {
            // Integer division truncates: 11000 gives 550, and 39 twips gives 1.
            return value / 20;
        }

        #endregion Auxiliary Methods

        #region Public Methods

        public System.Drawing.Size GetSize()
        {
            // Goes through the MediaSize getter, so it triggers the header read when needed.
            return MediaSize;
        }

        #endregion Public Methods
    }
}
