using System;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;

namespace Ixviro.Wpf.Controls.OpenStreetMap
{
    /// <summary>
    /// Builds the addresses of the map tiles of a provider and gets their images from a store.
    /// </summary>
    public class TileGenerator
    {
        /// <summary>
        /// Key of the application setting (appSettings) that holds the tile server address, a
        /// pattern with {0} for the zoom, {1} for x and {2} for y.
        /// </summary>
        public const string TileServerUrlSettingKey = "Ixviro.Wpf.OpenStreetMap.TileServerUrl";

        /// <summary>
        /// Tile server used when the setting is absent.
        /// </summary>
        public const string DefaultTileServerUrl = "https://tile.openstreetmap.org/{0}/{1}/{2}.png";

        public const int TileSize = 256;
        public const int MinZoom = 0;
        public const int MaxZoom = 18;

        internal const string UserAgent = "Ixviro.Wpf.MapCanvas/1.0";

        public enum TileProviders
        {
            OpenStreetMap,
            OSM_MAPNIK = OpenStreetMap
        }

        private string urlPattern;

        public TileGenerator(BitmapStore store)
        {
            Store = store;
            SetProvider(TileProviders.OpenStreetMap);
        }

        public BitmapStore Store { get; private set; }

        public TileProviders Provider { get; private set; }

        public void SetProvider(TileProviders provider)
        {
            Provider = provider;
            urlPattern = GetTileServerUrl();
        }

        /// <summary>
        /// Returns the tile image when the store has it, else null; onDownloaded gets the image
        /// once it is downloaded (on the downloading thread).
        /// </summary>
        public BitmapSource GetTile(int zoom, int x, int y, Action<BitmapSource> onDownloaded)
        {
            if (Store == null)
                return null;

            var uri = new Uri(string.Format(CultureInfo.InvariantCulture, urlPattern, zoom, x, y));
            var relativePath = Path.Combine(Provider.ToString(), zoom.ToString(CultureInfo.InvariantCulture), x.ToString(CultureInfo.InvariantCulture), y.ToString(CultureInfo.InvariantCulture) + ".png");

            return Store.GetBitmap(uri, relativePath, onDownloaded);
        }

        private static string GetTileServerUrl()
        {
            var url = System.Configuration.ConfigurationManager.AppSettings[TileServerUrlSettingKey];

            return string.IsNullOrWhiteSpace(url) ? DefaultTileServerUrl : url;
        }
    }
}
