/*
 * Splits a URL string into a base part, a parsed query string and a fragment, lets callers edit
 * the query items, and rebuilds the URL text after each edit. Assigning Url runs UpdateProperties,
 * which resets and refills BaseUri, QueryString and Hash. Each edit method changes QueryString and
 * then calls UpdateMainUrl, which writes the rebuilt text straight into the url field, so the URL
 * is not parsed again. Until an edit or an IsUrlEncoded change causes a rebuild, Url still holds
 * the text exactly as it was assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;
using System.Web;

namespace Ixviro.Core
{
    public class UrlBuilder
    {
        #region Members

        /// <summary>
        /// Backing field of Url; UpdateMainUrl writes it directly, bypassing the setter and so the
        /// reparse.
        /// </summary>
        protected string url;
        string _baseUri;
        NameValueCollection _queryString;
        string _hash;

        #endregion Members

        #region Evenements

        /// <summary>
        /// Names the two parallel arrays returned by GetQueryStringArrays.
        /// </summary>
        public enum ArrayDicoKeys
        {
            Keys = 0,
            Values = 1
        }

        #endregion Evenements

        #region Proprietes

        public string Url
        {
            [DebuggerStepThrough]
            get { return url; }
            [DebuggerStepThrough]
            set
            {
                url = value;
                UpdateProperties();
            }
        }

        public string BaseUri
        {
            get { return _baseUri; }
            protected set { _baseUri = value; }
        }

        public NameValueCollection QueryString
        {
            get { return _queryString; }
            protected set { _queryString = value; }
        }

        public string Hash
        {
            get { return _hash; }
            protected set { _hash = value; }
        }

        protected bool isUrlEncoded = true;

        public bool IsUrlEncoded
        {
            [DebuggerStepThrough]
            get { return isUrlEncoded; }
            // Only a real change causes a rebuild, which re-encodes or emits raw keys and values
            // to match the new setting.
            set { if (isUrlEncoded != value) { isUrlEncoded = value; UpdateMainUrl(); } }
        }

        #endregion Proprietes

        #region Constructeurs

        public UrlBuilder(string url)
        {
            Url = url;
        }

        #endregion Constructeurs

        #region Methodes

        protected void UpdateProperties()
        {
            string tmpUrl = null;
            int queryStart = 0;
            int hashStart = 0;
            string queryString = null;

            BaseUri = null;
            QueryString = new NameValueCollection();
            Hash = null;

            // Empty input is normalised to null, which leaves BaseUri and Hash null and
            // QueryString empty.
            if (string.IsNullOrEmpty(Url))
            {
                url = null;

                return;
            }

            BaseUri = Url;
            tmpUrl = Url;

            #region Recuperation du hash

            hashStart = tmpUrl.IndexOf('#');

            if (hashStart != -1)
            {
                // A trailing '#' gives an empty Hash rather than null, so a rebuild still appends
                // '#'.
                Hash = hashStart < Url.Length - 1
                   ? Url.Substring(hashStart + 1)
                   : string.Empty;

                // A URL starting with '#' has no base or query part, and a null tmpUrl makes the
                // query search below skip.
                tmpUrl = hashStart == 0
                    ? null
                    : tmpUrl.Substring(0, hashStart);

                BaseUri = tmpUrl;
            }

            #endregion Recuperation du hash

            #region Recuperation du queryString

            queryStart = tmpUrl != null
                ? tmpUrl.IndexOf('?')
                : -1;

            if (queryStart != -1)
            {
                queryString = queryStart < tmpUrl.Length - 1
                    ? tmpUrl.Substring(queryStart + 1)
                    : string.Empty;

                #region Analyse du queryString

                // ParseQueryString decodes keys and values, and a part without '=' is stored under
                // a null key.
                QueryString = HttpUtility.ParseQueryString(queryString);

                #endregion Analyse du queryString

                #region Recuperation de l'url de base

                // A leading '?' leaves BaseUri null, which the StringBuilder in UpdateMainUrl
                // treats as empty.
                BaseUri = queryStart == 0
                    ? null
                    : tmpUrl.Substring(0, queryStart);

                #endregion Recuperation de l'url de base
            }

            #endregion Recuperation du queryString
        }

        /// <summary>
        /// The index walks distinct keys, and for a key with several values QueryString[i] yields
        /// them joined by commas. So "a=1&amp;a=2" is rebuilt as a single item, a=1%2c2 when
        /// encoding is on.
        /// </summary>
        protected void UpdateMainUrl()
        {
            var builder = (new StringBuilder(BaseUri));

            #region Construction du queryString

            if (QueryString != null && QueryString.Count > 0)
            {
                builder.Append("?");

                for (int i = 0; i < QueryString.Count; i++)
                {
                    if (i > 0)
                        builder.Append("&");

                    builder.AppendFormat
                    (
                        "{0}={1}",
                        !IsUrlEncoded
                           ? QueryString.GetKey(i)
                           : HttpUtility.UrlEncode(QueryString.GetKey(i)),

                        !IsUrlEncoded
                           ? QueryString[i]
                           : HttpUtility.UrlEncode(QueryString[i])
                    );
                }
            }

            #endregion Construction du queryString

            // A null Hash means there is no fragment, while an empty one still writes a lone '#'.
            if (Hash != null)
                builder.Append("#").Append(Hash);

            url = builder.ToString();
        }

        /// <summary>
        /// Keys[i] pairs with Values[i]. With no items the dictionary is empty and holds neither
        /// key, so callers must check before indexing.
        /// </summary>
        public IDictionary<ArrayDicoKeys, string[]> GetQueryStringArrays()
        {
            var result = new Dictionary<ArrayDicoKeys, string[]>();

            #region Analyse du queryString

            if (QueryString != null && QueryString.Count != 0)
            {
                result.Add(ArrayDicoKeys.Keys, new string[QueryString.Count]);
                result.Add(ArrayDicoKeys.Values, new string[QueryString.Count]);

                for (int i = 0; i < QueryString.Count; i++)
                {
                    result[ArrayDicoKeys.Keys][i] = QueryString.GetKey(i);
                    result[ArrayDicoKeys.Values][i] = QueryString[i];
                }
            }

            #endregion Analyse du queryString

            return result;
        }

        /// <summary>
        /// Null keys, null values or arrays of different lengths are ignored without error. An
        /// empty key throws, and a repeated key makes Dictionary.Add throw before anything is
        /// merged.
        /// </summary>
        public void AddQueryStringItems(string[] keys, string[] values)
        {
            if (keys != null)
            {
                if (values == null || keys.Length != values.Length)
                    return;

                var items = new Dictionary<string, string>();

                for (int i = 0; i < keys.Length; i++)
                {
                    if (string.IsNullOrEmpty(keys[i]))
                        throw new ArgumentNullException("values");

                    items.Add(keys[i], values[i]);
                }

                AddQueryStringItems(items);
            }
        }

        public void AddQueryStringItems(IDictionary<string, string> items)
        {
            if (items != null)
            {
                if (QueryString == null)
                    QueryString = new NameValueCollection();

                if (items.Count != 0)
                {
                    // The indexer replaces every existing value under that key rather than adding
                    // another.
                    foreach (var item in items)
                        QueryString[item.Key] = item.Value;

                    // An empty items dictionary skips the rebuild, so Url keeps its current text.
                    UpdateMainUrl();
                }
            }
        }

        public void AddQueryStringItems(NameValueCollection collection)
        {
            if (collection != null)
            {
                var items = new Dictionary<string, string>();

                // A keyless item (one without '=') has no name to merge over, so it is skipped.
                for (int i = 0; i < collection.Count; i++)
                    if (collection.GetKey(i) != null)
                        items.Add(collection.GetKey(i), collection[i]);

                AddQueryStringItems(items);
            }
        }

        public void AddQueryStringItem(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            // Any existing values for key are replaced, and the URL is rebuilt at once.
            QueryString[key] = value;
            UpdateMainUrl();
        }

        public void RemoveQueryStringItem(string key)
        {
            if (QueryString != null)
            {
                // Removing an absent key changes nothing in the collection, but the rebuild still
                // runs and can re-encode Url.
                QueryString.Remove(key);
                UpdateMainUrl();
            }
        }

        public void ClearQueryStringItems()
        {
            if (QueryString != null)
            {
                QueryString.Clear();
                UpdateMainUrl();
            }
        }

        #endregion Methodes

        #region Methodes Statiques

        /// <summary>
        /// If queryString is null or has no keyed items, the returned Url is the input text as
        /// given, not a rebuilt one.
        /// </summary>
        public static string GetUrl(string url, NameValueCollection queryString)
        {
            var urlBuilder = new UrlBuilder(url);

            urlBuilder.AddQueryStringItems(queryString);

            return urlBuilder.Url;
        }

        #endregion Methodes Statiques
    }
}
