using System;
using System.Collections.Generic;

namespace Ixviro.Core.Data
{
    /// <summary>
    /// Provides the primitive implementation for browsing via
    /// most popular cultures of the web
    /// </summary>
    public static partial class CultureBrowser
    {
        #region Cultures

        /// <summary>
        /// Returns a list of most popular cultures, and their
        /// regional settings.
        /// </summary>
        public static IDictionary<String, CultureBrowser.CultureData> Cultures
        {
            get
            {
                // Each read returns what GetData hands out; the first access runs the static
                // initializer of Instancer.
                return CultureBrowser.Instancer.GetData();
            }
        }

        /// <summary>
        /// Holds the lazily created culture data.
        /// </summary>
        private static partial class Instancer
        {
            /// <summary>
            /// Filled once by the static initializer, which the runtime runs a single time on first
            /// use of Instancer, even with several threads.
            /// </summary>
            private static IDictionary<String, CultureBrowser.CultureData> data = CreateData();
        }

        /// <summary>
        /// Culture data class.
        /// </summary>
        public class CultureData
        {
            #region Constructor

            /// <summary>
            /// Initializes a new instance of the culture data class
            /// </summary>
            /// <param name="iso6391Code"></param>
            /// <param name="iso6392Code"></param>
            /// <param name="frenchName"></param>
            /// <param name="englishName"></param>
            internal CultureData(String iso6391Code, String iso6392Code, String frenchName, String englishName)
            {
                // Only this assembly creates instances; the protected setters keep values fixed
                // after construction except in derived classes.
                Iso6391Code = iso6391Code;
                Iso6392Code = iso6392Code;
                FrenchName = frenchName;
                EnglishName = englishName;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets the ISO 639 code for the current instance
            /// </summary>
            public String Iso6391Code
            {
                get;
                protected set;
            }

            /// <summary>
            /// Gets the 639-2 code for the current culture
            /// </summary>
            public String Iso6392Code
            {
                get;
                protected set;
            }

            /// <summary>
            /// Gets the French name of the culture in current instance
            /// </summary>
            public String FrenchName
            {
                get;
                protected set;
            }

            /// <summary>
            /// Gets the English name for the culture
            /// </summary>
            public String EnglishName
            {
                get;
                protected set;
            }
            #endregion
        }
        #endregion
    }
}
