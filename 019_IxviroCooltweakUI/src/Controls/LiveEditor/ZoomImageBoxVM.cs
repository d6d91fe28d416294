/*
 * Holds the layout state for a zoomable, pannable image view: viewport size, native image size,
 * displayed image size, scroll offsets and a percent zoom factor kept between a minimum and a
 * maximum. SetImageSize and SetViewportSize are the entry points; each stores its size, recomputes
 * the maximum zoom from how far the image must shrink to fit, and re-applies the zoom. Every
 * ZoomFactor assignment runs UpdateImage, which fits the native size to the viewport, scales it by
 * the zoom percent and re-clamps the offsets. ZoomOn shifts the offsets so a chosen image point
 * lands near a chosen viewport point. Setters raise change notifications, including for dependent
 * alignment and real-zoom values, so bound views stay in step.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor;

public class ZoomImageBoxVM : BaseVM, INotifyPropertyChanged
{
    /// <summary>
    /// Raised on every assignment to SelectedMouseInteractionMode, even when the value is
    /// unchanged, and carries the new mode.
    /// </summary>
    public event EventHandler<EventArgs<MouseInteractionModes>> SelectedMouseInteractionModeChanged;

    protected void OnSelectedMouseInteractionModeChanged()
    {
        // Without this check, raising the event with no subscribers would throw a
        // NullReferenceException.
        if (SelectedMouseInteractionModeChanged != null)
        {
            SelectedMouseInteractionModeChanged(this, new EventArgs<MouseInteractionModes>(SelectedMouseInteractionMode));
        }
    }

    /// <summary>
    /// The unscaled image size, set only by SetImageSize; the fit, the zoom and the ZoomOn
    /// conversions all scale from it.
    /// </summary>
    public Size NativeImageSize { get; protected set; }


    public double ViewportWidth
    {
        get { return viewportWidth; }
        set
        {
            viewportWidth = value;
            OnPropertyChanged("ViewportWidth");
            // The alignment depends on both the viewport and the image width, so it is
            // re-announced here and in ImageWidth.
            OnPropertyChanged("ImageHorizontalAlignment");
        }
    }

    public double ViewportHeight
    {
        get { return viewportHeight; }
        set
        {
            viewportHeight = value;
            OnPropertyChanged("ViewportHeight");
            OnPropertyChanged("ImageVerticalAlignment");
        }
    }

    public double ImageWidth
    {
        get { return imageWidth; }
        set
        {
            imageWidth = value;
            OnPropertyChanged("ImageWidth");
            OnPropertyChanged("ImageHorizontalAlignment");
        }
    }

    public double ImageHeight
    {
        get { return imageHeight; }
        set
        {
            imageHeight = value;
            OnPropertyChanged("ImageHeight");
            OnPropertyChanged("ImageVerticalAlignment");
        }
    }

    public HorizontalAlignment ImageHorizontalAlignment
    {
        get
        {
            // Smaller images are centered; once the image is at least as wide as the viewport it
            // is anchored left so OffsetX scrolls from its left edge.
            if (ImageWidth < ViewportWidth)
            {
                return HorizontalAlignment.Center;
            }
            return HorizontalAlignment.Left;
        }
    }

    public VerticalAlignment ImageVerticalAlignment
    {
        get
        {
            if (ImageHeight < ViewportHeight)
            {
                return VerticalAlignment.Center;
            }
            return VerticalAlignment.Top;
        }
    }

    public int MaxZoomFactor
    {
        get { return maxZoomFactor; }
        set
        {
            // Values not above MinZoomFactor are raised to it, so with the default minimum of 100,
            // setting 50 yields 100.
            maxZoomFactor = value > MinZoomFactor ? value : MinZoomFactor;
            OnPropertyChanged("MaxZoomFactor");
        }
    }

    public int MinZoomFactor
    {
        get { return minZoomFactor; }
        set
        {
            minZoomFactor = value < MaxZoomFactor ? value : MaxZoomFactor;
            OnPropertyChanged("MinZoomFactor");
        }
    }

    public int QuickZoomFactor
    {
        get { return quickZoomFactor; }
        set
        {
            // Clamped into the range MinZoomFactor to MaxZoomFactor; with the defaults 100 and
            // 600, 700 becomes 600.
            quickZoomFactor =
                value <= MinZoomFactor
                ? MinZoomFactor
                : (value < MaxZoomFactor ? value : MaxZoomFactor);
            OnPropertyChanged("QuickZoomFactor");
        }
    }

    public int ZoomFactor
    {
        get { return zoomFactor; }
        set
        {
            // Same clamp as QuickZoomFactor: 0 becomes MinZoomFactor and 900 becomes
            // MaxZoomFactor.
            var newZoomFactor =
                value <= MinZoomFactor
                ? MinZoomFactor
                : (value < MaxZoomFactor ? value : MaxZoomFactor);

            // The statistics flag is set only when the clamped value differs, so re-assigning the
            // same zoom records nothing.
            if (zoomFactor != newZoomFactor)
            {
                ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(report =>
                {
                    report.LiveEditor.SFTIsZoomChanged = true;
                });
            }

            zoomFactor = newZoomFactor;
            OnPropertyChanged("ZoomFactor");
            OnPropertyChanged("RealZoomFactor");

            // Resizes the displayed image and re-clamps the offsets for the new zoom;
            // SetViewportSize relies on this by assigning ZoomFactor to itself.
            UpdateImage();
        }
    }

    /// <summary>
    /// Example: native 2000x1000 in an 800x600 viewport at zoom 100 gives min(40, 60) = 40;
    /// Math.Max(1, ...) avoids dividing by zero when no image is set.
    /// </summary>
    public int RealZoomFactor
    {
        // The smaller of the width and height fit ratios, times the zoom, truncated to an int.
        get { return (int)Math.Min(Math.Min(ViewportWidth, NativeImageSize.Width) * ZoomFactor / Math.Max(1, NativeImageSize.Width),
            Math.Min(ViewportHeight, NativeImageSize.Height) * ZoomFactor / Math.Max(1, NativeImageSize.Height)); }
    }

    public double OffsetX
    {
        get { return offsetX; }
        set
        {
            // Clamps into 0 to ImageWidth - ViewportWidth, or to 0 when the image fits; with image
            // 1600 and viewport 800, 1000 becomes 800.
            value = value < 0 ? 0 : (ViewportWidth >= ImageWidth ? 0 : (value > ImageWidth - ViewportWidth ? ImageWidth - ViewportWidth : value));
            // Notifies only on a real change, so the self-assignment in UpdateImage stays quiet
            // unless clamping moved the offset.
            if (OffsetX != value)
            {
                offsetX = value;
                OnPropertyChanged("OffsetX");
            }
        }
    }


    public double OffsetY
    {
        get { return offsetY; }
        set
        {
            value = value < 0 ? 0 : (ViewportHeight >= ImageHeight ? 0 : (value > ImageHeight - ViewportHeight ? ImageHeight - ViewportHeight : value));
            if (OffsetY != value)
            {
                offsetY = value;
                OnPropertyChanged("OffsetY");
            }
        }
    }

    public MouseInteractionModes SelectedMouseInteractionMode
    {
        get { return selectedMouseInteractionMode; }
        set
        {
            selectedMouseInteractionMode = value;
            OnPropertyChanged("SelectedMouseInteractionMode");

            OnSelectedMouseInteractionModeChanged();
        }
    }


    private double viewportWidth;
    private double viewportHeight;
    private double imageWidth;
    private double imageHeight;
    private double offsetX;
    private double offsetY;

    /// <summary>
    /// Zoom values are percentages of the best-fit size, so 100 shows the fitted image and 600 six
    /// times that.
    /// </summary>
    private int maxZoomFactor = 600;
    private int minZoomFactor = 100;
    private int quickZoomFactor = 300;
    private int zoomFactor = 100;

    public enum MouseInteractionModes
    {
        None,
        MoveViewport,
        Zoom,
    }


    private MouseInteractionModes selectedMouseInteractionMode = MouseInteractionModes.MoveViewport;


    public ZoomImageBoxVM()
    {
    }

    public void SetViewportSize(Size size)
    {
        ViewportWidth = size.Width;
        ViewportHeight = size.Height;

        // The viewport dimensions must be set first because the maximum zoom is derived from the
        // fit against them.
        MaxZoomFactor = GetMaxZoomValue();

        ZoomFactor = ZoomFactor;//bunu da zoomFactor ile ilgili hesaplamaları yapmak için yazıyorum ekranın boyutu değişince
        UpdateImage();
    }


    public void SetImageSize(Size size)
    {
        // Stored before anything else since GetMaxZoomValue and UpdateImage both read it.
        NativeImageSize = size;
        ImageWidth = size.Width;
        ImageHeight = size.Height;
        MaxZoomFactor = GetMaxZoomValue();
        // Resets to the fitted view; MaxZoomFactor is assigned first so this clamp uses the limit
        // for the new image.
        ZoomFactor = 100;

        UpdateImage();
    }

    public void SetImageSize(ImageSource imageSource)
    {
        if (imageSource == null)
        {
            return;
        }

        var bitmapImage = imageSource as BitmapImage;

        if (bitmapImage != null)
        {
            // BitmapImage reports pixel dimensions; other sources fall back to Width and Height,
            // which WPF gives in device-independent units.
            SetImageSize(new Size(bitmapImage.PixelWidth, bitmapImage.PixelHeight));
        }
        else
        {
            SetImageSize(new Size(imageSource.Width, imageSource.Height));
        }
        return;
    }

    public void ZoomOnRelative(Point viewportLocation, Point imageLocation, int relativeZoom)
    {
        // The sum is clamped by the ZoomFactor setter, so large steps stop at the limits.
        ZoomOn(viewportLocation, imageLocation, ZoomFactor + relativeZoom);
    }

    public void ZoomOn(Point viewportLocation, Point imageLocation, int zoom)
    {
        //önce, imageLocation koordinatlarını nativeImage'e çeviriyorum
        var nativePoint = new Point(imageLocation.X * NativeImageSize.Width / Math.Max(1, ImageWidth),
            imageLocation.Y * NativeImageSize.Height / Math.Max(1, ImageHeight));

        ZoomFactor = zoom;//sonra zoom'u tatbik ediyorum

        //en son ise, zoom'lanmış imajdaki nativePoint'inin koordinatlarını buluyorum ve onu viewportLocation'a süpürüyorum
        var location = new Point(nativePoint.X * ImageWidth / Math.Max(1, NativeImageSize.Width), nativePoint.Y * ImageHeight / Math.Max(1, NativeImageSize.Height));
        // Example: an image shown 800 wide from native 2000, clicked at imageLocation.X 400, maps
        // to native 1000; zooming from 100 to 200 makes it 1600 wide, so the point sits at 800,
        // and with viewportLocation.X 300 OffsetX becomes 500 before the setter clamps it.
        OffsetX = Math.Max(0, location.X - viewportLocation.X);
        OffsetY = Math.Max(0, location.Y - viewportLocation.Y);
    }

    /// <summary>
    /// nativeSize'ı viewport'un yaklaşık genişlik ya da height'ı kadar büyük olana kadar büyütür (ama hareketsiz kalır, sadece oran değişir)
    /// </summary>
    private Size GetImageBestFitSize(StretchDirection? stretching, int zfactor)
    {
        var size = NativeImageSize;
        var wasStretched = false;

        // UpOnly scales only when the image fits wholly inside the viewport; null is handled like
        // DownOnly, which scales only when either side overflows.
        if (stretching != null && stretching == StretchDirection.UpOnly)
        {
            //native'den küçükse büyüt, değilse gerek yok
            if (NativeImageSize.Width <= ViewportWidth && NativeImageSize.Height <= ViewportHeight)
            {
                wasStretched = true;
            }
        }
        else if ((stretching == null) || (stretching == StretchDirection.DownOnly))
        {
            //native'den büyükse küçült, değilse gerek yok
            if (NativeImageSize.Width > ViewportWidth || NativeImageSize.Height > ViewportHeight)
            {
                wasStretched = true;
            }
        }
        else if (stretching == StretchDirection.Both)
        {
            wasStretched = true;
        }

        if (wasStretched)
        {
            // Candidate sizes that fill the viewport width or height while keeping the aspect
            // ratio; the Math.Max guard avoids division by zero.
            var widthFitSize = new Size(ViewportWidth, NativeImageSize.Height / Math.Max(1, NativeImageSize.Width) * ViewportWidth);
            var heightFitSize = new Size(NativeImageSize.Width / Math.Max(1, NativeImageSize.Height) * ViewportHeight, ViewportHeight);
            var heightDiff = ViewportHeight - widthFitSize.Height;
            var widthDiff = ViewportWidth - heightFitSize.Width;
            // Example: native 2000x1000 in 800x600 gives widthFit 800x400 and heightFit 1200x600;
            // widthDiff is -400, so widthFit is chosen because the height-filling size would
            // overflow horizontally.
            if (heightDiff >= 0 && widthDiff >= 0)
            {
                size = heightDiff > widthDiff
                           ? heightFitSize
                           : widthFitSize;
            }
            else
            {
                size = widthDiff < 0 ? widthFitSize : heightFitSize;
            }
        }
        // zfactor is a percentage, so 200 doubles the fitted size.
        size = new Size(size.Width * zfactor / 100d, size.Height * zfactor / 100d);
        return size;
    }


    /// <summary>
    /// Native size'ı viewport'a sığdırmak için normal boyutlarını küçültür, sonra da zoomFactor'ı tatbik eder (MinZoomFactor ve MaxZoomFactor feature'ları dikkate alınır)
    /// </summary>
    private void UpdateImage()
    {
        // With DownOnly, an image already inside the viewport keeps its native size at zoom 100,
        // while a larger one is shrunk to fit.
        var bestFit = GetImageBestFitSize(StretchDirection.DownOnly, ZoomFactor);
        ImageWidth = bestFit.Width;
        ImageHeight = bestFit.Height;
        // The setters clamp the offsets to the new image size.
        OffsetX = OffsetX;
        OffsetY = OffsetY;
    }


    /// <summary>
    /// Maksimum zoom değerini hesaplar
    /// </summary>
    private int GetMaxZoomValue()
    {
        var bestFitWithoutDefaultZoom = GetImageBestFitSize(StretchDirection.DownOnly, 100);
        // An empty image or a zero viewport gives a zero fit, so the default maximum is returned
        // rather than dividing by zero.
        if (bestFitWithoutDefaultZoom.Width == 0 || bestFitWithoutDefaultZoom.Height == 0)
        {
            return 600;//DEFAULT
        }

        const int factorDepCoeff = 2;
        // Allows zooming until the image is twice its native size: native 2000x1000 fitted to
        // 800x400 gives ratios of 250 and 250, so the maximum is 500.
        return factorDepCoeff * (int)Math.Max(100 * NativeImageSize.Width / bestFitWithoutDefaultZoom.Width,
            100 * NativeImageSize.Height / bestFitWithoutDefaultZoom.Height);
    }
}
