namespace Ixviro.Media.Resources
{
    /// <summary>
    /// Error texts the media readers and the Gif coder give with their exceptions.
    /// </summary>
    internal static class Messages
    {
        /// <summary>
        /// Each text is a property returning a literal, so readers cannot change it.
        /// </summary>
        internal static string com_StreamNull { get { return "The stream is null."; } }
        internal static string com_StreamCanNotRead { get { return "The stream can not be read."; } }
        internal static string com_StreamCanSeek { get { return "The stream does not support seeking."; } }
        internal static string com_FileFormat { get { return "The file format is not supported."; } }
        internal static string com_StreamNotValid { get { return "The stream does not hold a file of the expected format."; } }
        /// <summary>
        /// Text for checks that test for null, readability and seeking all at once.
        /// </summary>
        internal static string com_StreamNullOrInvalid { get { return "The stream is null, or can not be read or sought."; } }
        /// <summary>
        /// This text speaks of an error after which reading continues.
        /// </summary>
        internal static string ex_KeepRunningException { get { return "An error occurred while reading the file; reading goes on."; } }
        internal static string gifa_UnExpectedEOF { get { return "The Gif file ends unexpectedly."; } }
        internal static string gifb_DecodeError { get { return "The Gif file could not be decoded."; } }
        internal static string gifb_EncodeFailed { get { return "The Gif file could not be encoded."; } }
        internal static string gifbit_FrameMissing { get { return "There is no frame to encode."; } }
        internal static string gifbit_NotGif { get { return "The data is not a Gif image."; } }
    }
}
