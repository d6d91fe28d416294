// Stand-in for the string tables that Core's files call (Message.g(n) ... in LogManager,
// Module.bb<T>(n) ... in TranslationManager) and that no folder holds. The code hides its own
// strings behind these calls: this stand-in decodes nothing, it gives an empty string for every
// id (default(T) for other types), so the callers run with no text of the original.
namespace Ixviro.Core
{
    internal static class Message
    {
        internal static string g(int id) { return string.Empty; }
        internal static string h(int id) { return string.Empty; }
        internal static string i(int id) { return string.Empty; }
        internal static string j(int id) { return string.Empty; }
        internal static string k(int id) { return string.Empty; }
        internal static string m(int id, params object[] args) { return string.Empty; }
    }

    internal static class Module
    {
        private static T Nothing<T>() { return typeof(T) == typeof(string) ? (T)(object)string.Empty : default(T); }

        internal static T bb<T>(uint id) { return Nothing<T>(); }
        internal static T bc<T>(uint id) { return Nothing<T>(); }
        internal static T bd<T>(uint id) { return Nothing<T>(); }
        internal static T be<T>(uint id) { return Nothing<T>(); }
        internal static T bf<T>(uint id) { return Nothing<T>(); }
    }
}
