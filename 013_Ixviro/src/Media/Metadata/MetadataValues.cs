/*
 * Reads and writes metadata items against WPF BitmapMetadata by each definition's query, and holds
 * read items grouped by markup type, with nested value sets keyed by number. ReadMetaData produces
 * a MetadataItemDictionaryValue when the definition expects a dictionary or string array and the
 * query returns a metadata container or sequence; otherwise it produces a plain MetadataItemValue.
 * WriteMetaData does the reverse. It skips items the definitions report as not writable, ensures
 * the container exists for dictionary values before writing each part under it, and converts
 * coordinates and rationals to their query form.
 */
namespace Ixviro.Media.Metadata
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Media.Imaging;
    using Ixviro.Core;
    using Ixviro.Media.Metadata.Exif;
    using Ixviro.Media.Metadata.Gps;

    /// <summary>
    /// 	Contains key-value pairs of all read metadata properties available in the file.
    /// </summary>
    public class MetadataValues
    {
        /// <summary>
        /// Several items can share a markup type, so each key holds a list.
        /// </summary>
        protected readonly IDictionary<MetaMarkupTypes, IList<MetadataItemValue>> values =
            new Dictionary<MetaMarkupTypes, IList<MetadataItemValue>>();
        protected readonly IDictionary<int, MetadataValues> subValues = new Dictionary<int, MetadataValues>();

        /// <summary>
        /// 	Contains key-value pairs of all read metadata properties available in the file.
        /// </summary>
        public IDictionary<MetaMarkupTypes, IList<MetadataItemValue>> Values
        {
            get { return this.values; }
        }

        /// <summary>
        /// 	Contains key-value pairs of subkeys, if the value is a metadata struct.
        /// </summary>
        public IDictionary<int, MetadataValues> SubValues
        {
            get { return this.subValues; }
        }

        /// <summary>
        /// Walks the values by markup, as Values does.
        /// </summary>
        public IEnumerator<KeyValuePair<MetaMarkupTypes, IList<MetadataItemValue>>> GetEnumerator()
        {
            // Lets foreach run over a MetadataValues directly, since C# accepts a public
            // GetEnumerator without the interface.
            return this.values.GetEnumerator();
        }

        public static MetadataItemValue ReadMetaData(BitmapMetadata metadata,
            MetadataItemDefinition definition)
        {
            // For dictionary definitions, only a BitmapMetadata result is split into SubValues by
            // its query names. Any other result drops to the plain value at the end, which queries
            // the metadata a second time.
            if (definition.ObjectType == typeof(IDictionary<string, object>))
            {
                var rootProperty = metadata.GetQuery(definition.Query);

                var currentBitmapMetadata = rootProperty as BitmapMetadata;

                var itemValue = new MetadataItemDictionaryValue
                {
                    Definition = definition,
                    Value = rootProperty
                };

                if (currentBitmapMetadata != null)
                {
                    foreach (var name in currentBitmapMetadata)
                    {
                        itemValue.SubValues.Add(name, currentBitmapMetadata.GetQuery(name));
                    }

                    return itemValue;
                }
            }
            else if (definition.ObjectType == typeof(string[]))
            {
                var rootObject = metadata.GetQuery(definition.Query);

                // A lone string is kept as a plain value. A string array is not a string, so it
                // takes the IEnumerable path below.
                if (!(rootObject is string))
                {
                    var bitmapMetadata = rootObject as BitmapMetadata;

                    if (bitmapMetadata != null)
                    {
                        var dictinaryitemValue = new MetadataItemDictionaryValue
                        {
                            Definition = definition,
                            Value = rootObject
                        };

                        foreach (var name in bitmapMetadata)
                        {
                            dictinaryitemValue.SubValues.Add(name, bitmapMetadata.GetQuery(name));
                        }

                        return dictinaryitemValue;
                    }

                    var enumerableRootObject = rootObject as IEnumerable;

                    if (enumerableRootObject != null)
                    {
                        var dictinaryitemValue = new MetadataItemDictionaryValue
                        {
                            Definition = definition,
                            Value = rootObject
                        };

                        // Items are keyed by position as text, so a two-item array gives the keys
                        // "0" and "1", matching the child paths WriteMetaData builds.
                        int counter = 0;
                        foreach (var subObject in enumerableRootObject)
                        {
                            dictinaryitemValue.SubValues.Add(counter++.ToString(), subObject);
                        }

                        return dictinaryitemValue;
                    }
                }
            }

            return new MetadataItemValue
            {
                Definition = definition,
                Value = metadata.GetQuery(definition.Query)
            };
        }

        public static void WriteMetaData(BitmapMetadata metadata, MetadataItemValue value)
        {
            if (!MetadataDefinitions.IsWriteSupportedMetadataItemValue(value))
                return;


            var dictValue = value as MetadataItemDictionaryValue;

            if (dictValue != null)
            {
                // Policy properties are written whole from Value, not split into sub-queries.
                if (value.Definition.MetadataType == MetaMarkupTypes.MetadataPoliciesProperties)
                {
                    metadata.SetQuery(value.Definition.Query, value.Value);
                    return;
                }
                // The container is created only when the query is absent: a struct for dictionary
                // definitions, a bag otherwise. This gives each part below a parent to land in.
                if (!metadata.ContainsQuery(value.Definition.Query))
                {
                    if (value.Definition.ObjectType == typeof(IDictionary<string, object>))
                    {
                        metadata.SetQuery(value.Definition.Query, new BitmapMetadata("xmpstruct"));
                    }
                    else
                    {
                        metadata.SetQuery(value.Definition.Query, new BitmapMetadata("xmpbag"));
                    }
                }

                foreach (var keyValuePair in dictValue.SubValues)
                {
                    // Each part goes to a child path of the item's query, so key 0 under query /a
                    // becomes /a/0. With no sub-values, only the container is ensured.
                    metadata.SetQuery(string.Format("{0}/{1}", value.Definition.Query, keyValuePair.Key), keyValuePair.Value);
                }

                return;
            }

            // These checks run only after the dictionary case, which returns early. A value that
            // is neither a Coordinate nor a Rational is written unchanged.
            var coordinate = value.Value as Ixviro.Media.Metadata.Gps.Coordinate;

            if (coordinate != null)
            {
                metadata.SetQuery(value.Definition.Query, coordinate.ToArray());
                return;
            }

            var rational = value.Value as Rational;

            if (rational != null)
            {
                metadata.SetQuery(value.Definition.Query, rational.ToBitmapMetadataQueryValue());
                return;
            }

            metadata.SetQuery(value.Definition.Query, value.Value);
        }
    }
}
