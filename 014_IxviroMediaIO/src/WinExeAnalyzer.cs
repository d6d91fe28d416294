/*
 * Analyzes Windows executable streams. Its Validate override accepts a stream exactly when
 * IsValidFileSignature does, with the WinExecutable format given to both base constructors.
 */
using System.IO;
using Ixviro.Core.Enums;

// ReSharper disable once CheckNamespace
namespace Ixviro.Media.IO
{
    public class WinExeAnalyzer : FileAnalyzer
    {
        private bool _parsed;
        public WinExeAnalyzer(Stream stream) : base(stream, FileFormat.Get(FileFormats.WinExecutable))
        {
        }

        public WinExeAnalyzer(Stream stream, FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.WinExecutable), info)
        {
        }

        protected override bool Validate()
        {
            return IsValidFileSignature();
        }
    }
}
