using System.Collections.Generic;

namespace Ixviro.Media
{
    /// <summary>
    /// Sentences of the media readers by key: names of the values an analyzer reports and the
    /// texts of its errors. An unknown key gives the key itself.
    /// </summary>
    internal static class GLanguage
    {
        /// <summary>
        /// Static and never changed after creation, so lookups may run on any thread.
        /// </summary>
        internal static class Tools
        {
            private static readonly IDictionary<string, string> Sentences = new Dictionary<string, string>
            {
                { "Meta.Duration", "Duration" },
                { "Meta.AudioBitrate", "Audio bitrate" },
                { "Meta.AudioSampleRate", "Audio sample rate" },
                { "Meta.Album", "Album" },
                { "Meta.Title", "Title" },
                { "Meta.Year", "Year" },
                { "Meta.Artists", "Artists" },
                { "Msg.NotaValue", "(none)" },
                { "Msg.Exception", "Exception" },
                { "Msg.UnknownError", "An unknown error occurred while reading the file." },
                { "Msg.InvalidFileFormatNotMp3", "Not an Mp3 file" },
                { "Msg.TagLibRejectedHeader", "The audio header is not an MPEG audio header." },
                { "Msg.InvalidFileFormatNotPng", "Not a Png file" },
                { "Msg.InvalidPngFileHeader", "The Png signature is missing." },
                { "Msg.InvalidPngEndOfFileReached", "The Png file ends before its header chunk." }
            };

            internal static string GetSentence(string key)
            {
                string sentence;
                // A missing key gives back the key itself, so an entry left out shows as its key
                // instead of failing. A null key throws ArgumentNullException from the dictionary.
                return Sentences.TryGetValue(key, out sentence) ? sentence : key;
            }
        }
    }
}
