/*
 * Holds an in-process cache of news lists keyed by a culture's two-letter ISO language name. The
 * constructor is private, so the cache is reached only through the single static instance. Callers
 * store a response's list with UpdateNewsList, read it back with GetNewsList, and drop every entry
 * with ClearNewsList.
 */
using System.Collections.Generic;
using Ixviro.Web.Social.CoolTweak.CooltweakProxy;
using System.Globalization;

namespace Ixviro.Cooltweak.Editor
{
    public abstract class CacheManager
    {
    }

    
    public class MemoryCacheManager : CacheManager
    {
        #region Current

        private static MemoryCacheManager _Current = new MemoryCacheManager();
        public static MemoryCacheManager Current
        {
            get { return _Current; }
        }
        #endregion

        #region NewsList

        private readonly IDictionary<string, IList<GetNewsListResponseData.NewsData>> newsList = new Dictionary<string, IList<GetNewsListResponseData.NewsData>>();
        protected IDictionary<string, IList<GetNewsListResponseData.NewsData>> NewsList { get { return newsList; } }

        public void ClearNewsList()
        {
            NewsList.Clear();
        }
        /// <summary>
        /// A null news response or a null culture is ignored. Otherwise the entry is added or
        /// overwritten, so en-US and en-GB share the key "en" and the later call wins.
        /// </summary>
        public void UpdateNewsList(CultureInfo culture, GetNewsListResponseData news)
        {
            if (news == null || culture == null)
                return;

            if (!NewsList.ContainsKey(culture.TwoLetterISOLanguageName))
            {
                NewsList.Add(culture.TwoLetterISOLanguageName, news.NewsList);
                return;
            }

            NewsList[culture.TwoLetterISOLanguageName] = news.NewsList;
        }
        public IList<GetNewsListResponseData.NewsData> GetNewsList(CultureInfo culture)
        {
            // Returns null both for a null culture and for a language that was never stored.
            if(culture == null || !NewsList.ContainsKey(culture.TwoLetterISOLanguageName))
                return null;

            return NewsList[culture.TwoLetterISOLanguageName];
        }

        #endregion

        private MemoryCacheManager()
        {
        }
    }
}
