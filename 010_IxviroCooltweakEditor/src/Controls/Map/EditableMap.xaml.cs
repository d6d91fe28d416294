/*
 * Hosts an editable map whose tile canvas downloads OpenStreetMap tiles into a disk cache, and
 * forwards user input to an EditableMapVM held as the DataContext. Dragging the marker converts
 * pointer positions into latitude and longitude written back to the view model, double-clicking
 * zooms in, and a right click opens a context menu of view-model actions tied to the clicked
 * point. The tile store's download-count events are moved onto the UI thread and drive the view
 * model's loader flag. Most handlers return early when no view model is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Ixviro.Wpf.Controls.OpenStreetMap;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Cooltweak.Configuration;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using Ixviro.Wpf.Engines;


namespace Ixviro.Cooltweak.Editor.Controls.Map
{
    /// <summary>
    /// Interaction logic for EditableMap.xaml
    /// </summary>
    public partial class EditableMap : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set only through UpdateTileGenerator, so it always names the folder of the current tile
        /// store.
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
                // Does not store the value itself: UpdateTileGenerator ignores null, empty or
                // unchanged paths and otherwise records the value and rebuilds the generator.
                UpdateTileGenerator(value);
            }
        }

        public EditableMapVM Viewmodel
        {
            get
            {
                return DataContext as EditableMapVM;
            }
            set
            {
                this.DataContext = value;
            }
        }

        private Point rightClickLocation = new Point();

        #region Constructors

        public EditableMap()
        {
            this.InitializeComponent();
            // Sets the process-wide limit on concurrent HTTP connections per host used by
            // ServicePointManager, which caps parallel tile downloads at 6.
            System.Net.ServicePointManager.DefaultConnectionLimit = 6;
            // Plain string concatenation with no separator added, so a working directory of
            // "C:\Work\" gives "C:\Work\Maps".
            UpdateTileGenerator(ConfigurationManager.Current.User.Preferences.WorkingDirectory + "Maps");
        }

        #endregion

        private void UpdateTileGenerator(string path)
        {
            if (!string.IsNullOrEmpty(path) && this.CacheFolder != path)
            {
                cacheFolder = path;
                // Detaches from the old store before replacing it, so the old store's download
                // events stop reaching this control.
                if (this.tileCanvas.Generator != null && this.tileCanvas.Generator.Store != null)
                {
                    this.tileCanvas.Generator.Store.DownloadCountChanged -= Store_DownloadCountChanged;
                }
                // Builds a new store on the new cache folder and sets the provider before the
                // generator goes onto the canvas, then subscribes to the new store.
                TileGenerator generator = new TileGenerator(new BitmapStore(this.CacheFolder));
                generator.SetProvider(TileGenerator.TileProviders.OpenStreetMaps);
                this.tileCanvas.Generator = generator;
                this.tileCanvas.Generator.Store.DownloadCountChanged += new EventHandler(Store_DownloadCountChanged);
            }
        }

        /// <summary>
        /// Subscribes to the new view model's centering requests. If the marker is shown, the map
        /// is centred on it at the view model's zoom; otherwise only that zoom is applied.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Viewmodel == null) return;
            Viewmodel.CenterMapRequest += Viewmodel_CenterMapRequest;
            if (Viewmodel.IsVisible && Viewmodel.IsMarkerVisible)
                this.tileCanvas.Center(Viewmodel.Latitude, Viewmodel.Longitude, Viewmodel.Zoom);
            else
                this.tileCanvas.Zoom = Viewmodel.Zoom;
        }

        private void Viewmodel_CenterMapRequest(object sender, EventArgs e)
        {
            // Keeps the canvas's current zoom rather than the view model's zoom.
            this.tileCanvas.Center(Viewmodel.Latitude, Viewmodel.Longitude, this.tileCanvas.Zoom);
        }

        /// <summary>
        /// Highest pending download count since the count last reached zero; -1 means nothing is
        /// pending.
        /// </summary>
        int maxDownloadCount = -1;
        /// <summary>
        /// Handles the DownloadCountChanged event of the store control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Store_DownloadCountChanged(object sender, EventArgs e)
        {
            BitmapStore store = sender as BitmapStore;
            if (store == null)
                return;
            // The store can raise this event off the UI thread. The call is re-posted to the
            // dispatcher and this call returns, and the re-posted call passes this check.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.BeginInvoke(new Action(() => Store_DownloadCountChanged(sender, e)), null);
                return;
            }

            // Counts of 3, then 5, then 2 leave the peak at 5; a count of 0 resets it to -1.
            if (store.DownloadCount == 0) maxDownloadCount = -1;
            else if (maxDownloadCount < store.DownloadCount) maxDownloadCount = store.DownloadCount;
            // The loader stays visible while any download is pending.
            if (Viewmodel != null) Viewmodel.IsLoaderVisible = store.DownloadCount > 0;
        }

        private void ButSearch_Click(object sender, RoutedEventArgs e)
        {
            if (Viewmodel == null) return;
            Viewmodel.StartSearchByWordAsync(Viewmodel.SearchText);
        }

        private void SearchTBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Viewmodel == null) return;
            if (e.Key == Key.Return)
            {
                Viewmodel.StartSearchByWordAsync(Viewmodel.SearchText);
            }
        }

        private void ButClearResults_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Viewmodel == null) return;
            Viewmodel.SearchResults.Clear();
        }

        private void ButClearLocation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Viewmodel == null) return;
            Viewmodel.IsMarkerVisible = false;
        }

        /// <summary>
        /// Reuses the add-marker logic, which drops the marker at the centre of the map.
        /// </summary>
        private void ButAddLocation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ButAddMarker_Click(sender, e);
        }

        /// <summary>
        /// Starts a drag: the placed marker is hidden, and the routed event is marked handled so it
        /// stops bubbling to the map.
        /// </summary>
        private void Marker_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Viewmodel == null) return;
            Viewmodel.IsMarkerMoving = true;
            Viewmodel.IsMarkerVisible = false;
            e.Handled = true;
            Point position = GetMarkerLocation(e);
            UpdateMarkerLocation(position);
        }

        private void Marker_MouseMove(object sender, MouseEventArgs e)
        {
            if (Viewmodel == null)
                return;
            // Positions are tracked only while a drag started by Marker_MouseDown is in progress.
            if (Viewmodel.IsMarkerMoving)
            {
                Point position = GetMarkerLocation(e);
                UpdateMarkerLocation(position);
            }
        }

        /// <summary>
        /// Writes the final position, shows the placed marker and recentres the map on it at the
        /// current zoom.
        /// </summary>
        private void Marker_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Viewmodel == null)
                return;
            Viewmodel.IsMarkerMoving = false;
            Point position = GetMarkerLocation(e);
            UpdateMarkerLocation(position);
            Viewmodel.IsMarkerVisible = true;
            this.tileCanvas.Center(Viewmodel.Latitude, Viewmodel.Longitude, this.tileCanvas.Zoom);
        }

        private void ButOk_Click(object sender, RoutedEventArgs e)
        {
            if (Viewmodel == null) return;
            Viewmodel.OnValidate();
        }

        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            if (Viewmodel == null) return;
            Viewmodel.OnCancel();
        }

        private void ButAddMarker_Click(object sender, RoutedEventArgs e)
        {
            if (Viewmodel == null)
                return;
            // The canvas centre in pixels, for example (400, 300) for an 800 by 600 canvas.
            Point position = new Point(this.tileCanvas.ActualWidth / 2, this.tileCanvas.ActualHeight / 2);
            Point loc = this.tileCanvas.GetLocation(position);
            // GetLocation returns longitude in X and latitude in Y, and the same mapping is used
            // throughout this control.
            Viewmodel.Latitude = loc.Y;
            Viewmodel.Longitude = loc.X;
            Viewmodel.IsMarkerVisible = true;
        }

        private void ButRemoveMarker_Click(object sender, RoutedEventArgs e)
        {
            if (Viewmodel == null)
                return;
            Viewmodel.IsMarkerVisible = false;
        }

        private void ButCenterMarker_Click(object sender, RoutedEventArgs e)
        {
            if (Viewmodel == null)
                return;
            Viewmodel.OnCenterMapRequest();
        }

        private void Map_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Viewmodel == null)
                return;
            // A second click within the double-click interval zooms in one level and centres the
            // map on the clicked point.
            if (e.ClickCount >= 2)
            {
                Point position = e.GetPosition(this.tileCanvas);
                Point location = this.tileCanvas.GetLocation(position);
                GeoLocation.LongitudeLatitude coord = new GeoLocation.LongitudeLatitude((float)location.Y, (float)location.X);
                Viewmodel.Zoom = Viewmodel.Zoom + 1;
                this.tileCanvas.Center(coord.Latitude, coord.Longitude, Viewmodel.Zoom);
            }
        }

        private void Map_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Viewmodel == null)
                return;
            // The click position is saved so that the later menu choice acts on the point that was
            // right-clicked, not on where the menu item sits.
            this.tileCanvas.ContextMenu.IsOpen = true;
            this.tileCanvas.ContextMenu.ItemsSource = Viewmodel.MapContextActions;
            rightClickLocation = e.GetPosition(this.tileCanvas);
        }

        private void MapContextMenuItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Viewmodel == null)
                return;
            // Each menu item's TextBlock takes one entry of MapContextActions as its DataContext,
            // and that entry is cast here to the action enum.
            EditableMapVM.ContextMenuActions action = (EditableMapVM.ContextMenuActions)((TextBlock)sender).DataContext;
            Point location = this.tileCanvas.GetLocation(rightClickLocation);
            var longLat = new GeoLocation.LongitudeLatitude((float)location.Y, (float)location.X);
            Viewmodel.HandleContextAction(action, new GeoLocation(longLat));
        }

        private Point GetMarkerLocation(System.Windows.Input.MouseEventArgs e)
        {
            // Marker positions are measured against MovingMask, not against the tile canvas.
            return e.GetPosition(this.MovingMask);
        }

        private void UpdateMarkerLocation(Point location)
        {
            // The margin centres the marker on the pointer, so a 20 by 30 marker at (100, 200)
            // gets a margin of (90, 185).
            this.MovingMarker.Margin = new Thickness(location.X - this.MovingMarker.Width / 2, location.Y - this.MovingMarker.Height / 2, 0, 0);
            // The point moves to the bottom edge of the marker, and X is shifted by the search
            // panel's width while that panel is visible. For example, (100, 200) with a height of
            // 30 and a 250-wide visible panel becomes (350, 215) before it is converted.
            location.Y += this.MovingMarker.Height / 2;
            location.X += Viewmodel.IsSearchResultPanelVisible ? this.SearchResultPanel.ActualWidth : 0;
            Point loc = this.tileCanvas.GetLocation(location);
            Viewmodel.Longitude = loc.X;
            Viewmodel.Latitude = loc.Y;
        }
    }
}
