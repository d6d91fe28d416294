namespace Ixviro.Media.IO
{
    /// <summary>
    /// defines the type of a Windows Media Streams
    /// </summary>
    public enum WmvStreamTypes
    {
        /// <summary>
        /// denotes a video stream
        /// </summary>
        Video,

        /// <summary>
        /// denotes an audio stream
        /// </summary>
        Audio,

        /// <summary>
        /// denotes an image stream
        /// </summary>
        Image
    }
}
