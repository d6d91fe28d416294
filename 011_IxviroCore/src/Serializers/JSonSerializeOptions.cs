namespace Ixviro.Core.Serializers
{
    /// <summary>
    /// How SerializationExtensions.JSonSerialize writes an object.
    /// </summary>
    public enum JSonSerializeOptions
    {
        /// <summary>Each object carries its type name ("$type").</summary>
        Default = 0,
        /// <summary>Plain JSON, with no type names.</summary>
        NoMeta = 1,
    }
}
