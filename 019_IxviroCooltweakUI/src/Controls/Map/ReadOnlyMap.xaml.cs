/*
 * A WPF control that shows a read-only OpenStreetMap tile canvas and takes its move, zoom and
 * position settings from a ReadOnlyMapVM held in the DataContext. The constructor builds a tile
 * generator over a bitmap store in a Map folder under the user's working directory, and setting
 * CacheFolder to another path rebuilds it. The store's pending-download count drives the view
 * model's loader flag, and the close button passes the request on to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using Ixviro.Wpf.Controls.OpenStreetMap;

namespace Ixviro.Cooltweak.UI.Controls.Map
{
    /// <summary>
    /// Interaction logic for ReadOnlyMap.xaml
    /// </summary>
    public partial class ReadOnlyMap : UserControl
    {
        #region Properties

        /// <summary>
        /// Only UpdateTileGenerator writes this field, so a null, empty or unchanged value given to
        /// the setter leaves the current store in place.
        /// </summary>
        private string cacheFolder;
        public string CacheFolder
        {
            get
            {
                return cacheFolder;
            }
            set
            {
                UpdateTileGenerator(value);
            }
        }
        
        public ReadOnlyMapVM Viewmodel 
        {
            get
            {
                return DataContext as ReadOnlyMapVM;
            }
            set
            {
                DataContext = value;
            }
        }
        
        #endregion

        #region Constructor

        /// <summary>
        /// ctor
        /// </summary>
        public ReadOnlyMap()
        {
            InitializeComponent();
            UpdateTileGenerator(Cooltweak.Configuration.ConfigurationManager.Current.User.Preferences.WorkingDirectory + "\\Map");
        }

        #endregion

        #region Operations

        private void UpdateTileGenerator(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            // Comparing with the current folder stops a repeated set of the same path from
            // building a new store and generator.
            if (CacheFolder != path)
            {
                // The handler is unhooked from the old store before the generator is replaced, so
                // the old store can no longer change the loader flag.
                cacheFolder = path;
                //delete to create a new
                if (tileCanvas.Generator != null)
                    tileCanvas.Generator.Store.PendingDownloadCountChanged -= Store_DownloadCountChanged;

                var osmTileStore = new BitmapStore(path);
                tileCanvas.Generator = new TileGenerator(osmTileStore);
                tileCanvas.Generator.SetProvider(TileGenerator.TileProviders.OSM_MAPNIK);

                if (tileCanvas.Generator.Store != null)
                    tileCanvas.Generator.Store.PendingDownloadCountChanged += Store_DownloadCountChanged;
            }
        }

        #endregion

        #region EventHandlers

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Viewmodel == null)
                return;

            Viewmodel.PropertyChanged += Viewmodel_PropertyChanged;
            tileCanvas.IsUserMoveEnabled = Viewmodel.IsMovable;
            tileCanvas.IsUserZoomEnabled = Viewmodel.IsZoomable;
            tileCanvas.Center(Viewmodel.Latitude, Viewmodel.Longitude, Viewmodel.InitialZoomLevel);
            tileCanvas.Zoom = Viewmodel.InitialZoomLevel;
        }

        private void Viewmodel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A "Zoom" change re-centres on Latitude and Longitude at InitialZoomLevel, and any
            // other property name is ignored.
            if (e.PropertyName == "IsMovable")
                tileCanvas.IsUserMoveEnabled = Viewmodel.IsMovable;
            else if (e.PropertyName == "IsZoomable")
                tileCanvas.IsUserZoomEnabled = Viewmodel.IsZoomable;
            else if (e.PropertyName == "Zoom")
                tileCanvas.Center(Viewmodel.Latitude, Viewmodel.Longitude, Viewmodel.InitialZoomLevel);
        }

        /// <summary>
        /// Holds the highest pending count seen in the current run of downloads and goes back to -1
        /// once the count reaches zero; for counts 3, 5, 2, 0 it becomes 3, then 5, stays 5, then
        /// returns to -1.
        /// </summary>
        int maxDownloadCount = -1;//initial value
        private void Store_DownloadCountChanged(object sender, EventArgs e)
        {
            BitmapStore store = sender as BitmapStore;

            // The store can raise this event off the UI thread, so the handler queues a second
            // call on the Dispatcher, and the field and view model are then only touched on the UI
            // thread.
            if(Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.BeginInvoke((Action)delegate { Store_DownloadCountChanged(sender, e); });
                return;
            }

            if (store == null)
                return;

            if (maxDownloadCount < store.PendingDownloadCount)
                maxDownloadCount = store.PendingDownloadCount;

            // The loader stays visible while any download is pending and is hidden when the count
            // drops to zero.
            if (Viewmodel != null)
                Viewmodel.IsLoaderVisible = store.PendingDownloadCount > 0;

            if (store.PendingDownloadCount == 0)
                maxDownloadCount = -1;
        }

        /// <summary>
        /// Without a view model the click does nothing.
        /// </summary>
        private void ButClose_Click(object sender, RoutedEventArgs e)
        {
            if (Viewmodel == null)
                return;

            Viewmodel.OnClose();
        }

        #endregion
    }
}
