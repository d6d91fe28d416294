namespace Ixviro.Media
{
    /// <summary>
    /// Texts the metadata serializer shows: the separator of a keyword list and the message of an
    /// unsupported data type.
    /// </summary>
    internal static class Language
    {
        internal static string WordTags { get { return ", "; } }
        internal static string NotImplementedForArgument_I { get { return "Not implemented for the argument {0}."; } }
    }
}
