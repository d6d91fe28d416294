using Ixviro.Core.Enums;

namespace Ixviro.Media.IO
{
    /// <summary>
    /// Reads header fields of a Windows bitmap through the FileFormat registered for Bmp.
    /// </summary>
    public class BitmapAnalyzer : ImageFileAnalyzer
    {
        // constructors
        public BitmapAnalyzer(System.IO.Stream stream)
            : base(stream, FileFormat.Get(FileFormats.Bmp))
        {

        }
        public BitmapAnalyzer(System.IO.Stream stream, System.IO.FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.Bmp), info)
        {
            
        }

        // public methods
        public override System.Drawing.Size GetSize()
        {
            // move to the beginning of the stream
            GoToStreamBeginning();

            // read the bitmap width and height
            MoveTo(18);
            var width = ReadInt32();
            // The bitmap format stores a negative height for top-down images, so the absolute
            // value is used.
            var height = System.Math.Abs(ReadInt32());

            // return bitmap size
            return new System.Drawing.Size(width, height);
        }
    }
}
