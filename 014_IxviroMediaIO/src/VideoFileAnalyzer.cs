/*
 * Abstract base for video analyzers that adds a duration. Duration calls the subclass's
 * GetDuration on every read and keeps no cached value.
 */
using System.IO;

// ReSharper disable once CheckNamespace
namespace Ixviro.Media.IO
{
    public abstract class VideoFileAnalyzer : FileAnalyzer, IAnimatedFileAnalyzer
    {
        public abstract long GetDuration();

        public long Duration => GetDuration();

        public VideoFileAnalyzer(Stream stream, FileFormat format) : base(stream, format)
        {
        }

        public VideoFileAnalyzer(Stream stream, FileFormat format, FileInfo info) : base(stream, format, info)
        {
        }
    }
}
