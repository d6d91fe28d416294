using System;
using System.Collections.Generic;

namespace Ixviro.Core.Data
{
    /// <summary>
    /// Provides the primitive implementation for browsing via
    /// most popular countries of the web
    /// </summary>
    public static partial class CountryBrowser
    {
        #region Cultures / CountryData

        /// <summary>
        /// Returns a list of most popular countries, and their
        /// names in several languages.
        /// </summary>
        public static IDictionary<String, CountryBrowser.CountryData> Countries
        {
            get
            {
                // Each read returns what GetData hands out; the first access runs the static
                // initializer of Instancer.
                return CountryBrowser.Instancer.GetData();
            }
        }

        /// <summary>
        /// Holds the lazily created country data.
        /// </summary>
        private static partial class Instancer
        {
            /// <summary>
            /// Filled once by the static initializer, which the runtime runs a single time on first
            /// use of Instancer, even when several threads reach it together.
            /// </summary>
            private static IDictionary<String, CountryBrowser.CountryData> data = CreateData();
        }

        /// <summary>
        /// Country data class.
        /// </summary>
        public class CountryData
        {
            #region Constructor

            /// <summary>
            /// Initializes a new instance of the country data class
            /// </summary>
            /// <param name="iso6391Code"></param>
            /// <param name="frenchName"></param>
            /// <param name="englishName"></param>
            /// <param name="spanishName"></param>
            /// <param name="germanName"></param>
            internal CountryData(String iso6391Code, String frenchName, String englishName, String spanishName, String germanName)
            {
                // Only code in this assembly can create instances, and the protected setters leave
                // the values fixed after construction for all but derived classes.
                IsoCode = iso6391Code;
                FrenchName = frenchName;
                EnglishName = englishName;
                SpanishName = spanishName;
                GermanName = germanName;
            }



            #endregion

            #region Properties

            /// <summary>
            /// Gets the ISO 3166 code for the current instance
            /// </summary>
            public String IsoCode
            {
                get;
                protected set;
            }

            /// <summary>
            /// Gets the French name of the country in current instance
            /// </summary>
            public String FrenchName
            {
                get;
                protected set;
            }

            /// <summary>
            /// Gets the English name for the country
            /// </summary>
            public String EnglishName
            {
                get;
                protected set;
            }

            /// <summary>
            /// Gets the German name for the country
            /// </summary>
            public String GermanName
            {
                get;
                protected set;
            }

            /// <summary>
            /// Gets the Spanish name for the country
            /// </summary>
            public String SpanishName
            {
                get;
                protected set;
            }

            #endregion
        }
        #endregion
    }
}
