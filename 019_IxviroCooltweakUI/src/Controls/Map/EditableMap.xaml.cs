/*
 * Code-behind for a WPF map editor control. It wires a tile canvas to an EditableMapVM view model,
 * forwarding mouse, keyboard and button events to view model calls and recording usage in
 * application statistics. The view model arrives through DataContext: binding copies its zoom and
 * position onto the canvas and subscribes to its centering and location-update events, and
 * unbinding removes those subscriptions so a replaced view model stops driving the control. Tiles
 * come from a TileGenerator over an on-disk BitmapStore, and the store's download events toggle
 * the loader indicator on the UI thread. Dragging the marker runs mouse down, move and up through
 * UpdateMarkerLocation, which turns overlay pixels into latitude and longitude.
 */
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Core.Utils;
using Ixviro.Wpf.Controls.OpenStreetMap;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Ixviro.Media.Metadata.Gps;
using System.Diagnostics;
using Ixviro.Wpf;
using System.Threading;
using System.Windows.Threading;

namespace Ixviro.Cooltweak.UI.Controls.Map
{
    /// <summary>
    /// Interaction logic for EditableMap.xaml
    /// </summary>
    public partial class EditableMap : UserControl
    {
        #region Privates

        /// <summary>
        /// Canvas-relative point of the last right click. It is saved when the context menu opens
        /// and converted to a geographic location only when a menu item is chosen.
        /// </summary>
        private Point rightClickLocation;
		private String cacheFolder;
		/// <summary>
		/// Highest pending tile download count seen during the current burst. A value of -1 means
		/// no burst is in progress, and it returns to -1 once the store reports zero pending.
		/// </summary>
		private int maxDownloadCount = -1;

		#endregion

		#region Accessors

		/// <summary>
		/// The setter does not store the value directly: UpdateTileGenerator assigns it and
		/// rebuilds the tile generator. A null or empty path is ignored, so the previous folder
		/// stays in use.
		/// </summary>
		public String CacheFolder
		{
			get { return cacheFolder; }
			set { UpdateTileGenerator( value ); }
		}

		/// <summary>
		/// Unbinds the current view model before DataContext is replaced and binds the new one
		/// afterwards, so event subscriptions follow the view model actually in use.
		/// </summary>
		public EditableMapVM Viewmodel
		{
			get { return DataContext as EditableMapVM; }
			set
			{
				UnbindViewmodel( Viewmodel );
				DataContext = value;
				BindViewmodel( Viewmodel );
			}
		}

		#endregion

		#region Constructors

		public EditableMap()
        {
            InitializeComponent();

			// Increase tile server simultaneous connexions
			ServicePointManager.DefaultConnectionLimit = 6;

			// The default cache is a .tilecache subfolder of the user's working directory. For a
			// working directory of C:\Work the path becomes C:\Work\.tilecache.
			UpdateTileGenerator( ConfigurationManager.Current.User.Preferences.WorkingDirectory + "\\.tilecache" );
        }

		#endregion

		#region Internals

		private void BindViewmodel( EditableMapVM vm )
		{
			if( vm == null )
				return;

			// Zoom is set on the canvas and also passed to Center, so the canvas shows the view
			// model's stored view as soon as it is bound.
			this.tileCanvas.Zoom = vm.Zoom;
			this.tileCanvas.Center( vm.Latitude, vm.Longitude, vm.Zoom );

			vm.CenterMapRequest += Viewmodel_CenterMapRequest;
			vm.LocationUpdate += Viewmodel_LocationUpdate;
		}

		private void UnbindViewmodel( EditableMapVM vm )
		{
			if( vm == null )
				return;

			vm.CenterMapRequest -= Viewmodel_CenterMapRequest;
			vm.LocationUpdate -= Viewmodel_LocationUpdate;
		}

		/// <summary>
		/// Detaches the old store's events before building the new generator, so the replaced store
		/// no longer updates the loader or the statistics. It then creates an OpenStreetMap
		/// generator over a BitmapStore in the new folder and subscribes to that store's events.
		/// </summary>
		private void UpdateTileGenerator( string path )
		{
			TileGenerator g;

			if( String.IsNullOrEmpty( path ) )
				return;

			if( tileCanvas.Generator != null && tileCanvas.Generator.Store != null )
			{
				tileCanvas.Generator.Store.TileDownloadRequest -= Store_TileDownloadRequest;
				tileCanvas.Generator.Store.PendingDownloadCountChanged -= Store_DownloadCountChanged;
			}

			cacheFolder = path;
			g = new TileGenerator( new BitmapStore( CacheFolder ) );
			g.SetProvider( TileGenerator.TileProviders.OpenStreetMap );

			tileCanvas.Generator = g;
			tileCanvas.Generator.Store.TileDownloadRequest += Store_TileDownloadRequest;
			tileCanvas.Generator.Store.PendingDownloadCountChanged += Store_DownloadCountChanged;
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Both values are cast with as, so a DataContext that is not an EditableMapVM is treated
		/// as null and skipped by both calls.
		/// </summary>
		private void UserControl_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			this.UnbindViewmodel( e.OldValue as EditableMapVM );
			this.BindViewmodel( e.NewValue as EditableMapVM );
		}

