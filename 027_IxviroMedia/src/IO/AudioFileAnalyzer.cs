/*
 * Abstract base for audio analyzers. Both constructors pass the stream, format and optional file
 * info on to FileAnalyzer, and Duration calls the subclass's GetDuration on every read without
 * caching.
 */
using Ixviro.Media.Interfaces;
namespace Ixviro.Media.IO
{
    public abstract class AudioFileAnalyzer : FileAnalyzer, IAnimatedFileAnalyzer
    {
        // constructors
        public AudioFileAnalyzer(System.IO.Stream stream, FileFormat format) : base(stream, format)
        {

        }
        public AudioFileAnalyzer(System.IO.Stream stream, FileFormat format, System.IO.FileInfo info) : base(stream, format, info)
        {
        }

        // public methods
        public abstract long GetDuration();

        // properties
        public long Duration { get { return GetDuration(); } }

    }
}
