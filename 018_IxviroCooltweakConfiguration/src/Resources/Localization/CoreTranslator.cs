/*
 * Looks up localized strings in embedded resource sets chosen by the current thread's UI language.
 * A lookup that throws is traced through ErrorManager and returns the key itself. A key with no
 * entry returns an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Resources;
using System.Threading;
using Ixviro.Core;
using Ixviro.Core.Enums;
using System.Reflection;

namespace Ixviro.Cooltweak.Configuration.Resources.Localization {
    public static class CoreTranslator {
        /// <summary>
        /// A new manager is built on every access, so a change of CurrentUICulture takes effect on
        /// the next call. The two-letter code "de", for example, selects the base name
        /// "...Localization.Translator_de".
        /// </summary>
        private static System.Resources.ResourceManager ResManager { get { return new System.Resources.ResourceManager("Ixviro.Cooltweak.Configuration.Resources.Localization.Translator_" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName, Assembly.GetAssembly(typeof(CoreTranslator)));  } }

        /// <summary>
        ///     Trying to translate from ressource file.
        ///     Works in CurrentUICulture.
        /// </summary>
        /// <remarks>
        ///     On Exception the key is returned.
        /// </remarks>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string TryGetString(string key) {
            if (string.IsNullOrEmpty(key)) return key;
            try {
                // A missing key gives "" rather than the key. Only an exception, such as a
                // resource set that cannot be found for the language, falls back to returning the
                // key.
                return ResManager.GetString(key) ?? "";
            }
            catch (Exception _exc) {
                ErrorManager.TraceErrorAsync(_exc, "Could not get ressource.", string.Format("Key: '{0}', Culture: '{1}'", key, Thread.CurrentThread.CurrentUICulture), ErrorGravities.Normal);
                return key;
            }

        }

        /// <summary>
        ///     Trying to translate from ressource file.
        ///     Works in CurrentUICulture.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetString(string key) {
            // This body matches TryGetString exactly: null or empty keys come straight back, and
            // failures are traced and return the key.
            if (string.IsNullOrEmpty(key)) return key;
            try {
                return ResManager.GetString(key) ?? "";
            }
            catch (Exception _exc) {
                ErrorManager.TraceErrorAsync(_exc, "Could not get ressource.", string.Format("Key: '{0}', Culture: '{1}'", key, Thread.CurrentThread.CurrentUICulture), ErrorGravities.Normal);
                return key;
            }
        }
    }
}
