/*
 * Resizes each frame of an image file to the size set by the ResizeOperationInfo parameters, then
 * writes the result to a destination path, or back over the source when no destination is given.
 * There are two backends. The WIC path copies the file into memory, scales every frame with a COM
 * bitmap scaler, encodes into an in-memory stream and then writes that stream out. The WPF path
 * uses BitmapDecoder, WpfBitmapTools and an encoder. Both entry points try WIC first and fall back
 * to WPF with color profiles ignored. GetNewFrameSize decides each frame's size or skips the
 * frame, and a file with no frames left is copied unchanged and reported as Skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Media;
using Ixviro.Media.WIC;
using Ixviro.Medias.Tools;

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
    /// <summary>
    /// Resize operator built on OperatorBase, with a public Resize method for callers that pick
    /// their own destination and the engine's ProcessFileInternal override for in-place work.
    /// </summary>
    public class ResizeOperator : OperatorBase
    {
        /// <summary>
        /// Picks the backend in both entry points; because it is initialized to true, the WPF
        /// backend only runs from the catch blocks as a fallback.
        /// </summary>
        private static readonly Boolean IsWicEnabled = true;

        /// <summary>
        /// The `as` cast yields null if the stored parameters are of another type; the constructor
        /// always passes a ResizeOperationInfo, so every method below dereferences this without a
        /// check.
        /// </summary>
        public ResizeOperationInfo Parameters => base.Parameters as ResizeOperationInfo;

        /// <summary>
        /// Creates a new instance of ResizeOperator class.
        /// </summary>
        /// <param name="operationInfo">Operation parameters</param>
        public ResizeOperator(ResizeOperationInfo operationInfo) : base(operationInfo) { }

        /// <summary>
        /// Resizes the speciefied image file and returns processing informations.
        /// </summary>
        /// <param name="file">Source file to be resized</param>
        /// <param name="destination">Destination file</param>
        /// <param name="context">Execution context</param>
        /// <returns>Execution result</returns>
        public ExecutionStates Resize(EngineFileMetaInfo file, String destination, EngineContext context = null)
        {
            // Callers may omit the context; a fresh EngineContext is substituted so neither
            // backend receives null.
            if (context == null) context = new EngineContext();

            try
            {
                return IsWicEnabled
                    ? ProcessFileInternalWithWIC(file, context, destination).ExecutionState
                    : ProcessFileInternalWithWPF(file, context, destination, false).ExecutionState;
            }
            catch
            {
                // Unlike ProcessFileInternal, this fallback runs for any failure and any source
                // format, with color profiles ignored; an exception thrown by the WPF attempt
                // itself propagates to the caller.
                return ProcessFileInternalWithWPF(file, context, destination, true).ExecutionState;
            }
        }

        /// <summary>
        /// Resizes the speciefied image file and returns processing informations.
        /// </summary>
        /// <param name="file">Source file to be resized</param>
        /// <param name="context">Execution context</param>
        /// <returns>Execution result</returns>
        protected override FileProcessingResults ProcessFileInternal(EngineFileMetaInfo file, EngineContext context)
        {
            try
            {
                return IsWicEnabled
                    ? ProcessFileInternalWithWIC(file, context, null)
                    : ProcessFileInternalWithWPF(file, context, null, false);
            }
            catch (Exception)
            {
                // Check, if file is a JPEG and try to use WPF backend, instead
                if (file.Format.Format == FileFormats.Jpeg)
                {
                    // Only JPEG sources get the WPF retry with color profiles ignored; the format
                    // checked is the source format, not the output format chosen later.
                    return ProcessFileInternalWithWPF(file, context, null, true);
                }

                // Other formats rethrow the original exception with its stack trace, which from
                // the WIC path is a WrappedErrorException.
                throw;
            }
        }

        /// <summary>
        /// Resizes the speciefied image file and returns processing informations.
        /// </summary>
        /// <param name="file">Source file to be resized</param>
        /// <param name="context">Execution context</param>
        /// <param name="destination">Destination file</param>
        /// <returns>Execution result</returns>
        protected FileProcessingResults ProcessFileInternalWithWIC(EngineFileMetaInfo file, EngineContext context, string destination)
        {
            FileProcessingResults result = new FileProcessingResults();
            // An empty or null destination means overwriting the source; this works because the
            // whole source is copied into memory before anything is written.
            if (String.IsNullOrEmpty(destination)) destination = file.FullName;

              var processingFormat = GetOutputFormatEncoder(file.Format.Format);

              // Every COM object created below is added here so the finally block can release all
              // of them, whether the method returns, skips or throws.
              var executionCache = new List<object>();
              var framesCount = 0;
              try
              {
                  var wicFactory = new WICImagingFactory() as IWICComponentFactory;
                  executionCache.Add(wicFactory);

                  // The object held in decoder is what GetBitmapEncoder returns for the output
                  // format; it is initialized on the output stream and receives each new frame, so
                  // it acts as the encoder.
                  var decoder = WICBitmapTools.GetBitmapEncoder(wicFactory, processingFormat);
                  executionCache.Add(decoder);

                  // Create new managed file stream
                  using (var inputFileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                  using (var memoryStream = new MemoryStream())
                  {
                      inputFileStream.CopyTo(memoryStream);
                      // Closing the file right after the copy releases the handle early, so the
                      // same path can be recreated for writing once encoding finishes.
                      inputFileStream.Close();

                      // Read image file data
                      var frames = WICBitmapTools.GetBitmapFramesFromStream(wicFactory, memoryStream, executionCache);

                      #region Encoding to MemoryStream

                      // Use MemoryStream ... we prevent to lock the main file (OutStream)
                      // It is also needed for CPU multi-threading. Because it is possible, to read
                      // the source file, and after processing, to lock it for writing in same
                      // context, too. (Because of the scope definitions)

                      using (var outStream = new MemoryIStream())
                      {
                          // The encoder writes into the in-memory COM stream; the destination file
                          // is only opened after all frames are committed.
                          decoder.Initialize(outStream, WICBitmapEncoderCacheOption.WICBitmapEncoderNoCache);

                          foreach (var frame in frames)
                          {
                              uint width = 0, height = 0;
                              frame.GetSize(out width, out height);

                              Size? newFrameSize = GetNewFrameSize(new Size(width, height));
                              if (newFrameSize == null)
                              {
                                  // Skipped frames never reach CreateNewFrame, so they are missing
                                  // from the output and do not increase framesCount.
                                  continue;
                              }

                              IWICColorContext[] contextes = null;
                              uint contextesCount = 0;

                              try
                              {
                                  // Two-call pattern: the first call, with a count of 0 and a null
                                  // array, returns how many color contexts the frame has; the
                                  // array is then filled with factory-created contexts and passed
                                  // to the second call.
                                  contextesCount = frame.GetColorContexts(0, contextes);

                                  if (contextesCount > 0)
                                  {
                                      contextes = new IWICColorContext[contextesCount];

                                      for (int i = 0; i < contextesCount; i++)
                                      {
                                          contextes[i] = wicFactory.CreateColorContext();
                                          executionCache.Add(contextes[i]);
                                      }

                                      frame.GetColorContexts(contextesCount, contextes);
                                  }
                              }
                              catch { };

                              IPropertyBag2[] encodingProperty = new IPropertyBag2[1];
                              IWICBitmapFrameEncode wicframeEncode;
                              // CreateNewFrame fills the one-element array with the property bag
                              // that Initialize needs; the new frame encoder is cached for release
                              // like every other COM object.
                              decoder.CreateNewFrame(out wicframeEncode, encodingProperty);
                              executionCache.Add(wicframeEncode);
                              framesCount++;

                              var encodingPropertyBag = encodingProperty[0];
                              executionCache.Add(encodingPropertyBag);

                              wicframeEncode.Initialize(encodingPropertyBag);
                              if (contextesCount > 0) wicframeEncode.SetColorContexts(contextesCount, contextes);

                              double viewportWidth = newFrameSize.Value.Width;
                              double viewportHeight = newFrameSize.Value.Height;
                              WICRect outputRectangle = null;

                              // OuterFramed encodes a frame the size of the box, while the scaler
                              // produces the larger covering size; the rectangle chooses which
                              // part of the scaled image is kept. In other modes the rectangle
                              // stays null and the whole scaled frame is written.
                              if (Parameters.ResizingMode == ResizeOperationInfo.ResizingModes.OuterFramed)
                              {
                                  viewportWidth = Parameters.GetPixelWidth(width);
                                  viewportHeight = Parameters.GetPixelHeight(height);

                                  Point outputFrameLocation = GetCropRectangleLocation(new Size(viewportWidth, viewportHeight), (Size)newFrameSize);

                                  // Casts truncate. For a 1333x1000 scaled frame in a 1000x1000
                                  // box with Center crop, X = (int)166.5 = 166 and Y = 0.
                                  outputRectangle = new WICRect()
                                  {
                                      Width = (Int32)viewportWidth,
                                      Height = (Int32)viewportHeight,
                                      X = (Int32)outputFrameLocation.X,
                                      Y = (Int32)outputFrameLocation.Y,
                                  };
                              }

                              // The encoder's frame size must equal the region WriteSource
                              // supplies: the box in OuterFramed mode, otherwise the new frame
                              // size.
                              wicframeEncode.SetSize((uint)viewportWidth, (uint)viewportHeight);

                              var scaler = wicFactory.CreateBitmapScaler();
                              executionCache.Add(scaler);

                              scaler.Initialize(frame, (uint)newFrameSize.Value.Width, (uint)newFrameSize.Value.Height, GetWICBitmapInterpolationMode(Parameters.InterpolationMode));

                              // WriteSource pulls pixels through the scaler, restricted to
                              // outputRectangle when it is set; each frame is committed before the
                              // next is created.
                              wicframeEncode.WriteSource(scaler, outputRectangle);
                              wicframeEncode.Commit();
                          }

                          // The encoder is only committed, and the destination only opened, when
                          // at least one frame was encoded, so an all-skipped file never truncates
                          // the destination.
                          if (framesCount > 0)
                          {
                              decoder.Commit();

                              outStream.Seek(0, SeekOrigin.Begin);
                              using (var fstream = new FileStream(destination, FileMode.Create, FileAccess.Write))
                              {
                                  // FileMode.Create truncates or replaces the destination; the
                                  // buffer length is cast to Int32, so output is limited to
                                  // int-sized buffers.
                                  fstream.Write(outStream.ToArray(), 0, (Int32)outStream.Length);
                              }
                          }
                      }

                      #endregion

                      if (framesCount == 0)
                      {
                          // When every frame was skipped, the source is copied to a separate
                          // destination so the output still exists; the file format is not updated
                          // in this case.
                          if (destination != file.FullName) File.Copy(file.FullName, destination, true);

                          result.ExecutionState = ExecutionStates.Skipped;
                          // This return still runs the finally block, so the cached COM objects
                          // are released here too.
                          return result;
                      }
                  }
              }
              catch (Exception ex)
              {
                  // Every WIC failure, including a failing input file, is rethrown wrapped; the
                  // ProcessingFormat entry records the source format, not the chosen output
                  // format.
                  throw new WrappedErrorException($"Failed to process file: {file.FullName}", "e3829f89-54a9-4cf0-9cc8-b898ea8096f9", ex)
                  {
                      Data =
                    {
                        { "FileName", file.FullName },
                        { "ProcessingFormat", file.Format.Format },
                        { "Destination", destination },
                    }
                  };
              }
              finally
              {
                  // Releases every COM object collected above, whichever way the try block exits.
                  WICBitmapTools.FreeComObjectList(executionCache);
              }

            // Update encoding info
            file.File.Format = FileFormat.Get(processingFormat);

            // Success is only reached after the encoded bytes were written and the file's format
            // was set to the output format.
            result.ExecutionState = ExecutionStates.Success;
            return result;
        }

        /// <summary>
        /// Resizes the speciefied image file and returns processing informations.
        /// </summary>
        /// <param name="file">Source file to be resized</param>
        /// <param name="context">Execution context</param>
        /// <param name="destination">Destination file</param>
        /// <param name="isColorProfileIgnore">Marks if the original color context should be ignored</param>
        /// <returns>Execution result</returns>
        protected FileProcessingResults ProcessFileInternalWithWPF(EngineFileMetaInfo file, EngineContext context, String destination, Boolean isColorProfileIgnore)
        {
            FileProcessingResults result = new FileProcessingResults();
            // Same rule as the WIC path: an empty destination overwrites the source.
            if (String.IsNullOrEmpty(destination)) destination = file.FullName;

            // Process file
            var processingFormat = GetOutputFormatEncoder(file.Format.Format);
            var encoder = WpfBitmapTools.GetBitmapEncoder(processingFormat);
            // The input stream stays open for the whole frame loop because the decoder uses
            // BitmapCacheOption.None and reads frames from the stream on demand.
            using (var inputFileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
            {
                // PreservePixelFormat keeps the source pixel format; in fallback mode
                // IgnoreColorProfile is added so a color profile that made the WIC attempt fail is
                // skipped.
                var decoder = BitmapDecoder.Create(inputFileStream,
                    isColorProfileIgnore
                        ? BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile
                        : BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.None);

                foreach (var frame in decoder.Frames)
                {
                    Size? newFrameSize = GetNewFrameSize(new Size(frame.Width, frame.Height));
                    if (newFrameSize == null)
                    {
                        continue;
                    }

                    BitmapFrame outFrame;

                    if (Parameters.ResizingMode == ResizeOperationInfo.ResizingModes.OuterFramed)
                    {
                        // Clamped to one pixel here, unlike the WIC path, which uses the box
                        // values as they are.
                        double viewportWidth = Math.Max(1, Parameters.GetPixelWidth(frame.Width));
                        double viewportHeight = Math.Max(1, Parameters.GetPixelHeight(frame.Height));

                        Point outputFrameLocation = GetCropRectangleLocation(new Size(viewportWidth, viewportHeight), (Size)newFrameSize);

                        Rect outputRectangle = new Rect
                        {
                            Width = (int)viewportWidth,
                            Height = (int)viewportHeight,
                            X = (int)outputFrameLocation.X,
                            Y = (int)outputFrameLocation.Y,
                        };

                        // CropResize receives both the covering size and the box rectangle at the
                        // crop offset, the WPF counterpart of the WIC scaler plus WriteSource
                        // rectangle.
                        outFrame = WpfBitmapTools.CropResize(frame, (int)newFrameSize.Value.Width, (int)newFrameSize.Value.Height, outputRectangle, BitmapScalingMode.HighQuality);
                    }
                    else
                    {
                        // Fixed and InnerFramed modes scale straight to the computed size; no crop
                        // is applied.
                        outFrame = WpfBitmapTools.Resize(frame, (int)Math.Max(1, newFrameSize.Value.Width), (int)Math.Max(1, newFrameSize.Value.Height), BitmapScalingMode.HighQuality);
                    }

                    // Color profile should be always same than the original file context.
                    if (!isColorProfileIgnore) outFrame = WpfBitmapTools.ApplyOriginalColorContexts(frame, outFrame);
                    // The encoder collects frames in source order, minus any skipped ones.
                    encoder.Frames.Add(outFrame);
                }


                // Palette color :
                if (decoder.Palette != null) encoder.Palette = decoder.Palette;
            }

            // Here the encoder's frame count plays the role of framesCount in the WIC path: with
            // nothing encoded, the source is copied if needed and reported as Skipped.
            if (encoder.Frames.Count == 0)
            {
                if (destination != file.FullName) File.Copy(file.FullName, destination, true);

                result.ExecutionState = ExecutionStates.Skipped;
                return result;
            }

            // The encoder is handed to SaveEncoder with the destination only after the source
            // stream has been disposed.
            SaveEncoder(encoder, destination);

            // Update encoding info
            file.File.Format = FileFormat.Get(processingFormat);

            result.ExecutionState = ExecutionStates.Success;
            return result;
        }

        /// <summary>
        /// Bitmap sources stay Bitmap; any other format becomes PNG when FileFormat reports alpha
        /// support, and JPEG otherwise.
        /// </summary>
        protected FileFormats GetOutputFormatEncoder(FileFormats format)
        {
            if (format == FileFormats.Bitmap) return FileFormats.Bitmap;
            return FileFormat.Get(format).IsAlphaSupported ? FileFormats.Png : FileFormats.Jpeg;
        }

        /// <summary>
        /// Gets the WIC interpolation mode from the current interpolation mode.
        /// </summary>
        /// <param name="interpolation">Interpolation mode</param>
        /// <returns>WIC interpolation mode</returns>
        protected WICBitmapInterpolationMode GetWICBitmapInterpolationMode(ResizeOperationInfo.InterpolationModes interpolation)
        {
            // Fant maps to WIC's Fant mode; every other mode uses cubic interpolation.
            if (interpolation == ResizeOperationInfo.InterpolationModes.Fant) return WICBitmapInterpolationMode.WICBitmapInterpolationModeFant;
            return WICBitmapInterpolationMode.WICBitmapInterpolationModeCubic;
        }

        /// <summary>
        /// Gets the output image dimensions based on settings from Parameters
        /// </summary>
        /// <param name="frameSize">Source frame dimensions</param>
        /// <returns>Output image dimensions</returns>
        protected Size? GetNewFrameSize(Size frameSize)
        {
            Int32 width = 0, height = 0;
            Int32 pixelWidth, pixelHeight;
            Boolean hasWidth, hasHeight;
            ResizeOperationInfo.ScalingOptions scalingOption;
            Size ratioSize;

            // Check which dimensions are specified
            hasWidth = Parameters.Width != null && Parameters.Width.Value.HasValue;
            // Width and Height are wrappers whose Value is nullable, so a dimension counts as
            // specified only when the wrapper exists and holds a value.
            hasHeight = Parameters.Height != null && Parameters.Height.Value.HasValue;

            // Check settings
            scalingOption = Parameters.ScalingOption;
            // DownOnly rejects a frame only when both target dimensions exceed it. For example, an
            // 800x600 frame with an 1000x500 target is still processed, because the height
            // shrinks.
            if (scalingOption == ResizeOperationInfo.ScalingOptions.DownOnly)
            {
                pixelWidth = Parameters.GetPixelWidth(frameSize.Width);
                pixelHeight = Parameters.GetPixelHeight(frameSize.Height);

                // We cannot use the image, since upscaling is not allowed
                if (pixelWidth > frameSize.Width && pixelHeight > frameSize.Height) return null;
            }
            else if (scalingOption == ResizeOperationInfo.ScalingOptions.UpOnly)
            {
                pixelWidth = Parameters.GetPixelWidth(frameSize.Width);
                pixelHeight = Parameters.GetPixelHeight(frameSize.Height);

                // We cannot use the image, since downscaling is not allowed
                if (pixelWidth < frameSize.Width || pixelHeight < frameSize.Height) return null;
            }

            switch (Parameters.ResizingMode)
            {
                case ResizeOperationInfo.ResizingModes.Fixed:
                    // Fixed uses both target dimensions as they are, so the aspect ratio is not
                    // kept.
                    if (!hasWidth || !hasHeight) throw new InvalidArgumentException("width", "The width and height must be specified in this resizing mode.");

                    width = Parameters.GetPixelWidth(frameSize.Width);
                    height = Parameters.GetPixelHeight(frameSize.Height);
                    break;

                case ResizeOperationInfo.ResizingModes.InnerFramed:
                    if (!hasWidth || !hasHeight) throw new InvalidArgumentException("size", "The width and height must be specified to fit the image.");

                    pixelWidth = Parameters.GetPixelWidth(frameSize.Width);
                    pixelHeight = Parameters.GetPixelHeight(frameSize.Height);

                    // The image must fit into the specified dimensions
                    ratioSize = GetRatioSizeByWidth(frameSize, pixelWidth);
                    // InnerFramed rule: the scaled frame must stay inside both box edges. Example:
                    // 4000x3000 into 1000x1000, by width gives 1000x750, which already fits; a
                    // 3000x4000 frame gives 1000x1333 by width, so it is redone by height to
                    // 750x1000.
                    if (ratioSize.Width > pixelWidth || ratioSize.Height > pixelHeight) ratioSize = GetRatioSizeByHeight(frameSize, pixelHeight);

                    // Casts truncate the proportional dimension, so 1333.33 becomes 1333.
                    width = (Int32)ratioSize.Width;
                    height = (Int32)ratioSize.Height;
                    break;

                case ResizeOperationInfo.ResizingModes.OuterFramed:
                    if (!hasWidth || !hasHeight) throw new InvalidArgumentException("height", "The width and height must be specified in this resizing mode.");

                    pixelWidth = Parameters.GetPixelWidth(frameSize.Width);
                    pixelHeight = Parameters.GetPixelHeight(frameSize.Height);

                    // The image must cover the specified dimensions, the rest is cropped
                    ratioSize = GetRatioSizeByWidth(frameSize, pixelWidth);
                    // OuterFramed rule: the scaled frame must cover both box edges. 4000x3000 into
                    // 1000x1000 gives 1000x750 by width, which is too short, so it is redone by
                    // height to 1333.33x1000 and later cropped.
                    if (ratioSize.Width < pixelWidth || ratioSize.Height < pixelHeight) ratioSize = GetRatioSizeByHeight(frameSize, pixelHeight);

                    width = (Int32)ratioSize.Width;
                    height = (Int32)ratioSize.Height;
                    break;

                default:
                    // An unrecognized resizing mode skips every frame, so the whole file ends up
                    // copied and reported as Skipped.
                    return null;
            }

            // Each dimension is clamped to at least one pixel; 10000x1 scaled to width 100 gives a
            // height of 0.01, which truncates to 0 and becomes 1.
            return new Size(Math.Max(1, width), Math.Max(1, height));
        }

        /// <summary>
        /// Returns the top-left offset of the box inside the scaled covering frame, and is only
        /// valid in OuterFramed mode. For a 1333x1000 frame and a 1000x1000 box, Center gives
        /// (166.5, 0), End gives (333, 0) and Start gives (0, 0).
        /// </summary>
        protected Point GetCropRectangleLocation(Size viewportSize, Size frameSize)
        {
            if (Parameters.ResizingMode != ResizeOperationInfo.ResizingModes.OuterFramed)
            {
                throw new InvalidArgumentException("resizingMode", "You can't use this mechanics for predited sizes");
            }

            var imageCropLocation = Parameters.CropLocation;

            switch (imageCropLocation)
            {
                case ResizeOperationInfo.CropLocations.Center:
                    return new Point((frameSize.Width - viewportSize.Width) / 2.0, (frameSize.Height - viewportSize.Height) / 2.0);
                case ResizeOperationInfo.CropLocations.End:
                    return new Point((frameSize.Width - viewportSize.Width), (frameSize.Height - viewportSize.Height));
                case ResizeOperationInfo.CropLocations.Start:
                    return new Point(0, 0);
                default:
                    throw new InvalidArgumentException(nameof(imageCropLocation), $"Invalid argument: {Parameters.CropLocation}");
            }
        }

        /// <summary>
        /// Returns dimensions of original image which are resized base on width.
        /// </summary>
        /// <param name="frameSize">Original frame</param>
        /// <param name="width">New image width</param>
        /// <returns>Ratio dimensions</returns>
        protected Size GetRatioSizeByWidth(Size frameSize, Int32 width)
        {
            // Computed in double: 3000x4000 at width 1000 gives 4000*1000/3000 = 1333.33. There is
            // no rounding; callers truncate.
            return new Size(width, frameSize.Height * width / frameSize.Width);
        }

        /// <summary>
        /// Returns dimensions of original image which are resized base on height.
        /// </summary>
        /// <param name="frameSize">Original frame</param>
        /// <param name="height">New image height</param>
        /// <returns>Ratio dimensions</returns>
        protected Size GetRatioSizeByHeight(Size frameSize, Int32 height)
        {
            // Mirror of the width version: 4000x3000 at height 1000 gives 4000*1000/3000 = 1333.33
            // wide.
            return new Size(frameSize.Width * height / frameSize.Height, height);
        }
    }
}
