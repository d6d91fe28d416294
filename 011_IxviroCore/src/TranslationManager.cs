/*
 * Wraps a ResourceManager to look up localized strings by string key or by enum value, then
 * formats the result as raw text, HTML or a JavaScript string. Every GetString overload fills in
 * the current thread's culture, a null default and RawText where omitted, and they all end in the
 * four-argument string-key overload, which checks the culture and key, reads the resource and
 * passes it to FormatValue. FormatValue encodes the text per option, then substitutes a token
 * using one of three static replacement maps built once when the class is initialized. Lookup or
 * formatting failures are rethrown wrapped, with the key, culture and default attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Ixviro.Core.Exceptions;
using System.Globalization;
using System.Resources;
using System.Threading;
namespace Ixviro.Core
{
	public abstract class TranslationManager
	{
		public enum FormatOptions
		{
			RawText,
			Html,
			JavascriptString
		}
		public const string TokenNewLine = "BR";
		public const string TokenOpeningDelimitor = "[[";
		public const string TokenClosingDelimitor = "]]";

        /// <summary>
        /// Builds a one-entry replacement map for the given option; an option value outside the
        /// three cases yields an empty map.
        /// </summary>
        private static IDictionary<string,string> GetReplaceDictionaryFrom(FormatOptions formatOption)
        {
            IDictionary<string,string> dict = new Dictionary<string,string>();
            switch (formatOption)
            {
                case FormatOptions.JavascriptString:
                    dict.Add(Module.bd<string>(2390148705u), Module.be<string>(3028892150u));
                    break;
                case FormatOptions.Html:
                    dict.Add(Module.be<string>(942093403u), Module.bd<string>(2550964514u));
                    break;
                case FormatOptions.RawText:
                    dict.Add(Module.bf<string>(495845317u), Module.bc<string>(1679285627u));
                    break;
            }
            return dict;
        }
        /// <summary>
        /// Static, so all instances and threads share these maps; FormatValue chooses one by option
        /// and only reads it.
        /// </summary>
        protected static readonly IDictionary<string, string> RawTextDictionary = GetReplaceDictionaryFrom(FormatOptions.RawText);
        protected static readonly IDictionary<string, string> HtmlDictionary = GetReplaceDictionaryFrom(FormatOptions.Html);
        protected static readonly IDictionary<string, string> JavascriptStringDictionary = GetReplaceDictionaryFrom(FormatOptions.JavascriptString);

        public ResourceManager CurrentResourceManager { get; protected set; }
		
		/// <summary>
		/// A null ResourceManager is rejected here, so later lookups can use CurrentResourceManager
		/// without a null check.
		/// </summary>
		protected TranslationManager(ResourceManager resourceManager)
		{
			if ( resourceManager == null )
			{
				throw new InvalidArgumentException( Module.bb<string>(3252513395u) , Module.be<string>(503538764u) );
			}
			CurrentResourceManager = resourceManager;
		}
        /// <summary>
        /// Purpose: Returns key from given enumeration value.
        /// </summary>
        /// <param name="enumValue">Enumeration value.</param>
        /// <returns>Key corresponding to passed enumeration value.</returns>
        public string GetKeyFromEnum(Enum enumValue)
        {
            // The key combines the enum's type name and member name through the format string, so
            // a member Save of an enum Actions yields a key built from "Actions" and "Save".
            return string.Format( Module.bc<string>(2433732323u), enumValue.GetType().Name , enumValue.ToString());
        }
		/// <summary>
		/// Purpose: Gets string resource associated with given key.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <returns>String.</returns>
		/// <example>HowTo: <code>String localizedString = translationManager.GetString();</code></example>
		/// <remarks>
		/// ResourceManager.GetString(System.String key)
		/// </remarks>
		public string GetString(Enum key)
		{
            // Overloads without a culture read Thread.CurrentThread.CurrentCulture at call time,
            // not CurrentUICulture.
            return GetString(key, Thread.CurrentThread.CurrentCulture, null,TranslationManager.FormatOptions.RawText);
		}

		public string GetString(Enum key , FormatOptions formatOption)
		{
            return GetString(key, Thread.CurrentThread.CurrentCulture, null, formatOption);
		}

        public string GetString(string key)
        {
			return GetString(key , Thread.CurrentThread.CurrentCulture ,null,TranslationManager.FormatOptions.RawText);
        }

        public string GetString(string key , FormatOptions formatOption)
        {
            return GetString(key, Thread.CurrentThread.CurrentCulture, null, formatOption);
        }

		/// <summary>
		/// The default is used only when the resource manager returns null for the key, and it is
		/// still passed through FormatValue.
		/// </summary>
		public string GetString(Enum key, string defaultValue)
		{
            return GetString(key, Thread.CurrentThread.CurrentCulture, defaultValue, TranslationManager.FormatOptions.RawText);
		}

		public string GetString(Enum key, string defaultValue, FormatOptions formatOption)
		{
            return GetString(key, Thread.CurrentThread.CurrentCulture, defaultValue, formatOption);
		}

        public string GetString(string key , string defaultValue)
        {
			return GetString(key, Thread.CurrentThread.CurrentCulture , defaultValue,TranslationManager.FormatOptions.RawText);
        }

        public string GetString(string key, string defaultValue, FormatOptions formatOption)
        {
            return GetString(key, Thread.CurrentThread.CurrentCulture, defaultValue, formatOption);
        }

        public string GetString(Enum key, CultureInfo culture)
        {
            return GetString(key, culture, null,TranslationManager.FormatOptions.RawText);
        }

        public string GetString(Enum key, CultureInfo culture, FormatOptions formatOption)
        {
            return GetString(key, culture, null, formatOption);
        }

        public string GetString(string key, CultureInfo culture)
        {
            return GetString(key, culture, null,TranslationManager.FormatOptions.RawText);
        }

        public string GetString(string key, CultureInfo culture, FormatOptions formatOption)
        {
            return GetString(key, culture, null, formatOption);
        }

        public string GetString(Enum key, CultureInfo culture, string defaultValue)
        {
			// Enum keys are turned into string keys here, so enum and string lookups share one
			// resource namespace.
			return GetString(GetKeyFromEnum( key ), culture, defaultValue,TranslationManager.FormatOptions.RawText);
        }

        public string GetString(Enum key, CultureInfo culture, string defaultValue,FormatOptions formatOption)
		{
            return GetString(GetKeyFromEnum(key), culture, defaultValue, formatOption);
		}

        public string GetString(string key, CultureInfo culture, string defaultValue)
        {
			return GetString(key, culture, defaultValue,TranslationManager.FormatOptions.RawText);
        }

        public string GetString(string key, CultureInfo culture, string defaultValue, FormatOptions formatOption)
        {
            // A null culture, or one whose three-letter ISO language name equals the invariant
            // culture's, skips both branches and reaches the final throw.
            if (culture != null)
            {
                if (culture.ThreeLetterISOLanguageName != CultureInfo.InvariantCulture.ThreeLetterISOLanguageName)
                {
                    // The key is checked only after the culture, so a bad culture is reported
                    // before an empty key.
                    if (string.IsNullOrEmpty(key))
                    {
                        throw new InvalidArgumentException(Module.bc<string>(1428830780u), Module.bd<string>(639299781u));
                    }
                    // The try covers both the lookup and FormatValue; any exception, including
                    // ResourceManager's MissingManifestResourceException, is wrapped rather than
                    // passed through.
                    try
                    {
                        // defaultValue is used when the resource is missing. The resulting
                        // value, possibly null, is formatted as it is.
                        return FormatValue(CurrentResourceManager.GetString(key, culture) ?? defaultValue, formatOption);
                    }
                    catch (Exception ex)
                    {
                        // The inner exception is kept, and the Data entries let handlers read the
                        // failing key, culture and default.
                        var wrapEx = new WrappedErrorException(Module.be<string>(963077388u), string.Format(Module.bb<string>(4138607253u), key, culture), ex);     
                        wrapEx.Data.Add(Module.bb<string>(1917615752u), key);
                        wrapEx.Data.Add(Module.be<string>(2599089711u), culture);
                        wrapEx.Data.Add(Module.be<string>(3615389207u), defaultValue);
                        throw wrapEx;
                    }
                }
            }
            throw new InvalidArgumentException(Module.bd<string>(656770876u), Module.bf<string>(3790980249u));
        }

        /// <summary>
        /// JavascriptString turns null or empty text into a fixed string; other text is
        /// HTML-encoded, one substring is replaced by another, and the result is placed into a
        /// format string. Html encodes non-empty text and leaves null or empty text as is, and
        /// RawText keeps the text unchanged. An option outside these cases leaves the dictionary
        /// null, so the check below returns the text unchanged.
        /// </summary>
        protected static string FormatValue(string text, FormatOptions formatOption)
        {
            string retString = text;
            IDictionary<string, string> dictionary=null;
            switch (formatOption)
            {
                case FormatOptions.JavascriptString:
                    if (string.IsNullOrEmpty(text))
                    {
                        retString = Module.be<string>(3098487259u);
                    }
                    else
                    {
                        retString = string.Format(Module.be<string>(2230130181u), HttpUtility.HtmlEncode(text).Replace(Module.bd<string>(2163024470u), Module.bf<string>(399792648u)));
                    }
                    dictionary = JavascriptStringDictionary;
                    break;
                case FormatOptions.Html:
                    if (string.IsNullOrEmpty(text))
                    {
                        retString = text;
                    }
                    else
                    {
                        retString = HttpUtility.HtmlEncode(text);
                    }
                    dictionary = HtmlDictionary;
                    break;
                case FormatOptions.RawText:
                    retString = text;
                    dictionary = RawTextDictionary;
                    break;
            }
            // Returns early when there is nothing to substitute. Matching runs on already encoded
            // text, so a token is found only if encoding left it intact.
            if (string.IsNullOrEmpty(retString) || !retString.Contains(Module.be<string>(2807875038u)) || dictionary == null)
            {
                return retString;
            }
            foreach (var kvp in dictionary)
            {
                // Each key is wrapped between two strings before matching; each map holds a single
                // entry, so this is one replacement pass.
                retString = retString.Replace(Module.bd<string>(614840248u) + kvp.Key + Module.bd<string>(3679678986u), kvp.Value);
            }
            return retString;
        }

    }
}
