/*
 * Displays an OpenStreetMap tile map whose position, zoom and interaction flags follow a
 * ReadOnlyMapVM set as the DataContext. Tiles come from a TileGenerator backed by a BitmapStore in
 * a cache folder, which defaults to the user's working directory followed by Maps. Changing
 * CacheFolder rebuilds both objects and moves the download-count subscription to the new store.
 * When the DataContext changes, the view model's settings are copied to the tile canvas and its
 * PropertyChanged events are followed. Download-count events are marshalled to the UI thread and
 * drive the view model's loader flag, and the close button forwards to the view model's OnClose.
 */
namespace Ixviro.Tordalor.Editor.Controls.Map
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Ixviro.Tordalor.Configuration;
    using Ixviro.Wpf.Controls.OpenStreetMap;

    /// <summary>
    /// Logique d'interaction pour ReadOnlyMap.xaml
    /// </summary>
    public partial class ReadOnlyMap : UserControl
    {
        #region Fields

        private string cacheFolder;
        #endregion

        #region Properties
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Framework dependency")]
        public String CacheFolder
        {
            get { return cacheFolder; }
            // The setter does not assign the field directly. UpdateTileGenerator ignores null,
            // empty or unchanged paths, and in those cases the getter keeps returning the old
            // folder.
            set { UpdateTileGenerator(value); }
        }

        public ReadOnlyMapVM Viewmodel
        {
            get { return this.DataContext as ReadOnlyMapVM; }
            set { this.DataContext = value; }
        }

        #endregion

        #region constructors

        
        public ReadOnlyMap()
        {
            InitializeComponent();

            // The working directory is concatenated with Maps with no separator, so the resulting
            // folder depends on that value ending with a path separator.
            UpdateTileGenerator(ConfigurationManager.Current.User.Preferences.WorkingDirectory + "Maps");
        }
        #endregion
        
        /// <summary>
        /// Holds the highest download count seen since the store was last idle, and is reset to -1
        /// when the count returns to zero.
        /// </summary>
        private int maxDownloadCount = -1;

        #region Methods
        private void UpdateTileGenerator(string path)
        {
            if(!String.IsNullOrEmpty(path) && CacheFolder != path)
            {
                cacheFolder = path;

                // The old store is unsubscribed first, so once it is replaced it can no longer
                // raise download events into this control.
                if (tileCanvas.Generator != null && tileCanvas.Generator.Store != null)
                {
                    tileCanvas.Generator.Store.DownloadCountChanged -= Store_DownloadCountChanged;
                }

                var st = new BitmapStore(CacheFolder);
                var tg = new TileGenerator(st);
                tg.SetProvider(TileGenerator.TileProviders.OpenStreetMaps);
                tileCanvas.Generator = tg;
                tileCanvas.Generator.Store.DownloadCountChanged += Store_DownloadCountChanged;
            }
        }

        /// <summary>
        /// Copies the movable and zoomable flags to the canvas. It then either centres on the
        /// coordinates at the initial zoom, when both IsVisible and IsMarkerVisible are true, or
        /// only applies the initial zoom level.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Viewmodel == null) return;

            Viewmodel.PropertyChanged += Viewmodel_PropertyChanged;

            tileCanvas.IsUserMoveEnabled = Viewmodel.IsMovable;
            tileCanvas.IsUserZoomEnabled = Viewmodel.IsZoomable;

            if (Viewmodel.IsVisible && Viewmodel.IsMarkerVisible)
            {
                tileCanvas.Center(Viewmodel.Latitude, Viewmodel.Longitude, Viewmodel.InitialZoomLevel);
            }
            else
            {
                tileCanvas.Zoom = Viewmodel.InitialZoomLevel;
            }
        }
        private void Viewmodel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var needCentering = false;

            switch (e.PropertyName)
            {
                case "Latitude":
                case "Longitude":
                case "IsVisible":
                case "IsMarkerVisible":
                    // A change to any of these four properties recentres the map only while both
                    // visibility flags are true. Turning either flag off moves nothing.
                    needCentering = Viewmodel.IsVisible && Viewmodel.IsMarkerVisible;
                    break;
                case "IsMovable":
                    tileCanvas.IsUserMoveEnabled = Viewmodel.IsMovable;
                    break;
                case "IsZoomable":
                    tileCanvas.IsUserZoomEnabled = Viewmodel.IsZoomable;
                    break;
            }

            if (needCentering)
            {
                tileCanvas.Center(Viewmodel.Latitude, Viewmodel.Longitude, Viewmodel.InitialZoomLevel);
            }
        }

        private void Store_DownloadCountChanged(object sender, EventArgs e)
        {
            var store = sender as BitmapStore;
            if (store == null) return;

            // Store events may arrive on another thread. In that case the call is re-posted to the
            // dispatcher with the same arguments and this invocation returns, so the state below
            // is only touched on the UI thread.
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.BeginInvoke(new Action(() => { Store_DownloadCountChanged(sender, e); }));
                return;
            }

            // Example: counts of 3, then 5, then 2 leave the maximum at 5. A later count of 0
            // resets it to -1 and hides the loader.
            if (store.DownloadCount == 0)
            {
                maxDownloadCount = -1;
            }
            else
            {
                if (maxDownloadCount < store.DownloadCount)
                {
                    maxDownloadCount = store.DownloadCount;
                }
            }

            if (Viewmodel != null)
            {
                Viewmodel.IsLoaderVisible = store.DownloadCount > 0;
            }
        }
        #endregion

        private void ButClose_Click(object sender, RoutedEventArgs e)
        {
            if (Viewmodel == null) return;
            Viewmodel.OnClose();
        }
    }
}
