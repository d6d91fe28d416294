/*
 * Turns a file path or an open stream into a FileMetaData, using FileAnalyzer to identify the
 * format. Images that WPF can decode have their metadata read through a BitmapDecoder, and other
 * images only get their size from the analyzer. Every other media type becomes an
 * UnknownFileMetaData. For decodable images, each metadata type's definition queries run against
 * the container metadata and then against every frame, filling AllData.Values plus one SubValues
 * entry per frame. The file's creation and last access times are copied onto the result.
 */
namespace Ixviro.Media.Metadata
{
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Media.Imaging;

    using Ixviro.Core.Enums;
    using Ixviro.Media.Interfaces;
    using Ixviro.Media.IO;

    public static class FileMetatDataParser
    {
        /// <summary>
        /// The read stream is disposed once Parse returns.
        /// </summary>
        public static FileMetaData Parse(string filePath)
        {
            var fileInfo = new FileInfo(filePath);

            using (var stream = fileInfo.OpenRead())
            {
                return Parse(stream, fileInfo);
            }
        }

        /// <summary>
        /// Returns null when fileInfo is null or the analyzer lookup yields nothing. The same
        /// stream is handed to the analyzer first and then to the decoder.
        /// </summary>
        public static FileMetaData Parse(Stream stream, FileInfo fileInfo)
        {
            FileMetaData fileMetaData = null;

            if (fileInfo == null)
                return fileMetaData;

            var fileAnalyzer = FileAnalyzer.GetFileAnalyzerFromStream(stream, fileInfo);

            if (fileAnalyzer == null)
                return fileMetaData;

            switch (fileAnalyzer.FormatInfo.MediaType)
            {
                case MediaTypes.Image:
                    var imageAnalyzer = fileAnalyzer as ISizableFileAnalyzer;

                    // Only formats flagged as WPF-decodable take the decoder path. Other images
                    // get the analyzer's size, or 0 by 0 when the analyzer reports no size.
                    if (fileAnalyzer.FormatInfo.IsWPFSupported == true)
                        fileMetaData = ParseMetaDataFromBitmap(stream, fileInfo.FullName, fileAnalyzer.FormatInfo.Format);
                    else
                    {
                        if (imageAnalyzer != null)
                            fileMetaData = new ImageFileMetaData(fileInfo.FullName, fileAnalyzer.FormatInfo.Format, imageAnalyzer.MediaSize.Width, imageAnalyzer.MediaSize.Height);
                        else
                            fileMetaData = new ImageFileMetaData(fileInfo.FullName, fileAnalyzer.FormatInfo.Format, 0, 0);
                    }

                    break;
                default:
                    fileMetaData = new UnknownFileMetaData(fileInfo.FullName, fileAnalyzer.FormatInfo.Format);
                    break;
            }

            fileMetaData.LastAccessTime = fileInfo.LastAccessTime;
            fileMetaData.CreationDate = fileInfo.CreationTime;

            return fileMetaData;
        }

        private static ImageFileMetaData ParseMetaDataFromBitmap(Stream stream, string filePath, FileFormats fileFormat)
        {
            var imageFileMetaData = new ImageFileMetaData(filePath, fileFormat, 0, 0);

            // Rewound because the analyzer was given this same stream first, so the stream must be
            // seekable.
            stream.Seek(0, SeekOrigin.Begin);
            // With BitmapCacheOption.None the decoder reads from the stream on demand, so the
            // stream has to stay open while metadata and frames are read below.
            var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
            if (decoder == null)
                return imageFileMetaData;

            var metadataTypes = MetadataDefinitions.GetMetadataFromFormat(fileFormat);

            // Returns before AllData is created or any frame is read, so width and height stay 0.
            if (metadataTypes.Count == 0)
                return imageFileMetaData;

            // create values data..
            imageFileMetaData.AllData = new MetadataValues();

            var metadata = decoder.Metadata;
            if (metadata != null)
            {
                foreach (var type in metadataTypes)
                {
                    var values = new List<MetadataItemValue>();

                    foreach (var kvp in type.Value)
                    {
                        // Each query is tried on its own, so a failing read drops only that one
                        // value.
                        try
                        {
                            if (metadata.ContainsQuery(kvp.Value.Query) == false)
                                continue;

                            values.Add(MetadataValues.ReadMetaData(metadata, kvp.Value));
                        }
                        catch
                        {
                        }
                    }

                    // Types with no readable values are left out, so Values holds only non-empty
                    // groups.
                    if (values.Count > 0)
                        imageFileMetaData.AllData.Values.Add(type.Key, values);
                }
            }

            for (var itemIndex = 0; itemIndex < decoder.Frames.Count; itemIndex++)
            {
                var item = decoder.Frames[itemIndex];
                var frameMetadata = item.Metadata as BitmapMetadata;

                if (frameMetadata == null)
                    continue;

                // Size comes from frame 0 only, and only when that frame exposes BitmapMetadata,
                // because frames without it are skipped above.
                var frame = itemIndex == 0;
                if (frame == true)
                {
                    imageFileMetaData.Width = item.PixelWidth;
                    imageFileMetaData.Height = item.PixelHeight;
                }

                var subValues = new MetadataValues();
                foreach (var type in metadataTypes)
                {
                    var values = new List<MetadataItemValue>();

                    foreach (var kvp in type.Value)
                    {
                        try
                        {
                            if (frameMetadata.ContainsQuery(kvp.Value.Query) == false)
                                continue;

                            values.Add(MetadataValues.ReadMetaData(frameMetadata, kvp.Value));
                        }
                        catch
                        {
                        }
                    }

                    if (values.Count > 0)
                        subValues.Values.Add(type.Key, values);
                }

                // Sub-values are keyed by frame index, so the keys can have gaps where a frame had
                // nothing to read.
                if (subValues.Values.Count > 0)
                    imageFileMetaData.AllData.SubValues.Add(itemIndex, subValues);
            }

            return imageFileMetaData;
        }
    }
}
