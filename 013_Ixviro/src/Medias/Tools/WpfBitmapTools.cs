/*
 * Static WPF imaging helpers that redraw bitmaps into new frames, re-encode image streams into a
 * chosen format with metadata, and write scaled preview files. Resize, CropResize and GetClone
 * share one pattern: they draw an ImageDrawing into a DrawingVisual, close the context, render the
 * visual into a RenderTargetBitmap and wrap the result as a BitmapFrame. ConvertBitmap decodes
 * every frame, takes an encoder from GetBitmapEncoder, and hands it to WriteMetaData.
 * WriteMetaData builds blocks from GetBitmapMetadata, fills them through MetadataValues, tags each
 * with the application name, and attaches them to the encoder globally or per frame.
 * GenerateImagePreview fits the first frame inside a size box with Resize and saves it, and
 * metadata errors are logged through LogManager rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Media;
using Ixviro.Media.Metadata;

namespace Ixviro.Medias.Tools
{
    public class WpfBitmapTools
    {


        #region Default

        /// <summary>
        /// Font paths are absolute file paths, read as file URIs.
        /// </summary>
        private const string MEDIA_FONTS = "file:///";

        /// <summary>
        /// Gets the font file.
        /// </summary>
        /// <param name="fontPath">The font path.</param>
        /// <returns>Typeface.</returns>
        public static Typeface GetTypefaceFromFontFile(string fontPath)
        {
            // The prefix and the path are joined into a file URI; the first typeface found in that
            // font file is returned, or null when it yields none.
            return Fonts.GetTypefaces(MEDIA_FONTS + fontPath).FirstOrDefault();
        }

        /// <summary>
        /// Resize and CropResize render at this DPI, so their output's pixel size equals the width
        /// and height given in device-independent units.
        /// </summary>
        public static readonly int WpfWorkingDPI = 96;
        #endregion

        #region Image Tools

        #region Frame

        /// <summary>
        /// Frames the resize.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns>BitmapFrame.</returns>
        public static BitmapFrame Resize(BitmapSource frame, int width, int height, BitmapScalingMode scalingMode)
        {

            // The whole frame is stretched into a width by height rectangle, so aspect ratio is
            // kept only if the caller computes matching sizes.
            var visual = new DrawingVisual();
            DrawingContext drawingContext;
            var drawingGroup = new DrawingGroup();

            // The scaling mode is set on the group so it applies when the ImageDrawing is
            // stretched at render time.
            RenderOptions.SetBitmapScalingMode(drawingGroup, scalingMode);
            drawingGroup.Children.Add(new ImageDrawing(frame, new Rect(0, 0, width, height)));

            drawingContext = visual.RenderOpen();
            drawingContext.DrawDrawing(drawingGroup);
            var resizedImage = new RenderTargetBitmap(width, height, WpfWorkingDPI, WpfWorkingDPI, PixelFormats.Default);
            // The context is closed before Render because a DrawingVisual's content is committed
            // only on Close; rendering earlier would give an empty bitmap.
            drawingContext.Close();
            resizedImage.Render(visual);
            // Wrapping in a BitmapFrame lets the result be added directly to an encoder's Frames.
            return BitmapFrame.Create(resizedImage);
        }

        /// <summary>
        /// The frame is first scaled to width by height, then shifted by the viewport origin, and
        /// only a viewport-sized bitmap is rendered, so the viewport is in scaled coordinates. For
        /// 1000x800 scaled to 500x400 with viewport (100, 50, 200, 100), the output is 200x100
        /// pixels covering x 100–300 and y 50–150 of the scaled image.
        /// </summary>
        public static BitmapFrame CropResize(BitmapSource frame, int width, int height, Rect viewport, BitmapScalingMode scalingMode)
        {

            var visual = new DrawingVisual();
            DrawingContext drawingContext;
            var drawingGroup = new DrawingGroup();

            RenderOptions.SetBitmapScalingMode(drawingGroup, scalingMode);
            drawingGroup.Children.Add(new ImageDrawing(frame, new Rect(0, 0, width, height)));
            drawingGroup.Transform = new TranslateTransform(-viewport.X, -viewport.Y);

            drawingContext = visual.RenderOpen();
            drawingContext.DrawDrawing(drawingGroup);
            // The viewport size is truncated to whole pixels, so fractional widths and heights are
            // dropped.
            var resizedImage = new RenderTargetBitmap((int)viewport.Width, (int)viewport.Height, WpfWorkingDPI, WpfWorkingDPI, PixelFormats.Default);
            drawingContext.Close();
            resizedImage.Render(visual);
            return BitmapFrame.Create(resizedImage);
        }

        /// <summary>
        /// The drawing uses the source's device-independent size while the target uses its pixel
        /// size and DPI, so the two match. A 960-pixel-wide frame at 192 DPI is 480 units wide, and
        /// a 192 DPI target maps those 480 units back to 960 pixels.
        /// </summary>
        public static BitmapFrame GetClone(BitmapSource frame)
        {
            var drawingGroup = new DrawingGroup();
            drawingGroup.Children.Add(new ImageDrawing(frame, new Rect(0, 0, frame.Width, frame.Height)));

            var visual = new DrawingVisual();
            var drawingContext = visual.RenderOpen();
            drawingContext.DrawDrawing(drawingGroup);
            var resizedImage = new RenderTargetBitmap(frame.PixelWidth, frame.PixelHeight, frame.DpiX, frame.DpiY, PixelFormats.Default);
            drawingContext.Close();
            resizedImage.Render(visual);
            return BitmapFrame.Create(resizedImage);
        }

        /// <summary>
        /// Unlike the other clone, the pixels are copied directly instead of being redrawn, so they
        /// stay the same while only the declared DPI changes.
        /// </summary>
        public static BitmapSource GetClone(BitmapSource source, double dpiX, double dpiY)
        {
            var width = source.PixelWidth;
            var height = source.PixelHeight;
            // This value is the byte length of one row, with bits rounded up to whole bytes. For a
            // width of 10: (10 * 32 + 7) / 8 = 40.
            var bytesPerPixel = (width * PixelFormats.Bgra32.BitsPerPixel + 7) / 8;
            var pixels = new byte[bytesPerPixel * height];
            // A source in another pixel format is converted to Bgra32 first, so the copied bytes
            // match the format they are declared as.
            var converted = source.Format == PixelFormats.Bgra32 ? source : new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            converted.CopyPixels(pixels, bytesPerPixel, 0);
            // Only the DPI changes; the pixel bytes are reused as Bgra32.
            return BitmapSource.Create(width, height, dpiX, dpiY, PixelFormats.Bgra32, null, pixels, bytesPerPixel);
        }

        #endregion

        #region ConvertBitmap

        /// <summary>
        /// Null is returned for a null stream, a failed decoder or an unsupported format. The
        /// returned stream is left positioned at its end after Save, so callers must rewind before
        /// reading.
        /// </summary>
        public static MemoryStream ConvertBitmap(Stream image, FileFormats format, FileMetaData metadata, string applicationName)
        {
            if (image == null)
                return null;

            // With BitmapCacheOption.None, frames are decoded from the stream on demand, so the
            // input stream must stay open until encoder.Save completes.
            var decoder = BitmapDecoder.Create(image, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
            if (decoder == null)
                return null;

            var encoder = GetBitmapEncoder(format);

            if (encoder == null)
                return null;

            var stream = new MemoryStream();

            foreach (var frame in decoder.Frames)
                encoder.Frames.Add(frame);

            // Without metadata, WriteMetaData is skipped entirely, so its clearing path is not
            // reached and frames keep the metadata they were decoded with.
            if (metadata is null)
            {
                encoder.Save(stream);
                return stream;
            }

            WriteMetaData(metadata, encoder, format, applicationName);
            encoder.Save(stream);

            return stream;
        }

        /// <summary>
        /// Five formats map to built-in WPF encoders, with Jpeg fixed at quality 100. Any other
        /// format is looked up by its WIC container GUID, and a null GUID yields null.
        /// </summary>
        public static BitmapEncoder GetBitmapEncoder(FileFormats format)
        {
            Guid? guid;
            switch (format)
            {
                case FileFormats.Bitmap: return new BmpBitmapEncoder();
                case FileFormats.Gif: return new GifBitmapEncoder();
                case FileFormats.Jpeg: return new JpegBitmapEncoder { QualityLevel = 100 };
                case FileFormats.Png: return new PngBitmapEncoder();
                case FileFormats.Tiff: return new TiffBitmapEncoder();
                default:
                    guid = FileFormat.Get(format).WicCodecContainerFormat;
                    break;
            }

            if (guid == null)
                return null;

            BitmapEncoder encoder = null;
            // Creation failures are swallowed so that a missing codec results in null instead of
            // an exception.
            try
            {
                encoder = BitmapEncoder.Create(guid.Value);
            }
            catch { }
            // An encoder whose type name contains "Null" is treated as unavailable and also gives
            // null.
            if (encoder == null || encoder.GetType().Name.Contains("Null"))
            {
                return null;
            }
            return encoder;
        }

        #endregion

        #region Meta Data

        /// <summary>
        /// Writing runs in three stages: clearing when there is nothing to write, the main values
        /// as one global block, and the sub values as per-frame blocks keyed by frame index.
        /// </summary>
        public static void WriteMetaData(FileMetaData metadata, BitmapEncoder encoder, FileFormats format, string applicationName)
        {
            if (encoder == null)
                return;

            // When there is nothing to write, global metadata is replaced by an empty block of the
            // format where supported. Frames are rebuilt with null metadata where per-frame
            // metadata is supported, keeping thumbnails and color contexts, and the method
            // returns.
            if (metadata == null || metadata.AllData is null || metadata.AllData.Values.Count + metadata.AllData.SubValues.Count == 0)
            {
                var meta_location = FileFormat.Get(format).MetaDataLocation;


                try
                {
                    if (meta_location.HasFlag(MetaDataSupports.Global))
                    {
                        encoder.Metadata = GetBitmapMetadata(format);
                    }
                    if (meta_location.HasFlag(MetaDataSupports.ByFrame))
                    {
                        // Rebuilt frames are collected first because encoder.Frames is cleared
                        // before they are added back.
                        var frames = new List<BitmapFrame>();
                        foreach (BitmapFrame frame in encoder.Frames)
                            frames.Add(BitmapFrame.Create(frame.Clone(), frame.Thumbnail, null, frame.ColorContexts));

                        encoder.Frames.Clear();
                        foreach (var frame in frames)
                            encoder.Frames.Add(frame);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogError("Error on Writing Metadata Frames", ex, "WpfBitmapTools.cs");
                }
                return;
            }

            #region MAIN

            // Every item of every Values entry goes into one shared block. A failing item is
            // logged and skipped, so the remaining items are still written.
            if (metadata.AllData.Values.Count > 0)
            {
                var FirstMeta = GetBitmapMetadata(format);


                foreach (var _metaItem in metadata.AllData.Values)
                {

                    if (_metaItem.Value.Count > 0)
                    {
                        foreach (var item in _metaItem.Value)
                        {

                            try
                            {
                                MetadataValues.WriteMetaData(FirstMeta, item);
                            }
                            catch (Exception ex)
                            {
                                LogManager.LogError("Error On Write Markup Meta Data To Image", ex, string.Format("Value : {0} ,MetaProperty : {1} , Query : {2}  , Path : {3}", item.Value, item.Definition.MetaProperty, item.Definition.Query, metadata.OriginalPath));
                            }
                        }
                    }

                }

                // The application name is set on the block before it is attached to the encoder.
                WriteProgramNameMetaData(FirstMeta, applicationName);

                try
                {
                    // A failed assignment is only logged, and the per-frame stage below still
                    // runs.
                    encoder.Metadata = FirstMeta;

                }
                catch (Exception ex)
                {
                    LogManager.LogError("Error On Write Main Meta Data To Image", ex, "Image path : " + metadata.OriginalPath);
                }
            }
            #endregion

            #region SUB

            // Keys index encoder frames, and keys at or past the frame count are skipped. With two
            // frames, key 2 is ignored because 2 <= 2.
            if (metadata.AllData.SubValues.Count > 0)
                foreach (var _metaItem in metadata.AllData.SubValues)
                {
                    if (encoder.Frames.Count <= _metaItem.Key)
                        continue;

                    // A fresh block for each frame keeps one frame's values from leaking into
                    // another.
                    var Meta = GetBitmapMetadata(format);

                    foreach (var _metaOfTheMeta in _metaItem.Value.Values)
                    {
                        if (_metaOfTheMeta.Value.Count > 0)
                        {
                            foreach (var item in _metaOfTheMeta.Value)
                            {
                                try
                                {
                                    MetadataValues.WriteMetaData(Meta, item);
                                }
                                catch (Exception ex)
                                {
                                    LogManager.LogError("Error On Write Sub Meta Data To Image", ex, string.Format("Value : {0} ,MetaProperty : {1} , Markup Type : {2}  , Query : {3}  , Path : {4}", item.Value, item.Definition.MetaProperty, _metaItem.Key, item.Definition.Query, metadata.OriginalPath));
                                }


                            }
                        }
                    }
                    WriteProgramNameMetaData(Meta, applicationName);

                    // The existing frame is wrapped in a new BitmapFrame carrying the new block
                    // with its thumbnail and color contexts kept, then replaced at the same index.
                    var newFrame = BitmapFrame.Create(encoder.Frames[_metaItem.Key], encoder.Frames[_metaItem.Key].Thumbnail, Meta, encoder.Frames[_metaItem.Key].ColorContexts);

                    try
                    {
                        encoder.Frames[_metaItem.Key] = newFrame;
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError("Error On Write Frame Meta Data To Image", ex, string.Format("Frame Number : {0} , Path : {1}", _metaItem.Key, metadata.OriginalPath));
                    }
                }
            #endregion
        }

        public static BitmapMetadata GetBitmapMetadata(FileFormats fileFormat)
        {
            // Each format gets an empty metadata block of its container (WIC's short name), under
            // which the definitions' queries are written. Other formats have no block, so null is
            // returned.
            var containerFormat = "";
            switch (fileFormat)
            {
                case FileFormats.Gif: containerFormat = "gif"; break;
                case FileFormats.Jpeg: containerFormat = "jpg"; break;
                case FileFormats.Png: containerFormat = "png"; break;
                case FileFormats.Tiff: containerFormat = "tiff"; break;
                default: return null;
            }
            return new BitmapMetadata(containerFormat);
        }


        /// <summary>
        /// Errors from the setter, including a null block, are logged instead of thrown, so a
        /// missing application name never stops encoding.
        /// </summary>
        public static void WriteProgramNameMetaData(BitmapMetadata metadata, string applicationName)
        {
            try
            {
                metadata.ApplicationName = applicationName;
            }
            catch (Exception ex)
            {
                LogManager.LogError("Error On Write Application Information To Metadata", ex, "Wpf Write ProgramName");
            }
        }

        /// <summary>
        /// Destination pixels are converted from the original's first color profile to the
        /// destination's own first profile. When the destination has no profile, a context built
        /// from its pixel format is used instead. The destination is returned unchanged when the
        /// original is null or has no profiles, null is returned when the destination is null, and
        /// the output keeps the destination's pixel format.
        /// </summary>
        public static BitmapFrame ApplyOriginalColorContexts(BitmapFrame originalFrame, BitmapFrame destinationFrame)
        {
            if (originalFrame == null)
                return destinationFrame;

            if (destinationFrame == null)
                return null;

            if (originalFrame.ColorContexts == null || originalFrame.ColorContexts.Count == 0)
                return destinationFrame;

            ColorContext destinationContext = null;

            if (destinationFrame.ColorContexts != null && destinationFrame.ColorContexts.Count > 0)
                destinationContext = destinationFrame.ColorContexts[0];

            if (destinationContext == null)
                destinationContext = new ColorContext(destinationFrame.Format);

            return BitmapFrame.Create(new ColorConvertedBitmap(destinationFrame, originalFrame.ColorContexts[0], destinationContext, destinationFrame.Format));
        }

        #endregion

        #endregion
        #region Image Preview  


        /// <summary>
        /// Generates the preview.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="size">The image max size.</param>
        /// <param name="path">The save path</param>
        public static void GenerateImagePreview(string file, Size size, string path, FileFormats outputFormat)
        {
            var encoder = GetBitmapEncoder(outputFormat);

            // The resized frame is rendered into a new bitmap inside this block, so encoding after
            // the input file closes no longer needs that file.
            using (var inputStream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                var decoder = BitmapDecoder.Create(inputStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                var frame = decoder.Frames.FirstOrDefault();
                // An image without frames returns early, and no output file is created.
                if (frame is null)
                    return;

                int width;
                int height;

                // The side that limits the fit is fitted to the size box, and the other side is
                // scaled in proportion. For 4000x3000 into 200x200 this gives 200x150, and
                // 3000x4000 gives 150x200. Square images take the height branch in a square box.
                if (frame.PixelWidth * size.Height > frame.PixelHeight * size.Width)
                {
                    width = (int)size.Width;
                    height = (int)(frame.PixelHeight * size.Width / frame.PixelWidth);
                }
                else
                {
                    width = (int)(frame.PixelWidth * size.Height / frame.PixelHeight);
                    height = (int)size.Height;
                }

                // Math.Max keeps truncated sides at least one pixel. 5000x10 into 200x200 gives a
                // height of 10 * 200 / 5000 = 0.4, which truncates to 0 and becomes 1.
                var decodedImg = Resize(frame, Math.Max(1, width), Math.Max(1, height), BitmapScalingMode.HighQuality);

                encoder.Frames.Add(decodedImg);
            }

            // FileMode.Create overwrites any existing file at the preview path.
            using var stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            encoder.Save(stream);
        }
        #endregion

    }
}
