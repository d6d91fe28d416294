using Ixviro.Media.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Media.IO
{
    /// <summary>
    /// Analyzes wmv stream and extracts media information.
    /// </summary>
    public class WmvAnalyzer : FileAnalyzer, IAnimatedFileAnalyzer, ISizableFileAnalyzer
    {
        private static readonly Guid HeaderGuid = new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C");
        private static readonly Guid FilePropertiesGuid = new Guid("8CABDCA1-A947-11CF-8EE4-00C00C205365");
        private static readonly Guid StreamPropertiesGuid = new Guid("B7DC0791-A9B7-11CF-8EE6-00C00C205365");

        private static readonly Guid AudioStreamGuid = new Guid("F8699E40-5B4D-11CF-A8FD-00805F5C442B");
        private static readonly Guid VideoStreamGuid = new Guid("BC19EFC0-5B4D-11CF-A8FD-00805F5C442B");
        private static readonly Guid ImageStreamGuid = new Guid("7E51F9D2-AE56-4fa0-89F6-177F5B7A5761");
        private static readonly Guid JfifStreamGuid = new Guid("B61BE100-5B4E-11CF-A8FD-00805F5C442B");
        private static readonly Guid FileTxGuid = new Guid("D6E22A00-35DA-11D1-9034-00A0C90349BE");
        private static readonly Guid FileCxGuid = new Guid("D6E22A01-35DA-11D1-9034-00A0C90349BE");

        private bool m_bDataOrientedByFrames;

        /// <summary>
        /// Gets the file's media properties
        /// </summary>
        public FilePropertiesInfo FileProperties
        {
            get
            {
                // Parsing runs lazily on first access and again on every later access until a
                // parse succeeds, because the flag is set only at the very end of a successful
                // pass.
                if (!m_bDataOrientedByFrames)
                    ExtractStreamProperties();
                return m_FileProperties;
            }
            protected set { m_FileProperties = value; }
        }

        private FilePropertiesInfo m_FileProperties = new FilePropertiesInfo();

        /// <summary>
        /// Gets the file's stream properties
        /// </summary>
        public IList<StreamPropertiesInfo> StreamProperties
        {
            get
            {
                if (!m_bDataOrientedByFrames)
                    ExtractStreamProperties();
                return m_StreamProperties;
            }
            protected set { m_StreamProperties = value; }
        }

        private IList<StreamPropertiesInfo> m_StreamProperties = new List<StreamPropertiesInfo>();

        /// <summary>
        /// Gets the Media size as an Image
        /// </summary>
        public Size MediaSize { get { return FileProperties.MediaSize; } }
        /// <summary>
        /// Gets the duration of the Media in Milliseconds.
        /// </summary>
        public long Duration { get { return FileProperties.Duration; } }

        /// <summary>
        /// Gets an instance of the WmvAnalyzer class for a specific stream
        /// </summary>
        /// <param name="stream">Any valid stream</param>
        public WmvAnalyzer(System.IO.Stream stream) : base(stream, FileFormat.Get(FileFormats.Wmv))
        {
        }

        /// <summary>
        /// Gets an instance of the WmvAnalyzer class for a specific stream and file information
        /// </summary>
        /// <param name="stream">Any valid stream</param>
        /// <param name="info">File information</param>
        public WmvAnalyzer(System.IO.Stream stream, System.IO.FileInfo info) : base(stream, FileFormat.Get(FileFormats.Wmv), info)
        {
        }

        /// <summary>
        /// Extracts all required media information from the stream
        /// </summary>
        private void ExtractStreamProperties()
        {
            // Both results are replaced before each pass, so a retry after a failed parse never
            // appends to a partial list left by the earlier attempt.
            FileProperties = new FilePropertiesInfo();
            StreamProperties = new List<StreamPropertiesInfo>();
            try
            {
                GoToStreamBeginning();
                if (!GoToGuid(HeaderGuid))
                {
                    //file does not have an asf header object
                    throw new InvalidFileFormatException("File Not Recognized", "This file does not appear to be associated with a WMV encoding");
                }
                // read any additional header bytes

                // The offsets below count from the end of the file properties object's GUID.
                GoToGuid(FilePropertiesGuid);
                FileStream.Seek(24, System.IO.SeekOrigin.Current);
                Guid propertiesGuid;

                // The value is discarded; the read only moves the position 8 bytes forward.
                ReadUInt64();
                FileStream.Seek(16, System.IO.SeekOrigin.Current);
                ulong playDuration = ReadUInt64();
                FileStream.Seek(8, System.IO.SeekOrigin.Current);
                // Play duration is in 100-ns units and preroll in ms.
                m_FileProperties.Duration = (long)((playDuration - ReadUInt64() * 10000) / 10000);

                // Stream properties objects are searched from the start of the file.
                GoToStreamBeginning();
                // Each search continues from the current position, and each match adds at most one
                // stream entry. The loop ends the first time the search finds no further match.
                while (GoToGuid(StreamPropertiesGuid))
                {
                    FileStream.Seek(8, System.IO.SeekOrigin.Current);
                    propertiesGuid = ReadGuid();

                    // The reads in the branches below rely on fixed offsets from the matched GUID,
                    // so each skip must keep its exact byte count.
                    FileStream.Seek(38, System.IO.SeekOrigin.Current);
                    if (propertiesGuid == VideoStreamGuid)
                    {
                        // C# evaluates arguments left to right, so width is read before height. An
                        // unsigned value above Int32.MaxValue wraps to a negative int in the
                        // default unchecked context. When several entries set the size, the last
                        // one wins.
                        m_FileProperties.MediaSize = new Size((int)ReadUInt32(), (int)ReadUInt32());
                        // The values read below are discarded; the reads only advance the
                        // position.
                        FileStream.Seek(7, System.IO.SeekOrigin.Current);
                        ReadUInt32();
                        ReadUInt32();
                        FileStream.Seek(2, System.IO.SeekOrigin.Current);
                        ReadUInt16();
                        FileStream.Seek(16, System.IO.SeekOrigin.Current);
                        ReadUInt32();
                        m_StreamProperties.Add(new StreamPropertiesInfo(WmvStreamTypes.Video));
                    }
                    else if (propertiesGuid == AudioStreamGuid)
                    {
                        m_StreamProperties.Add(new StreamPropertiesInfo(WmvStreamTypes.Audio));
                    }
                    else if (propertiesGuid == ImageStreamGuid || propertiesGuid == JfifStreamGuid)
                    {
                        m_FileProperties.MediaSize = new Size((int)ReadUInt32(), (int)ReadUInt32());
                        m_StreamProperties.Add(new StreamPropertiesInfo(WmvStreamTypes.Image));
                    }
                }

                // At least one entry is required, which guarantees the main stream type chosen
                // below has a matching entry.
                if (m_StreamProperties.Count == 0)
                {
                    throw new InvalidFileFormatException("File Contained Unknown GUID",
                        "Unfortunately this file could not be parsed correctly.");
                }

                // Precedence is Video, then Audio, then Image. The final else can only mean Image,
                // since no other type is ever added.
                if (
                    System.Linq.Enumerable.Count<StreamPropertiesInfo>(
                            System.Linq.Enumerable.Where<StreamPropertiesInfo>(m_StreamProperties, b => b.StreamType == WmvStreamTypes.Video)) >
                    0)
                    m_FileProperties.MainStreamType = WmvStreamTypes.Video;
                else if (
                    System.Linq.Enumerable.Count<StreamPropertiesInfo>(
                            System.Linq.Enumerable.Where<StreamPropertiesInfo>(m_StreamProperties, b => b.StreamType == WmvStreamTypes.Audio)) >
                    0)
                    m_FileProperties.MainStreamType = WmvStreamTypes.Audio;
                else
                    m_FileProperties.MainStreamType = WmvStreamTypes.Image;

                // This is set last, so any exception above leaves the flag false.
                m_bDataOrientedByFrames = true;
            }
            catch (InvalidFileFormatException)
            {
                // Format errors propagate unchanged. Any other failure is wrapped and tagged with
                // the number of entries found before the fault.
                throw;
            }
            catch (Exception e)
            {
                throw new WrappedErrorException("Error Extracting Stream Properties", "Couldn't parse Windows Media format!", e) { Data = { { "streams count", m_StreamProperties.Count } } };
            }
        }

        /// <summary>
        /// Moves the stream to the location of the given GUID
        /// </summary>
        /// <param name="guid">The GUID to look for</param>
        /// <returns>True if the GUID was found</returns>
        private bool GoToGuid(Guid guid)
        {
            // ToByteArray stores the first three GUID fields in little-endian order, which is how
            // GUIDs appear in the file's bytes.
            return GoToLocation(guid.ToByteArray());
        }

        /// <summary>
        /// Gets the size of the media in pixels
        /// </summary>
        /// <returns>The media size</returns>
        public Size GetSize()
        {
            // This may trigger a parse through MediaSize and can throw the parse exceptions.
            return MediaSize;
        }

        /// <summary>
        /// Gets the duration of the media in ms
        /// </summary>
        /// <returns>The media duration</returns>
        public long GetDuration()
        {
            return Duration;
        }
    }
}
