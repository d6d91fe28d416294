// Stand-in for the maker's Ixviro.Web.Social.Nominatim library (not served by any registry): the
// geocoder that 019's map and metadata view models call and the engine App's wrappers name. No
// network: every search finds no place.
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;

namespace Ixviro.Web.Social.Nominatim
{
    public class NominatimServiceProvider
    {
        public NominatimServiceProvider(string name, string url, string key, SecureString secret)
        {
        }
    }

    public class NominatimService
    {
        private static readonly NominatimService current = new NominatimService();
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

        public void SearchAsync(NominatimProxy.ApiSearchCriteria criteria, Action<NominatimProxy.ApiSearchResult> callback)
        {
            this.AnswerAsync(callback);
        }

        public void ReverseSearchAsync(NominatimProxy.ApiReverseSearchCriteria criteria, Action<NominatimProxy.ApiSearchResult> callback)
        {
            this.AnswerAsync(callback);
        }

        /// <summary>Answers a search with no place, on a pool thread and through the caller's context when it has one.</summary>
        private void AnswerAsync(Action<NominatimProxy.ApiSearchResult> callback)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            ThreadPool.QueueUserWorkItem(state =>
            {
                var result = new NominatimProxy.ApiSearchResult { IsSuccess = true, Data = new List<NominatimProxy.ApiResult>() };
                if (callback == null) return;
                if (context != null) context.Post(s => callback(result), null);
                else callback(result);
            });
        }
    }
}
