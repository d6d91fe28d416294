/*
 * Builds a FileMetaData description of a file from its content and its file system timestamps.
 * Parse(string) opens the path read-only and hands the stream to Parse(Stream, FileInfo). That
 * overload asks FileAnalyzer for the format and picks one of three results: an unknown-file result
 * for content that is not an image or cannot be identified, a WPF decoder read for WPF-supported
 * images, or a size taken from the analyzer for other images. ReadImageMetaData rewinds the stream
 * and gathers values for format-specific metadata queries, both for the whole image and for each
 * frame, logging a failed query and moving on.
 */
using Ixviro.Media.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Media.Metadata;
using System.Windows.Media.Imaging;

namespace Ixviro.Media.IO.Parsers
{
    /// <summary>
    /// Holds no state; every call works only on the stream and FileInfo passed in.
    /// </summary>
    public static class FileMetaDataParser
    {
        #region Static methods

        /// <summary>
        /// Parses the specified file
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <returns>Parsed file</returns>
        public static FileMetaData Parse(string filePath)
        {
            //Create the file info
            var fileInfo = new FileInfo(filePath);

            //Parse the file
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                return Parse(stream, fileInfo);
        }

        /// <summary>
        /// Parses the specified stream
        /// </summary>
        /// <param name="stream">Stream to parse</param>
        /// <returns>Parsed stream</returns>
        public static FileMetaData Parse(Stream stream, FileInfo fileInfo)
        {
            // Stays null and is returned as is when no FileInfo is given.
            FileMetaData metaData = null;

            //Check if file info is supported
            //For example embedded streams have no meta data for file
            if (fileInfo == null)
                return metaData;

            // A null analyzer means the format could not be determined, which leads to the
            // unknown-file branch below.
            FileAnalyzer analyzer = FileAnalyzer.GetFileAnalyzerFromStream(stream, fileInfo);

            //Check if the stream could be determined
            if (analyzer != null)
            {
                // Null when the analyzer cannot report dimensions, so the image keeps the 0 x 0
                // size set below.
                var analyzerSizable = analyzer as ISizableFileAnalyzer;
                //Check for media type
                var metaType = analyzer.FormatInfo.MediaType;
                // A default Size is 0 x 0, so any dimension the analyzer cannot supply is reported
                // as zero.
                Size mediaSize = new Size();

                //Check if media file is supported
                if (metaType != MediaTypes.Image)
                {
                    //Undefined value
                    metaData = new UnknownFileMetaData(fileInfo.FullName,
                        analyzer.FormatInfo.Format);
                }
                //These images are all supported by WPF
                else if (analyzer.FormatInfo.IsWPFSupported)
                {
                    // The analyzer may have moved the stream position, so ReadImageMetaData seeks
                    // back to the start before decoding.
                    metaData = ReadImageMetaData(
                        stream,
                        fileInfo.FullName,
                        analyzer.FormatInfo.Format);
                }
                else
                {
                    // An analyzer that throws NotSupportedException or NotImplementedException for
                    // its size also leaves the image at 0 x 0.
                    if (analyzerSizable != null)
                        try
                        {
                            mediaSize = analyzerSizable.MediaSize;
                        }
                        catch (NotSupportedException) { }
                        catch (NotImplementedException) { }

                    // Without a decoder the frames cannot be counted, so the frame count is fixed
                    // at 1.
                    metaData = new ImageFileMetaData(
                        fileInfo.FullName,
                        analyzer.FormatInfo.Format,
                        mediaSize.Width,
                        mediaSize.Height,
                        1);
                }
            }
            else
            {
                // default(FileFormats) is the enum's zero value and marks the format as
                // undetermined.
                metaData = new UnknownFileMetaData(fileInfo.FullName, default(FileFormats));
            }

            // Every branch above assigns a non-null result, so the timestamps are copied onto any
            // result returned from here.
            metaData.LastAccessTime = fileInfo.LastAccessTime;
            metaData.CreationDate = fileInfo.CreationTime;

            //Return
            return metaData;
        }

