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
    /// Base class for all constant name-value providers.
    /// </summary>
    [Serializable]
    public abstract class DataCollectorBase : IFormattable
    {
        /// <summary>
        /// Provide a storage facility for all constant data sets.
        /// </summary>
        protected System.Collections.Generic.IDictionary < string, string > DataSource
        {
            get
            {
                return dataSource;
            }
        }

        /// <summary>
        /// If not null then this data contains the Data Protection Key that reduces the chance that constants will be
        /// mis-represented.
        /// </summary>
        public string DataProtectionKey
        {
            get;
            protected set;
        }

        /// <summary>
        /// Return TRUE if this constants object is protected.
        /// </summary>
        public bool IsProtected
        {
            get
            {
                // A collection counts as protected only when a key name is set and the data holds
                // an entry under that name. Data without the signature entry is treated as
                // unprotected, so Validate returns true for it.
                return !string.IsNullOrEmpty(DataProtectionKey) && dataSource.ContainsKey(DataProtectionKey);
            }
        }

        /// <summary>
        /// Runs Validate, which can throw a WrappedErrorException.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Reading this property runs the full signature check every time and can throw
                // WrappedErrorException.
                return this.Validate();
            }
        }

        private readonly System.Collections.Generic.IDictionary < string, string > dataSource = new System.Collections.Generic.Dictionary < string, string >();

        /// <summary>
        /// Parses a NameValueCollection into the DataSource dictionary as key-value pairs.
        /// </summary>
        /// <param name="protectionKeyName">The name of the special query string value that marks this collection as a protected collection.</param>
        /// <param name="collection">The NameValueCollection with data from a query stirng most likely.</param>
        protected DataCollectorBase(string protectionKeyName , NameValueCollection collection)
        {
            // validate param(s)

            if ( string.IsNullOrEmpty(protectionKeyName) )
            {
                throw new InvalidArgumentException( "collection" , this.GetType().FullName + " cannot receive a null NameValueCollection.");
            }

            // Only the name is stored. The signature entry stays in the data and is excluded
            // later, when Validate computes the signature.
            DataProtectionKey = protectionKeyName;

            this.Append(collection);
        }

        /// <summary>
        /// Parses an URL hash and querystring into the DataSource dictionary as key-value pairs.
        /// </summary>
        /// <param name="protectionKeyName">The name of the special query string value that marks this collection as a protected collection.</param>
        /// <param name="url">The url with data in its hash and querystring.</param>
        protected DataCollectorBase(string protectionKeyName , string url)
        {
            if(string.IsNullOrEmpty(protectionKeyName))
            {
                throw new InvalidArgumentException("protectionKeyName", this.GetType().FullName + " requires a protection key name.");
            }

            this.DataProtectionKey = protectionKeyName;

            UrlBuilder builder = new UrlBuilder(url);

            // Query-string values go in first. Hash values appended afterwards replace any query
            // value with the same key, because Append lets the last value win.
            this.Append(builder.QueryString);

            if(!string.IsNullOrEmpty(builder.Hash))
            {
                // If the hash fails to parse, the collection keeps only the query-string values.
                try
                {
                    NameValueCollection hashValues = HttpUtility.ParseQueryString(builder.Hash);
                    this.Append(hashValues);
                }
                catch { }
            }
        }

        /// <summary>
        /// Parses a NameValueCollection into the DataSource dictionary as key-value pairs.
        /// </summary>
        /// <param name="collection">The NameValueCollection with data from a query stirng most likely.</param>
        public virtual void Append(NameValueCollection collection)
        {
            // A null or empty collection leaves the data unchanged.
            if ( collection != null && collection.Count > 0 )
            {
                foreach ( string key in collection.Keys )
                {
                    // Values written without "=" are stored by NameValueCollection under a null
                    // key, so this check drops them. A repeated key yields its values joined with
                    // commas.
                    if ( !string.IsNullOrEmpty(key) )
                    {
                        if ( !DataSource.ContainsKey(key) )
                        {
                            // add the name value pair to the readonly-safe dictionary.
                            this.dataSource.Add(key, collection[ key ]);
                        }
                        else
                        {
                            // allow the last in list to override - updates
                            this.dataSource[ key ] = collection[ key ];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses an IDictionary into the DataSource dictionary as key-value pairs.
        /// </summary>
        /// <param name="collection">The dictionary with the key-value pairs to add.</param>
        public virtual void Append(IDictionary collection)
        {
            if (collection == null)
            {
                return;
            }

            foreach (DictionaryEntry entry in collection )
            {
                // string.Concat turns a null key or value into an empty string. Null keys are
                // therefore skipped, and null values are stored as "".
                string key = string.Concat( entry.Key );
                string value = string.Concat( entry.Value );

                if (!string.IsNullOrEmpty(key))
                {
                    if (!DataSource.ContainsKey(key))
                    {
                        // add the name value pair to the readonly-safe dictionary.
                        this.dataSource.Add(key, value );
                    }
                    else
                    {
                        // allow the last in list to override - updates
                        this.dataSource[key] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Validates the constants from within this collection using the protection key.
        /// </summary>
        protected virtual bool Validate()
        {
            bool validity = false;

            if (this.IsProtected)
            {
                // A present but empty signature fails without computing anything.
                if ( string.IsNullOrEmpty( this.dataSource[ this.DataProtectionKey ] ) )
                {
                    return false;
                }

                // we need to generate a signature for this data collection without the protection key in it.
                string signature;

                // The signature covers every entry except the signature itself. Adding, removing
                // or changing any other entry changes the result.
                try
                {
                    // generate the key for this data collection
                    signature = DataProtector.GetProtectionKeyFor(
                        this.dataSource.Where(
                        a_pair => a_pair.Key != this.DataProtectionKey)
                        .ToDictionary(a_pair => a_pair.Key, a_pair => (object)a_pair.Value)
                        );

                    // a good signature must have length.
                    if (string.IsNullOrEmpty(signature))
                    {
                        // DataProtector returns null when no other entries remain and an empty
                        // string when its input list is empty. Either way the check fails.
                        return false;
                    }

                    // get the previously generated key from this collection
                    // check that previously generated against this one
                    validity = this.dataSource[ this.DataProtectionKey ] == signature;
                }
                catch ( Exception ex )
                {
                    // Throw a new exception that carries this collection.
                    WrappedErrorException validationFailedError;

                    // Any error raised while signing is rethrown wrapped, with this collection
                    // attached under Data for diagnosis.
                    validationFailedError = new WrappedErrorException("protectionKeyName" , "Attempted to create a protection key while validating" , ex , FunctionalDomains.QueryStringValidation );

                    // attach this collection to the error
                    validationFailedError.Data.Add("Failed to generate an MD5 and validate from with " + this.GetType().Name , this);

                    // throw the new exception
                    throw validationFailedError;
                }
            }
            else
            {
                // The md5 of our constants is also optional
                return true;
            }

            // The comparison is ordinal and case-sensitive, so the stored signature must match the
            // computed one exactly.
            return validity;
        }

        /// <summary>
        /// String representation of this constants object.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder().ToString();
        }

        #region Abstract Members

        /// <summary>
        /// Formats an object from data with the use of an output object.
        /// </summary>
        public virtual void FormatObject( ObjectSerializerBase output )
        {
        }

        #endregion Abstract Members
    }
}