		private void Viewmodel_CenterMapRequest( object sender, EventArgs e )
		{
			this.CenterMapOnMarker();
		}

		/// <summary>
		/// Store events may arrive on another thread. The handler re-posts itself through the
		/// dispatcher and returns, so the code below runs only on the UI thread.
		/// </summary>
		private void Store_DownloadCountChanged( object sender, EventArgs e )
		{
			BitmapStore s = sender as BitmapStore;

			// Update on gui thread
			if( Dispatcher.Thread != Thread.CurrentThread )
			{
				// begin on gui thread
				Dispatcher.BeginInvoke( new Action( () => Store_DownloadCountChanged( sender, e ) ) );

				return;
			}

			if( Viewmodel != null )
			{
				if( s == null )
					return;

				// Example: pending counts of 3, 5, 2 keep the peak at 5. When the count reaches 0
				// the peak resets to -1 and the loader is hidden.
				if( maxDownloadCount < s.PendingDownloadCount )
					maxDownloadCount = s.PendingDownloadCount;

				// The loader is shown while any tile download is pending.
				Viewmodel.IsLoaderVisible = s.PendingDownloadCount > 0;

				if( s.PendingDownloadCount == 0 )
					maxDownloadCount = -1;
			}
		}

		private void Store_TileDownloadRequest( object sender, Core.Utils.EventArgs<Uri> e )
		{
			// Each download request raised by the store adds one to the tile load counter in the
			// statistics report.
			ApplicationStatistics.Update<IStatsGeoMapUIRequestDataV3>( report => report.GeoMap.TileLoadCount = report.GeoMap.TileLoadCount + 1 );
		}

		private void ButSearch_Click( object sender, RoutedEventArgs e )
		{
			if( this.Viewmodel == null )
				return;

			this.Viewmodel.StartSearchByWordAsync( this.Viewmodel.SearchText );
		}

		private void SearchTBox_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			if( this.Viewmodel == null )
				return;

			if( e.Key == Key.Return )
				this.Viewmodel.StartSearchByWordAsync( this.Viewmodel.SearchText );
		}

		private void SearchTBox_GotFocus( object sender, RoutedEventArgs e )
		{
			// Focusing the box selects its whole text, so typing replaces the previous search
			// term.
			Keyboard.Focus( (TextBox)sender );
			( (TextBox)sender ).SelectAll();
		}

		private void ButClearLocation_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			if( this.Viewmodel == null )
				return;

