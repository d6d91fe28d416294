/*
 * Reads MP3 duration, bitrate, sample rate and tag fields through TagLib the first time a public
 * property or GetDuration is used, then serves them from fields. Every getter checks DataLoaded
 * and calls LoadFileInfo. LoadFileInfo clears all cached values, wraps the analyzer's FileStream
 * for TagLib and fills the fields. It sets DataLoaded only after a complete read, so a failed load
 * is tried again on the next access. DataBag gathers the same properties into a dictionary keyed
 * by localized labels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media.Interfaces;

namespace Ixviro.Media.IO
{
    public class Mp3Analyzer : AudioFileAnalyzer, IDataBagFileAnalyzer
    {
        #region Built-in Attributes

        private bool DataLoaded;

        /// <summary>
        /// Milliseconds taken from TagLib's duration; stays 0 until a load succeeds.
        /// </summary>
        protected long duration;
        protected int audioBitrate;
        protected int audioSampleRate;
        /// <summary>
        /// The same list instance is cleared and refilled on each load and is handed out by
        /// Artists, so a caller holding it sees later reloads.
        /// </summary>
        protected readonly IList<string> artists = new List<string>();
        protected string albumName;
        protected string title;
        protected uint year;

        #endregion Built-in Attributes

        #region Constructors

        public Mp3Analyzer(Stream stream)
            : base(stream, FileFormat.Get(FileFormats.Mp3))
        {
        }

        public Mp3Analyzer(Stream stream, FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.Mp3), info)
        {
        }

        #endregion

        #region Built-in Getters & Setters

        public long Duration
        {
            get { return GetDuration(); }
        }

        public int AudioBitrate
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return audioBitrate;
            }
        }

        public int AudioSampleRate
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return audioSampleRate;
            }
        }

        public string AlbumName
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return albumName;
            }
        }

        public string Title
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return title;
            }
        }

        public uint Year
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return year;
            }
        }

        public IList<string> Artists
        {
            get
            {
                if (!this.DataLoaded) { LoadFileInfo(); }
                return artists;
            }
        }

        #endregion Built-in Getters & Setters

        #region Public Methods

        public override long GetDuration()
        {
            if (!this.DataLoaded)
            {
                LoadFileInfo();
            }

            return duration;
        }
        
        public IDictionary<string, object> DataBag
        {
            get
            {
                // A new dictionary is built on every access, and reading the properties forces a
                // load. Keys are localized sentences, so Dictionary.Add throws ArgumentException
                // if two of them resolve to the same text. The Artists entry is the live list, not
                // a copy.
                var dataBag = new Dictionary<string, object>();

                dataBag.Add(GLanguage.Tools.GetSentence("Meta.Duration"), this.Duration);
                dataBag.Add(GLanguage.Tools.GetSentence("Meta.AudioBitrate"), this.AudioBitrate);
                dataBag.Add(GLanguage.Tools.GetSentence("Meta.AudioSampleRate"), this.AudioSampleRate);
                dataBag.Add(GLanguage.Tools.GetSentence("Meta.Album"), this.AlbumName);
                dataBag.Add(GLanguage.Tools.GetSentence("Meta.Title"), this.Title);
                dataBag.Add(GLanguage.Tools.GetSentence("Meta.Year"), this.Year);
                dataBag.Add(GLanguage.Tools.GetSentence("Meta.Artists"), this.Artists);

                return dataBag;
            }
        }

        #endregion Public Methods

        #region Auxiliary Methods

        private void LoadFileInfo()
        {
            // Cleared first so that nothing from an earlier load survives if TagLib yields empty
            // tags or the read fails part way.
            duration = 0;
            audioBitrate = 0;
            audioSampleRate = 0;
            artists.Clear();
            albumName = null;
            title = null;
            year = 0;

            try
            {
                // TagLib reads through the analyzer's FileStream. The name is the physical path
                // when a FileInfo was given, and a localized placeholder otherwise.
                var fileAbstraction = new StreamFileAbstraction((this.PhysicalInfo != null) ? this.PhysicalInfo.FullName : GLanguage.Tools.GetSentence("Msg.NotaValue"), FileStream);
                // The format's first MIME type picks TagLib's handler. The 'as' cast gives null
                // when the object TagLib builds is not an MPEG audio file, and that case is
                // reported below as an invalid format.
                using (var mpegFile = TagLib.File.Create(fileAbstraction, FormatInfo.MimeTypes.FirstOrDefault(), TagLib.ReadStyle.Average) as TagLib.Mpeg.AudioFile)
                {
                    if (mpegFile == null)
                    {
                        throw new InvalidFileFormatException(GLanguage.Tools.GetSentence("Msg.InvalidFileFormatNotMp3"), GLanguage.Tools.GetSentence("Msg.TagLibRejectedHeader"));
                    }
                    
                    // For example, 3 min 25.5 s becomes 205500. Fractions of a millisecond are
                    // dropped by the int cast.
                    duration = (int)mpegFile.Properties.Duration.TotalMilliseconds;
                    audioBitrate = mpegFile.Properties.AudioBitrate;
                    audioSampleRate = mpegFile.Properties.AudioSampleRate;
                    albumName = mpegFile.Tag.Album;
                    title = mpegFile.Tag.Title;
                    year = mpegFile.Tag.Year;

                    if (mpegFile.Tag.Artists != null)
                    {
                        foreach (var artist in mpegFile.Tag.Performers)
                        {
                            artists.Add(artist);
                        }
                    }
                }
                
                this.DataLoaded = true;
            }
            catch (InvalidFileFormatException)
            {
                // A format rejection passes through unchanged so callers can tell it apart from
                // other failures. Those are wrapped with the original exception as the inner
                // exception.
                throw;
            }
            catch(Exception e)
            {
                throw new WrappedErrorException(GLanguage.Tools.GetSentence("Msg.Exception"), GLanguage.Tools.GetSentence("Msg.UnknownError"), e);
            }
        }

        #endregion
    }
}
