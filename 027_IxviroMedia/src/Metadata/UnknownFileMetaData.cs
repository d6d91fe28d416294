/*
 * Fallback file metadata that only passes the path and format to FileMetaData; the public
 * constructor fixes the format to Unknown.
 */
using System.Drawing.Imaging;
using Ixviro.Core;
using Ixviro.Core.Enums;
using ICSharpCode.SharpZipLib.Zip;

namespace Ixviro.Media.Metadata
{
    public class UnknownFileMetaData : FileMetaData
    {
        internal UnknownFileMetaData(string fileName, FileFormats fileFormat) : base(fileName, fileFormat)
        {
        }

        public UnknownFileMetaData(string filePath) : base(filePath, FileFormats.Unknown)
        {
        }
    }
}
