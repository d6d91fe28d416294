namespace Ixviro.Core
{
    /// <summary>
    /// The error messages that Core's own exceptions carry.
    /// </summary>
    internal static class Messages
    {
        internal static class Exceptions
        {
            internal static class CONVERTION
            {
                internal const string BINARY_VALUE_CANNOT_BE_NULL = "The binary value cannot be null.";
                internal const string VALUE_EXCEEDS_INTEGER_LIMIT = "The value exceeds the limit of a 32-bit integer.";
            }
        }
    }
}
