// Stand-in for the maker's Ixviro.Web.Social.Nominatim library (not served by any registry): the
// geocoder 019's map and metadata view models and the programs' App call. No network: it searches
// only the places it is given in KnownPlaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;

namespace Ixviro.Web.Social.Nominatim
{
    public class NominatimServiceProvider
    {
        public NominatimServiceProvider(string name, string url, string key, SecureString secret)
        {
            this.Name = name;
            this.Url = url;
            this.Key = key;
            this.Secret = secret;
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public SecureString Secret { get; private set; }
    }

    public class NominatimService
    {
        private const double EarthCircumferenceKm = 40075;
        private static readonly NominatimService current = new NominatimService();
        private readonly List<NominatimProxy.ApiResult> knownPlaces = new List<NominatimProxy.ApiResult>();
        private readonly List<NominatimServiceProvider> availableProviders = new List<NominatimServiceProvider>();

        public static NominatimService Current
        {
            get { return current; }
        }

        public string Email { get; set; }

        public string UserAgent { get; set; }

        public IList<NominatimServiceProvider> AvailableProviders
        {
            get { return this.availableProviders; }
        }

        /// <summary>The places searches can find.</summary>
        public IList<NominatimProxy.ApiResult> KnownPlaces
        {
            get { return this.knownPlaces; }
        }

        /// <summary>Finds the known places whose name holds every word (case ignored).</summary>
        public void SearchAsync(NominatimProxy.ApiSearchCriteria criteria, Action<NominatimProxy.ApiSearchResult> callback)
        {
            this.RunAsync(callback, () =>
            {
                string[] words = (criteria.Words ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                return this.Places().Where(p => words.Length > 0 && p.display_name != null &&
                    words.All(w => p.display_name.IndexOf(w, StringComparison.CurrentCultureIgnoreCase) >= 0));
            }, criteria.MaxResultCount);
        }

        /// <summary>Finds the known places nearest the point, within a distance that shrinks as the zoom grows.</summary>
        public void ReverseSearchAsync(NominatimProxy.ApiReverseSearchCriteria criteria, Action<NominatimProxy.ApiSearchResult> callback)
        {
            this.RunAsync(callback, () =>
            {
                double radiusKm = EarthCircumferenceKm / Math.Pow(2, Math.Max(0, criteria.Zoom));
                return this.Places()
                    .Select(p => new { Place = p, Km = DistanceKm(criteria.Latitude, criteria.Longitude, p.lat, p.lon) })
                    .Where(p => p.Km <= radiusKm).OrderBy(p => p.Km).Select(p => p.Place);
            }, criteria.MaxResultCount);
        }

        private IList<NominatimProxy.ApiResult> Places()
        {
            lock (this.knownPlaces) return this.knownPlaces.ToList();
        }

        /// <summary>Searches on a pool thread and answers on the caller's context, when it has one.</summary>
        private void RunAsync(Action<NominatimProxy.ApiSearchResult> callback, Func<IEnumerable<NominatimProxy.ApiResult>> search, int maxResultCount)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            ThreadPool.QueueUserWorkItem(state =>
            {
                var result = new NominatimProxy.ApiSearchResult();
                try
                {
                    IEnumerable<NominatimProxy.ApiResult> found = search();
                    result.Data = (maxResultCount > 0 ? found.Take(maxResultCount) : found).ToList();
                    result.IsSuccess = true;
                }
                catch (Exception ex)
                {
                    result.Error = ex;
                }
                if (callback == null) return;
                if (context != null) context.Post(s => callback(result), null);
                else callback(result);
            });
        }

        private static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double toRad = Math.PI / 180;
            double dLat = (lat2 - lat1) * toRad, dLon = (lon2 - lon1) * toRad;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1 * toRad) * Math.Cos(lat2 * toRad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthCircumferenceKm / Math.PI * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
