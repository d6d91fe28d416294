using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Ixviro.Core;

namespace Ixviro.Core
{
    /// <summary>
    /// A class that handles the protection of data with a key - this key dependant on the data.
    /// </summary>
    public class DataProtector
    {
        /// <summary>
        /// The default prepend string for the MD5 hashing part.
        /// </summary>
        static readonly string Encipherment = "Signer";

        /// <summary>
        /// Start of MD5 substring.
        /// </summary>
        static readonly string SubString = "0";

        /// <summary>
        /// End of MD5 substring.
        /// </summary>
        static readonly string SubStringLength = "8";

        /// <summary>
        /// Creates the protection key from a passed dictionary.
        /// </summary>
        public static string GetProtectionKeyFor( IDictionary<string, object> dataDictionary )
        {
            if ( dataDictionary != null && dataDictionary.Count > 0 )
            {
                // Keys are ordered case-insensitively with the invariant culture, so the same data
                // gives the same string whatever the input order. Keys that differ only by case
                // make this constructor throw ArgumentException.
                return GetProtectionKeyFor( new SortedList<string, object>(
                    dataDictionary ,
                    StringComparer.Create( CultureInfo.InvariantCulture , true )
                    ) );
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the protection key from a passed key-value collection.
        /// </summary>
        public static string GetProtectionKeyFor( NameValueCollection collection )
        {
            if ( collection != null && collection.Count > 0 )
            {
                SortedList<string, object> sortedList = new SortedList<string, object>(
                    StringComparer.Create( CultureInfo.InvariantCulture , true ) );

                foreach ( string key in collection.Keys )
                {
                    // The list compares keys ignoring case, so two collection keys differing only
                    // by case throw ArgumentException here.
                    sortedList.Add( key , collection[ key ] );
                }

                return GetProtectionKeyFor( sortedList );
            }

            return null;
        }

        /// <summary>
        /// Creates the protection key from an incoming sorted list.
        /// </summary>
        public static string GetProtectionKeyFor( SortedList<string, object> orderedList )
        {
            StringBuilder dataString = new StringBuilder();

            // go through each key-value pair
            foreach ( KeyValuePair<string, object> element in orderedList )
            {
                if ( dataString.Length > 0 )
                {
                    // append a separator between kay-value pairs
                    dataString.Append( ";" );
                }

                // Each pair is written in sorted key order. For example, {B=2, a=1} becomes
                // "|a==1;|B==2".
                dataString.AppendFormat( "|{0}=={1}" , element.Key , element.Value );
            }

            return ComputeKey( dataString.ToString() );
        }

        /// <summary>
        /// Returns a protection key based on a tokenized string. 
        /// </summary>
        public static string GetProtectionKeyFor(string tokenizedString , string pairSeparatorToken , string keyValueSeparatorToken )
        {
            if ( !string.IsNullOrEmpty(tokenizedString) && !string.IsNullOrEmpty( pairSeparatorToken ) && !string.IsNullOrEmpty( keyValueSeparatorToken ) )
            {
                // Empty segments from doubled or trailing separators are dropped before pairing.
                var pairs = tokenizedString.Split( new string[] { pairSeparatorToken } , StringSplitOptions.RemoveEmptyEntries );

                if ( pairs.Length > 0 )
                {
                    Dictionary<string, object> generatedDictionary = new Dictionary<string , object>();

                    for ( int cntr = 0 ; cntr < pairs.Length ; cntr++ )
                    {
                        // The limit of 2 keeps later separators inside the value. With "=",
                        // "a=b=c" gives key "a" and value "b=c". A repeated key throws from
                        // Dictionary.Add.
                        string[] keyValuePair = pairs[ cntr ].Split( new string[] { keyValueSeparatorToken } , 2 ,
                        StringSplitOptions.None );

                        if ( keyValuePair.Length == 2 )
                        {
                            // append the key value pair
                            generatedDictionary.Add( keyValuePair[ 0 ] , keyValuePair[ 1 ] );
                        }
                        else if ( keyValuePair.Length == 1 )
                        {
                            // append the key with an empty string
                            generatedDictionary.Add( keyValuePair[ 0 ] , "" );
                        }
                    }

                    // The pairs are sorted again by the dictionary overload, so their order in the
                    // input string does not affect the key.
                    return GetProtectionKeyFor( generatedDictionary );
                }
            }

            return null;
        }

        #region Private Members

        private static string ComputeKey( string value )
        {
            if ( !string.IsNullOrEmpty(value) )
            {
                // The prefix is added before the first hash. The hash is reversed, hashed again,
                // and cut down to its leading characters.
                return CleanOutput( ComputeMD5( ReverseComputeMD5( ComputeMD5( Encipherment + value ) ) ) );
            }

            // An empty string comes back unchanged, so an empty sorted list yields "".
            return value;
        }

        private static string ComputeMD5( string value )
        {
            return CryptographyUtils.GetMD5( value );
        }

        private static string ReverseComputeMD5( string value )
        {
            return CryptographyUtils.Reverse( value );
        }

        private static string CleanOutput( string value )
        {
            // The constants give a start of 0 and a length of 8, so the key is the first 8
            // characters of the final hash. A shorter hash string would make Substring throw.
            return value.Substring( int.Parse( DataProtector.SubString ) , int.Parse( DataProtector.SubStringLength ) );
        }

        #endregion Private Members
    }
}
