/*
 * Resizes, clones, re-encodes and previews bitmaps with WPF imaging, and writes metadata into
 * encoders. Resize and the frame overload of GetClone draw a frame into a DrawingVisual and render
 * it into a RenderTargetBitmap. GenerateImagePreview fits the first decoded frame into a box,
 * passes it through Resize and saves it with an encoder from GetBitmapEncoder. ConvertBitmap
 * copies all decoded frames into such an encoder and, when metadata is given, calls WriteMetaData
 * to attach container-level and per-frame metadata before saving to memory.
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
using Ixviro.Core.Exceptions;
using Ixviro.Core.Tools;
using Ixviro.Media.Metadata;
using Ixviro.Media.WIC;

namespace Ixviro.Medias.Tools
{
    public class WpfBitmapTools
    {
        /// <summary>
        /// At 96 DPI one WPF device-independent unit is one pixel, so Resize renders exactly width
        /// by height pixels.
        /// </summary>
        public static readonly int WpfWorkingDPI = 96;

        public static Typeface GetTypefaceFromFontFile(string fontPath)
        {
            return Fonts.GetTypefaces("file:///" + fontPath).FirstOrDefault();
        }

        /// <summary>
        /// Stretches the frame into a width by height rectangle without keeping its aspect ratio;
        /// the scaling mode set on the drawing group chooses the resampling, and the result is a
        /// new frame rendered at 96 DPI.
        /// </summary>
        public static BitmapFrame Resize(BitmapFrame frame, int width, int height, BitmapScalingMode scalingMode)
        {
            DrawingGroup drawingGroup = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(drawingGroup, scalingMode);
            drawingGroup.Children.Add(new ImageDrawing(frame, new Rect(0, 0, width, height)));
            DrawingVisual drawingVisual = new DrawingVisual();

            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawDrawing(drawingGroup);

            RenderTargetBitmap resizedImage = new RenderTargetBitmap(width, height, WpfWorkingDPI, WpfWorkingDPI, PixelFormats.Default);


            // A visual's content is set when its drawing context closes, so Close has to come
            // before Render or an empty visual is rendered.
            drawingContext.Close();
            resizedImage.Render(drawingVisual);
            BitmapFrame frameX = BitmapFrame.Create(resizedImage);
            return frameX;
        }

        /// <summary>
        /// Draws the frame at its size in device-independent units and renders it at its own pixel
        /// size and DPI, so the two cancel out. For example, 200 pixels at 192 DPI is 100 units
        /// wide, and a 200-pixel target at 192 DPI covers exactly those 100 units.
        /// </summary>
        public static BitmapFrame GetClone(BitmapFrame frame)
        {
            DrawingGroup drawingGroup = new DrawingGroup();
            drawingGroup.Children.Add(new ImageDrawing(frame, new Rect(0, 0, frame.Width, frame.Height)));
            DrawingVisual drawingVisual = new DrawingVisual();

            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawDrawing(drawingGroup);

            RenderTargetBitmap result = new RenderTargetBitmap(frame.PixelWidth, frame.PixelHeight, frame.DpiX, frame.DpiY, PixelFormats.Default);


            drawingContext.Close();
            result.Render(drawingVisual);
            BitmapFrame frameX = BitmapFrame.Create(result);
            return frameX;
        }

        /// <summary>
        /// The stride assumes 4 bytes per pixel and the result is declared as Bgra32. For example,
        /// a width of 100 gives a stride of 400. A source stored in another pixel format is
        /// converted to Bgra32 before copying.
        /// </summary>
        public static BitmapSource GetClone(BitmapSource source, double dpiX, double dpiY)
        {
            int width = source.PixelWidth;
            int height = source.PixelHeight;
            int stride = width * 4;
            byte[] bits = new byte[stride * height];
            BitmapSource converted = source.Format == PixelFormats.Bgra32 ? source : new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            converted.CopyPixels(bits, stride, 0);
            // The copy keeps the pixels but takes the given DPI, so its size in units changes: 400
            // pixels at 192 DPI is 200 units wide.
            return BitmapSource.Create(width, height, dpiX, dpiY, PixelFormats.Bgra32, null, bits, stride);
        }

        /// <summary>
        /// Re-encodes every frame of image into format and returns a new memory stream whose
        /// position is not reset after Save. A null image or a format with no encoder gives null.
        /// PreservePixelFormat keeps the source pixel format. With no cache the decoder reads
        /// pixels from image on demand, so image must stay open until Save runs, which happens
        /// before this method returns.
        /// </summary>
        public static MemoryStream ConvertBitmap(Stream image, FileFormats format, FileMetaData metadata, string applicationName)
        {

            if (image == null) return null;
            BitmapDecoder decoder = BitmapDecoder.Create(image, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
            if (decoder == null) return null;
            BitmapEncoder encoder = GetBitmapEncoder(format);
            if (encoder == null) return null;
            MemoryStream result = new MemoryStream();
            foreach (BitmapFrame frame in decoder.Frames)
            {
                encoder.Frames.Add(frame);
            }
            if (metadata != null)
            {
                WriteMetaData(metadata, encoder, format, applicationName);
            }
            encoder.Save(result);
            return result;
        }

        /// <summary>
        /// Builds a fresh WPF encoder on each call, with JPEG at quality 100; formats other than
        /// the five listed, such as Ico, give null.
        /// </summary>
        public static BitmapEncoder GetBitmapEncoder(FileFormats format)
        {
            switch (format)
            {
                case FileFormats.Bmp:
                    return new BmpBitmapEncoder();
                case FileFormats.Gif:
                    return new GifBitmapEncoder();
                case FileFormats.Jpeg:
                    JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
                    jpgEncoder.QualityLevel = 100;
                    return jpgEncoder;
                case FileFormats.Png:
                    return new PngBitmapEncoder();
                case FileFormats.Tiff:
                    return new TiffBitmapEncoder();
            }
            return null;
        }

        /// <summary>
        /// Writes metadata into the encoder in two passes. Values go into one BitmapMetadata that
        /// is set as the encoder's container-level metadata. Each SubValues entry is keyed by frame
        /// index and replaces that frame with a copy carrying its own metadata. Every group with at
        /// least one item also gets applicationName written under each ApplicationName property
        /// definition for its key. Each single write has an empty catch, so a failing item or
        /// assignment is skipped and the rest still run.
        /// </summary>
        public static void WriteMetaData(FileMetaData metadata, BitmapEncoder encoder, FileFormats format, string applicationName)
        {
            // Nothing is written when Values and SubValues are both empty.
            if (encoder == null || metadata == null || metadata.AllData == null || metadata.AllData.Values.Count + metadata.AllData.SubValues.Count == 0)
            {
                return;
            }
            string containerPath = string.Empty;
            // The query root depends on the format; Bmp and any format without a case return here
            // with nothing written.
            switch (format)
            {
                case FileFormats.Gif:
                    containerPath = "/commentext";
                    break;
                case FileFormats.Jpeg:
                    containerPath = "/app1/ifd";
                    break;
                case FileFormats.Png:
                    containerPath = "/mtprofoile/ProfileHeader";
                    break;
                case FileFormats.Tiff:
                    containerPath = "/ifd";
                    break;
                default:
                    return;
            }
            if (metadata.AllData.Values.Count > 0)
            {
                BitmapMetadata windowsMetaData = new BitmapMetadata(containerPath);

                foreach (var type in metadata.AllData.Values)
                {
                    // Groups without items are skipped entirely, so they do not get the
                    // application name either.
                    if (type.Value.Count > 0)
                    {
                        foreach (var item in type.Value)
                        {
                            try
                            {
                                MetadataValues.WriteMetaData(windowsMetaData, item);
                            }
                            catch { }
                        }
                        IList<MetadataItemDefinition> list = MetadataDefinitions.GetPropertyDefinitions(type.Key, MetadataDefinitions.CommonProperties.ApplicationName);

                        foreach (var property in list)
                        {
                            try
                            {
                                MetadataValues.WriteMetaData(windowsMetaData, new MetadataItemValue() { Definition = property, Value = applicationName });
                            }
                            catch { }
                        }

                    }
                }
                // A failure in this assignment is swallowed, which leaves the encoder with only
                // the per-frame metadata that follows.
                try
                {
                    encoder.Metadata = windowsMetaData;
                }
                catch { }

            }
            if (metadata.AllData.SubValues.Count > 0)
            {
                foreach (var sub in metadata.AllData.SubValues)
                {
                    // Indices beyond the frame count are ignored. For example, with two frames,
                    // SubValues keys 0 and 3 update frame 0 and skip key 3.
                    if (encoder.Frames.Count > sub.Key)
                    {
                        BitmapMetadata windowsMetaData = new BitmapMetadata(containerPath);

                        foreach (var type in sub.Value.Values)
                        {
                            if (type.Value.Count > 0)
                            {
                                foreach (var item in type.Value)
                                {
                                    try
                                    {
                                        MetadataValues.WriteMetaData(windowsMetaData, item);
                                    }
                                    catch { }
                                }

                                IList<MetadataItemDefinition> list = MetadataDefinitions.GetPropertyDefinitions(type.Key, MetadataDefinitions.CommonProperties.ApplicationName);

                                foreach (var property in list)
                                {
                                    try
                                    {
                                        MetadataValues.WriteMetaData(windowsMetaData, new MetadataItemValue() { Definition = property, Value = applicationName });
                                    }
                                    catch { }
                                }

                            }
                        }
                        // Creating the frame from the existing frame, thumbnail and color contexts
                        // keeps the pixels and changes only the metadata.
                        var bitmapFrame = BitmapFrame.Create(encoder.Frames[sub.Key], encoder.Frames[sub.Key].Thumbnail, windowsMetaData, encoder.Frames[sub.Key].ColorContexts);
                        try
                        {
                            encoder.Frames[sub.Key] = bitmapFrame;
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a preview of the first frame of file to path, fitted inside size with its aspect
        /// ratio kept. Resizing happens inside the using block because the uncached decoder still
        /// reads from the open file, and path is opened only after that. When the file has no
        /// frames, the method returns without creating path.
        /// </summary>
        public static void GenerateImagePreview(string file, Size size, string path, FileFormats outputFormat)
        {
            BitmapEncoder encoder = GetBitmapEncoder(outputFormat);
            using (FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Open, FileAccess.Read))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                var source1 = decoder.Frames.FirstOrDefault();
                if (source1 == null) return;
                int newWidth = 0, newHeight = 0;

                // The limiting side takes the box size and the other side is scaled to match:
                // 3000x1000 into 300x200 compares 600000 with 300000 and gives 300x100.
                if (source1.PixelWidth * size.Height > source1.PixelHeight * size.Width)
                {
                    newWidth = (int)size.Width;
                    newHeight = (int)(source1.PixelHeight * size.Width / source1.PixelWidth);
                }
                else
                {
                    newWidth = (int)(source1.PixelWidth * size.Height / source1.PixelHeight);
                    newHeight = (int)size.Height;
                }

                // Math.Max keeps each side at least one pixel: 10000x10 into 200x200 gives 200 by
                // 0.2, which truncates to 0 and is raised to 1.
                var requestedFrame = Resize(source1, Math.Max(1, newWidth), Math.Max(1, newHeight), BitmapScalingMode.HighQuality);
                encoder.Frames.Add(requestedFrame);
            }
            using (FileStream fs2 = new System.IO.FileStream(path, System.IO.FileMode.Create, FileAccess.Write))
            {
                encoder.Save(fs2);
            }
        }
    }
}
