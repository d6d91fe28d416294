using System;
using System.IO;
using System.Linq;
using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI
{
    /// <summary>
    /// The string helpers that this library's view models call on translation keys and format
    /// strings.
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary> The translation of the key in the current UI language. </summary>
        public static string S(this string key)
        {
            return Translator.GetString(key);
        }

        /// <summary> The translation of the key in the current UI language. </summary>
        public static string Translate(this string key)
        {
            return Translator.GetString(key);
        }

        /// <summary> The translation of the key in the current UI language. </summary>
        public static string GetString(this string key)
        {
            return Translator.GetString(key);
        }

        /// <summary> The translation of the enum value in the current UI language. </summary>
        public static string GetString(this Enum key)
        {
            return Translator.GetString(key);
        }

        /// <summary> The string used as a format, with the given arguments. </summary>
        public static string Fmt(this string format, params object[] args)
        {
            return String.Format(format, args);
        }

        /// <summary> The string used as a format, with the given arguments. </summary>
        public static string FormatWith(this string format, params object[] args)
        {
            return String.Format(format, args);
        }

        public static bool IsNullOrEmptyString(this string text)
        {
            return String.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Tells whether the system's hosts file maps the host of the given address (an url or a
        /// bare host name). A missing or unreadable hosts file maps nothing.
        /// </summary>
        public static bool IsDnsInHostFile(this string address)
        {
            Uri uri;
            var host = Uri.TryCreate(address, UriKind.Absolute, out uri) ? uri.Host : address;
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", "etc", "hosts");
            try
            {
                if (String.IsNullOrEmpty(host) || !File.Exists(path)) return false;
                // Each line is "address name [aliases]"; what follows a '#' is a comment.
                return File.ReadAllLines(path)
                    .Select(l => l.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                    .Any(parts => parts.Length > 1 && parts.Skip(1).Any(n => String.Equals(n, host, StringComparison.OrdinalIgnoreCase)));
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }
    }
}