			this.Viewmodel.IsMarkerVisible = false;
		}

		private void ButAddLocation_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			if( this.Viewmodel == null )
				return;

			Point point, location;

			// The marker is placed at the geographic point under the middle of the visible canvas.
			// GetLocation returns longitude in X and latitude in Y.
			point = new Point( tileCanvas.ActualWidth / 2, tileCanvas.ActualHeight / 2 );
			location = tileCanvas.GetLocation( point );

			this.Viewmodel.Latitude = location.Y;
			this.Viewmodel.Longitude = location.X;
			this.Viewmodel.IsMarkerVisible = true;
		}

		private void ButAddToFavorites_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			if( this.Viewmodel == null )
				return;

			this.Viewmodel.AddCurrentLocationToUserFavorites();
		}

		private void ButCenterLocation_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			this.CenterMapOnMarker();
		}

		/// <summary>
		/// Starts a drag: the fixed marker is hidden, IsMarkerMoving is set, and Handled stops the
		/// press from being handled again further along the event route.
		/// </summary>
		private void Marker_MouseDown( object sender, MouseButtonEventArgs e )
		{
			Point loc;

			if( this.Viewmodel == null )
				return;

			loc = this.GetMarkerLocation( e );
			this.Viewmodel.IsMarkerMoving = true;
			this.Viewmodel.IsMarkerVisible = false;
			e.Handled = true;

			this.UpdateMarkerLocation( loc );
		}

		private void Marker_MouseMove( object sender, MouseEventArgs e )
		{
			Point loc;

			if( this.Viewmodel == null )
				return;

			// Moves are ignored unless a drag began in Marker_MouseDown and has not yet ended in
			// Marker_MouseUp.
			if( this.Viewmodel.IsMarkerMoving )
			{
				loc = this.GetMarkerLocation( e );
				this.UpdateMarkerLocation( loc );
			}
		}

		private void Marker_MouseUp( object sender, MouseButtonEventArgs e )
		{
			Point loc;

			if( this.Viewmodel == null )
				return;

			loc = this.GetMarkerLocation( e );

			// Ends the drag, applies the final position, shows the fixed marker again and
			// recenters the canvas on it at the current zoom.
			this.Viewmodel.IsMarkerMoving = false;

			this.UpdateMarkerLocation( loc );
			this.Viewmodel.IsMarkerVisible = true;
			this.tileCanvas.Center( this.Viewmodel.Latitude, this.Viewmodel.Longitude, this.tileCanvas.Zoom );
		}

		private void ButOk_Click( object sender, RoutedEventArgs e )
		{
			// Update data
			ApplicationStatistics.Update<IStatsGeoMapUIRequestDataV3>( report => report.GeoMap.IsValidated = true );

			// Execute validation
			if( Viewmodel != null )
				Viewmodel.OnValidate();
		}

		private void ButCancel_Click( object sender, RoutedEventArgs e )
		{
			if( this.Viewmodel == null )
				return;

			this.Viewmodel.OnCancel();
		}

		private void Map_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			Point loc;
			GeoLocation.LongitudeLatitude ll;

			if( this.Viewmodel == null )
				return;

			// Only the second or a later click in a sequence zooms. The clicked pixel is converted
			// to a location, zoom rises by one, and the map is centered on that point.
			if( e.ClickCount >= 2 )
			{
				loc = this.tileCanvas.GetLocation( e.GetPosition( this.tileCanvas ) );
				// The coordinates are narrowed to float here, so the new centre has float
				// precision.
				ll = new GeoLocation.LongitudeLatitude( (float)loc.Y, (float)loc.X );

				ApplicationStatistics.Update<IStatsGeoMapUIRequestDataV3>( report => report.GeoMap.IsDoubleClicked = true );

				this.Viewmodel.Zoom++;
				this.tileCanvas.Center( ll.Latitude, ll.Longitude, this.Viewmodel.Zoom );
			}
		}

		private void Map_MouseRightButtonDown( object sender, MouseButtonEventArgs e )
		{
			if( this.Viewmodel == null )
				return;

			this.rightClickLocation = e.GetPosition( this.tileCanvas );
			ApplicationStatistics.Update<IStatsGeoMapUIRequestDataV3>( report => report.GeoMap.IsRightClicked = true );

			this.tileCanvas.ContextMenu.IsOpen = true;
			// The menu items are taken from the view model's action list each time the menu opens.
			this.tileCanvas.ContextMenu.ItemsSource = this.Viewmodel.MapContextActions;
		}

		private void MapContextMenuItem_MouseUp( object sender, MouseButtonEventArgs e )
		{
			EditableMapVM.ContextMenuActions action;
			Point loc;
			GeoLocation.LongitudeLatitude ll;

			if( this.Viewmodel == null )
				return;

			// Each menu item's DataContext is expected to be a ContextMenuActions value, which the
			// cast unboxes. The action is applied at the saved right-click point, not at the
			// current mouse position.
			action = (EditableMapVM.ContextMenuActions)( (FrameworkElement)sender ).DataContext;

			loc = this.tileCanvas.GetLocation( this.rightClickLocation );
			ll = new GeoLocation.LongitudeLatitude( (float)loc.Y, (float)loc.X );

			this.Viewmodel.HandleContextAction( action, new GeoLocation( ll ) );
		}

		/// <summary>
		/// Copies the clicked element's Tag text to the clipboard and posts a message built from a
		/// translated template. Existing messages are cleared first, even when nothing is copied.
		/// </summary>
		private void GpsNotation_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			String str;
			FrameworkElement sen;

			sen = sender as FrameworkElement;

			// Update viewmodel
			if( this.Viewmodel != null )
			{
				this.Viewmodel.Messages.Clear();
			}

			if( sen == null )
				return;

			// Set clipboard
			str = String.Concat( sen.Tag );

			// String.Concat turns a null Tag into an empty string, so an element without a Tag
			// copies nothing and adds no message.
			if( String.IsNullOrEmpty( str ) )
				return;

			Clipboard.SetText( str );
			this.Viewmodel.Messages.Add( new EditableMapVM.MessageInfo( Translator.GetString( "MapMessage_CopyToClipboard" ).FormatWith( str ), 3 ) );

			// Update statistic
			ApplicationStatistics.Update<IStatsGeoMapUIRequestDataV3>( report => report.GeoMap.IsLocationCopied = true );
		}

		#region Favorites

		/// <summary>
		/// Hovering a search result previews its location through the view model;
		/// Location_MouseLeave ends the preview.
		/// </summary>
		private void SearchResult_MouseEnter( object sender, MouseEventArgs e )
		{
			EditableMapVM.SearchResultInfoVM res;

			if( this.Viewmodel == null )
				return;

			res = sender.GetControlDataContext<EditableMapVM.SearchResultInfoVM>();

			if( res == null )
				return;

			this.Viewmodel.StartLocationPreview( res.Latitude, res.Longitude, res.Label, res.DetailsLabel );
		}

		private void FavoritePlace_MouseEnter( object sender, MouseEventArgs e )
		{
			EditableMapVM.FavoritePlaceVM res;

			if( this.Viewmodel == null )
				return;

			res = sender.GetControlDataContext<EditableMapVM.FavoritePlaceVM>();

			if( res == null )
				return;

			// Unlike search results, favorite places also pass their stored zoom to the preview.
			this.Viewmodel.StartLocationPreview( res.Latitude, res.Longitude, res.Label, res.Details, res.Zoom );
		}

		private void FavoritePlace_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			EditableMapVM.FavoritePlaceVM pl;

			if( this.Viewmodel == null )
				return;

			pl = sender.GetControlDataContext<EditableMapVM.FavoritePlaceVM>();

			if( pl != null )
				this.Viewmodel.SelectedFavoritePlace = pl;
		}

		private void Location_MouseLeave( object sender, MouseEventArgs e )
		{
			if( this.Viewmodel == null )
				return;

			this.Viewmodel.EndLocationPreview();
		}

		private void TBoxFavPlaceTitle_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			EditableMapVM.FavoritePlaceVM pl;

			if( this.Viewmodel == null )
				return;

			pl = sender.GetControlDataContext<EditableMapVM.FavoritePlaceVM>();

			if( pl == null )
				return;

			// Return commits the edited title and Escape reverts it, and Handled keeps these keys
			// from reaching other handlers. Any other key passes through to the text box.
			switch( e.Key )
			{
				case Key.Return:
					pl.ValidateChanges();
					e.Handled = true;
					break;
				case Key.Escape:
					pl.RevertChanges();
					e.Handled = true;
					break;
			}
		}

		private void ButEditFavPlaceTitleCancel_Click( object sender, RoutedEventArgs e )
		{
			EditableMapVM.FavoritePlaceVM pl;

			if( this.Viewmodel == null )
				return;

			pl = sender.GetControlDataContext<EditableMapVM.FavoritePlaceVM>();

			if( pl != null )
				pl.RevertChanges();
		}

		private void ButEditFavPlaceTitleOk_Click( object sender, RoutedEventArgs e )
		{
			EditableMapVM.FavoritePlaceVM pl;

			if( this.Viewmodel == null )
				return;

			pl = sender.GetControlDataContext<EditableMapVM.FavoritePlaceVM>();

			if( pl != null )
				pl.ValidateChanges();
		}

		private void LinkFavPlaceEdit_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			EditableMapVM.FavoritePlaceVM pl;

			if( this.Viewmodel == null )
				return;

			pl = sender.GetControlDataContext<EditableMapVM.FavoritePlaceVM>();

			if( pl != null )
				this.Viewmodel.SetEditedFavoritePlace( pl );
		}

		private void LinkFavPlaceDelete_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			EditableMapVM.FavoritePlaceVM pl;

			if( this.Viewmodel == null )
				return;

			pl = sender.GetControlDataContext<EditableMapVM.FavoritePlaceVM>();

			if( pl != null )
				this.Viewmodel.RemoveFavoritePlace( pl );
		}

		#endregion

		#region Messages

		private void LinkMessageClose_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			EditableMapVM.MessageInfo msg;

			if( this.Viewmodel == null )
				return;

			msg = sender.GetControlDataContext<EditableMapVM.MessageInfo>();

			if( msg != null )
				this.Viewmodel.Messages.Remove( msg );
		}

		/// <summary>
		/// The element's DataContext is expected to be a pair of label and callback. The cast sits
		/// inside the try, so a different DataContext, or a callback that throws, is swallowed
		/// silently. The callback's bool result is discarded.
		/// </summary>
		private void LinkMessageActionMessage_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			KeyValuePair<String, Func<bool>> action;

			try
			{
				action = (KeyValuePair<String, Func<bool>>)sender.GetControlDataContext<Object>();

				if( action.Value != null )
					action.Value();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Hovering a message stops its timer and leaving restarts it, pausing the timer while the
		/// pointer is over the message.
		/// </summary>
		private void MessageBox_MouseEnter( object sender, MouseEventArgs e )
		{
			EditableMapVM.MessageInfo msg;

			if( this.Viewmodel == null )
				return;

			msg = sender.GetControlDataContext<EditableMapVM.MessageInfo>();

			if( msg != null )
				msg.StopTimer();
		}

		private void MessageBox_MouseLeave( object sender, MouseEventArgs e )
		{
			EditableMapVM.MessageInfo msg;

			if( this.Viewmodel == null )
				return;

			msg = sender.GetControlDataContext<EditableMapVM.MessageInfo>();

			if( msg != null )
				msg.StartTimer();
		}

		#endregion

		#region Links

		/// <summary>
		/// Records the link in statistics before opening it with the shell's default handler.
		/// Failures to start the process are ignored.
		/// </summary>
		private void LnkOSM_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			ApplicationStatistics.ReportData.Application.AddLink( "http://www.openstreetmap.org" );

			try
			{
				Process.Start( "http://www.openstreetmap.org" );
			}
			catch
			{
			}
		}

		private void LnkMapQuest_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			ApplicationStatistics.ReportData.Application.AddLink( "http://mapquest.example" );

			try
			{
				Process.Start( "http://mapquest.example" );
			}
			catch
			{
			}
		}

		#endregion

		#region Map controls

		#region Zoom

		/// <summary>
		/// Zoom changes go through the view model only; the canvas is not touched here.
		/// </summary>
		private void ButZoomMinus_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			if( this.Viewmodel == null )
				return;

			this.Viewmodel.Zoom--;
		}

		private void ButZoomPlus_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			if( this.Viewmodel == null )
				return;

			this.Viewmodel.Zoom++;
		}

		#endregion

		#endregion

		/// <summary>
		/// When the view model reports a location update, keyboard focus moves to the validate
		/// button.
		/// </summary>
		private void Viewmodel_LocationUpdate( object sender, EventArgs e )
		{
			Keyboard.Focus( this.ButValidate );
		}

		private void SearchResult_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			EditableMapVM.SearchResultInfoVM res;

			if( this.Viewmodel == null )
				return;

			res = sender.GetControlDataContext<EditableMapVM.SearchResultInfoVM>();

			if( res != null )
				this.Viewmodel.SelectedSearchResult = res;
		}

		#endregion

		#region Core methods

		/// <summary>
		/// Marker positions are measured relative to the MovingMask overlay, not the tile canvas.
		/// </summary>
		private Point GetMarkerLocation( MouseEventArgs e )
		{
			return e.GetPosition( this.MovingMask );
		}

        /// <summary>
        /// Worked example with a 20 by 40 marker at overlay point (100, 50). The margin becomes
        /// (90, 30), which centers the marker on the pointer. The point used for the location
        /// becomes (100 plus the LeftColumn width, 70): the marker's bottom edge, shifted into
        /// canvas coordinates by the left column's width. Callers check Viewmodel for null before
        /// calling.
        /// </summary>
        private void UpdateMarkerLocation(Point location)
        {
			Point loc;

			this.MovingMarker.Margin = new Thickness(location.X - this.MovingMarker.Width / 2, location.Y - this.MovingMarker.Height / 2, 0, 0);
			location.Y += this.MovingMarker.Height / 2;
			location.X += this.LeftColumn.ActualWidth;
			loc = this.tileCanvas.GetLocation( location );

			// Update latitude and longitude
			this.Viewmodel.Longitude = loc.X;
			this.Viewmodel.Latitude = loc.Y;
        }
		
		/// <summary>
		/// Does nothing without a view model or while the marker is hidden. The canvas keeps its
		/// current zoom.
		/// </summary>
		private void CenterMapOnMarker()
		{
			if( this.Viewmodel != null && this.Viewmodel.IsMarkerVisible )
				this.tileCanvas.Center( this.Viewmodel.Latitude, this.Viewmodel.Longitude, this.tileCanvas.Zoom );
		}

		#endregion
	}
}
