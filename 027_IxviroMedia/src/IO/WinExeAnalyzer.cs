/*
 * Analyzer for Windows executables whose validation rests only on the format's file signature.
 * Validate returns the result of IsValidFileSignature and does no further parsing of the stream.
 */
using System.IO;
using Ixviro.Core.Enums;

namespace Ixviro.Media.IO
{
    public class WinExeAnalyzer : FileAnalyzer
    {
        #region Built-in Attributes

        private bool DataLoaded;

        #endregion Built-in Attributes
        #region Constructors

        public WinExeAnalyzer(Stream stream)
            : base(stream, FileFormat.Get(FileFormats.WinExe))
        {
        }

        public WinExeAnalyzer(Stream stream, FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.WinExe), info)
        {
        }

        #endregion

        #region Private Methods

        protected override bool Validate()
        {
            return this.IsValidFileSignature();
        }
        
        #endregion
    }
}
