using System.Collections.Generic;
using System.Linq;
using Ixviro.Cooltweak.Web.Responses;
using System.Globalization;

namespace Ixviro.Cooltweak.Common.Features
{
    /// <summary>
    /// Provides caching for internet connection required services
    /// </summary>
    public abstract class CacheManager
    {
        protected CacheManager() { }

    }

    /// <summary>
    /// Provides in-memory caching
    /// </summary>
    public class MemoryCacheManager : CacheManager
    {
        /// <summary>
        /// Single shared instance; the private constructor means all callers see the same cache
        /// through Current.
        /// </summary>
        private static MemoryCacheManager _Current = new MemoryCacheManager();

        /// <summary>
        /// Keyed by two-letter ISO language name, so cultures sharing a language (for example en-US
        /// and en-GB) share one entry.
        /// </summary>
        private readonly IDictionary<string, IList<GetNewsListResponseData.NewsData>> newsList = new Dictionary<string, IList<GetNewsListResponseData.NewsData>>();

        private MemoryCacheManager() { }

        protected IDictionary<string, IList<GetNewsListResponseData.NewsData>> NewsList 
        {
            get { return newsList; }
        }

        /// <summary>
        /// Gets the instance of <see cref="MemoryCacheManager"/> class
        /// </summary>
        public static MemoryCacheManager Current 
        {
            get { return _Current; }
        }

        /// <summary>
        /// Clears news list from cache
        /// </summary>
        public void ClearNewsList() 
        {
            NewsList.Clear();
        }

        /// <summary>
        /// Updates news list cache for specified culture info
        /// </summary>
        /// <param name="culture">The related culture representing the country of news</param>
        /// <param name="news">The news list</param>
        public void UpdateNewsList(CultureInfo culture, GetNewsListResponseData news) 
        {
            if (news == null)
                return;
            // Null news or culture leaves the cache unchanged rather than clearing the entry.
            if (culture == null)
                return;

            // Replaces any existing list for the language, so the last update wins; the stored
            // list is the response's own list reference.
            if (NewsList.ContainsKey(culture.TwoLetterISOLanguageName))
            {
                NewsList[culture.TwoLetterISOLanguageName] = news.NewsList;
            }
            else 
            {
                NewsList.Add(culture.TwoLetterISOLanguageName, news.NewsList);
            }
        }

        /// <summary>
        /// Gets news list from cache for specified culture info
        /// </summary>
        /// <param name="culture">The related culture representing the country of news</param>
        public IList<GetNewsListResponseData.NewsData> GetNewsList(CultureInfo culture) 
        {
            if (culture == null)
                return null;

            // Null means either no culture or nothing cached yet, so callers cannot tell these
            // apart.
            if (!NewsList.ContainsKey(culture.TwoLetterISOLanguageName))
                return null;

            return NewsList[culture.TwoLetterISOLanguageName];
        }
    }
}
