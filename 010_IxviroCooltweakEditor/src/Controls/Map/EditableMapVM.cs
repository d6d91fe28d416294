/*
 * View model for a map location picker: it holds the marker position, zoom bounds and visibility
 * flags that a map view binds to, and raises events asking the view to center, validate or cancel.
 * A place search hands SearchByWord to AsyncManager.StartAsync with OnSearchByWordDone as its
 * completion. The completion turns each Nominatim hit into a SearchResultInfoVM and selects the
 * first, which moves the marker and requests centering. Every change to Latitude or Longitude
 * rewrites SearchText with the coordinates, so code that wants to keep typed text must save and
 * restore it around such changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Ixviro.Core;
using System.Collections.ObjectModel;
using Ixviro.Wpf.ViewModels;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.Editor.Controls.Map
{	
	public class EditableMapVM : BaseVM, INotifyPropertyChanged
	{
        /// <summary>
        /// Shape of one entry in the JSON array returned by the Nominatim search endpoint; the
        /// property names follow that response's field names.
        /// </summary>
        public class OpenStreetMapNominatimResult
        {
            public string place_id { get; set; }
            public string licence { get; set; }
            public string osm_type { get; set; }
            public string osm_id { get; set; }
            public double[] boundingbox { get; set; }
            public double lat { get; set; }
            public double lon { get; set; }
            public string display_name { get; set; }
            public string type { get; set; }
            public string importance { get; set; }
            public string icon { get; set; }
        }

        public class SearchResultInfoVM : BaseVM
        {
            public string Label { get; set; }
            public string DetailsLabel { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }

            public SearchResultInfoVM()
            { }
            /// <summary>
            /// Splits display_name at its first comma, so "Paris, Ile-de-France, France" gives
            /// Label "Paris" and DetailsLabel "Ile-de-France, France"; Substring skips the label
            /// and the comma, and Trim drops the leading space. A null result leaves every property
            /// at its default.
            /// </summary>
            public SearchResultInfoVM(OpenStreetMapNominatimResult osm)
            {
                if (osm == null) return;
                if (!string.IsNullOrEmpty(osm.display_name))
                {
                    if (osm.display_name.Contains(","))
                    {
                        var labels = osm.display_name.Split(',');
                        Label = labels[0];
                        DetailsLabel = osm.display_name.Substring(Label.Length + 1).Trim();
                    }
                    else
                    {
                        Label = osm.display_name;
                    }
                    
                }
                Latitude = osm.lat;
                Longitude = osm.lon;
            }
        }

		/// <summary>
		/// Raised with null event args; the view is expected to center on Latitude and Longitude.
		/// </summary>
		public event EventHandler CenterMapRequest;
		public void OnCenterMapRequest()
		{
			if (CenterMapRequest != null)
				CenterMapRequest(this, null);
		}

		public event EventHandler<EventArgs<GeoLocation>> Validate;
		/// <summary>
		/// The location is built only when a handler exists, and is null when no marker is shown,
		/// so handlers must treat null as "no location". The coordinates are narrowed to float.
		/// </summary>
		public void OnValidate()
		{
			if (Validate != null)
			{
				GeoLocation location = null;
				if (IsMarkerVisible)
				{
					var latlong = new GeoLocation.LongitudeLatitude((float)Latitude, (float)Longitude);
					location = new GeoLocation(latlong);
				}
				Validate(this, new EventArgs<GeoLocation>(location));
			}
		}


		public event EventHandler Cancel;
		public void OnCancel()
		{
			if (Cancel != null)
				Cancel(this, null);
		}


		bool isVisible;
		public bool IsVisible
		{
			get
			{ return isVisible; }
			set
			{
				if (isVisible == value) return;
				isVisible = value;
				OnPropertyChanged("IsVisible");
			}
		}

		bool isMarkerVisible;
		public bool IsMarkerVisible
		{
			get
			{ return isMarkerVisible; }
			set
			{
				if (isMarkerVisible == value) return;
				isMarkerVisible = value;
				OnPropertyChanged("IsMarkerVisible");
			}
		}

		bool isMarkerMoving;
		public bool IsMarkerMoving
		{
			get
			{ return isMarkerMoving; }
			set
			{
				if (isMarkerMoving == value) return;
				isMarkerMoving = value;
				OnPropertyChanged("IsMarkerMoving");
			}
		}

		bool isLoaderVisible;
		public bool IsLoaderVisible
		{
			get
			{ return isLoaderVisible; }
			set
			{
				if (isLoaderVisible == value) return;
				isLoaderVisible = value;
				OnPropertyChanged("IsLoaderVisible");
			}
		}

		
		int zoom = 4;
		int minZoom = 2;
		int maxZoom = 18;
		/// <summary>
		/// The stored value is clamped only on read: after setting 25 with MaxZoom 18, Zoom reads
		/// 18, and the setter compares against the raw 25. This is why MinZoom and MaxZoom also
		/// raise a change for Zoom.
		/// </summary>
		public int Zoom
		{
			get
			{ return Math.Max(MinZoom, Math.Min(MaxZoom, zoom)); }
			set
			{
				if (zoom == value) return;
				zoom = value;
				OnPropertyChanged("Zoom");
			}
		}
		public int MinZoom
		{
			get
			{ return minZoom; }
			set
			{
				if (minZoom == value) return;
				minZoom = value;
				OnPropertyChanged("MinZoom");
				OnPropertyChanged("Zoom");
			}
		}
		public int MaxZoom
		{
			get
			{ return maxZoom; }
			set
			{
				if (maxZoom == value) return;
				maxZoom = value;
				OnPropertyChanged("MaxZoom");
				OnPropertyChanged("Zoom");
			}
		}


		double latitude;
		/// <summary>
		/// Each change also overwrites SearchText with the formatted coordinates.
		/// </summary>
		public double Latitude
		{
			get
			{ return latitude; }
			set
			{
				if (latitude == value) return;
				latitude = value;
				OnPropertyChanged("Latitude");
				UpdateSearchTextFromLocation();
			}
		}

		double longitude;
		public double Longitude
		{
			get
			{ return longitude; }
			set
			{
				if (longitude == value) return;
				longitude = value;
				OnPropertyChanged("Longitude");
				UpdateSearchTextFromLocation();
			}
		}


		bool isSearchEnabled = true;
		public bool IsSearchEnabled
		{
			get
			{ return isSearchEnabled; }
			set
			{
				if (isSearchEnabled == value) return;
				isSearchEnabled = value;
				OnPropertyChanged("IsSearchEnabled");
			}
		}

		bool isSearchLoaderVisible;
		public bool IsSearchLoaderVisible
		{
			get
			{ return isSearchLoaderVisible; }
			set
			{
				if (isSearchLoaderVisible == value) return;
				isSearchLoaderVisible = value;
				OnPropertyChanged("IsSearchLoaderVisible");
			}
		}

		string searchText;
		/// <summary>
		/// No equality check, so every assignment raises a change notification.
		/// </summary>
		public string SearchText
		{
			get
			{ return searchText; }
			set
			{
				searchText = value;
				OnPropertyChanged("SearchText");
			}
		}

		readonly ObservableCollection<SearchResultInfoVM> searchResults = new ObservableCollection<SearchResultInfoVM>();
		public ObservableCollection<SearchResultInfoVM> SearchResults
		{
			get
			{ return searchResults; }
		}

		SearchResultInfoVM selectedSearchResult;
		/// <summary>
		/// A non-null selection shows the marker, moves it, raises the zoom to at least 6 and
		/// requests centering. Setting null only notifies.
		/// </summary>
		public SearchResultInfoVM SelectedSearchResult
		{
			get
			{ return selectedSearchResult; }
			set
			{
				selectedSearchResult = value;
				OnPropertyChanged("SelectedSearchResult");
				if (SelectedSearchResult != null)
				{
					IsMarkerVisible = true;
					Latitude = SelectedSearchResult.Latitude;
					Longitude = SelectedSearchResult.Longitude;

					if (Zoom < 6)
						Zoom = 6;
					OnCenterMapRequest();
				}
			}
		}

		/// <summary>
		/// Computed, so the constructor's CollectionChanged handler is what tells bindings when it
		/// may have changed.
		/// </summary>
		public bool IsSearchResultPanelVisible
		{
			get { return SearchResults.Count > 0; }
		}


		protected ObservableCollection<ContextMenuActions> mapContextActions = new ObservableCollection<ContextMenuActions>();
		public ObservableCollection<ContextMenuActions> MapContextActions
		{
			get { return mapContextActions; }
		}


		/// <summary>
		/// The constructor adds these in declaration order, which sets their order in
		/// MapContextActions.
		/// </summary>
		public enum ContextMenuActions
		{
			SetMarkerHere = 0,
			CenterHere = 1
		}


		public EditableMapVM()
		{
			searchResults.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(SearchResults_CollectionChanged);

			MapContextActions.Add(ContextMenuActions.SetMarkerHere);
			MapContextActions.Add(ContextMenuActions.CenterHere);
		}

		void SearchResults_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged("IsSearchResultPanelVisible");
		}

		#region Do Search
		/// <summary>
		/// Results are cleared before the empty-text check, so an empty search still empties the
		/// list. Disabling search until the completion runs keeps a second request from starting
		/// while one is pending.
		/// </summary>
		public void StartSearchByWordAsync(string text)
		{
			if (!IsSearchEnabled)
				return;

			SearchResults.Clear();

			if (string.IsNullOrEmpty(text))
				return;

			IsSearchLoaderVisible = true;
			IsSearchEnabled = false;

			AsyncManager.StartAsync<string, AsyncManager.AsyncMethodResults<IList<OpenStreetMapNominatimResult>>>(SearchByWord, text, OnSearchByWordDone);
		}

		/// <summary>
		/// Requests at most 10 matches as JSON, in the language of the current UI culture, with a 5
		/// second timeout. Any exception, including a timeout or unparseable JSON, is stored in
		/// Error with IsSuccess false instead of being thrown. Data stays null on failure.
		/// </summary>
		AsyncManager.AsyncMethodResults<IList<OpenStreetMapNominatimResult>> SearchByWord(string text)
		{
			var results = new AsyncManager.AsyncMethodResults<IList<OpenStreetMapNominatimResult>>(null);

			var url = new UrlBuilder("http://nominatim.openstreetmap.org/search") { IsUrlEncoded = true };
			url.AddQueryStringItem("q", text);
			url.AddQueryStringItem("format", "json");
			url.AddQueryStringItem("accept-language", System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
			url.AddQueryStringItem("limit", "10");

			try
			{
				var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url.Url);
				request.Timeout = 5000;
				var response = request.GetResponse();

				string jsonString = null;
				using (var inputStream = response.GetResponseStream())
					using (var reader = new System.IO.StreamReader(inputStream))
						jsonString = reader.ReadToEnd();

				// If deserialization yields null, ToList throws, and the catch below records it as
				// a failure.
				var nominatimResults = jsonString.JSonDeserialize<OpenStreetMapNominatimResult[]>();
				results.Data = nominatimResults.ToList();
				results.IsSuccess = true;
			}
			catch (Exception ex)
			{
				results.IsSuccess = false;
				results.Error = ex;
			}

			return results;
		}

		/// <summary>
		/// Re-enables search whatever the outcome. A failed or empty result just leaves the list
		/// empty, and the error is not surfaced here.
		/// </summary>
		void OnSearchByWordDone(AsyncManager.AsyncMethodResults<IList<OpenStreetMapNominatimResult>> results)
		{
			IsSearchLoaderVisible = false;
			IsSearchEnabled = true;
			SearchResults.Clear();

			if (results.IsSuccess)
				if (results.Data != null)
					if (results.Data.Count > 0)
					{
						foreach (var osm in results.Data)
							SearchResults.Add(new SearchResultInfoVM(osm));

						// select the first result but keep text :
						var txt = SearchText;
						// Selecting goes through the Latitude and Longitude setters, which replace
						// SearchText with coordinates; that is why the saved text is written back
						// afterwards.
						SelectedSearchResult = SearchResults.FirstOrDefault();
						SearchText = txt;
					}
		}
		#endregion

		/// <summary>
		/// location is dereferenced, so it must not be null. CenterHere moves the position and
		/// requests centering without showing the marker. SetMarkerHere shows the marker without
		/// centering. Any other value does nothing.
		/// </summary>
		public void HandleContextAction(ContextMenuActions action, GeoLocation location)
		{
			switch (action)
			{
				case ContextMenuActions.CenterHere:
					var location1 = location.ToLongitudeLatitude();
					Latitude = location1.Latitude;
					Longitude = location1.Longitude;
					OnCenterMapRequest();
					break;
				case ContextMenuActions.SetMarkerHere:
					var location2 = location.ToLongitudeLatitude();
					Latitude = location2.Latitude;
					Longitude = location2.Longitude;
					IsMarkerVisible = true;
					break;
			}
		}

		/// <summary>
		/// Uses the invariant culture, so the decimal separator is always a dot, with up to six
		/// decimals and trailing zeros dropped: 48.85660, 2.3522 gives "48.8566, 2.3522", and
		/// 1.23456789 rounds to "1.234568". It is called once per coordinate setter, so moving both
		/// coordinates rewrites the text twice.
		/// </summary>
		void UpdateSearchTextFromLocation()
		{
			SearchText = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.######}, {1:0.######}", Latitude, Longitude);
		}

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Forwards the interface event to BaseVM's PropertyChanged, so interface subscribers
		/// receive the same notifications raised through OnPropertyChanged.
		/// </summary>
		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
		{
			add { base.PropertyChanged += value; }
			remove { base.PropertyChanged -= value; }
		}

		#endregion


	}
}
