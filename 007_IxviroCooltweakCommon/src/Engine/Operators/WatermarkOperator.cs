/*
 * Stamps a watermark onto every frame of an image file and saves the result as TIFF or PNG. The
 * mark is either text, resolved per file and rendered to a bitmap by GetBitmapImageFromText, or an
 * image loaded from a path and scaled by GetApplicableBitmapSize. ProcessFileInternal builds the
 * mark once, sized against the first frame. AddBitmapWatermark then composites each frame with it
 * through GetWatermarkDrawingVisual, which handles margins, docking, tiling, rotation and opacity.
 * RenderBitmap takes the same route with no frame underneath, giving the mark alone on a
 * transparent canvas.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core.Enums;
using Ixviro.Media;
using Ixviro.Media.Metadata;
using Ixviro.Medias.Tools;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
    using Ixviro.Core.Exceptions;
    using Ixviro.Wpf;

    /// <summary>
    /// Operator that applies a WatermarkOperationInfo to one file per ProcessFileInternal call;
    /// every setting comes from Parameters.
    /// </summary>
    public class WatermarkOperator : OperatorBase
    {
        #region props
        /// <summary>
        /// Narrows the base parameters with an "as" cast, so this is null if the base holds another
        /// type. The methods below dereference it without a check, so they rely on the
        /// WatermarkOperationInfo given to the constructor.
        /// </summary>
        public new WatermarkOperationInfo Parameters
        {
            get { return base.Parameters as WatermarkOperationInfo; }
        }
        #endregion

        #region ctors
        public WatermarkOperator(WatermarkOperationInfo operationInfo)
            : base(operationInfo) { }
        #endregion

        #region methods
        #region public
        /// <summary>
        /// Renders only the watermark, placed on a canvas of the given size exactly as it would be
        /// placed on a frame of that size. Returns null when the text source resolves to an empty
        /// string.
        /// </summary>
        public BitmapSource RenderBitmap(Size size, EngineFileMetaInfo file, EngineContext context)
        {
            string inputString;
            BitmapSource source = null;

            if (Parameters.WatermarkSource == WatermarkOperationInfo.WatermarkSources.Text)
            {
                // The text is resolved for this file and its position (context.FileIndex) through
                // RenameOutputRule, so each file can get a different mark.
                inputString = RenameOutputRule.GetResolvedString(Parameters.Text, new RenameOutputRule.FileContextInfo(file, context.FileIndex));
                if (string.IsNullOrEmpty(inputString)) return null;
                source = GetBitmapImageFromText(inputString, size);
            }
            else if (Parameters.WatermarkSource == WatermarkOperationInfo.WatermarkSources.Bitmap)
            {
                source = new BitmapImage(new Uri(Parameters.BitmapPath));

                // An ImageBrush with Stretch.None draws an image at its DPI-based size. Cloning to
                // the working DPI makes the drawn size match the PixelWidth and PixelHeight used
                // for placement.
                if (source.DpiX != WpfBitmapTools.WpfWorkingDPI || source.DpiY != WpfBitmapTools.WpfWorkingDPI)
                    source = WpfBitmapTools.GetClone(source, WpfBitmapTools.WpfWorkingDPI, WpfBitmapTools.WpfWorkingDPI);

                Size bitmapSize = GetApplicableBitmapSize(size, new Size(source.PixelWidth, source.PixelHeight));

                // Resizes only when the size changes; the new size is truncated to whole pixels.
                if (bitmapSize.Width != source.PixelWidth || bitmapSize.Height != source.PixelHeight)
                    source = WpfBitmapTools.Resize(source, (int)bitmapSize.Width, (int)bitmapSize.Height, BitmapScalingMode.HighQuality);
            }

            // No drawing group is passed, so nothing is drawn beneath the mark.
            DrawingVisualFx visual = GetWatermarkDrawingVisual(size, source, null, file.MetaData);

            // RenderTargetBitmap starts fully transparent, so every pixel outside the mark stays
            // transparent; fractional sizes are truncated.
            var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, WpfBitmapTools.WpfWorkingDPI, WpfBitmapTools.WpfWorkingDPI, System.Windows.Media.PixelFormats.Default);
            bitmap.Render(visual);
            return bitmap;
        }
        #endregion
        #region protected
        /// <summary>
        /// Works in this order: opacity check, decode, build the mark against frame 0, composite
        /// every frame, save, then record the new format. Each early exit reports Skipped and
        /// leaves the file untouched.
        /// </summary>
        protected override FileProcessingResults ProcessFileInternal(
            EngineFileMetaInfo file,
            EngineContext context)
        {
            var result = new FileProcessingResults();
            // At opacity 0 the mark would be invisible, so the file is skipped before it is even
            // opened.
            if (Parameters.Opacity == 0)
            {
                result.ExecutionState = ExecutionStates.Skipped;
                return result;
            }
            // TIFF input stays TIFF; every other format is written as PNG. The new format is
            // recorded on the file (file.File.Format) once it is written.
            var fileFormat = GetOutputFormatEncoder(file.Format.Format);
            // The encoder matches the chosen output format; it only holds rendered frames, so it
            // outlives the source stream below.
            var encoder = WpfBitmapTools.GetBitmapEncoder(fileFormat);
            // Opened read-only and closed before SaveEncoder runs, so the save can target the same
            // path.
            using (var sourceStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
            {
                // BitmapCacheOption.None decodes frames from the stream on demand. Every use of a
                // frame therefore has to happen inside this using block, which the loop below
                // does.
                var fileDecoder = BitmapDecoder.Create(sourceStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                if (fileDecoder.Frames.Count == 0)
                {
                    result.ExecutionState = ExecutionStates.Skipped;
                    return result;
                }

                BitmapSource watermarkBitmap = null;
                var watermarkSource = Parameters.WatermarkSource;

                if (watermarkSource == WatermarkOperationInfo.WatermarkSources.Text)
                {
                    var inputString = RenameOutputRule.GetResolvedString(Parameters.Text, new RenameOutputRule.FileContextInfo(file, context.FileIndex));
                    if (string.IsNullOrEmpty(inputString))
                    {
                        result.ExecutionState = ExecutionStates.Skipped;
                        return result;
                    }
                    // The text bitmap is sized from the first frame only; every frame gets this
                    // same bitmap.
                    watermarkBitmap = GetBitmapImageFromText(inputString, new Size(fileDecoder.Frames[0].PixelWidth, fileDecoder.Frames[0].PixelHeight));
                    // A null bitmap counts as nothing to draw, and the file is skipped.
                    if (watermarkBitmap == null)
                    {
                        result.ExecutionState = ExecutionStates.Skipped;
                        return result;
                    }
                }
                else if (watermarkSource == WatermarkOperationInfo.WatermarkSources.Bitmap)
                {
                    watermarkBitmap = new BitmapImage(new Uri(Parameters.BitmapPath));

                    if (watermarkBitmap.DpiX != WpfBitmapTools.WpfWorkingDPI || watermarkBitmap.DpiY != WpfBitmapTools.WpfWorkingDPI)
                        watermarkBitmap = WpfBitmapTools.GetClone(watermarkBitmap, WpfBitmapTools.WpfWorkingDPI, WpfBitmapTools.WpfWorkingDPI);

                    // The image mark is also scaled against the first frame's pixel size, not per
                    // frame.
                    Size bitmapSize = GetApplicableBitmapSize(
                        new Size(fileDecoder.Frames[0].PixelWidth, fileDecoder.Frames[0].PixelHeight),
                        new Size(watermarkBitmap.PixelWidth, watermarkBitmap.PixelHeight));

                    if (bitmapSize.Width != watermarkBitmap.PixelWidth || bitmapSize.Height != watermarkBitmap.PixelHeight)
                        watermarkBitmap = WpfBitmapTools.Resize(
                            watermarkBitmap,
                            (int)bitmapSize.Width,
                            (int)bitmapSize.Height,
                            BitmapScalingMode.HighQuality);
                }

                // Each frame is composited separately. A frame of a different size gets the same
                // mark, placed relative to its own dimensions.
                foreach (var frame in fileDecoder.Frames)
                    encoder.Frames.Add(AddBitmapWatermark(frame, watermarkBitmap, file.MetaData));
            }

            if (encoder.Frames.Count == 0)
            {
                result.ExecutionState = ExecutionStates.Skipped;
                return result;
            }

            // Writes through SaveEncoder to the file's own path, after the read stream above has
            // been closed.
            SaveEncoder(encoder, file.FullName);

            // Records the written format on the file. For example, a JPEG input leaves this step
            // marked as PNG.
            file.File.Format = FileFormat.Get(fileFormat);

            result.ExecutionState = ExecutionStates.Success;
            return result;
        }

        #endregion
        #region private

        /// <summary>
        /// Works out the pixel size of an image mark from the target size and the mark's own size.
        /// It keeps the mark's aspect ratio in every branch. With no BitmapSize value it returns
        /// the original size, and no min/max limits are applied.
        /// </summary>
        private Size GetApplicableBitmapSize(Size destinationSize, Size bitmapOriginalSize)
        {
            var bitmapSize = new Size(bitmapOriginalSize.Width, bitmapOriginalSize.Height);
            int size = 0;

            int? maxWidth;
            int? minWidth;

            int? maxHeight;
            int? minHeight;

            if (Parameters.BitmapSize == null || Parameters.BitmapSize.Value == null)
                return bitmapSize;

            // Width over height, with the height floored at 1 to avoid dividing by zero; a 400x200
            // bitmap gives 2.
            double bitmapAspectRatio = bitmapOriginalSize.Width / Math.Max(1, bitmapOriginalSize.Height);

            var temp = Parameters.BitmapSize.Value;
            switch (Parameters.BitmapSizingMode)
            {
                case WatermarkOperationInfo.BitmapSizingModes.FixedWidth:
                    // Percent means a share of the target width. For example, 25% of a 1000-wide
                    // target gives 250, and a 400x200 bitmap becomes 250x125. Other units go
                    // through SizeUnitManager.
                    if (Parameters.BitmapSize.Unit != SizeUnits.Percent)
                        size = SizeUnitManager.ConvertToPixel(temp.Value, Parameters.BitmapSize.Unit);
                    else
                        size = (int)(destinationSize.Width * temp.Value / 100.0);

                    if (bitmapOriginalSize.Width != size)
                    {
                        bitmapSize.Width = size;
                        bitmapSize.Height = bitmapSize.Width / bitmapAspectRatio;
                    }
                    break;
                case WatermarkOperationInfo.BitmapSizingModes.FixedHeight:
                    // Same as FixedWidth on the other axis: 10% of an 800-high target gives 80,
                    // and a 400x200 bitmap becomes 160x80.
                    if (Parameters.BitmapSize.Unit != SizeUnits.Percent)
                        size = SizeUnitManager.ConvertToPixel(temp.Value, Parameters.BitmapSize.Unit);
                    else
                        size = (int)(destinationSize.Height * temp.Value / 100.0);

                    if (bitmapOriginalSize.Height != size)
                    {
                        bitmapSize.Height = size;
                        bitmapSize.Width = bitmapAspectRatio * size;
                    }
                    break;
                case WatermarkOperationInfo.BitmapSizingModes.FixedArea:
                    // The value is read as a percent of the target area, not converted from a
                    // unit.
                    var area = destinationSize.Width * destinationSize.Height * temp.Value / 100.0;
                    // In FixedArea mode the mark covers the given percent of the target area and keeps
                    // its aspect ratio. For example, a 1000x800 target at 10% gives area 80000; a
                    // 400x200 bitmap then gets height √(200·80000/400) = 200 and width 400.
                    bitmapSize.Height = Math.Sqrt(bitmapOriginalSize.Height * area / Math.Max(1, bitmapOriginalSize.Width));
                    bitmapSize.Width = bitmapAspectRatio * bitmapSize.Height;
                    break;
            }

            // If the width did not change, the limits below are skipped. This covers a sizing mode
            // that matched no case, or a requested size equal to the original.
            if (bitmapSize.Width == bitmapOriginalSize.Width)
                return bitmapSize;

            #region set max and min sizes
            // Each limit is converted with SizeUnitManager.ConvertToPixel whatever its unit; a
            // missing limit stays null and is ignored.
            if (Parameters.BitmapMinWidth != null && Parameters.BitmapMinWidth.Value != null)
            {
                var value = Parameters.BitmapMinWidth.Value;
                minWidth = SizeUnitManager.ConvertToPixel(value.Value, Parameters.BitmapMinWidth.Unit);
            }
            else minWidth = null;

            if (Parameters.BitmapMaxWidth != null && Parameters.BitmapMaxWidth.Value != null)
            {
                var value = Parameters.BitmapMaxWidth.Value;
                maxWidth = SizeUnitManager.ConvertToPixel(value.Value, Parameters.BitmapMaxWidth.Unit);
            }
            else maxWidth = null;

            if (Parameters.BitmapMinHeight != null && Parameters.BitmapMinHeight.Value != null)
            {
                var value = Parameters.BitmapMinHeight.Value;
                minHeight = SizeUnitManager.ConvertToPixel(value.Value, Parameters.BitmapMinHeight.Unit);
            }
            else minHeight = null;

            if (Parameters.BitmapMaxHeight != null && Parameters.BitmapMaxHeight.Value != null)
            {
                var value = Parameters.BitmapMaxHeight.Value;
                maxHeight = SizeUnitManager.ConvertToPixel(value.Value, Parameters.BitmapMaxHeight.Unit);
            }
            else maxHeight = null;
            #endregion

            // The limits apply in a fixed order: min width, max width, min height, max height.
            // Each one keeps the aspect ratio, so a later one can undo an earlier one. For
            // example, at ratio 2 a 100x50 result with minWidth 150 becomes 150x75; then maxHeight
            // 60 makes it 120x60, under minWidth again.
            if (minWidth != null && bitmapSize.Width < minWidth)
            {
                bitmapSize.Width = (int)minWidth;
                bitmapSize.Height = bitmapSize.Width / bitmapAspectRatio;
            }

            if (maxWidth != null && bitmapSize.Width > maxWidth)
            {
                bitmapSize.Width = (int)maxWidth;
                bitmapSize.Height = bitmapSize.Width / bitmapAspectRatio;
            }

            if (minHeight != null && bitmapSize.Height < minHeight)
            {
                bitmapSize.Height = (int)minHeight;
                bitmapSize.Width = bitmapAspectRatio * bitmapSize.Height;
            }

            if (maxHeight != null && bitmapSize.Height > maxHeight)
            {
                bitmapSize.Height = (int)maxHeight;
                bitmapSize.Width = bitmapAspectRatio * bitmapSize.Height;
            }

            return bitmapSize;
        }

        /// <summary>
        /// Turns the text into a bitmap using the configured font, size, decorations, background
        /// and outline. It throws InvalidArgumentException with the InvalidFontPath code when no
        /// usable font family or typeface is found. The size argument is the target canvas and
        /// serves only to scale the text.
        /// </summary>
        private BitmapImage GetBitmapImageFromText(string text,Size size)
        {
            FontFamily fontFamily = null;
            Typeface typeFace = null;
            // Without a font file, the family is looked up by name. With a file, the family whose
            // display name matches case-insensitively is used, falling back to the file's first
            // family.
            if (string.IsNullOrEmpty(Parameters.TextFont.FontFilePath))
            {
                fontFamily = new FontFamily(Parameters.TextFont.FamilyName);
            }
            else
            {
                if (!string.IsNullOrEmpty(Parameters.TextFont.FamilyName))
                {
                    fontFamily = Fonts.GetFontFamilies(Parameters.TextFont.FontFilePath)
                        .Where((FontFamily f) => (FontExtensions.GetReferenceDisplayName(f.FamilyNames) ?? "").ToLowerInvariant() == Parameters.TextFont.FamilyName.ToLowerInvariant())
                        .FirstOrDefault();
                }
                if (fontFamily == null)
                {
                    fontFamily = Fonts.GetFontFamilies(Parameters.TextFont.FontFilePath).FirstOrDefault();
                }
            }
            if (fontFamily == null)
                throw new InvalidArgumentException(WatermarkOperationInfo.ErrorCodes.InvalidFontPath.ToString(), Properties.Resources.WatermarkFontNotFound);

            var typefaces = fontFamily.GetTypefaces();
            if (typefaces == null || typefaces.Count == 0)
                throw new InvalidArgumentException(WatermarkOperationInfo.ErrorCodes.InvalidFontPath.ToString(), Properties.Resources.WatermarkFontNotFound);

            // The typeface is matched by face name case-insensitively; if none matches, the
            // family's first typeface is used.
            if (!string.IsNullOrEmpty(Parameters.TextFont.TypeFaceName))
            {
                typeFace = typefaces.Where(t => (FontExtensions.GetReferenceDisplayName(t.FaceNames) ?? "").ToLowerInvariant() == Parameters.TextFont.TypeFaceName.ToLowerInvariant()).FirstOrDefault();
            }
            if (typeFace == null)
            {
                typeFace = typefaces.First();
            }

            double textPixelSize = 0;

            // Percent sizes are a share of the target height: 5% of an 800-high frame gives 40 px.
            // Other units go through SizeUnitManager.
            if (Parameters.TextFont.FontSize.Unit == SizeUnits.Percent)
            {
                textPixelSize = Parameters.TextFont.FontSize.Value.Value * size.Height / 100;
            }
            else
            {
                textPixelSize = Ixviro.Cooltweak.Configuration.SizeUnitManager.ConvertToPixel(Parameters.TextFont.FontSize.Value.Value, Parameters.TextFont.FontSize.Unit);
            }

            if (Parameters.IsPatternAutoSized)
            {
                // Auto-sizing scales the size from the step above, capped at 200, against the
                // target height. For example, 40 px on an 800-high target gives 800·40/200 = 160
                // px; a value of 200 or more fills the full height.
                textPixelSize = size.Height * Math.Min(textPixelSize, 200) / 200;
            }

            var formattedText= GetFormattedText(text, typeFace,
                 textPixelSize,
                new SolidColorBrush(Parameters.TextFont.FontColor));

            // All chosen decorations are combined and applied together, and only when at least one
            // is set.
            TextDecorationCollection dec = new TextDecorationCollection();
            if (Parameters.TextFont.IsUnderlined) dec.Add(System.Windows.TextDecorations.Underline);
            if (Parameters.TextFont.IsStrikedThrough) dec.Add(System.Windows.TextDecorations.Strikethrough);
            if (Parameters.TextFont.IsOverlined) dec.Add(System.Windows.TextDecorations.OverLine);
            if (Parameters.TextFont.IsBaselined) dec.Add(System.Windows.TextDecorations.Baseline);
            if (dec.Count > 0)
            {
                formattedText.SetTextDecorations(dec);
            }
            formattedText.TextAlignment= System.Windows.TextAlignment.Left;

            RenderTargetBitmap temp = null;
            DrawingVisual visual = new DrawingVisual();

            // With a background or border, the text is drawn as geometry so that it can be
            // outlined and laid on a box. Otherwise it is drawn as plain text.
            if (Parameters.IsBackgroundEnabled || Parameters.IsBorderEnabled)
            {
                #region fitting bitmap to visual
                double borderSize = 0;
                if (Parameters.IsBorderEnabled)
                {
                    // Negative border sizes are treated as 0, which also disables both pens below.
                    borderSize = Parameters.BorderSize > 0 ? Parameters.BorderSize : 0;
                }

                // With a background, the glyph geometry is shifted up by half the gap between the
                // line height and the ink extent, less the border. Without a background it stays
                // at the origin.
                double baselinePos = Parameters.IsBackgroundEnabled
                    ? (formattedText.Height - formattedText.Extent - 2.0 * borderSize) / 2.0
                    : 0;
                Geometry geoText = formattedText.BuildGeometry(new Point(0.0, -baselinePos));
                Geometry geo = formattedText.BuildHighlightGeometry(new Point(0, borderSize));

                using (var dc = visual.RenderOpen())
                {
                    // Draws the box first, so the text lands on top of it. With a border, the box
                    // is stroked in its own fill colour, so it grows by half the border width on
                    // each side.
                    dc.DrawGeometry(new SolidColorBrush(Parameters.IsBackgroundEnabled ? Parameters.BackgroundColor : System.Windows.Media.Colors.Transparent),
                        borderSize > 0 ? new Pen(new SolidColorBrush(Parameters.IsBackgroundEnabled ? Parameters.BackgroundColor : System.Windows.Media.Colors.Transparent), borderSize) : null,
                        geo);
                    // The border colour outlines the glyphs themselves, not the box around them.
                    dc.DrawGeometry(new SolidColorBrush(Parameters.TextFont.FontColor),
                        borderSize > 0 ? new Pen(new SolidColorBrush(Parameters.BorderColor), borderSize) : null,
                        geoText);
                }

                // The drawn content can start at a negative offset. Shifting the visual by its
                // bounds moves it to the origin, and the bitmap is sized to those bounds,
                // truncated.
                var resolvedSize = visual.ContentBounds;
                visual.Offset = new Vector(-resolvedSize.X, -resolvedSize.Y);

                temp = new RenderTargetBitmap((int)resolvedSize.Width, (int)resolvedSize.Height,
                    WpfBitmapTools.WpfWorkingDPI, WpfBitmapTools.WpfWorkingDPI,
                    System.Windows.Media.PixelFormats.Default);
                #endregion
            }
            else
            {
                using (var dc = visual.RenderOpen())
                {
                    dc.DrawText(formattedText, new Point(0, 0));
                }
                // Sized to the full text width, including trailing spaces, and the line height;
                // fractions are truncated.
                temp = new RenderTargetBitmap((int)formattedText.WidthIncludingTrailingWhitespace, (int)formattedText.Height,
                    WpfBitmapTools.WpfWorkingDPI, WpfBitmapTools.WpfWorkingDPI,
                    System.Windows.Media.PixelFormats.Default);
            }

            temp.Render(visual);

            // The rendered text goes through a PNG in memory and comes back as a BitmapImage, the
            // type this method returns.
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(temp));
            MemoryStream memoryStream = new MemoryStream();

            encoder.Save(memoryStream);
            // Rewinds so that the BitmapImage decodes the PNG from its first byte.
            memoryStream.Seek(0, SeekOrigin.Begin);

            BitmapImage resolvedImage = new BitmapImage();
            resolvedImage.BeginInit();
            resolvedImage.StreamSource = memoryStream;
            resolvedImage.EndInit();
            return resolvedImage;
        }

        /// <summary>
        /// Text is laid out left-to-right with the invariant culture. At 40 px or more it uses
        /// Ideal formatting; below that it uses Display formatting, which snaps glyphs to the pixel
        /// grid.
        /// </summary>
        private FormattedText GetFormattedText(string text, Typeface typeFace, double textPixelSize, Brush foreground)
        {
            return new FormattedText(text,
                CultureInfo.InvariantCulture,
                System.Windows.FlowDirection.LeftToRight,
                typeFace,
                textPixelSize,
                foreground,
                 new NumberSubstitution(),
                textPixelSize >= 40? TextFormattingMode.Ideal : TextFormattingMode.Display
                ) ;
        }
        /// <summary>
        /// Builds the visual that a caller renders: first the optional group (the frame), then the
        /// mark painted through an ImageBrush, either docked at one spot or tiled over the whole
        /// canvas. The mark is turned by Parameters.Angle plus a correction taken from the EXIF
        /// orientation.
        /// </summary>
        private DrawingVisualFx GetWatermarkDrawingVisual(Size size, BitmapSource watermarkBitmap,
            System.Windows.Media.DrawingGroup group = null, FileMetaData metaData = null)
        {
            var result = new DrawingVisualFx();
            double
                bitmapWidth = 0,
                bitmapHeight = 0,
                x = 0,
                y = 0,
                xMargin = 0,
                yMargin = 0,
                orientationRotation = 0;
            int
                orientationRotationDegree = 0;

            ImageFileMetaData image = null;
            ImageBrush brush = null;
            Rect viewport;

            var dockLocation = this.Parameters.DockLocation;

            using (System.Windows.Media.DrawingContext dc = result.RenderOpen())
            {
                if (group != null)
                {
                    // The frame is drawn first, so the mark is always composited on top of it.
                    dc.DrawDrawing(group);
                }

                bitmapWidth = watermarkBitmap.PixelWidth;
                bitmapHeight = watermarkBitmap.PixelHeight;

                // A missing margin means 0. Percent margins are a share of the canvas size: 5% of
                // a 1000-wide canvas gives 50. Other units go through SizeUnitManager.
                if (Parameters.MarginX.Value == null)
                {
                    xMargin = 0;
                }
                else if (Parameters.MarginX.Unit == SizeUnits.Percent)
                {
                    xMargin = size.Width * Parameters.MarginX.Value.Value / 100;
                }
                else
                {
                    xMargin = SizeUnitManager.ConvertToPixel(Parameters.MarginX.Value.Value, Parameters.MarginX.Unit);
                }

                if (Parameters.MarginY.Value == null)
                {
                    yMargin = 0;
                }
                else if (Parameters.MarginY.Unit == SizeUnits.Percent)
                {
                    yMargin = size.Height * Parameters.MarginY.Value.Value / 100;
                }
                else
                {
                    yMargin = SizeUnitManager.ConvertToPixel(Parameters.MarginY.Value.Value, Parameters.MarginY.Unit);
                }

                // By default the brush viewport covers the whole rectangle in relative units;
                // tiling shrinks it to one tile below.
                viewport = new Rect(0, 0, 1, 1);

                image = metaData as ImageFileMetaData;

                if (image != null)
                {
                    // Only three EXIF orientations add a correction; any other value leaves it at
                    // 0.
                    switch (image.Orientation)
                    {
                        case ExifOrientations.LandscapeMirrored: orientationRotationDegree = 180; break;
                        case ExifOrientations.PortraitNormal: orientationRotationDegree = 90; break;
                        case ExifOrientations.PortraitMirrored: orientationRotationDegree = -90; break;
                    }
                }

                // C# % keeps the sign, so Angle 0 with PortraitMirrored gives -90. Angle 30 with
                // PortraitNormal gives 120.
                orientationRotation = (Parameters.Angle + orientationRotationDegree) % 360;

                if (Parameters.WatermarkPosition == WatermarkOperationInfo.WatermarkPositions.Dock)
                {
                    double temp = orientationRotation % 360 * 2 * Math.PI / 360;

                    // Size of the rotated mark's bounding box. At 30° a 200x100 mark gives
                    // 200·0.866+100·0.5 ≈ 223 wide and 200·0.5+100·0.866 ≈ 187 high; at 90° it
                    // becomes 100x200.
                    bitmapWidth = System.Math.Abs(watermarkBitmap.PixelWidth * System.Math.Cos(temp)) + System.Math.Abs(watermarkBitmap.PixelHeight * System.Math.Sin(temp));
                    bitmapHeight = System.Math.Abs(watermarkBitmap.PixelWidth * System.Math.Sin(temp)) + System.Math.Abs(watermarkBitmap.PixelHeight * System.Math.Cos(temp));

                    // x,y is the top-left corner of the rotated box. The margin is added in every
                    // case, so its sign sets the direction of the shift. For example, Center on a
                    // 1000-wide canvas with a 200-wide box and no margin gives x = 400. A location
                    // not listed leaves x and y at 0.
                    switch (dockLocation)
                    {
                        // Absolute docks like TopLeft: at the margins from the top-left corner.
                        case WatermarkOperationInfo.DockLocations.Absolute:
                        case WatermarkOperationInfo.DockLocations.TopLeft:
                            x = xMargin;
                            y = yMargin;
                            break;
                        case WatermarkOperationInfo.DockLocations.Top:
                            x = xMargin + (size.Width - bitmapWidth) / (2);
                            y = yMargin;
                            break;
                        case WatermarkOperationInfo.DockLocations.TopRight:
                            x = size.Width - bitmapWidth + xMargin;
                            y = yMargin;
                            break;
                        case WatermarkOperationInfo.DockLocations.Left:
                            x = xMargin;
                            y = yMargin + (size.Height - bitmapHeight) / 2;
                            break;
                        case WatermarkOperationInfo.DockLocations.Center:
                            x = xMargin + (size.Width - bitmapWidth) / 2;
                            y = yMargin + (size.Height - bitmapHeight) / 2;
                            break;
                        case WatermarkOperationInfo.DockLocations.Right:
                            x = size.Width - bitmapWidth + xMargin;
                            y = yMargin + (size.Height - bitmapHeight) / 2;
                            break;
                        case WatermarkOperationInfo.DockLocations.BottomLeft:
                            x = xMargin;
                            y = size.Height - bitmapHeight + yMargin;
                            break;
                        case WatermarkOperationInfo.DockLocations.Bottom:
                            x = xMargin + (size.Width - bitmapWidth) / (2);
                            y = size.Height - bitmapHeight + yMargin;
                            break;
                        case WatermarkOperationInfo.DockLocations.BottomRight:
                            x = size.Width - bitmapWidth + xMargin;
                            y = size.Height - bitmapHeight + yMargin;
                            break;
                    }
                }
                else if (Parameters.WatermarkPosition == WatermarkOperationInfo.WatermarkPositions.Tile)
                {
                    if (Parameters.TileMode == WatermarkOperationInfo.WatermarkTileModes.TileX
                        || Parameters.TileMode == WatermarkOperationInfo.WatermarkTileModes.TileXY)
                    {
                        // The viewport is a fraction of the canvas, so a 200-wide mark with a 50
                        // margin on a 1000-wide canvas gives 0.25: one tile every 250 px, with a
                        // 50 px gap. An axis that is not tiled keeps the full size of 1.
                        viewport.Width = (bitmapWidth + xMargin) / size.Width;
                    }
                    if (Parameters.TileMode == WatermarkOperationInfo.WatermarkTileModes.TileY
                        || Parameters.TileMode == WatermarkOperationInfo.WatermarkTileModes.TileXY)
                    {
                        viewport.Height = (bitmapHeight + yMargin) / size.Height;
                    }

                    // A horizontal-only band sits at the bottom for a Bottom dock, at the top for Top, and is
                    // vertically centred otherwise. The margin then moves it as a fraction of the
                    // height.
                    if (Parameters.TileMode == WatermarkOperationInfo.WatermarkTileModes.TileX)
                    {
                        // Example for a centred band: an 800-high canvas and a 100-high mark give
                        // (800-100)/1600 = 0.4375, so the band starts at y = 350.
                        if (dockLocation == WatermarkOperationInfo.DockLocations.Bottom)
                            viewport.Y = (size.Height - bitmapHeight) / size.Height;
                        else if (dockLocation == WatermarkOperationInfo.DockLocations.Top)
                            viewport.Y = 0;
                        else
                            viewport.Y = (size.Height - bitmapHeight) / (2 * size.Height);

                        if (yMargin != 0)
                        {
                            viewport.Y += yMargin / size.Height;
                        }
                    }
                    else if (Parameters.TileMode == WatermarkOperationInfo.WatermarkTileModes.TileY)
                    {
                        // Vertical-only tiling mirrors the horizontal case: a column on the left
                        // for Left, on the right for Right, centred otherwise, then moved by the
                        // margin as a fraction of the width.
                        if (dockLocation == WatermarkOperationInfo.DockLocations.Left)
                            viewport.X = 0;
                        else if (dockLocation == WatermarkOperationInfo.DockLocations.Right)
                            viewport.X = (size.Width - bitmapWidth) / size.Width;
                        else
                            viewport.X = (size.Width - bitmapWidth) / (2 * size.Width);

                        if (xMargin != 0)
                        {
                            viewport.X += xMargin / size.Width;
                        }
                    }
                }

                // Stretch.None keeps the mark at its pixel size inside the brush area. Opacity is
                // a percent, so 50 gives 0.5.
                brush = new ImageBrush
                {
                    ImageSource = watermarkBitmap,
                    Stretch = System.Windows.Media.Stretch.None,
                    TileMode = Parameters.WatermarkPosition == WatermarkOperationInfo.WatermarkPositions.Tile ? TileMode.Tile : TileMode.None,
                    Opacity = Parameters.Opacity / 100d,
                    Viewport = viewport
                };

                if (Parameters.WatermarkPosition == WatermarkOperationInfo.WatermarkPositions.Dock)
                {
                    brush.AlignmentX = System.Windows.Media.AlignmentX.Center;
                    brush.AlignmentY = System.Windows.Media.AlignmentY.Center;
                    // The rotation is relative to the brush area, so the mark turns about its own
                    // centre.
                    brush.RelativeTransform = new RotateTransform(orientationRotation, 0.5, 0.5);

                    // The brush is painted into a square whose side is the canvas's larger
                    // dimension, centred on the mark's bounding box. A centred, rotated mark then
                    // lands at x,y without the rectangle clipping it. For example, on a 1000x800
                    // canvas with x = 400 and a 200-wide box, the square starts at x = 0.
                    double dimension = Math.Max(size.Width, size.Height);
                    var area = new Size(dimension, dimension);

                    dc.DrawRectangle(brush, null, new Rect(
                        x - (area.Width - bitmapWidth) / 2,
                        y - (area.Height - bitmapHeight) / 2,
                        area.Width, area.Height));
                }
                else if (Parameters.WatermarkPosition == WatermarkOperationInfo.WatermarkPositions.Tile)
                {
                    brush.AlignmentX = System.Windows.Media.AlignmentX.Left;
                    brush.AlignmentY = System.Windows.Media.AlignmentY.Top;
                    brush.Transform = new RotateTransform(orientationRotation, 0.5, 0.5);

                    // For tiling, the rectangle covers the whole canvas, so the tiles repeat
                    // across the full frame.
                    dc.DrawRectangle(brush, null, new Rect(0, 0, size.Width, size.Height));
                }
            }
            return result;
        }


        /// <summary>
        /// Renders the frame with the mark on top into a new frame of the same pixel size at the
        /// working DPI. It then passes that frame, with the original, to
        /// WpfBitmapTools.ApplyOriginalColorContexts.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapFrame AddBitmapWatermark(
            System.Windows.Media.Imaging.BitmapFrame frame,
            BitmapSource watermarkBitmap,
            FileMetaData metaData)
        {
            System.Windows.Media.Imaging.BitmapFrame result;
            var visualGroup = new System.Windows.Media.DrawingGroup();
            // The frame is drawn into a rectangle the size of its pixels, so it fills the canvas
            // whatever its own DPI.
            visualGroup.Children.Add(new System.Windows.Media.ImageDrawing(
                frame,
                new Rect(0, 0, frame.PixelWidth, frame.PixelHeight)));

            var visual = GetWatermarkDrawingVisual(new Size(frame.PixelWidth, frame.PixelHeight), watermarkBitmap, visualGroup, metaData);
            // On OutOfMemoryException the render is retried: the counter goes to 2 and the loop
            // waits 2 s, then goes to 3 and waits 3 s. The third failure reaches 4 and is
            // rethrown, so there are at most three attempts.
            int numberOfAttempts = 1;
            while (true)
            {
                try
                {
                    var resultBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(frame.PixelWidth, frame.PixelHeight,
                        WpfBitmapTools.WpfWorkingDPI, WpfBitmapTools.WpfWorkingDPI, System.Windows.Media.PixelFormats.Default);
                    resultBitmap.Render(visual);
                    var temp = System.Windows.Media.Imaging.BitmapFrame.Create(resultBitmap);

                    try
                    {
                        result = WpfBitmapTools.ApplyOriginalColorContexts(frame, temp);
                        break;
                    }
                    catch (System.Threading.ThreadAbortException tae)
                    {
                        Cooltweak.Configuration.Tracer.Error("BaseOperator->AddBitmapWatermark", tae, true);
                        System.Threading.Thread.ResetAbort();
                        result = temp;
                        break;
                    }

                }
                catch (System.OutOfMemoryException)
                {
                    if (++numberOfAttempts >= 4)
                        throw;

                    System.Threading.Thread.Sleep(numberOfAttempts * 1000);
                }
            }
            return result;
        }


        /// <summary>
        /// Picks the output format: TIFF stays TIFF and every other input becomes PNG. The same
        /// value selects the encoder and is recorded on the file after saving.
        /// </summary>
        private Ixviro.Core.Enums.FileFormats GetOutputFormatEncoder(Ixviro.Core.Enums.FileFormats format)
        {
            if (format == Ixviro.Core.Enums.FileFormats.Tiff)
                return Ixviro.Core.Enums.FileFormats.Tiff;
            return Ixviro.Core.Enums.FileFormats.Png;
        }

        #endregion
        #endregion
    }


}
