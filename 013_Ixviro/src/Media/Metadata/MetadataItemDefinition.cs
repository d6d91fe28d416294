/*
 * Describes one metadata item (markup type, property, query string, tag id, size bounds and load
 * priority), with a generic subclass whose type argument supplies the item's value type.
 */
using System;
using System.Diagnostics;

namespace Ixviro.Media.Metadata
{
    [DebuggerDisplay("{MetadataType}.{MetaProperty}, Query: {Query}, ObjectType: {ObjectType}")]
    public abstract class MetadataItemDefinition : IEquatable<MetadataItemDefinition>
    {
        public MetadataDefinitions.LoadPriorities LoadPriority { get; set; }
        public abstract Type ObjectType { get; }
        public MetaMarkupTypes MetadataType { get; set; }
        public Enum MetaProperty { get; set; }
        public MetaCommonProperties CommonProperty { get; set; }
        public MetaConceptualDataTypes ConceptualDataType { get; set; }
        public bool IsFrameProperty { get; set; }
        public string Query { get; set; }
        public int TagId { get; set; }
        public int MinSize { get; set; }
        public int MaxSize { get; set; }

        public bool Equals(MetadataItemDefinition other)
        {
            // Identity rests on MetadataType and Query alone, so definitions differing only in
            // tag, sizes or priority compare equal; null never does.
            return other != null && other.MetadataType == MetadataType && other.Query == Query;
        }
    }
    public class MetadataItemDefinition<T> : MetadataItemDefinition
    {
        public override Type ObjectType
        {
            // For MetadataItemDefinition<string>, this yields typeof(string).
            get { return typeof(T); }
        }
    }
}
