using System;
using System.IO;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Media.IO
{
    /// <summary>
    /// File format analzyer
    /// </summary>
    public class FileAnalyzer
    {
        private FileFormat _formatInfo;
        private Stream _fileStream;
        private FileInfo _physicalInfo;

        /// <summary>
        /// Initializes a new FileAnalyzer
        /// </summary>
        /// <param name="stream">Data stream</param>
        /// <param name="format">Target file format</param>
        public FileAnalyzer(Stream stream, FileFormat format)
            : this(stream, format, null)
        { }

        /// <summary>
        /// Initializes a new FileAnalyzer
        /// </summary>
        /// <param name="stream">Data stream</param>
        /// <param name="format">Target file format</param>
        /// <param name="info">Physical properties</param>
        public FileAnalyzer(Stream stream, FileFormat format, FileInfo info)
        {
            FileStream = stream;
            PhysicalInfo = info;
            FormatInfo = format;

            // The checks run in this order, so a null stream is reported before any of its
            // properties are read.
            if (FileStream == null)
                throw new InvalidArgumentException("stream", Resources.Messages.com_StreamNull);

            if (!FileStream.CanRead)
                throw new InvalidArgumentException("stream", Resources.Messages.com_StreamCanNotRead);

            if (!FileStream.CanSeek)
                throw new InvalidArgumentException("stream", Resources.Messages.com_StreamCanSeek);

            if (FormatInfo == null)
                throw new InvalidArgumentException("format", Resources.Messages.com_FileFormat);

            // Validate is virtual, so a derived override runs here before the derived constructor
            // body has run; ValidIndependentFileAnalyzer relies on this to skip the check.
            if (!IsValid)
                throw new InvalidArgumentException("stream", Resources.Messages.com_StreamNotValid);
        }

        /// <summary>
        /// File format info
        /// </summary>
        public FileFormat FormatInfo
        {
            get { return _formatInfo; }
            protected set { _formatInfo = value; }
        }

        /// <summary>
        /// Gets stream
        /// </summary>
        public Stream FileStream
        {
            get { return _fileStream; }
            private set { _fileStream = value; }
        }

        /// <summary>
        /// Gets physical info
        /// </summary>
        public FileInfo PhysicalInfo
        {
            get { return _physicalInfo; }
            private set { _physicalInfo = value; }
        }

        /// <summary>
        /// Gets physical length of media
        /// </summary>
        /// <value>The media weight.</value>
        public long MediaWeight
        {
            get
            {
                return FileStream.Length;
            }
        }

        /// <summary>
        /// Checks file is valid
        /// </summary>
        public bool IsValid
        {
            get
            {
                return Validate();
            }
        }

        /// <summary>
        /// Sets position to file start
        /// </summary>
        protected void GoToStreamBeginning()
        {
            FileStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Sets unset byte to given location
        /// </summary>
        /// <param name="location">Location</param>
        /// <returns>Operation is successfull</returns>
        protected bool GoToLocation(byte[] location)
        {
            // An empty or null pattern counts as found and leaves the position unchanged.
            if (location == null || location.Length == 0)
                return true;

            // Scans forward from the current position. On success the stream sits just after the
            // last pattern byte; on failure it sits at the end.
            for (int currentByte = FileStream.ReadByte(); currentByte != -1; currentByte = FileStream.ReadByte())
            {
                if (currentByte == location[0])
                {
                    int curOffset = 0;
                    // The byte that breaks a partial match is consumed and is not tested again as
                    // a new first byte.
                    currentByte = FileStream.ReadByte();
                    for (curOffset = 0; curOffset < location.Length - 1 && currentByte == location[curOffset + 1]; currentByte = FileStream.ReadByte(), curOffset++)
                    { }

                    if (curOffset == location.Length - 1)
                    {
                        // The loop has already read one byte past the pattern, so step back one.
                        FileStream.Seek(-1, SeekOrigin.Current);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Read 16 bit signed number from current point
        /// </summary>
        /// <returns>16 bit signed number</returns>
        protected Int16 ReadInt16()
        {
            var sizeInByte = 2;
            Int16 readingValue = 0;
            // FormatInfo.ByteEncoding sets the weight of each byte. With SmallEndian the bytes
            // 0x34 0x12 give 0x1234; otherwise the first byte is the most significant.
            for (int currentByte = 0; currentByte < sizeInByte; currentByte++)
                readingValue += (Int16)(Math.Pow(256, FormatInfo.ByteEncoding == ByteEncodings.LittleEndian ? currentByte : sizeInByte - 1 - currentByte) * FileStream.ReadByte());
            return readingValue;
        }

        /// <summary>
        /// Read 32 bit signed number from current point
        /// </summary>
        /// <returns>32 bit signed number</returns>
        protected Int32 ReadInt32()
        {
            return unchecked((Int32)ReadUInt32());
        }

        /// <summary>
        /// Read 64 bit signed number from current point
        /// </summary>
        /// <returns>64 bit signed number</returns>
        protected Int64 ReadInt64()
        {
            var sizeInByte = 8;
            Int64 readingValue = 0;
            for (int currentByte = 0; currentByte < sizeInByte; currentByte++)
                readingValue += (Int64)FileStream.ReadByte() << 8 * (FormatInfo.ByteEncoding == ByteEncodings.LittleEndian ? currentByte : sizeInByte - 1 - currentByte);
            return readingValue;
        }

        /// <summary>
        /// Read byte from current point
        /// </summary>
        /// <returns>Byte</returns>
        protected byte ReadByte()
        {
            var currentByte = FileStream.ReadByte();

            // Past the end this returns 0 instead of -1.
            return (byte)(currentByte == -1 ? 0 : currentByte);
        }

        /// <summary>
        /// Read 16 bit signed number from current point
        /// </summary>
        /// <returns>16 bit signed number</returns>
        protected UInt16 ReadUInt16()
        {
            var sizeInByte = 2;
            UInt16 readingValue = 0;
            for (int currentByte = 0; currentByte < sizeInByte; currentByte++)
                readingValue += (UInt16)(Math.Pow(256, FormatInfo.ByteEncoding == ByteEncodings.LittleEndian ? currentByte : sizeInByte - 1 - currentByte) * FileStream.ReadByte());
            return readingValue;
        }

        /// <summary>
        /// Read 32 bit signed number from current point
        /// </summary>
        /// <returns>32 bit signed number</returns>
        protected UInt32 ReadUInt32()
        {
            var sizeInByte = 4;
            UInt32 readingValue = 0;
            for (int currentByte = 0; currentByte < sizeInByte; currentByte++)
                readingValue += (UInt32)(Math.Pow(256, FormatInfo.ByteEncoding == ByteEncodings.LittleEndian ? currentByte : sizeInByte - 1 - currentByte) * FileStream.ReadByte());
            return readingValue;
        }

        /// <summary>
        /// Read 64 bit signed number from current point
        /// </summary>
        /// <returns>64 bit signed number</returns>
        protected UInt64 ReadUInt64()
        {
            var sizeInByte = 8;
            UInt64 readingValue = 0;
            for (int currentByte = 0; currentByte < sizeInByte; currentByte++)
                readingValue += (UInt64)(Math.Pow(256, FormatInfo.ByteEncoding == ByteEncodings.LittleEndian ? currentByte : sizeInByte - 1 - currentByte) * FileStream.ReadByte());
            return readingValue;
        }

        /// <summary>
        /// Read 32 bit signed number from current point
        /// </summary>
        /// <returns>32 bit signed number</returns>
        protected Guid ReadGuid()
        {
            byte[] bytes = new byte[16];
            // A short read leaves the remaining bytes zero. Byte order follows the Guid(byte[])
            // constructor.
            for (int index = 0; index < 16; index++)
            {
                int b = FileStream.ReadByte();
                if (b == -1)
                    break;
                bytes[index] = (byte)b;
            }
            return new Guid(bytes);
        }

        /// <summary>
        /// Moves to given location
        /// </summary>
        /// <param name="offset">Offset to move</param>
        protected void MoveTo(Int32 offset)
        {
            FileStream.Seek(offset, SeekOrigin.Current);
        }

        /// <summary>
        /// Validates file format
        /// </summary>
        /// <returns></returns>
        protected virtual bool Validate()
        {
            return IsValidFileSignature();
        }

        /// <summary>
        /// Validates file format by its magic number
        /// </summary>
        /// <returns></returns>
        protected bool IsValidFileSignature()
        {
            // Always reads the first 20 bytes and leaves the stream at offset 20. Past the end
            // ReadByte gives -1, which the cast stores as 0xFF.
            const int bufferSize = 20;
            GoToStreamBeginning();

            var buffer = new byte[bufferSize];
            int curPos;
            for (curPos = 0; curPos < bufferSize; curPos++)
                buffer[curPos] = (byte)FileStream.ReadByte();

            foreach (var magicNumber in FormatInfo.MagicNumbers)
            {
                bool isMagicNumber = true;
                // Only the first 20 bytes of a magic number are compared, and an empty magic
                // number matches any stream.
                for (int curMagicNumbers = 0; curMagicNumbers < magicNumber.Length && curMagicNumbers < bufferSize; curMagicNumbers++)
                {
                    if (buffer[curMagicNumbers] != magicNumber[curMagicNumbers])
                        isMagicNumber = false;
                }

                if (isMagicNumber)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Updates FileStats propert of media with a given file object.
        /// </summary>
        /// <param name="fileInfo">this file's physical attributes will be associated with MediaFile instance</param>
        public void UpdatePhysicalInfo(FileInfo fileInfo)
        {
            PhysicalInfo = fileInfo;
        }

        /// <summary>
        /// Gets file format by existed file
        /// </summary>
        /// <param name="filePath">Path of file</param>
        public static FileFormat GetFileFormatFormPath(string filePath)
        {
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                return GetFileFormatFromStream(fileStream);
        }

        /// <summary>
        /// Gets file format by its stream
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>File format info</returns>
        public static FileFormat GetFileFormatFromStream(Stream stream)
        {
            if (stream == null || !stream.CanRead || !stream.CanSeek)
                throw new InvalidArgumentException("stream", Resources.Messages.com_StreamNullOrInvalid);

            // The Bitmap format is only a placeholder to get past construction; FormatInfo is
            // replaced for each candidate below.
            var analyzer = new ValidIndependentFileAnalyzer(stream, FileFormat.Get(FileFormats.Bitmap));

            // The first valid format in SupportedFormats order wins, so that order decides between
            // overlapping signatures.
            foreach (var formatInfo in FileFormat.SupportedFormats)
            {
                // A format based on another (Xap on Zip) is reached through its base format below.
                if (formatInfo.Format == FileFormats.Undefined || formatInfo.BaseFormat != FileFormats.Undefined)
                    continue;
                
                analyzer.FormatInfo = formatInfo;

                if (analyzer.IsValid)
                {
                    var inheritedFormats = FileFormat.GetFormatBasedFormats(formatInfo.Format);

                    //If format based formats not found like Jpeg, Bitmap or Android Package Format
                    if (inheritedFormats.Count == 0)
                    {
                        return formatInfo;
                    }
                    else
                    {
                        foreach (var inheritance in inheritedFormats)
                        {
                            // Analyzer constructors check the signature and throw when it fails, and
                            // the next candidate is tried. A null result here only means the format
                            // has no case in GetAnalyzerByFormatType.
                            try
                            {
                                var targetAnalyzer = GetAnalyzerByFormatType(inheritance, stream, null);
                                if (targetAnalyzer != null)
                                    return FileFormat.Get(inheritance);
                            }
                            catch (InvalidArgumentException)
                            {
                            }
                        }

                        //Else gets the ourselved.
                        return formatInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a file analyzer object for the given stream
        /// </summary>
        /// <param name="stream">The target file stream.</param>
        /// <returns>File analyzer</returns>
        public static FileAnalyzer GetFileAnalyzerFromStream(Stream stream)
        {
            return GetFileAnalyzerFromStream(stream, null);
        }

        /// <summary>
        /// Gets a file analyzer object for the given stream
        /// </summary>
        /// <param name="stream">The target file stream.</param>
        /// <param name="fileInfo">The target physical file info.</param>
        /// <returns>File analyzer</returns>
        public static FileAnalyzer GetFileAnalyzerFromStream(Stream stream, FileInfo fileInfo)
        {
            FileFormat format = GetFileFormatFromStream(stream);

            // Null when no supported signature matches.
            return format != null ? GetAnalyzerByFormatType(format.Format, stream, fileInfo) : null;
        }

        private static FileAnalyzer GetAnalyzerByFormatType(FileFormats format, Stream stream, FileInfo fileInfo)
        {
            switch (format)
            {
                case FileFormats.Bitmap:
                    return new BitmapAnalyzer(stream, fileInfo);
                case FileFormats.Jpeg:
                    return new JpegAnalyzer(stream, fileInfo);
                case FileFormats.Png:
                    return new PngAnalyzer(stream, fileInfo);
                case FileFormats.Gif:
                    return new GifAnalyzer(stream, fileInfo);
                case FileFormats.Swf:
                    return new SwfAnalyzer(stream, fileInfo);
                case FileFormats.Wmv:
                    return new WmvAnalyzer(stream, fileInfo);
                case FileFormats.Xap:
                    return new XapAnalyzer(stream, fileInfo);
                case FileFormats.Pdf:
                    return new PdfAnalyzer(stream, fileInfo);
                case FileFormats.Flv:
                    return new FlvAnalyzer(stream, fileInfo);
                case FileFormats.WinExe:
                    return new WinExeAnalyzer(stream, fileInfo);
                case FileFormats.Mp3:
                    return new Mp3Analyzer(stream, fileInfo);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Analyzer that skips validation while it is being constructed
        /// </summary>
        private sealed class ValidIndependentFileAnalyzer : FileAnalyzer
        {
            private bool _isConstructed;

            public ValidIndependentFileAnalyzer(Stream stream, FileFormat format)
                : base(stream, format)
            {
                _isConstructed = true;
            }

            protected override bool Validate()
            {
                return !_isConstructed || base.Validate();
            }
        }
    }
}
