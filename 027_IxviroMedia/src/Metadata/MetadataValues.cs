/*
 * Describes metadata items as definitions that pair a query path with a metadata type and a CLR
 * type, and holds the values read from or written to a BitmapMetadata. ReadMetaData runs a
 * definition's query and, for dictionary or string-array types, expands a nested metadata block or
 * collection into a MetadataItemDictionaryValue. WriteMetaData does the reverse, writing either
 * the whole value or each sub-value under the definition's query. FormatValue uses the
 * definition's ObjectType to turn raw stored values such as packed rationals, coordinate arrays or
 * blobs into text. MetadataValues groups item values by metadata type and nests further
 * MetadataValues under integer keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using Ixviro.Core;
using Ixviro.Media.Metadata.Exif;
using Ixviro.Media.Metadata.Gps;

namespace Ixviro.Media.Metadata
{
    public abstract class MetadataItemDefinition : IEquatable<MetadataItemDefinition>
    {
        /// <summary>
        /// The CLR type the stored value is read as; ReadMetaData, WriteMetaData and FormatValue
        /// branch on it.
        /// </summary>
        public abstract Type ObjectType { get; }

        public MetadataDefinitions.LoadPriorities LoadPriority { get; set; }
        public MetadataDefinitions.MetadataTypes MetadataType { get; set; }
        public Enum MetaProperty { get; set; }
        public MetadataDefinitions.CommonProperties CommonProperty { get; set; }

        public bool IsFrameProperty { get; set; }

        public string Query { get; set; }
        public int TagId { get; set; }
        public int MinSize { get; set; }
        public int MaxSize { get; set; }

        /// <summary>
        /// Two definitions are equal when their MetadataType and Query match; TagId, sizes and
        /// ObjectType are not compared, and a null other gives false.
        /// </summary>
        public bool Equals(MetadataItemDefinition other)
        {
            if (other == null || other.MetadataType != MetadataType)
                return false;
            return Query == other.Query;
        }
    }

    public class MetadataItemDefinition<T> : MetadataItemDefinition
    {
        #region Ctors

        public MetadataItemDefinition()
        {
        }

        #endregion

        /// <summary>
        /// Reports T, so a definition built as MetadataItemDefinition&lt;string[]&gt; takes the
        /// collection branch in ReadMetaData.
        /// </summary>
        public override Type ObjectType
        {
            get { return typeof(T); }
        }
    }

    /// <summary>
    /// Holds a value whose parts were read one by one from a nested metadata block or a collection,
    /// keyed by child query or by position.
    /// </summary>
    public class MetadataItemDictionaryValue : MetadataItemValue
    {
        private readonly IDictionary<string, object> _subValues = new Dictionary<string, object>();

        public IDictionary<string, object> SubValues { get { return _subValues; } }

        /// <summary>
        /// Joins the sub-values with ", ", so two parts "a" and "b" give "a, b"; an empty set gives
        /// "{}".
        /// </summary>
        protected override string FormatValue()
        {
            if (SubValues != null)
            {
                if (SubValues.Count > 0)
                {
                    return string.Join(", ", SubValues.Values);
                }
                return @"{}";
            }
            return null;
        }
    }

    public class MetadataItemValue
    {
        public MetadataItemDefinition Definition { get; set; }
        public object Value { get; set; }

        /// <summary>
        /// Yields text shaped like [type:property] -- "formatted" (full type name) and needs
        /// Definition to be set.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}:{1}] -- \"{2}\" ({3})", Definition.MetadataType, Definition.MetaProperty, FormatValue(), Definition.ObjectType.FullName);
        }
        
        public string ToValueString()
        {
            return FormatValue();
        }

        /// <summary>
        /// Picks a conversion from the definition's ObjectType; if a cast or conversion throws, the
        /// catch lets it fall back to Value.ToString().
        /// </summary>
        protected virtual string FormatValue()
        {
            if (Value == null)
                return null;
            try
            {
                if (Definition.ObjectType == typeof(URational))
                {
                    // The raw value is taken as a packed ulong and wrapped so the rational type
                    // produces the text.
                    return new URational((ulong)Value).ToString();
                }
                if (Definition.ObjectType == typeof(SRational))
                {
                    return new SRational((long)Value).ToString();
                }
                if (Definition.ObjectType == typeof(Coordinate))
                {
                    return new Coordinate((ulong[])Value).ToString();
                }
                // A blob's bytes are read as ASCII text.
                var blob = Value as BitmapMetadataBlob;
                if (blob != null)
                {
                    return Encoding.ASCII.GetString(blob.GetBlobValue());
                }
                var type = Value as ValueType;
                if (type != null)
                {
                    // Other value types are converted from their string form to ObjectType, and
                    // the result is turned back into a string.
                    return string.Concat(ConvertionExtensions.ConvertTo(Value.ToString(), Definition.ObjectType));
                }
            }
            catch
            {
            }
            return Value != null ? Value.ToString() : null;
        }
    }

    public class MetadataValues
    {
        /// <summary>
        /// Item values grouped by metadata type, several values per type.
        /// </summary>
        protected readonly IDictionary<MetadataDefinitions.MetadataTypes, IList<MetadataItemValue>> values = new Dictionary<MetadataDefinitions.MetadataTypes, IList<MetadataItemValue>>();
        /// <summary>
        /// Nested MetadataValues keyed by an integer.
        /// </summary>
        protected readonly IDictionary<int, MetadataValues> subValues = new Dictionary<int, MetadataValues>();

        public IDictionary<MetadataDefinitions.MetadataTypes, IList<MetadataItemValue>> Values { get { return values; } }
        public IDictionary<int, MetadataValues> SubValues { get { return subValues; } }

        /// <summary>
        /// Unless a branch returns early, the definition's query is run again and its raw result
        /// stored in a plain MetadataItemValue, including null when nothing is found.
        /// </summary>
        public static MetadataItemValue ReadMetaData(BitmapMetadata metadata, MetadataItemDefinition definition)
        {
            if (definition.ObjectType == typeof(IDictionary<string, object>))
            {
                var item = metadata.GetQuery(definition.Query);
                var subMeta = item as BitmapMetadata;
                if (subMeta != null)
                {
                    var value = new MetadataItemDictionaryValue { Definition = definition, Value = item };
                    // Enumerating a BitmapMetadata yields its child query strings, each read back
                    // into SubValues.
                    foreach (string query in subMeta)
                    {
                        value.SubValues.Add(query, subMeta.GetQuery(query));
                    }
                    return value;
                }
            }
            else if (definition.ObjectType == typeof(string[]))
            {
                var item = metadata.GetQuery(definition.Query);
                // A plain string is left to the fallback; only nested metadata or other
                // collections are split.
                if (!(item is string))
                {
                    var value = new MetadataItemDictionaryValue { Definition = definition, Value = item };
                    var subItem = item as BitmapMetadata;
                    if (subItem != null)
                    {
                        foreach (string query in subItem)
                        {
                            value.SubValues.Add(query, subItem.GetQuery(query));
                        }
                        return value;
                    }
                    var subCollection = item as IEnumerable;
                    if (subCollection != null)
                    {
                        int index = 0;
                        // Collection items get their position as key, so {"a","b"} becomes "0" ->
                        // "a" and "1" -> "b".
                        foreach (var val in subCollection)
                        {
                            value.SubValues.Add((index++).ToString(), val);
                        }
                        return value;
                    }
                }
            }
            return new MetadataItemValue { Definition = definition, Value = metadata.GetQuery(definition.Query) };
        }
        public static void WriteMetaData(BitmapMetadata metadata, MetadataItemValue value)
        {
            // Values that MetadataDefinitions does not mark as writable are skipped without error.
            if (!MetadataDefinitions.IsWriteSupportedMetadataItemValue(value))
                return;

            var dictValue = value as MetadataItemDictionaryValue;
            if (dictValue != null)
            {
                // Policy properties are written as one value instead of per sub-value.
                if (value.Definition.MetadataType == MetadataDefinitions.MetadataTypes.MetadataPoliciesProperties)
                {
                    metadata.SetQuery(value.Definition.Query, value.Value);
                    return;
                }
                // The parent block must exist before its children can be set: an "xmp" block for
                // dictionary types, an "any" block for others.
                if (!metadata.ContainsQuery(value.Definition.Query))
                {
                    if (value.Definition.ObjectType == typeof(IDictionary<string, object>))
                    {
                        metadata.SetQuery(value.Definition.Query, new BitmapMetadata("xmp"));
                    }
                    else
                    {
                        metadata.SetQuery(value.Definition.Query, new BitmapMetadata("any"));
                    }
                }
                foreach (var subValue in dictValue.SubValues)
                {
                    metadata.SetQuery(string.Format("{0}/*[name()='{1}']", value.Definition.Query, subValue.Key),
                                      subValue.Value);
                }
            }
            else
            {
                metadata.SetQuery(value.Definition.Query, value.Value);
            }
        }

    }
}
