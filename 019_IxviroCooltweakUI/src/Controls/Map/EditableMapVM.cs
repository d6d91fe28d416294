/*
 * A view model for a map position editor. It holds the marker coordinates, zoom bounds and
 * visibility flags that a WPF view binds to, and it raises events so the host can recenter the
 * map, accept the edit or cancel it. Setting Latitude or Longitude rebuilds the coordinate
 * notations and the search text. Dropping the marker, or picking a search result or a favorite,
 * starts an asynchronous Nominatim reverse lookup that fills the title and details. Word searches
 * also go through Nominatim, and the first hit is selected automatically. A preview mode snapshots
 * the current state so it can be restored later, favorites are read and written through
 * ConfigurationManager, and timed MessageInfo toasts live in Messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Ixviro.Cooltweak.Common;
using Ixviro.Web.Social.Nominatim;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Map
{
	using Configuration;
	using Media.Metadata.Gps;

	/// <summary>
	/// Classe VM pour le contrôle d'édition de position sur carte
	/// </summary>
	public class EditableMapVM : BaseVM, System.ComponentModel.INotifyPropertyChanged
	{
		#region Evénements d'instance

		/// <summary>
		/// Evènement au déclenchement d'une action de recentrage de la vue carte
		/// </summary>
		public event EventHandler CenterMapRequest;

		/// <summary>
		/// Méthode de déclenchement de l'évènement CenterMapRequest
		/// </summary>
		public void OnCenterMapRequest()
		{
			// The event argument is null, so subscribers must not read it.
			this.CenterMapRequest?.Invoke(this, null);
		}

		/// <summary>
		/// Evènement de validation de l'édition de la position sur carte
		/// Transmet les coordonnées du formulaire dans EventArgs
		/// Si la position n'est pas définie, transmet null
		/// </summary>
		public event EventHandler<Core.Utils.EventArgs<GeoLocation>> Validate;

		/// <summary>
		/// Méthode de déclenchement de l'évènement Validate
		/// </summary>
		public void OnValidate()
		{
			// The location stays null when no marker is shown, so subscribers receive null to mean
			// that no position is defined.
			GeoLocation location = null;

			if (this.IsMarkerVisible)
			{
				// The coordinates are narrowed to float here, so the validated location can differ
				// from Latitude and Longitude after about seven significant digits.
				location = new GeoLocation(new GeoLocation.LongitudeLatitude((float) this.Latitude, (float) this.Longitude));
			}

			this.Validate?.Invoke(this, new Core.Utils.EventArgs<GeoLocation>(location));
		}

		/// <summary>
		/// Evènement d'annulation de l'édition de la position sur carte
		/// </summary>
		public event EventHandler Cancel;

		/// <summary>
		/// Méthode de déclenchement de l'évènement Cancel
		/// </summary>
		public void OnCancel()
		{
			this.Cancel?.Invoke(this, null);
		}

		/// <summary>
		/// Evènement de mise à jour de position
		/// </summary>
		public event EventHandler LocationUpdate;

		/// <summary>
		/// Méthode de déclenchement de l'évènement LocationUpdate
		/// </summary>
		protected void OnLocationUpdate()
		{
			this.LocationUpdate?.Invoke(this, null);
		}

		#endregion

		#region Propriétés d'instance

		private bool isVisible;
		private bool isMarkerVisible;
		private bool isMarkerMoving;
		private bool isLoaderVisible;
		private double latitude;
		private double longitude;

		/// <summary>
		/// Indique si le modal est affiché
		/// </summary>
		public bool IsVisible
		{
			get { return this.isVisible; }
			set
			{
				if (this.isVisible != value)
				{
					// Statistics are recorded only when the modal opens. Closing it just updates
					// the flag and notifies.
					if (value)
					{
						ApplicationStatistics.Update<IStatsGeoMapUIRequestDataV3>(report => {
							report.GeoMap.IsOpen = true;
						});
					}

					this.isVisible = value;
					this.OnPropertyChanged(Module.ie<String>(1351576417U));
				}
			}
		}

		/// <summary>
		/// Indique si le marqueur de position sur carte est visible
		/// </summary>
		public bool IsMarkerVisible
		{
			get { return this.isMarkerVisible; }
			set
			{
				if (this.isMarkerVisible != value)
				{
					this.isMarkerVisible = value;
					this.OnPropertyChanged(Module.ic<String>(47686634U));
				}
			}
		}

		/// <summary>
		/// Indique si le marqueur de position sur carte est en déplacement
		/// </summary>
		public bool IsMarkerMoving
		{
			get { return this.isMarkerMoving; }
			set
			{
				if (this.isMarkerMoving != value)
				{
					this.isMarkerMoving = value;
					this.OnPropertyChanged(Module.ia<String>(281364969U));

					// The reverse lookup runs only on the true-to-false transition, that is, once
					// when a drag ends, and not for each coordinate set while the marker moves.
					if (!this.isMarkerMoving)
					{
						this.UpdateLocationNominatim();
					}
				}
			}
		}

		/// <summary>
		/// Gif d'attente de position en cours de récupération
		/// </summary>
		public bool IsLoaderVisible
		{
			get { return this.isLoaderVisible; }
			set
			{
				if (this.isLoaderVisible != value)
				{
					this.isLoaderVisible = value;
					this.OnPropertyChanged(Module.ia<String>(4254400077U));
				}
			}
		}

		/// <summary>
		/// The stored value can lie outside the allowed bounds. The Zoom getter clamps it on read.
		/// </summary>
		private int zoom = 4;

		/// <summary>
		/// Zoom actuel de la carte
		/// </summary>
		public int Zoom
		{
			// The getter clamps into the range from MinZoom to MaxZoom. For example, a stored 20
			// with MaxZoom 18 reads as 18. The setter compares against the raw stored value, so
			// setting 20 again changes nothing even though reads return 18.
			get { return Math.Max(this.MinZoom, Math.Min(this.MaxZoom, this.zoom)); }
			set
			{
				if (this.zoom != value)
				{
					// Any actual change is counted in statistics before the new value is stored
					// and notified.
					ApplicationStatistics.Update<IStatsGeoMapUIRequestDataV3>(report => {
						report.GeoMap.IsZoomChanged = true;
					});

					this.zoom = value;
					this.OnPropertyChanged(Module.hz<String>(3632845862U));
				}
			}
		}

		private int minZoom = 2;

		/// <summary>
		/// Zoom minimal autorisé pour la carte
		/// </summary>
		public int MinZoom
		{
			get { return this.minZoom; }
			set
			{
				// The Zoom getter reads this bound when it clamps, so changing the bound can
				// change what Zoom returns without touching the stored zoom.
				if (this.minZoom != value)
				{
					this.minZoom = value;
					this.OnPropertyChanged(Module.ic<String>(2926613990U));
					this.OnPropertyChanged(Module.ic<String>(1487150312U));
				}
			}
		}

		private int maxZoom = 18;

		/// <summary>
		/// Zoom maximal autorisé pour la carte
		/// </summary>
		public int MaxZoom
		{
			get { return this.maxZoom; }
			set
			{
				// Like MinZoom, this bound feeds the clamp in Zoom's getter.
				if (this.maxZoom != value)
				{
					this.maxZoom = value;
					this.OnPropertyChanged(Module.ia<String>(3074967891U));
					this.OnPropertyChanged(Module.ib<String>(841176783U));
				}
			}
		}

		/// <summary>
		/// Latitude actuelle de la position
		/// </summary>
		public Double Latitude
		{
			get { return this.latitude; }
			set
			{
				// Every change calls UpdateLocationDetails. Setting both coordinates in a row
				// therefore rebuilds the notations twice, and the first rebuild pairs the new
				// latitude with the old longitude.
				if (this.latitude != value)
				{
					this.latitude = value;
					this.OnPropertyChanged(Module.ic<String>(2950037728U));
					this.OnPropertyChanged(Module.ic<String>(1569133395U));
					// UpdateLocationDetails overwrites SearchText, so any query the user typed is
					// replaced by coordinate text whenever the position changes.
					this.UpdateLocationDetails();
				}
			}
		}

		/// <summary>
		/// Latitude actuelle de la position arrondie à 4 chiffres après la virgule
		/// </summary>
		public Double LatitudeRounded
		{
			// For example, 48.858370 gives 48.8584.
			get { return Math.Round(this.Latitude, 4); }
		}

		/// <summary>
		/// Longitude actuelle de la position
		/// </summary>
		public Double Longitude
		{
			get { return this.longitude; }
			set
			{
				if (this.longitude != value)
				{
					this.longitude = value;
					this.OnPropertyChanged(Module.ia<String>(4079613980U));
					this.OnPropertyChanged(Module.ie<String>(4030689535U));
					this.UpdateLocationDetails();
				}
			}
		}

		/// <summary>
		/// Longitude actuelle de la position arrondie à 4 chiffres après la virgule
		/// </summary>
		public Double LongitudeRounded
		{
			get { return Math.Round(this.Longitude, 4); }
		}

		private string locationNominatimTitle;

		public string LocationNominatimTitle
		{
			get { return this.locationNominatimTitle; }
			// There is no equality check, so a notification is raised even when the same text is
			// assigned.
			set
			{
				this.locationNominatimTitle = value;
				this.OnPropertyChanged(Module.ie<String>(1531095244U));
			}
		}

		private string locationNominatimDetails;

		public string LocationNominatimDetails
		{
			get { return this.locationNominatimDetails; }
			set
			{
				this.locationNominatimDetails = value;
				this.OnPropertyChanged(Module.hz<String>(3373134534U));
			}
		}

		/// <summary>
		/// This flag is cleared while a word search is in flight, and it blocks further
		/// StartSearchByWordAsync calls until the callback runs.
		/// </summary>
		private bool isSearchEnabled = true;

		public bool IsSearchEnabled
		{
			get { return this.isSearchEnabled; }
			set
			{
				if (this.isSearchEnabled != value)
				{
					this.isSearchEnabled = value;
					this.OnPropertyChanged(Module.hz<String>(302463769U));
				}
			}
		}

		private bool isSearchLoaderVisible;

		public bool IsSearchLoaderVisible
		{
			get { return this.isSearchLoaderVisible; }
			set
			{
				if (this.isSearchLoaderVisible != value)
				{
					this.isSearchLoaderVisible = value;
					this.OnPropertyChanged(Module.ie<String>(1159815783U));
				}
			}
		}

		private string searchText;

		public string SearchText
		{
			get { return this.searchText; }
			set
			{
				this.searchText = value;
				this.OnPropertyChanged(Module.ie<String>(3798689234U));
			}
		}

		/// <summary>
		/// The same instance is kept for the view model's lifetime, and its CollectionChanged event
		/// is hooked in the constructor.
		/// </summary>
		private readonly ObservableCollection<SearchResultInfoVM> searchResults = new ObservableCollection<SearchResultInfoVM>();
		public ObservableCollection<SearchResultInfoVM> SearchResults
		{
			get { return this.searchResults; }
		}

		private SearchResultInfoVM selectedSearchResult;

		/// <summary>
		/// Résultat de recherche sélectionné
		/// </summary>
		public SearchResultInfoVM SelectedSearchResult
		{
			get { return this.selectedSearchResult; }
			set
			{
				// A non-null value moves the marker, clears any preview and records the selection
				// in statistics. A null value only notifies.
				this.selectedSearchResult = value;

				if (this.SelectedSearchResult != null)
				{
					// SetLocationFromCoordinates discards the preview snapshot, so picking a
					// result ends a preview without restoring the earlier state.
					this.SetLocationFromCoordinates(this.SelectedSearchResult.Latitude, this.SelectedSearchResult.Longitude);

					ApplicationStatistics.Update<IStatsGeoMapUIRequestDataV3>(report => {
						report.GeoMap.IsItemSelected = true;
					});
				}

				this.OnPropertyChanged(Module.hz<String>(432319433U));
			}
		}

		/// <summary>
		/// Label dynamique informant le nombre de résultats correspondant à la recherche en cours
		/// </summary>
		public string SearchResultsLabel
		{
			get
			{
				// The count selects one of three translated texts: one for zero, one for a single
				// result, or a format string filled with the count. For example, 7 results use the
				// third text with 7 inserted.
				int count = this.SearchResults.Count;

				if (count == 0)
				{
					return Translator.GetString(Module.hz<String>(3604849031U));
				}

				if (count == 1)
				{
					return Translator.GetString(Module.ia<String>(2697699280U));
				}

				return string.Format(Translator.GetString(Module.ie<String>(981804090U)), this.SearchResults.Count);
			}
		}

		/// <summary>
		/// Menu contextuel Action : Menu contextuel La liste des actions disponibles pour un clic droit sur la carte
		/// </summary>
		public enum ContextMenuActions
		{
			SetMarkerHere = 0,
			CenterHere,
		}
		/// <summary>
		/// The constructor fills this with both actions, in enum order.
		/// </summary>
		protected ObservableCollection<ContextMenuActions> mapContextActions = new ObservableCollection<ContextMenuActions>();

		public ObservableCollection<ContextMenuActions> MapContextActions
		{
			get { return this.mapContextActions; }
		}

		/// <summary>
		/// UpdateLocationDetails clears and refills this on every coordinate change, with one entry
		/// per format.
		/// </summary>
		protected ObservableCollection<string> gpsLocationNotations = new ObservableCollection<string>();

		public ObservableCollection<string> GpsLocationNotations
		{
			get { return this.gpsLocationNotations; }
		}

		/// <summary>
		/// Message boxes
		/// </summary>
		public class MessageInfo
		{
			/// <summary>
			/// Evènement à la fermeture du message
			/// </summary>
			public event EventHandler MessageClosed;

			/// <summary>
			/// Méthode de déclenchement de l'évènement MessageClosed
			/// </summary>
			private void OnMessageClosed()
			{
				// The message passes itself as sender, and EditableMapVM uses that sender to
				// remove it from Messages.
				this.MessageClosed?.Invoke(this, new EventArgs());
			}

			public string Message
			{
				get;
				protected set;
			}

			/// <summary>
			/// Each entry pairs a label with a callback that returns bool. RemoveFavoritePlace adds
			/// an undo entry here.
			/// </summary>
			private readonly IDictionary<string, Func<bool>> actions = new Dictionary<string, Func<bool>>();

			public IDictionary<string, Func<bool>> Actions
			{
				get { return this.actions; }
			}

			/// <summary>
			/// This is the display time in seconds.
			/// </summary>
			private int duration = 3;

			public int Duration
			{
				get { return this.duration; }
				set
				{
					// The value is clamped to at least one second, so 0 or -5 become 1. The timer
					// interval follows at once, which means the constructor's assignment
					// configures the timer before any start.
					this.duration = Math.Max(1, value);
					this.InternalTimer.Interval = TimeSpan.FromSeconds(this.duration);
				}
			}

			/// <summary>
			/// One timer is created per message. Its Interval is set only through the Duration
			/// setter.
			/// </summary>
			private DispatcherTimer InternalTimer = new DispatcherTimer();

			public MessageInfo(string message, int duration = 3)
			{
				this.Message = message;
				this.Duration = duration;

				this.InternalTimer.Tick += InternalTimer_Tick;
			}

			private void InternalTimer_Tick(object sender, EventArgs e)
			{
				// The timer is one-shot. The handler is detached and the timer reference dropped
				// on the first tick, so the message closes once, after Duration seconds.
				this.InternalTimer.Tick -= InternalTimer_Tick;
				this.InternalTimer = null;

				// The view model's handler responds by removing this message from Messages.
				this.OnMessageClosed();
			}

			public void StartTimer()
			{
				// The timer starts only when it is idle, so repeated calls do not restart the
				// countdown.
				bool isEnabled = this.InternalTimer.IsEnabled;

				if (!isEnabled)
				{
					this.InternalTimer.Start();
				}
			}

			public void StopTimer()
			{
				bool isEnabled = this.InternalTimer.IsEnabled;

				if (isEnabled)
				{
					this.InternalTimer.Stop();
				}
			}
		}

		/// <summary>
		/// Collection interne des messages d'information
		/// </summary>
		protected ObservableCollection<MessageInfo> messages = new ObservableCollection<MessageInfo>();

		/// <summary>
		/// Indique si la liste des messages est remplie
		/// </summary>
		public bool IsMessagePanelOpen
		{
			// This is recomputed on every read. Messages_CollectionChanged raises a notification
			// on each collection change so bindings read it again.
			get { return this.Messages.Count > 0; }
		}

		/// <summary>
		/// Collection des messages informatifs ou d'interaction
		/// </summary>
		public ObservableCollection<MessageInfo> Messages
		{
			get { return this.messages; }
		}

		/// <summary>
		/// Contexte de prévisualisation de position
		/// </summary>
		protected class LocationPreviewContext
		{
			/// <summary>
			/// Together these fields hold everything EndLocationPreview restores: marker
			/// visibility, coordinates, zoom and the Nominatim texts.
			/// </summary>
			public bool IsLocationDefined { get; set; }

			public int ZoomLevel { get; set; }

			public double Latitude { get; set; }

			public double Longitude { get; set; }

			public string NominatimTitle { get; set; }

			public string NominatimDetails { get; set; }
		}

		/// <summary>
		/// Contexte de prévisualisation de position en cours
		/// </summary>
		private LocationPreviewContext previewContext;

		/// <summary>
		/// Contexte de prévisualisation de position en cours
		/// </summary>
		protected LocationPreviewContext PreviewContext
		{
			get { return this.previewContext; }
			private set
			{
				this.previewContext = value;
				// An active preview dims the marker to half opacity, and clearing the preview
				// restores full opacity.
				this.MarkerOpacity = (this.previewContext == null) ? 1f : 0.5f;
			}
		}

		/// <summary>
		/// Indique si la position actuellement définie existe dans les enregistrements des emplacements favoris utilisateur
		/// </summary>
		public bool IsLocationInUserFavoritePlaces
		{
			get
			{
				// The check short-circuits, so no configuration lookup happens while no marker is
				// shown.
				return this.IsMarkerVisible && ConfigurationManager.GetUserFavoritePlaceByLocation(this.Latitude, this.Longitude) != null;
			}
		}

		private float markerOpacity = 1f;

		/// <summary>
		/// Opacité de l'icône de marqueur sur la carte
		/// </summary>
		public float MarkerOpacity
		{
			get { return this.markerOpacity; }
			set
			{
				// The value is clamped into the range 0 to 1. For example, 1.5 becomes 1 and -0.2
				// becomes 0.
				this.markerOpacity = Math.Max(0f, Math.Min(value, 1f));
				this.OnPropertyChanged(Module.hz<String>(2881310602U));
			}
		}

		protected ObservableCollection<FavoritePlaceVM> favoritePlaces = new ObservableCollection<FavoritePlaceVM>();

		/// <summary>
		/// Liste des emplacements favoris utilisateur
		/// </summary>
		public ObservableCollection<FavoritePlaceVM> FavoritePlaces
		{
			get { return this.favoritePlaces; }
		}

		private FavoritePlaceVM selectedFavoritePlace;

		/// <summary>
		/// Emplacement favori utilisateur actuellement sélectionné
		/// </summary>
		public FavoritePlaceVM SelectedFavoritePlace
		{
			get { return this.selectedFavoritePlace; }
			set
			{
				// Unlike SelectedSearchResult, this notifies before the marker moves. A null value
				// only notifies.
				this.selectedFavoritePlace = value;
				this.OnPropertyChanged(Module.ia<String>(1693053191U));

				if (this.SelectedFavoritePlace != null)
				{
					this.SetLocationFromCoordinates(this.SelectedFavoritePlace.Latitude, this.SelectedFavoritePlace.Longitude);

					ApplicationStatistics.Update<IStatsGeoMapUIRequestDataV3>(report => {
						report.GeoMap.IsFavoriteSelected = true;
					});
				}
			}
		}

		#endregion

		#region Méthodes d'instance

		/// <summary>
		/// Constructeur
		/// </summary>
		public EditableMapVM()
		{
			// The order of these adds sets the order of the context menu entries.
			this.MapContextActions.Add(ContextMenuActions.SetMarkerHere);
			this.MapContextActions.Add(ContextMenuActions.CenterHere);
			// The handlers are attached before the favorites list is built, so later collection
			// changes notify bindings.
			this.searchResults.CollectionChanged += this.SearchResults_CollectionChanged;
			this.messages.CollectionChanged += this.Messages_CollectionChanged;

			this.UpdateFavoritePlacesList();
		}

		private void SearchResults_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// A single change notification is raised for any kind of change, including the Clear
			// at the start of each search.
			this.OnPropertyChanged(Module.hz<String>(636435206U));
		}

		private void Messages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			this.OnPropertyChanged(Module.hz<String>(3549253476U));

			// Removed messages are unsubscribed, so a tick that fires after removal no longer
			// reaches this view model.
			if (e.OldItems != null)
			{
				foreach (MessageInfo msg in e.OldItems)
				{
					msg.MessageClosed -= Message_MessageClosed;
				}
			}

			// Subscribing and starting the timer here means that adding a MessageInfo to Messages
			// is all it takes to show a self-closing message.
			if (e.NewItems != null)
			{
				foreach (MessageInfo msg in e.NewItems)
				{
					msg.MessageClosed += Message_MessageClosed;
					msg.StartTimer();
				}
			}
		}

		private void Message_MessageClosed(object sender, EventArgs e)
		{
			// Removing an item that is no longer present does nothing, for example after the undo
			// action has already removed the message.
			this.Messages.Remove(sender as MessageInfo);
		}

		/// <summary>
		/// The results are cleared, statistics are counted, and the UI is locked while Nominatim
		/// runs, with at most 10 detailed results. The callback unlocks the UI and, on success,
		/// fills the list and selects the first hit.
		/// </summary>
		public void StartSearchByWordAsync(string text)
		{
			if (!this.IsSearchEnabled)
			{
				return;
			}

			// The list is cleared before the empty-text check, so an empty or null query simply
			// empties the results.
			this.SearchResults.Clear();

			if (string.IsNullOrEmpty(text))
			{
				return;
			}

			/* Statistics::GeoMapUIRequestDataV3 */
			ApplicationStatistics.Update<IStatsGeoMapUIRequestDataV3>(report => {
				var data = report.GeoMap;
				data.SearchCount += 1;
			});
			/* --- */

			this.IsSearchLoaderVisible = true;

			// Search stays disabled until the callback runs, and the callback re-enables it
			// whether or not the search succeeded.
			this.IsSearchEnabled = false;

			NominatimService ns = NominatimService.Current;
			NominatimProxy.ApiSearchCriteria searchCriteria = new NominatimProxy.ApiSearchCriteria();

			searchCriteria.Words = text;
			searchCriteria.IsAddressDetailled = true;
			searchCriteria.MaxResultCount = 10;

			ns.SearchAsync(searchCriteria, (asyncRes) =>
			{
				this.IsSearchLoaderVisible = false;
				this.IsSearchEnabled = true;

				if (asyncRes.IsSuccess && asyncRes.Data != null)
				{
					// When the search fails or returns nothing, the list stays empty because it
					// was cleared before the request.
					if (asyncRes.Data.Count > 0)
					{
						this.SearchResults.Clear();

						int i = 0;
						foreach (NominatimProxy.ApiResult res in asyncRes.Data)
						{
							// Indexes run 0, 1, 2 and so on, and they drive the IsEven alternation
							// of each row.
							this.SearchResults.Add(new SearchResultInfoVM(res, i++));
						}

						// Selecting the first result moves the marker, and through the coordinate
						// setters that overwrites SearchText. Saving the text first and restoring
						// it afterwards keeps the user's query in the box.
						var bSearchText = this.SearchText;
						this.SelectedSearchResult = this.SearchResults.FirstOrDefault();
						this.SearchText = bSearchText;
					}
				}
			});
		}

		/// <summary>
		/// Renseigner la position sur la carte et mettre à jour les informations de la localisation
		/// </summary>
		/// <param name="latitude"></param>
		/// <param name="longitude"></param>
		public void SetLocation(double latitude, double longitude)
		{
			// This entry point sets an external position. Unlike SetLocationFromCoordinates, it
			// leaves zoom and any preview untouched, and it also raises LocationUpdate after
			// asking the map to recenter.
			this.Latitude = latitude;
			this.Longitude = longitude;

			this.IsMarkerVisible = true;

			this.UpdateLocationNominatim();

			this.OnCenterMapRequest();
			this.OnLocationUpdate();
		}

		/// <summary>
		/// Action de menu contextuel sélectionné
		/// </summary>
		/// <param name="action">Action à entreprendre</param>
		/// <param name="location">Coordonnées concernées par l'action</param>
		public void HandleContextAction(ContextMenuActions action, GeoLocation location)
		{
			// CenterHere moves the stored coordinates and recenters, but it leaves marker
			// visibility and the Nominatim texts as they were. SetMarkerHere shows the marker and
			// starts a reverse lookup without recentering.
			switch (action)
			{
				case ContextMenuActions.CenterHere:
					{
						// The location argument is dereferenced directly in both cases, so it must
						// not be null.
						GeoLocation.LongitudeLatitude loc = location.ToLongitudeLatitude();

						this.Latitude = loc.Latitude;
						this.Longitude = loc.Longitude;

						this.OnCenterMapRequest();
					} break;
				case ContextMenuActions.SetMarkerHere:
					{
						GeoLocation.LongitudeLatitude loc = location.ToLongitudeLatitude();

						this.Latitude = loc.Latitude;
						this.Longitude = loc.Longitude;

						this.IsMarkerVisible = true;

						this.UpdateLocationNominatim();
					} break;
			}
		}

		public void StartLocationPreview(double latitude, double longitude, string title = null, string details = null, int? zoom = null)
		{
			// A snapshot is taken only on the first call. Chained previews keep the original
			// state, so EndLocationPreview returns to what was shown before the first preview.
			if (this.PreviewContext == null)
			{
				this.PreviewContext = new LocationPreviewContext
				{
					IsLocationDefined = this.IsMarkerVisible,
					Latitude = this.Latitude,
					Longitude = this.Longitude,
					ZoomLevel = this.Zoom,
					NominatimTitle = this.LocationNominatimTitle,
					NominatimDetails = this.LocationNominatimDetails,
				};
			}

			this.IsMarkerVisible = true;

			this.Latitude = latitude;
			this.Longitude = longitude;

			// The zoom is raised to at least 6 before any explicit zoom is applied. For example,
			// current 3 with no zoom argument gives 6, and current 3 with zoom 4 gives 4.
			if (this.Zoom < 6)
			{
				this.Zoom = 6;
			}

			// No reverse lookup runs during a preview. The caller supplies the text, and a null
			// argument becomes empty.
			this.LocationNominatimTitle = title ?? "";
			this.LocationNominatimDetails = details ?? "";

			if (zoom.HasValue)
			{
				this.Zoom = zoom.Value;
			}

			this.OnCenterMapRequest();
		}

		public void EndLocationPreview()
		{
			if (this.PreviewContext == null)
			{
				return;
			}

			// Restoring the coordinates through their setters rebuilds the notations and rewrites
			// SearchText.
			this.IsMarkerVisible = this.PreviewContext.IsLocationDefined;
			this.Latitude = this.PreviewContext.Latitude;
			this.Longitude = this.PreviewContext.Longitude;
			this.LocationNominatimTitle = this.PreviewContext.NominatimTitle;
			this.LocationNominatimDetails = this.PreviewContext.NominatimDetails;

			// The zoom is restored through its setter, so a change here is also counted in
			// statistics. Clearing the context afterwards brings the marker back to full opacity.
			this.Zoom = this.PreviewContext.ZoomLevel;
			this.PreviewContext = null;

			this.OnCenterMapRequest();
		}

		public void AddCurrentLocationToUserFavorites()
		{
			// Nothing is saved while no marker is shown.
			if (!this.IsMarkerVisible)
			{
				return;
			}

			FavoritePlaceInfo place = new FavoritePlaceInfo();

			place.Label = this.LocationNominatimTitle;
			place.Details = this.LocationNominatimDetails;
			place.Latitude = this.Latitude;
			place.Longitude = this.Longitude;
			place.ZoomLevel = this.Zoom;

			ConfigurationManager.SetUserFavoritePlace(place);
			// The notification follows the save so that bindings depending on the stored favorites
			// read them again.
			this.OnPropertyChanged(Module.hz<String>(2426815778U));

			// The list is rebuilt from configuration with new FavoritePlaceVM instances, so
			// earlier instances are no longer in FavoritePlaces.
			this.UpdateFavoritePlacesList();
		}

		public void SetEditedFavoritePlace(FavoritePlaceVM vm)
		{
			// Every other place that is in edit mode has its current values saved before it leaves
			// edit mode. Passing null ends all edits.
			foreach (FavoritePlaceVM p in this.FavoritePlaces)
			{
				if (vm != p)
				{
					if (p.IsEditMode)
					{
						ConfigurationManager.SetUserFavoritePlace(p.GetFavoritePlaceInfo());
					}

					p.IsEditMode = false;
				}
			}

			if (vm != null)
			{
				// Entering edit mode records LabelBeforeEdit for RevertChanges.
				vm.IsEditMode = true;
			}
		}

		public void RemoveFavoritePlace(FavoritePlaceVM vm)
		{
			// The vm keeps its values after removal, which lets the undo action save it back
			// unchanged.
			ConfigurationManager.RemoveUserFavoritePlace(vm.GetFavoritePlaceInfo());
			this.UpdateFavoritePlacesList();

			// The initializer's Duration of 6 overrides the constructor's 3, so this message stays
			// for six seconds.
			var msg = new MessageInfo(string.Format(Translator.GetString(Module.ie<String>(3442665848U)), vm.Label), 3) { Duration = 6 };

			// The action key is the translated text in lowercase, or empty when the translation is
			// null.
			msg.Actions.Add((Translator.GetString(Module.ic<String>(1304838104U)) ?? "").ToLowerInvariant(), () =>
			{
				// The undo callback saves the place again, rebuilds the list and removes its own
				// message.
				ConfigurationManager.SetUserFavoritePlace(vm.GetFavoritePlaceInfo());
				this.OnPropertyChanged(Module.ia<String>(1450298808U));

				this.UpdateFavoritePlacesList();
				this.Messages.Remove(msg);
				return true;
			});

			this.Messages.Add(msg);
		}

		#endregion

		#region Méthodes internes d'instance

		/// <summary>
		/// Récupérer les informations de localisation Nominatim par Nominatim (reverse)
		/// </summary>
		private void UpdateLocationNominatim()
		{
			// The texts are blanked at once, so stale text is not shown while the lookup is
			// pending or after it fails.
			this.LocationNominatimTitle = "";
			this.LocationNominatimDetails = "";

			// Exceptions raised while preparing or starting the request are ignored by the catch
			// below, which leaves title and details blank.
			try
			{
				NominatimService ns = NominatimService.Current;
				NominatimProxy.ApiReverseSearchCriteria searchCriteria = new NominatimProxy.ApiReverseSearchCriteria();

				searchCriteria.Latitude = this.Latitude;
				searchCriteria.Longitude = this.Longitude;
				// The request asks for a single result with address details, at zoom 18.
				searchCriteria.Zoom = 18;

				searchCriteria.MaxResultCount = 1;
				searchCriteria.IsAddressDetailled = true;

				ns.ReverseSearchAsync(searchCriteria, (asyncRes) =>
				{
					IList<string> titleComponents;

					if (asyncRes.IsSuccess && asyncRes.Data != null)
					{
						// Nothing is assigned on failure, on an empty result or on an empty
						// display name, so both texts stay blank.
						if (asyncRes.Data.Count > 0 && !String.IsNullOrEmpty(asyncRes.Data[0].display_name))
						{
							NominatimProxy.ApiResult res = asyncRes.Data[0];

							// When GetComponents returns null, a one-element fallback list is used
							// instead.
							titleComponents = res.GetComponents() ?? new List<string>
							{
								Module.ic<String>(2099802557U),
							};

							this.LocationNominatimTitle = titleComponents.First();

							// The postcode component is dropped here, so it does not appear among
							// the title or details.
							if (res.address != null && !String.IsNullOrEmpty(res.address.postcode))
							{
								// remove postal code component to be placed at the same location
								titleComponents.Remove(res.address.postcode);
							}

							// This fallback covers the case where the postcode was the only
							// component.
							if (titleComponents.Count == 0)
							{
								titleComponents = new List<string>
								{
									Module.ib<String>(1315695466U),
								};
							}

							this.LocationNominatimTitle = titleComponents.First();

							// A single component becomes the title, and the details stay empty.
							if (titleComponents.Count == 1)
							{
								this.LocationNominatimDetails = "";
								return;
							}

							IList<string> detailsComponents;

							// With five or more components, the details keep the second and third
							// components plus the last two. For example, A,B,C,D,E,F gives title A
							// and details B,C,E,F. With fewer, all components after the first are
							// kept, so A,B,C gives B,C.
							if (titleComponents.Count >= 5)
							{
								detailsComponents = titleComponents.Skip(1).Take(2).ToList();

								foreach (string d in titleComponents.Skip(titleComponents.Count - 2).ToList())
								{
									detailsComponents.Add(d);
								}
							}
							else
							{
								detailsComponents = titleComponents.Skip(1).ToList();
							}

							this.LocationNominatimDetails = String.Join(Module.ie<String>(3908640935U), detailsComponents);
						}
					}
				});
			}
			catch { /* do nothing */ }
		}

		private void UpdateLocationDetails()
		{
			// The invariant culture keeps the decimal separator a dot whatever the user's locale
			// is.
			this.SearchText = string.Format(System.Globalization.CultureInfo.InvariantCulture, Module.ic<String>(3441936226U), this.Latitude, this.Longitude);

			this.GpsLocationNotations.Clear();

			// The same float narrowing as in OnValidate applies, so the notations are built from
			// slightly rounded coordinates.
			var location = new GeoLocation(new GeoLocation.LongitudeLatitude((float) this.Latitude, (float) this.Longitude));

			var sexaFormat = new List<string> {
				Module.ic<String>(609856346U),
				Module.ie<String>(1159420886U),
				Module.hz<String>(52084718U),
				Module.ib<String>(2820600125U),
				Module.ia<String>(1218753944U),
				Module.ic<String>(2072743762U),
				Module.ia<String>(710826140U),
			};

			// One notation is added per format string, in list order.
			foreach (var sf in sexaFormat)
			{
				this.GpsLocationNotations.Add(location.ToString(sf));
			}

			this.OnPropertyChanged(Module.ib<String>(2605963859U));
		}

		private void UpdateFavoritePlacesList()
		{
			// The list is rebuilt from configuration, sorted by label, each time this runs.
			this.FavoritePlaces.Clear();

			int i = 0;
			foreach (var p in ConfigurationManager.Current.User.Preferences.FavoritePlaces.OrderBy(p => p.Label))
			{
				// IndexInList follows the sorted order and drives IsEven.
				this.FavoritePlaces.Add(new FavoritePlaceVM(p) { IndexInList = i++ });
			}
		}

		private void SetLocationFromCoordinates(double latitude, double longitude)
		{
			// The order is: show the marker, store the coordinates, start the reverse lookup,
			// raise zoom to at least 6, drop any preview without restoring it, then recenter.
			this.IsMarkerVisible = true;

			this.Latitude = latitude;
			this.Longitude = longitude;

			this.UpdateLocationNominatim();

			if (this.Zoom < 6)
			{
				this.Zoom = 6;
			}

			// Setting this to null also restores the marker to full opacity.
			this.PreviewContext = null;
			this.OnCenterMapRequest();
		}

		#endregion

		#region Interface INotifyPropertyChanged

		/// <summary>
		/// The interface event is implemented explicitly and forwards subscriptions to the
		/// PropertyChanged event.
		/// </summary>
		event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged

		{
			add { PropertyChanged += value; }
			remove { PropertyChanged -= value; }
		}

		#endregion

		/// <summary>
		/// VM de résultat de recherche
		/// </summary>
		public class SearchResultInfoVM : BaseVM
		{
			public String Label { get; set; }

			public String DetailsLabel { get; set; }

			public Double Latitude { get; set; }

			public Double Longitude { get; set; }

			public int IndexInSearch { get; set; }

			public bool IsEven
			{
				// This alternates true and false across rows, starting with true at index 0.
				get { return this.IndexInSearch % 2 == 0; }
			}

			/// <summary>
			/// Constructeur d'instance
			/// </summary>
			public SearchResultInfoVM()
			{

			}

			/// <summary>
			/// Constructeur d'instance à partir d'un résultat Nominatim
			/// </summary>
			/// <param name="osm">Résultat Nominatim OpenStreetmaps</param>
			/// <param name="indexInSearch"></param>
			public SearchResultInfoVM(NominatimProxy.ApiResult osm, int indexInSearch)
			{
				// The index is set even when osm is null. The other properties then keep their
				// defaults.
				this.IndexInSearch = indexInSearch;

				if (osm == null)
				{
					return;
				}

				if (!String.IsNullOrEmpty(osm.display_name))
				{
					if (osm.display_name.Contains(Module.ie<String>(950107249U)))
					{
						// When the check passes, the name is cut at the first comma. For example,
						// "Paris, Ile-de-France, France" gives Label "Paris" and DetailsLabel
						// "Ile-de-France, France", because Substring skips the label and one more
						// character before Trim.
						var parts = osm.display_name.Split(new []{ ',' });
						this.Label = parts[0];
						this.DetailsLabel = osm.display_name.Substring(this.Label.Length + 1).Trim();
					}
					else
					{
						this.Label = osm.display_name;
					}
				}

				// The coordinates are copied even when display_name is empty.
				this.Latitude = osm.lat;
				this.Longitude = osm.lon;
			}
		}

		/// <summary>
		/// VM pour l'affichage des favoris utilisateurs
		/// </summary>
		public class FavoritePlaceVM : BaseVM, System.ComponentModel.INotifyPropertyChanged
		{
			private bool isEditMode = false;

			public bool IsEditMode
			{
				get { return this.isEditMode; }
				set
				{
					// There is no equality check, so every assignment of true captures the current
					// label again as LabelBeforeEdit.
					this.isEditMode = value;

					if (this.isEditMode)
					{
						this.LabelBeforeEdit = this.Label;
					}

					this.OnPropertyChanged(Module.ie<String>(265880802U));
				}
			}

			private string label;

			public string Label
			{
				get { return this.label; }
				set
				{
					this.label = value;
					this.OnPropertyChanged(Module.ib<String>(1621648307U));
				}
			}

			private double latitude;

			public double Latitude
			{
				get { return this.latitude; }
				set
				{
					this.latitude = value;
					this.OnPropertyChanged(Module.ib<String>(1318146263U));
				}
			}

			private double longitude;

			public double Longitude
			{
				get { return this.longitude; }
				set
				{
					this.longitude = value;
					this.OnPropertyChanged(Module.ia<String>(4079613980U));
				}
			}

			private string details;

			public string Details
			{
				get { return this.details; }
				set
				{
					this.details = value;
					this.OnPropertyChanged(Module.ic<String>(2096167500U));
				}
			}

			private int zoom;

			public int Zoom
			{
				get { return this.zoom; }
				set
				{
					this.zoom = value;
					this.OnPropertyChanged(Module.ib<String>(841176783U));
				}
			}

			public string LabelBeforeEdit { get; set; }

			public int IndexInList { get; set; }

			public bool IsEven
			{
				get { return this.IndexInList % 2 == 0; }
			}

			/// <summary>
			/// Constructeur d'instance à partir d'une informations d'emplacement favori
			/// </summary>
			/// <param name="place">Emplacement favori utilisateur à afficher</param>
			public FavoritePlaceVM(FavoritePlaceInfo place)
			{
				// A null place leaves every property at its default.
				if (place == null)
				{
					return;
				}

				this.Label = place.Label;
				this.Details = place.Details;
				this.Latitude = place.Latitude;
				this.Longitude = place.Longitude;
				this.Zoom = place.ZoomLevel;
			}

			/// <summary>
			/// Récupérer les changements en tant qu'information de position favorite
			/// </summary>
			/// <returns>Information de position favorite avec les informations modifiées</returns>
			public FavoritePlaceInfo GetFavoritePlaceInfo()
			{
				// A new object is built on each call. IndexInList and the edit state are not
				// carried into it.
				var placeInfo = new FavoritePlaceInfo();

				placeInfo.Label = this.Label;
				placeInfo.Details = this.Details;
				placeInfo.Latitude = this.Latitude;
				placeInfo.Longitude = this.Longitude;
				placeInfo.ZoomLevel = this.Zoom;

				return placeInfo;
			}

			/// <summary>
			/// Valider les changements apportés
			/// </summary>
			public void ValidateChanges()
			{
				// Outside edit mode this does nothing. Inside, it counts a rename in statistics,
				// saves the place and leaves edit mode.
				if (this.IsEditMode)
				{
					/* Statistics::GeoMapUIRequestDataV3 */
					ApplicationStatistics.Update<IStatsGeoMapUIRequestDataV3>(report => {
						var data = report.GeoMap;
						data.FavoriteRenameCount += 1;
					});
					/* --- */
					ConfigurationManager.SetUserFavoritePlace(this.GetFavoritePlaceInfo());
					this.IsEditMode = false;
				}
			}

			/// <summary>
			/// Revenir au label initial
			/// </summary>
			public void RevertChanges()
			{
				if (this.IsEditMode)
				{
					// This restores the label captured when edit mode was entered. Nothing is
					// saved.
					this.Label = this.LabelBeforeEdit;
					this.IsEditMode = false;
				}
			}

			#region Interface INotifyPropertyChanged

			event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
			{
				// This forwards the interface event to PropertyChanged, in the same way as the
				// outer view model.
				add { this.PropertyChanged += value; }
				remove { this.PropertyChanged -= value; }
			}

			#endregion
		}
	}
}
