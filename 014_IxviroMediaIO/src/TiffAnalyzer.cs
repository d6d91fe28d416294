/*
 * Connects TIFF streams to the image analyzer base by passing the Tiff file format to it. Both
 * constructors forward the stream and the optional FileInfo unchanged, and GetSize begins by
 * rewinding the stream.
 */
using System;
using System.Drawing;
using System.IO;
using Ixviro.Core.Enums;

// ReSharper disable once CheckNamespace
namespace Ixviro.Media.IO
{
    public class TiffAnalyzer : ImageFileAnalyzer
    {
        public TiffAnalyzer(Stream stream) : base(stream, FileFormat.Get(FileFormats.Tiff))
        {
        }

        public TiffAnalyzer(Stream stream, FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.Tiff), info)
        {
        }

        public override Size GetSize()
        {
            GoToStreamBeginning();
            throw new NotImplementedException("Not implemented but on the list");
        }
    }
}
