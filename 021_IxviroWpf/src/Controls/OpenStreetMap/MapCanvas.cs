using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ixviro.Wpf.Controls.OpenStreetMap
{
    /// <summary>
    /// Map of square tiles in the web Mercator projection, centred on a latitude and longitude.
    /// The user moves it by dragging and zooms it with the wheel, where allowed.
    /// </summary>
    public class MapCanvas : Canvas
    {
        private const double MaxLatitude = 85.05112878;

        private TileGenerator generator;
        private int zoom = 2;
        private double centerLatitude;
        private double centerLongitude;
        private Point? dragStart;

        public MapCanvas()
        {
            ClipToBounds = true;
            Background = Brushes.LightGray;
            IsUserMoveEnabled = true;
            IsUserZoomEnabled = true;
        }

        /// <summary>
        /// Gives the tiles; setting it redraws the map.
        /// </summary>
        public TileGenerator Generator
        {
            get { return generator; }
            set
            {
                generator = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Zoom level, from TileGenerator.MinZoom to TileGenerator.MaxZoom.
        /// </summary>
        public int Zoom
        {
            get { return zoom; }
            set
            {
                zoom = Math.Max(TileGenerator.MinZoom, Math.Min(TileGenerator.MaxZoom, value));
                InvalidateVisual();
            }
        }

        public bool IsUserMoveEnabled { get; set; }

        public bool IsUserZoomEnabled { get; set; }

        /// <summary>
        /// Centres the map on the point at the zoom level.
        /// </summary>
        public void Center(double latitude, double longitude, int zoomLevel)
        {
            centerLatitude = Math.Max(-MaxLatitude, Math.Min(MaxLatitude, latitude));
            centerLongitude = NormalizeLongitude(longitude);
            Zoom = zoomLevel;
        }

        /// <summary>
        /// Returns the geographic location under a point of the canvas: X is the longitude and Y
        /// the latitude, in degrees.
        /// </summary>
        public Point GetLocation(Point point)
        {
            var center = ToWorld(centerLatitude, centerLongitude, zoom);
            var world = new Point(center.X + point.X - ActualWidth / 2, center.Y + point.Y - ActualHeight / 2);

            return ToLocation(world, zoom);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (generator == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;

            var tileCount = 1 << zoom;
            var center = ToWorld(centerLatitude, centerLongitude, zoom);
            var left = center.X - ActualWidth / 2;
            var top = center.Y - ActualHeight / 2;

            var firstX = (int)Math.Floor(left / TileGenerator.TileSize);
            var lastX = (int)Math.Floor((left + ActualWidth) / TileGenerator.TileSize);
            var firstY = Math.Max(0, (int)Math.Floor(top / TileGenerator.TileSize));
            var lastY = Math.Min(tileCount - 1, (int)Math.Floor((top + ActualHeight) / TileGenerator.TileSize));

            for (var x = firstX; x <= lastX; x++)
            {
                // The world repeats from east to west.
                var tileX = ((x % tileCount) + tileCount) % tileCount;

                for (var y = firstY; y <= lastY; y++)
                {
                    var bitmap = generator.GetTile(zoom, tileX, y, OnTileDownloaded);
                    if (bitmap == null)
                        continue;

                    var rect = new Rect(x * TileGenerator.TileSize - left, y * TileGenerator.TileSize - top, TileGenerator.TileSize, TileGenerator.TileSize);
                    dc.DrawImage(bitmap, rect);
                }
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidateVisual();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (!IsUserMoveEnabled)
                return;

            dragStart = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (dragStart == null)
                return;

            var position = e.GetPosition(this);
            var center = ToWorld(centerLatitude, centerLongitude, zoom);
            var moved = ToLocation(new Point(center.X - (position.X - dragStart.Value.X), center.Y - (position.Y - dragStart.Value.Y)), zoom);

            dragStart = position;
            Center(moved.Y, moved.X, zoom);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (dragStart == null)
                return;

            dragStart = null;
            ReleaseMouseCapture();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            if (!IsUserZoomEnabled)
                return;

            var newZoom = Math.Max(TileGenerator.MinZoom, Math.Min(TileGenerator.MaxZoom, zoom + Math.Sign(e.Delta)));
            if (newZoom == zoom)
                return;

            // The point under the pointer stays under it.
            var position = e.GetPosition(this);
            var location = GetLocation(position);
            var world = ToWorld(location.Y, location.X, newZoom);
            var center = ToLocation(new Point(world.X - (position.X - ActualWidth / 2), world.Y - (position.Y - ActualHeight / 2)), newZoom);

            e.Handled = true;
            Center(center.Y, center.X, newZoom);
        }

        private void OnTileDownloaded(System.Windows.Media.Imaging.BitmapSource bitmap)
        {
            Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        /// <summary>
        /// Position in pixels of the whole map at the zoom level (web Mercator).
        /// </summary>
        private static Point ToWorld(double latitude, double longitude, int zoomLevel)
        {
            var size = (double)TileGenerator.TileSize * (1 << zoomLevel);
            var latitudeRadians = latitude * Math.PI / 180;

            var x = (longitude + 180) / 360 * size;
            var y = (1 - Math.Log(Math.Tan(latitudeRadians) + 1 / Math.Cos(latitudeRadians)) / Math.PI) / 2 * size;

            return new Point(x, y);
        }

        /// <summary>
        /// Longitude (X) and latitude (Y) of a position in pixels of the whole map.
        /// </summary>
        private static Point ToLocation(Point world, int zoomLevel)
        {
            var size = (double)TileGenerator.TileSize * (1 << zoomLevel);

            var longitude = NormalizeLongitude(world.X / size * 360 - 180);
            var latitude = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * world.Y / size))) * 180 / Math.PI;

            return new Point(longitude, latitude);
        }

        private static double NormalizeLongitude(double longitude)
        {
            longitude = (longitude + 180) % 360;
            if (longitude < 0)
                longitude += 360;

            return longitude - 180;
        }
    }
}
