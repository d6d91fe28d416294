using System;
using System.Globalization;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

using Ixviro.Core;

namespace Ixviro.Wpf {
  /// <summary>
  /// Extension methods for font name dictionaries
  /// </summary>
  public static class FontExtensions {
    #region Method(s)

    /// <summary>
    /// Gets the display name in the current UI culture, or the first available name
    /// </summary>
    /// <param name="nameDictionary">Dictionary of names by language</param>
    /// <returns>Display name</returns>
    public static string GetLocalizedDisplayName(this LanguageSpecificStringDictionary nameDictionary) {
      try {
        // A null dictionary gives null, but a failure gives an empty string, so callers can get
        // two different "no name" results.
        if (nameDictionary == null) {
          return null;
        }

        // Look up the name in the current UI culture
        var language = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);
        string name;
        // Only an entry for the current UI language is taken. Otherwise the fallback returns
        // whichever name the dictionary enumerates first, or null if it is empty.
        if (nameDictionary.TryGetValue(language, out name)) {
          return name;
        }

        // Fall back to the first available name
        return nameDictionary.Values.FirstOrDefault();
      }
      catch (Exception ex) {
        // Errors are logged and swallowed so that a bad font or culture never stops the caller.
        LogManager.LogError("Could not get the localized display name", ex, "Culture: " + CultureInfo.CurrentUICulture.IetfLanguageTag);
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the display name in the reference culture, or the first available name
    /// </summary>
    /// <param name="nameDictionary">Dictionary of names by language</param>
    /// <returns>Display name</returns>
    public static string GetReferenceDisplayName(this LanguageSpecificStringDictionary nameDictionary) {
      try {
        if (nameDictionary == null) {
          return null;
        }

        // Look up the name in the reference culture
        var language = XmlLanguage.GetLanguage(new CultureInfo("reference-culture").IetfLanguageTag);
        // The CultureInfo is rebuilt from a fixed name on every call rather than cached.
        string name;
        if (nameDictionary.TryGetValue(language, out name)) {
          return name;
        }

        // Fall back to the first available name
        return nameDictionary.Values.FirstOrDefault();
      }
      catch (Exception ex) {
        LogManager.LogError("Could not get the reference display name", ex, "Culture: " + new CultureInfo("reference-culture").IetfLanguageTag);
        return string.Empty;
      }
    }

    #endregion Method(s)
  }
}
