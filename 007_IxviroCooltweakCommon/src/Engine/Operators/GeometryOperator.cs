/*
 * Rotates and mirrors every frame of an image file, then writes the result back over the same
 * file. ProcessFileInternal picks the output encoder and decodes the source frames. It passes each
 * frame to ProcessFrame, which chooses a GeometryInfo by the frame's orientation and renders the
 * transformed frame onto a background-filled canvas, or returns null when no entry applies. Only
 * the rendered frames reach the encoder. A file with none of them is Skipped; otherwise
 * SaveEncoder writes it and the file's recorded format is updated.
 */
#region USINGS

using System;
using System.IO;

using Ixviro.Media;
using Ixviro.Core.Enums;
using Ixviro.Medias.Tools;

using System.Windows;
using System.Windows.Media;
using Ixviro.Cooltweak.Configuration;
using System.Windows.Media.Imaging;

#endregion

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
    public class GeometryOperator : OperatorBase
    {
        #region Properties

        public new GeometryOperationInfo Parameters { get { return base.Parameters as GeometryOperationInfo; } }

        #endregion

        #region Constructors

        public GeometryOperator(GeometryOperationInfo operationInfo)
            : base(operationInfo) { }

        #endregion

        #region ProcessFileInternal

        protected override FileProcessingResults ProcessFileInternal(EngineFileMetaInfo file, EngineContext context)
        {
            FileProcessingResults result = new FileProcessingResults();

            // A PNG source stays PNG; any other source, GIF included, is re-encoded as JPEG.
            FileFormats format = GetOutputFormatEncoder(file.Format.Format);
            BitmapEncoder encoder = WpfBitmapTools.GetBitmapEncoder(format);

            // Each frame is rendered into a new bitmap inside this block while the source stream
            // is open. The save to the same path happens only after the stream is closed.
            using (FileStream sourceStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
            {
                foreach (var frame in BitmapDecoder.Create(sourceStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None).Frames)
                {
                    BitmapFrame modified = ProcessFrame(frame);
                    if (modified != null)
                    {
                        encoder.Frames.Add(modified);
                    }
                }
            }

            // Every frame was dropped for lack of matching parameters, so the file is left
            // unchanged.
            if (encoder.Frames.Count == 0)
            {
                result.ExecutionState = ExecutionStates.Skipped;
                return result;
            }

            SaveEncoder(encoder, file.FullName);

            // The recorded format follows the encoder, so a converted JPEG or GIF source now
            // reports Jpeg.
            file.File.Format = FileFormat.Get(format);

            result.ExecutionState = ExecutionStates.Success;

            return result;
        }

        /// <summary>
        /// Returns a new frame sized to the rotated bounding box, or null when no Default entry and
        /// no entry for the frame's orientation exists.
        /// </summary>
        protected BitmapFrame ProcessFrame(BitmapFrame frame)
        {
            GeometryInfo parameters = null;

            // Later matches override earlier ones: the orientation-specific entries take priority
            // over Default. A square frame counts as horizontal.
            if (Parameters.ConditionalParameters.ContainsKey(GeometryOperationInfo.GeometryConditions.Default))
            {
                parameters = Parameters.ConditionalParameters[GeometryOperationInfo.GeometryConditions.Default];
            }

            if (frame.PixelWidth >= frame.PixelHeight && Parameters.ConditionalParameters.ContainsKey(GeometryOperationInfo.GeometryConditions.IsHorizontal))
            {
                parameters = Parameters.ConditionalParameters[GeometryOperationInfo.GeometryConditions.IsHorizontal];
            }

            if (frame.PixelWidth < frame.PixelHeight && Parameters.ConditionalParameters.ContainsKey(GeometryOperationInfo.GeometryConditions.IsVertical))
            {
                parameters = Parameters.ConditionalParameters[GeometryOperationInfo.GeometryConditions.IsVertical];
            }

            if (parameters == null)
            {
                return null;
            }

            // C# % keeps the sign, so -90 stays -90 here rather than becoming 270.
            double angle = ((parameters.Angle % 360) * Math.PI) / 180;

            int newWidth = frame.PixelWidth;
            int newHeigth = frame.PixelHeight;

            // The canvas grows to the rotated bounding box. For example, 200x100 at 90 degrees
            // gives 100x200, and 100x100 at 45 degrees gives 141.42, truncated to 141 each way. At
            // 0 and 180 degrees the size is unchanged.
            if (parameters.Angle % 360 != 0 && parameters.Angle % 360 != 180)
            {
                newWidth = (int)(Math.Abs(frame.PixelWidth * Math.Cos(angle)) + Math.Abs(frame.PixelHeight * Math.Sin(angle)));
                newHeigth = (int)(Math.Abs(frame.PixelWidth * Math.Sin(angle)) + Math.Abs(frame.PixelHeight * Math.Cos(angle)));
            }

            DrawingVisualFx visual = new DrawingVisualFx();

            using (DrawingContext drawingContext = visual.RenderOpen())
            {
                // The rectangle fills the whole canvas, so corners uncovered by rotation take
                // BackgroundColor.
                drawingContext.DrawRectangle(new SolidColorBrush(Parameters.BackgroundColor), null, new Rect(0, 0, newWidth, newHeigth));

                int horizontalDirection = 1;
                int verticalDirection = 1;

                // Each mirror matrix flips within the frame's own size; for example, X maps x to
                // PixelWidth - x. The direction values record the flip so the centring offset
                // below moves the right way in the mirrored space.
                switch (parameters.Axis)
                {
                    case GeometryInfo.SymmetryAxis.X:
                        drawingContext.PushTransform(new MatrixTransform(-1, 0, 0, 1, frame.PixelWidth, 0));

                        horizontalDirection = -1;

                        break;

                    case GeometryInfo.SymmetryAxis.Y:
                        drawingContext.PushTransform(new MatrixTransform(1, 0, 0, -1, 0, frame.PixelHeight));

                        verticalDirection = -1;

                        break;

                    case GeometryInfo.SymmetryAxis.XY:
                        drawingContext.PushTransform(new MatrixTransform(-1, 0, 0, -1, frame.PixelWidth, frame.PixelHeight));

                        horizontalDirection = -1;
                        verticalDirection = -1;

                        break;

                    default:
                        break;
                }

                if (parameters.Angle != 0)
                {
                    // This centres the original frame on the larger canvas. For 100x100 at 45
                    // degrees, the offset is (141 - 100) / 2 = 20.5 on each axis.
                    double horizontalOffset = (((double)newWidth - frame.PixelWidth) / 2) * horizontalDirection;
                    double verticalOffset = (((double)newHeigth - frame.PixelHeight) / 2) * verticalDirection;

                    drawingContext.PushTransform(new TranslateTransform(horizontalOffset, verticalOffset));
                    // The rotation turns about the frame's centre, after the translation has
                    // placed that centre at the canvas centre.
                    drawingContext.PushTransform(new RotateTransform((parameters.Angle % 360), frame.PixelWidth / 2d, frame.PixelHeight / 2d));
                }

                ImageDrawing image = new ImageDrawing(frame, new Rect(0, 0, frame.PixelWidth, frame.PixelHeight));
                drawingContext.DrawDrawing(image);
            }

            RenderTargetBitmap targetBitmap = new RenderTargetBitmap(newWidth, newHeigth, WpfBitmapTools.WpfWorkingDPI, WpfBitmapTools.WpfWorkingDPI, PixelFormats.Default);
            targetBitmap.Render(visual);

            return BitmapFrame.Create(targetBitmap);
        }

        protected FileFormats GetOutputFormatEncoder(FileFormats format)
        {
            // Any format other than PNG maps to Jpeg.
            return format == FileFormats.Png ? FileFormats.Png : FileFormats.Jpeg;
        }

        #endregion
    }
}
