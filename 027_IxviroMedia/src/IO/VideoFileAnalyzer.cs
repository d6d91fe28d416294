/*
 * Abstract base for video analyzers. It passes the stream, format and optional FileInfo to
 * FileAnalyzer and routes the Duration property through the abstract GetDuration, so each subclass
 * only supplies how the duration is found.
 */
using System.IO;
using Ixviro.Media.Interfaces;

namespace Ixviro.Media.IO
{
    public abstract class VideoFileAnalyzer : FileAnalyzer, IAnimatedFileAnalyzer
    {
        #region Constructors

        public VideoFileAnalyzer(Stream stream, FileFormat format)
            : base(stream, format)
        {
        }

        public VideoFileAnalyzer(Stream stream, FileFormat format, FileInfo info)
            : base(stream, format, info)
        {
        }

        #endregion

        #region Built-in Getters & Setters

        public long Duration
        {
            get { return GetDuration(); }
        }
        
        #endregion Built-in Getters & Setters

        #region Public Methods

        public abstract long GetDuration();

        #endregion Public Methods
    }
}
