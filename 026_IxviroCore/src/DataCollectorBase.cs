using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Core
{
    /// <summary>
    /// Provides static analysable approach for information retrieval via secured url parameter transfer.
    /// </summary>
    /// <permission cref="System.SerializableAttribute">Provides serialization capability for these types.</permission>
    [Serializable]
    public abstract class DataCollectorBase : IFormattable
    {
        protected DataCollectorBase(string protectionKeyName, NameValueCollection collection)
        {
            // The name is required because ExtractFromKey looks for a parameter of that name to
            // fill QueryStringDataProtectorKey.
            if (string.IsNullOrEmpty(protectionKeyName))
                throw new Ixviro.Core.Exceptions.InvalidArgumentException("A protection key for validation is crucial to data gather.", "Please enter a DataProtectionKey");
            // Must be set before Load, since ExtractFromKey compares every key against it.
            DataProtectionKey = protectionKeyName;
            // Load keeps the collection itself as dataSource, not a copy.
            Load(collection);
        }

        protected DataCollectorBase(string protectionKeyName, string url)
        {
            if (string.IsNullOrEmpty(protectionKeyName))
                throw new Ixviro.Core.Exceptions.InvalidArgumentException("Unable to determine the validity of the querystring", "Please enter a DataProtectionKey");
            this.DataProtectionKey = protectionKeyName;
            UrlBuilder builder = new UrlBuilder(url);
            this.Load(builder.QueryString);
            if (!string.IsNullOrEmpty(builder.Hash))
            {
                try
                {
                    // The fragment is parsed like a query string; if parsing fails, only the query
                    // values are kept.
                    NameValueCollection hashedValues = HttpUtility.ParseQueryString(builder.Hash);
                    this.Append(hashedValues);
                }
                catch
                {
                    // igonre invalid characters or formats for query string which may be 
                    // have been provided by the user.
                }
            }
        }

        /// <summary>
        /// Holds the original query string/datasource provided from the page of the request.
        /// </summary>
        protected NameValueCollection dataSource
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Protection key for the instance
        /// </summary>
        public string DataProtectionKey
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the data protector key of the "querystring" in produce.
        /// </summary>
        /// <remarks>
        /// It may not be the key that is updated by the Authenticated hash generator.
        /// </remarks>
        /// <value>Produced data protection key for the page</value>
        public string QueryStringDataProtectorKey
        {
            get;
            set;
        }

        /// <summary>
        /// Flags the page request wether the developer processes a request from a protected page
        /// or not.
        /// </summary>
        /// <seealso cref="Ixviro.Core.DataCollectorBase.QueryStringDataProtectorKey"/>
        /// <remarks>
        /// Value is true, if and only if the querystring in produce contains <see cref="System.Collections.Specialized.NameValueCollection.Item[String]"/> 
        /// value.<see cref="Ixviro.Core.DataCollectorBase.DataProtectionKey"/>
        /// 
        ///  For more detail, see <see cref="Ixviro.Core.DataProtector.GetProtectionKeyFor(System.Collections.Specialized.NameValueCollection)"/>
        /// </remarks>
        public bool IsProtected
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets whether the collected data is valid
        /// </summary>
        /// <remarks>
        /// When the property is accessed, actual validation performming is done.
        /// Unless the <see cref="IsProtected"/> is true, or validation hashes are altered
        /// success/fail may be returned.
        /// </remarks>
        public bool IsValid
        {
            get
            {
                // Validation runs anew on every read; nothing is cached.
                return this.Validate();
            }
        }

        public virtual void Append(NameValueCollection collection)
        {
            if (collection == null)
                return;
            // Works on a copy so the collection given to Load is not changed. It is assigned
            // before the loop, so ExtractFromKey overrides see the merged data.
            var merged = dataSource == null ? new NameValueCollection() : new NameValueCollection(dataSource);
            this.dataSource = merged;
            foreach (string key in collection.Keys)
            {
                // A fragment value replaces the query value of the same key.
                merged[key] = collection[key];
                ExtractFromKey(key, collection[key]);
            }
        }



        /// <summary>
        /// Appends given dictionary to the loaded data
        /// </summary>
        /// <param name="collection">Key/value pairs to append.</param>
        public virtual void Append(IDictionary collection)
        {
            if (collection == null)
                return;
            // Unlike the NameValueCollection overload, entries only reach ExtractFromKey and are
            // not stored in dataSource, so Validate does not cover them.
            var enumerator = collection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string key = enumerator.Key + "";
                
                // Null keys and values become empty strings through the concatenation; empty keys
                // are then skipped.
                string sv = enumerator.Value + "";
                if (string.IsNullOrEmpty(key))
                    continue;

                this.ExtractFromKey(key, sv);
            }
        }

        /// <summary>
        /// Loads the original query string or datasource.
        /// </summary>
        /// <param name="collection"></param>
        protected virtual void Load(NameValueCollection collection)
        {
            this.dataSource = collection;
            if (collection != null)
            {
                foreach (string key in collection.Keys)
                    ExtractFromKey(key, collection[key]);
            }
        }

        /// <summary>
        /// Extracts the data-protection-key from the instance, and sets relevant data
        /// fields corresponding to their key and value
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        protected virtual bool ExtractFromKey(string key, string value)
        {
            // Ordinal, case-sensitive comparison. True only for the protection key, so overrides
            // can tell it apart from data keys.
            if (this.DataProtectionKey == key)
            {
                this.QueryStringDataProtectorKey = value;
                this.IsProtected = true;
                return true;
            }
            else return false;
        }



        /// <summary>
        /// Validates wether the collection or in produced form is valid against
        /// the designated/requested key indice(s)
        /// </summary>
        /// <returns>Validity of the post/get datacollector</returns>
        /// <exception cref="Ixviro.Core.Exceptions.WrappedErrorException">Thrown when the data cannot be validated due to some context exceptions.</exception>
        protected virtual bool Validate()
        {
            // Unprotected data always counts as valid.
            if (IsProtected)
            {
                if (string.IsNullOrEmpty(QueryStringDataProtectorKey))
                    return false;

                try
                {
                    NameValueCollection clonedCollection = new NameValueCollection(dataSource);
                    // The protection key is taken out of a copy, so its own value is not part of
                    // the entries GetProtectionKeyFor works on and dataSource stays unchanged.
                    clonedCollection.Remove(DataProtectionKey);
                    var pKeyForData = DataProtector.GetProtectionKeyFor(clonedCollection);
                    // An empty computed key never validates, even against an empty stored one.
                    if (string.IsNullOrEmpty(pKeyForData))
                        return false;
                    // Case-sensitive string comparison.
                    return this.QueryStringDataProtectorKey == pKeyForData;
                }
                catch (Exception ex)
                {
                    WrappedErrorException wex = new WrappedErrorException("Unable to determine the validity of the querystring", "Data collector base class error", ex, FunctionalDomains.QueryStringValidation);
                    wex.Data.Add("QueryStringProvider", this);
                    throw wex;
                }
            }
            else return true;
        }

        // OVERRIDES

        /// <summary>
        /// Outputs the object into string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var seperator = "&";
            var sb = new StringBuilder();
            // Only the protection pair is written, with a trailing separator: key "pk" and value
            // "abc" give "pk=abc&".
            sb.AppendFormat("{0}={1}{2}", this.DataProtectionKey, this.QueryStringDataProtectorKey, seperator);
            return sb.ToString();
        }

        public virtual void FormatObject(ObjectSerializerBase output)
        {
            output.AddObjectDataLine("NameValueCollectionInternalName", QueryStringDataProtectorKey);
        }
    }
}
