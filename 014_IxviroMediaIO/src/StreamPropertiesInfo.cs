namespace Ixviro.Media.IO
{
    /// <summary>
    /// Holds a stream's properties of a WmvEncoded encoded  video stream
    /// </summary>
    public class StreamPropertiesInfo
    {
        /// <summary>
        /// One instance exists per matched entry, so several streams of the same type stay as
        /// separate items.
        /// </summary>
        private WmvStreamTypes _streamType;

        /// <summary>
        /// Gets/sets the stream's type
        /// </summary>
        public WmvStreamTypes StreamType
        {
            get { return _streamType; }
            set { _streamType = value; }
        }

        /// <summary>
        /// Creates instances of the StreamPropertiesInfo class.
        /// </summary>
        public StreamPropertiesInfo(WmvStreamTypes type)
        {
            StreamType = type;
        }
    }
}
