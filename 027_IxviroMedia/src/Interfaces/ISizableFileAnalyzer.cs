using System.Drawing;

namespace Ixviro.Media.Interfaces
{
    /// <summary>
    /// I am an interface returns image/video dimensions
    /// </summary>
    public interface ISizableFileAnalyzer
    {
        /// <summary>
        /// The same value that GetSize returns, in the form of a property.
        /// </summary>
        Size MediaSize { get; }
        /// <summary>
        /// Gets the size of the media file
        /// </summary>        
        Size GetSize();
    }
}
