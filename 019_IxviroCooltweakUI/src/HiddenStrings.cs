// Stand-in for the string table that this part's files call (Module.hz<T>(n) ... Module.ie<T>(n) in
// EditableMapVM, GlobalManager, ZoomWindowVM and the converters) and that no folder holds. The code
// hides its own strings behind these calls: this stand-in decodes nothing, it gives an empty string
// for every id (default(T) for other types).
namespace Ixviro.Cooltweak.UI
{
    internal static class Module
    {
        private static T Nothing<T>() { return typeof(T) == typeof(string) ? (T)(object)string.Empty : default(T); }

        internal static T hz<T>(uint id) { return Nothing<T>(); }
        internal static T ia<T>(uint id) { return Nothing<T>(); }
        internal static T ib<T>(uint id) { return Nothing<T>(); }
        internal static T ic<T>(uint id) { return Nothing<T>(); }
        internal static T ie<T>(uint id) { return Nothing<T>(); }
    }
}
