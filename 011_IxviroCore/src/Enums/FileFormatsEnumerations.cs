namespace Ixviro.Core.Enums
{
    /// <summary>
    /// FileFormats enumeration will contain all possible file formats
    /// </summary>
    public enum FileFormats : short
    {
        /// <summary>
        /// Numbers are grouped by hundreds: 1xx and 2xx are images, 3xx video, 4xx audio and 5xx
        /// executables, with 900 for archives and 1000 for documents. A new format takes a free
        /// number in its group.
        /// </summary>
        Undefined = 00,
        Folder = 01,
        /* IMAGE */
        Bitmap = 100,
        Jpeg = 101,
        Gif = 102,
        Png = 103,
        Tiff = 104,
        Ico = 105,
        WebP = 106,
        DirectDrawSurface = 200,
        JpegXR = 201,
        SonyAlphaRaw = 202,
        CanonRaw2 = 203,
        CanonRaw = 204,
        EpsonRaw = 205,
        KodacRaw = 206,
        MamiyaRaw = 207,
        MinoltaRaw = 208,
        NikonRaw = 209,
        OlympusRaw = 210,
        PentaxRaw = 211,
        Raw = 212,
        PanasonicRaw = 213,
        LeicaRaw = 214,
        SonyRaw2 = 215,
        SamsungRaw = 216,
        AdobeDigitalNegative = 217,
        /* VIDEO */
        Wmv = 300,
        Avi = 301,
        Mpeg = 302,
        Flv = 303,
        /* AUDIO */
        Mp3 = 400,
        /* EXECUTABLE */
        WinExe = 500,
        Swf = 501,
        Xap = 502,
        /* ARCHIVES */
        Zip = 900,
        /* DOCUMENTS */
        Pdf = 1000,

        /* Formats the callers name that have no number above. */
        Mov = 304,
        Mp4 = 305,
        Psd = 109,
        /// <summary>A format defined by the user's settings.</summary>
        Custom = 2000,
        /// <summary>Files handed to an outside program.</summary>
        _External = 2001,
        /// <summary>As a filter: every format.</summary>
        All = -1,
    }

    /// <summary>
    /// MediaTypes enumeration will contain file media type classification
    /// </summary>
    public enum MediaTypes : byte
    {
        /// <summary>
        /// This enum is byte-backed, so it holds at most 256 categories. Undefined is the default
        /// of an unset field.
        /// </summary>
        Undefined = 00,
        Image = 01,
        Video = 02,
        Audio = 03,
        Document = 04,
        EmbedApplication = 05,
        Archive = 06,
        Executable = 07
    }
}