        /// <summary>
        /// Reads the image meta data of all frames with a WPF decoder
        /// </summary>
        /// <param name="stream">Stream to read</param>
        /// <param name="fullName">Full name of the file</param>
        /// <param name="format">Format of the file</param>
        /// <returns>Image meta data</returns>
        private static ImageFileMetaData ReadImageMetaData(Stream stream, string fullName, FileFormats format)
        {
            // Width, height and frame count start at zero and stay that way if no decoder can be
            // created; AllData is then left unset.
            var metaData = new ImageFileMetaData(fullName, format, 0, 0, 0);
            // Needs a seekable stream; a stream that cannot seek throws here.
            stream.Seek(0L, SeekOrigin.Begin);

            //Try to get a decoder that will return all data
            BitmapDecoder decoder = null;
            try
            {
                // With BitmapCacheOption.None the decoder reads from the stream on demand, so the
                // stream must stay open while frames and metadata are read below.
                decoder = BitmapDecoder.Create(
                    stream,
                    BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.None);
            }
            catch (NotSupportedException) { }
            catch (NotImplementedException) { }

            // Only NotSupportedException and NotImplementedException are swallowed above; any
            // other exception from Create reaches the caller.
            if (decoder == null)
                return metaData;

            // A two-level collection: each outer entry is a named group, and each inner entry
            // carries a query path to look up.
            var metadataDefinitions = MetadataDefinitions.GetMetadataFromFormat(format);
            metaData.AllData = new MetadataValues();

            //Read the metadata of the whole image
            try
            {
                // When container-level metadata is null or not supported, only the per-frame
                // values below are collected.
                var currentMetaData = decoder.Metadata;
                if (currentMetaData != null)
                {
                    foreach (var definitions in metadataDefinitions)
                    {
                        IList<MetadataItemValue> values = new List<MetadataItemValue>();

                        foreach (var definitionGroup in definitions.Value)
                        {
                            try
                            {
                                // Checking ContainsQuery first avoids reading absent paths, and
                                // the try around each query lets one failing query be logged
                                // without losing the rest.
                                if (currentMetaData.ContainsQuery(definitionGroup.Value.Query))
                                    values.Add(MetadataValues.ReadMetaData(currentMetaData, definitionGroup.Value));
                            }
                            catch (Exception e)
                            {
                                LogManager.LogError(
                                    "Exception performing read operation",
                                    e,
                                    string.Format("Query: {0}, File: {1}", definitionGroup.Value.Query, fullName));
                            }
                        }

                        // A group with no matching queries adds no key, so AllData.Values holds
                        // only the groups that were found.
                        if (values.Count > 0)
                            metaData.AllData.Values.Add(definitions.Key, values);
                    }
                }
            }
            catch (NotSupportedException) { }
            catch (NotImplementedException) { }

            int frameIndex = 0;
            // Decoder frames are read in order; frameIndex tracks each frame's position in that
            // order.
            metaData.FrameCount = decoder.Frames.Count;

            //Iterate through all frames
            foreach (var frame in decoder.Frames)
            {
                //Take the image size from the first frame
                if (frameIndex == 0)
                {
                    // Only the first frame sets the size; for example, a two-frame image of 640 x
                    // 480 and 320 x 240 reports 640 x 480.
                    metaData.Width = frame.PixelWidth;
                    metaData.Height = frame.PixelHeight;
                }

                try
                {
                    //Get the metadata
                    var md = frame.Metadata as BitmapMetadata;

                    // The cast yields null for frame metadata that is not BitmapMetadata, and that
                    // frame adds no values.
                    if (md != null)
                    {
                        //Store frame values here
                        var frameValues = new MetadataValues();

                        foreach (var definitions in metadataDefinitions)
                        {
                            var values = new List<MetadataItemValue>();

                            foreach (var definitionGroup in definitions.Value)
                            {
                                try
                                {
                                    if (md.ContainsQuery(definitionGroup.Value.Query))
                                        values.Add(MetadataValues.ReadMetaData(md, definitionGroup.Value));
                                }
                                catch (Exception e)
                                {
                                    LogManager.LogError(
                                        "Exception performing read operation",
                                        e,
                                        string.Format("Frame: {0}, Query: {1}, File: {2}", frameIndex, definitionGroup.Value.Query, fullName));
                                }
                            }

                            if (values.Count > 0)
                                frameValues.Values.Add(definitions.Key, values);
                        }

                        // Frames without matches add no entry, so SubValues keys can skip numbers,
                        // for example 0 and 2 with nothing for 1.
                        if (frameValues.Values.Count > 0)
                            metaData.AllData.SubValues.Add(frameIndex, frameValues);
                    }
                }
                catch (NotSupportedException) { }
                catch (NotImplementedException) { }

                // Advances even after a caught exception, so the SubValues keys always match
                // decoder frame positions.
                frameIndex++;
            }

            return metaData;
        }

        #endregion
    }
}
