namespace Ixviro.Media.Interfaces
{
    /// <summary>
    /// I am an interface returning the duration of an animated media file
    /// </summary>
    public interface IAnimatedFileAnalyzer
    {
        /// <summary>
        /// The same value that GetDuration returns, in the form of a property.
        /// </summary>
        long Duration { get; }
        /// <summary>
        /// Gets the duration of the media file
        /// </summary>        
        long GetDuration();
    }
}
