/*
 * Builds a file info object for a path and attaches metadata parsed from that file.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Media.Metadata;
using Ixviro.Media.IO.Parsers;

namespace Ixviro.Cooltweak.Common.Features
{
    public static class FileManager
    { 
        public static FileMetaInfo LoadFileWithMeta(string filePath)
        {
            FileMetaInfo _FileInfo = new FileMetaInfo(filePath);

            // A null parse result is replaced with unknown metadata, so MetaData is never null.
            _FileInfo.MetaData = FileMetaDataParser.Parse(filePath) ?? new UnknownFileMetaData(filePath);

            return _FileInfo;
        }
    }
}
