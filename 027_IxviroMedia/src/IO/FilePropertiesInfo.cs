using System;
using System.Drawing;

namespace Ixviro.Media.IO
{
    /// <summary>
    /// Media properties info
    /// </summary>
    public class FilePropertiesInfo
    {
        /// <summary>
        /// Initializes a new MediaPropertiesInfo
        /// </summary>
        public FilePropertiesInfo()
        { }

        /// <summary>
        /// Gets duration
        /// </summary>
        public Int64 Duration { get; set; }

        /// <summary>
        /// Gets bitrate
        /// </summary>
        public Int32 MaxBitRate { get; set; }

        /// <summary>
        /// Gets size
        /// </summary>
        public Size MediaSize { get; set; }

        /// <summary>
        /// Gets main stream type
        /// </summary>
        public WmvStreamTypes MainStreamType { get; set; }
    }
}
