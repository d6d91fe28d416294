/*
 * Derives a short fingerprint string from a set of key/value data. Every input shape is reduced to
 * a list sorted by key, ignoring case under the invariant culture. The pairs are joined with '&'
 * in that order, and the joined text is hashed. Because keys are sorted first, the same pairs
 * given in any order produce the same key. The dictionary, collection and delimited-string
 * overloads return null on null or empty input. The SortedList overload returns an empty string
 * for an empty list.
 */
namespace Ixviro.Core {
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text;
    
    public class DataProtector {
        
        /// <summary>
        /// Fixed text put in front of the joined pairs before the first hash, so the key depends on
        /// it as well as on the data.
        /// </summary>
        private static readonly string _token;
        
        /// <summary>
        /// Start and length of the slice cut from the final hash. They are kept as strings decoded
        /// from Base64 in the static constructor and parsed with int.Parse on every call.
        /// </summary>
        private static readonly string _startOffset;
        
        private static readonly string _length;
        
        static DataProtector() {
            _token = "PLACEHOLDER_PROTECTION_TOKEN";
            _startOffset = Encoding.UTF8.GetString(Convert.FromBase64String("MjA="));
            _length = Encoding.UTF8.GetString(Convert.FromBase64String("MTA="));
        }
        
        public static string GetProtectionKeyFor(IDictionary<string, object> dataDictionary) {
            if (((dataDictionary != null) 
                        && (dataDictionary.Count > 0))) {
                // With the case-insensitive comparer, keys differing only in case are treated as
                // duplicates, and the SortedList constructor throws ArgumentException on them.
                return GetProtectionKeyFor(new SortedList<string, object>(dataDictionary, StringComparer.Create(System.Globalization.CultureInfo.InvariantCulture, true)));
            }
            else {
                return null;
            }
        }
        
        public static string GetProtectionKeyFor(NameValueCollection collection) {
            if (((collection != null) 
                        && (collection.Count > 0))) {
                SortedList<string, object> orderedList = new SortedList<string, object>(StringComparer.Create(System.Globalization.CultureInfo.InvariantCulture, true));
                // A key holding several values contributes the comma-joined string that the
                // NameValueCollection indexer returns for it.
                foreach (string current in collection.Keys) {
                    orderedList.Add(current, collection[current]);
                }
                return GetProtectionKeyFor(orderedList);
            }
            else {
                return null;
            }
        }
        
        public static string GetProtectionKeyFor(SortedList<string, object> orderedList) {
            StringBuilder tmpSB = new StringBuilder();

            // Pairs are emitted in the list's sorted order, separated by '&'. Each pair is written
            // with a format pattern decoded from Base64 that receives the key and then the value;
            // a null value formats as empty text.
            foreach (KeyValuePair<string, object> pair in orderedList) {
                if ((tmpSB.Length > 0)) {
                    tmpSB.Append('&');
                }
                tmpSB.AppendFormat(Encoding.UTF8.GetString(Convert.FromBase64String("e30te30=")), pair.Key, pair.Value);
            }
            return BuildProtectionKeyForString(tmpSB.ToString());
        }
        
        /// <summary>
        /// Parses text such as "a=1;b=2", with pairSeparatorToken ";" and keyValueSeparatorToken
        /// "=", into a dictionary, then hashes it through the dictionary overload.
        /// </summary>
        public static string GetProtectionKeyFor(string tokenizedString, string pairSeparatorToken, string keyValueSeparatorToken) {
            string[] dataPairs = null;
            IDictionary<string, object> dataDictionary = null;
            if ((((!string.IsNullOrEmpty(tokenizedString) 
                        && !string.IsNullOrEmpty(pairSeparatorToken)) 
                        && !string.IsNullOrEmpty(keyValueSeparatorToken)) 
                        && ((dataPairs = tokenizedString.Split(new string[1] { pairSeparatorToken }
                                ,StringSplitOptions.RemoveEmptyEntries)).Length > 0))) {
                dataDictionary = new Dictionary<string, object>();
                foreach (string pair1 in dataPairs) {
                    // A piece with no separator becomes a key with an empty value. A piece with
                    // more than one separator, such as "a=1=2", splits into three parts and is
                    // skipped. A repeated key makes Dictionary.Add throw.
                    string[] keyValuePair = pair1.Split(new string[1] { keyValueSeparatorToken }, StringSplitOptions.None);
                    if ((keyValuePair.Length == 2)) {
                        dataDictionary.Add(keyValuePair[0], keyValuePair[1]);
                    }
                    else {
                        if ((keyValuePair.Length == 1)) {
                            dataDictionary.Add(keyValuePair[0], string.Empty);
                        }
                    }
                }
                return GetProtectionKeyFor(dataDictionary);
            }
            return null;
        }
        
        /// <summary>
        /// The hash chain takes MD5 of token plus text, reverses it, takes MD5 again, then cuts out
        /// the slice. Substring throws ArgumentOutOfRangeException if the slice runs past the end
        /// of the hash text. Null or empty text is returned unchanged.
        /// </summary>
        private static string BuildProtectionKeyForString(string s) {
            if (!string.IsNullOrEmpty(s)) {
                return DataProtector.Substring(DataProtector.GetMD5(DataProtector.Reverse(DataProtector.GetMD5((DataProtector._token + s))))
                        , int.Parse(_startOffset)
                        , int.Parse(_length));
            }  
            else {
                return s;
            } 
        }
        
        private static string GetMD5(string str) {
            return Ixviro.Core.CryptographyUtils.GetMD5(str);
        }

        private static string Reverse(string str) {
            return Ixviro.Core.CryptographyUtils.Reverse(str);
        }

        private static string Substring(string str, int startOffset, int length) {
            return str.Substring(startOffset, length);
        }
    }
}
