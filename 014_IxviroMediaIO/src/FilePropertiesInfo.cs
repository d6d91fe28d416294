using System.Drawing;

namespace Ixviro.Media.IO
{
    /// <summary>
    /// Holds file properties of a wmv encoded video stream
    /// </summary>
    public class FilePropertiesInfo
    {

        /// <summary>
        /// Zero unless a caller assigns it.
        /// </summary>
        private long _duration;

        private int _maxBitRate;

        /// <summary>
        /// Empty (0 x 0) until a parsed stream entry supplies a size.
        /// </summary>
        private Size _mediaSize;

        /// <summary>
        /// Holds the enum's default value until a parse assigns the main stream type.
        /// </summary>
        private WmvStreamTypes _streamType;

        /// <summary>
        /// Gets/sets the duration of the encoded media in Milliseconds.
        /// </summary>
        public long Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        /// <summary>
        /// Gets/sets the max bit rate of the encoded media
        /// </summary>
        public int MaxBitRate
        {
            get { return _maxBitRate; }
            set { _maxBitRate = value; }
        }

        /// <summary>
        /// Gets/sets the media size information as an image
        /// </summary>
        public Size MediaSize
        {
            get { return _mediaSize; }
            set { _mediaSize = value; }
        }

        /// <summary>
        /// Gets/sets the WmvStreamType of the main media stream
        /// </summary>
        public WmvStreamTypes MainStreamType
        {
            get
            {
                return _streamType;
            }
            set
            {
                _streamType = value;
            }
        }
    }
}
