using System.Windows.Media.Imaging;

namespace Ixviro.Media.IO 
{
    /// <summary>
    /// Gif bitmap frame
    /// </summary>
    public class GifBitmapFrame 
    {
        /// <summary>
        /// Initializes a new GifBitmapFrame
        /// </summary>
        public GifBitmapFrame() { }

        /// <summary>
        /// Gets or sets delay
        /// </summary>
        public short Delay {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets bitmap frame
        /// </summary>
        public BitmapFrame Frame {
            get;
            set;
        }
    }
}
