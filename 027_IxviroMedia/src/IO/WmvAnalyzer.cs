/*
 * Extracts duration, maximum bitrate, media size and the list of streams from a WMV stream by
 * searching for GUID markers. LoadFileInfo runs lazily from the FileProperties and
 * StreamProperties getters. It finds the header GUID and reads properties at fixed offsets after
 * it. It then rewinds and walks every stream-properties GUID, recording each video, audio or
 * degradable-JFIF stream and the frame size it carries. MediaSize, Duration, GetSize and
 * GetDuration all read through FileProperties, so any of them triggers the load. A file with no
 * recognised streams is rejected as not WMV.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media.Interfaces;
using System.Linq;

namespace Ixviro.Media.IO
{
    public class WmvAnalyzer : FileAnalyzer, IAnimatedFileAnalyzer, ISizableFileAnalyzer
    {
        #region Built-in Attributes

        private bool DataLoaded;

        /// <summary>
        /// Replaced with fresh instances at the start of each load, so references obtained before a
        /// reload keep the old data.
        /// </summary>
        private FilePropertiesInfo fileProperties = new FilePropertiesInfo();
        private IList<StreamPropertiesInfo> streamProperties = new List<StreamPropertiesInfo>();

        #endregion Built-in Attributes

        #region Constructors

        public WmvAnalyzer(Stream stream)
            : base(stream, FileFormat.Get(FileFormats.WMV))
        {
        }

        public WmvAnalyzer(Stream stream, FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.WMV), info)
        {
        }

        #endregion

        #region Private Attributes

        /// <summary>
        /// The GUID text comes from the localized sentence table. The Guid constructor throws
        /// FormatException when the text is not a GUID. Because these are static initializers, that
        /// failure surfaces as a TypeInitializationException on first use of the class.
        /// </summary>
        private static readonly Guid headerGuid = new Guid(GLanguage.Tools.GetSentence("GuidHeader"));
        private static readonly Guid streamPropertyGuid = new Guid(GLanguage.Tools.GetSentence("GuidStream"));
        private static readonly Guid videoGuid = new Guid(GLanguage.Tools.GetSentence("GuidVideo"));
        private static readonly Guid audioGuid = new Guid(GLanguage.Tools.GetSentence("GuidAudio"));
        private static readonly Guid jfifGuid = new Guid(GLanguage.Tools.GetSentence("GuidJfif"));
        private static readonly Guid jfifGuid2 = new Guid(GLanguage.Tools.GetSentence("GuidJfif2"));
        private static readonly Guid degradableJfifGuid = new Guid(GLanguage.Tools.GetSentence("GuidDegradableJfif"));
        private static readonly Guid degradableJfifGuid2 = new Guid(GLanguage.Tools.GetSentence("GuidDegradableJfif2"));
        private static readonly Guid filestreamGuid = new Guid(GLanguage.Tools.GetSentence("GuidFilestream"));

        #endregion

        #region Built-in Getters & Setters

        public FilePropertiesInfo FileProperties
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return fileProperties;
            }
            protected set { fileProperties = value; }
        }

        public IList<StreamPropertiesInfo> StreamProperties
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return streamProperties;
            }
            protected set { streamProperties = value; }
        }

        public Size MediaSize
        {
            get { return FileProperties.MediaSize; }
        }
        public long Duration
        {
            get { return FileProperties.Duration; }
        }

        #endregion Built-in Getters & Setters

        #region Auxiliary Methods

        private void LoadFileInfo()
        {
            // Resetting here means streams recorded by an earlier, failed attempt are not counted
            // again. The code below fills these new instances.
            FileProperties = new FilePropertiesInfo();
            StreamProperties = new List<StreamPropertiesInfo>();

            try
            {
                GoToStreamBeginning();

                // A missing header GUID is reported as an invalid format rather than wrapped.
                if (!GoToLocation(headerGuid))
                {
                    throw new InvalidFileFormatException(GLanguage.Tools.GetSentence("Msg.InvalidFileFormatNotWmv"), GLanguage.Tools.GetSentence("Msg.NotaWmvFileHeader"));
                }

                // All skips below are relative to where GoToLocation leaves the stream. The
                // skipped bytes are not used, and the header size is read only to move past it.
                FileStream.Seek(24, SeekOrigin.Current);
                ReadUInt64(); // Header size

                FileStream.Seek(16, SeekOrigin.Current);
                ulong playDuration = ReadUInt64();

                FileStream.Seek(8, SeekOrigin.Current);
                ulong preroll = ReadUInt64();

                // preroll is multiplied by 10000 to reach playDuration's scale, and the difference
                // is divided back down. For example, playDuration 1,234,560,000 and preroll 3000
                // give (1,234,560,000 − 30,000,000) / 10000 = 120456.
                fileProperties.Duration = (long)((playDuration - preroll * 10000) / 10000);

                FileStream.Seek(12, SeekOrigin.Current);
                fileProperties.MaxBitRate = (int)ReadUInt32();

                // Rewinding again makes the stream search start from the top. Each GoToLocation
                // resumes from wherever the previous pass's reads left the stream, and the loop
                // ends when it returns false.
                GoToStreamBeginning();
                while (GoToLocation(streamPropertyGuid))
                {
                    FileStream.Seek(8, SeekOrigin.Current);
                    var streamType = ReadGuid();

                    // The same skip is taken for every stream type before its type-specific
                    // fields.
                    FileStream.Seek(38, SeekOrigin.Current);

                    if (streamType == videoGuid)
                    {
                        // Width is read before height. A later video or image stream overwrites
                        // the size set by an earlier one.
                        fileProperties.MediaSize = new Size((int)ReadUInt32(), (int)ReadUInt32());
                        // The skips and reads that follow discard their values and only advance
                        // the position.
                        FileStream.Seek(7, SeekOrigin.Current);
                        ReadUInt32();
                        ReadUInt32();
                        FileStream.Seek(2, SeekOrigin.Current);
                        ReadUInt16();
                        FileStream.Seek(16, SeekOrigin.Current);
                        ReadUInt32();

                        streamProperties.Add(new StreamPropertiesInfo(WmvStreamTypes.Video));
                    }
                    else if (streamType == audioGuid)
                    {
                        // Audio streams are recorded without reading further fields. Streams of
                        // any other type are passed over.
                        streamProperties.Add(new StreamPropertiesInfo(WmvStreamTypes.Audio));
                    }
                    else if (streamType == degradableJfifGuid || streamType == degradableJfifGuid2)
                    {
                        fileProperties.MediaSize = new Size((int)ReadUInt32(), (int)ReadUInt32());
                        streamProperties.Add(new StreamPropertiesInfo(WmvStreamTypes.Image));
                    }
                }

                // Zero recognised streams means the file is treated as not WMV, even when the
                // header was found.
                if (streamProperties.Count == 0)
                {
                    throw new InvalidFileFormatException(GLanguage.Tools.GetSentence("Msg.InvalidFileFormatNotWmv"), GLanguage.Tools.GetSentence("Msg.NotaWmvFileHeader"));
                }

                // Video takes precedence over audio, and audio over image. A file with one audio
                // stream and one video stream gets Video as its main type.
                if (streamProperties.Where(n => n.StreamType == WmvStreamTypes.Video).Count() > 0)
                {
                    fileProperties.MainStreamType = WmvStreamTypes.Video;
                }
                else if (streamProperties.Where(n => n.StreamType == WmvStreamTypes.Audio).Count() > 0)
                {
                    fileProperties.MainStreamType = WmvStreamTypes.Audio;
                }
                else
                {
                    fileProperties.MainStreamType = WmvStreamTypes.Image;
                }

                DataLoaded = true;
            }
            catch (InvalidFileFormatException)
            {
                throw;
            }
            catch (Exception e)
            {
                var ex = new WrappedErrorException(GLanguage.Tools.GetSentence("Msg.Exception"), GLanguage.Tools.GetSentence("Msg.UnknownError"), e);
                // The count shows how many streams had been recorded before the failure.
                ex.Data.Add(GLanguage.Tools.GetSentence("Msg.StreamCount"), this.streamProperties.Count);
                throw ex;
            }
        }

        private bool GoToLocation(Guid location)
        {
            // Guid.ToByteArray writes the first three GUID fields little-endian, so the search
            // matches GUIDs stored in that byte layout.
            return GoToLocation(location.ToByteArray());
        }

        #endregion

        #region Public Methods

        public Size GetSize()
        {
            return this.MediaSize;
        }

        public long GetDuration()
        {
            return this.Duration;
        }

        #endregion Public Methods
    }
}
