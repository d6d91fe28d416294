/*
 * Answers lookups over the static metadata tables of MetadataDefinitions: which markup types a
 * file format supports, the item definitions grouped per markup type, and the definitions that
 * match a common property, an enum member or the four basic GPS fields. It also picks the
 * date/time serialization format for a markup type. Format queries filter _metadataMarkupSupport,
 * whose entries pair a markup type key with the formats it supports. Definition queries walk the
 * per-type entries in _metaGroups and read each entry's Key and Value through dynamic. These
 * methods only read the tables and keep no state between calls.
 */
using Ixviro.Core.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixviro.Media.Metadata
{
    public static partial class MetadataDefinitions
    {
        #region Actions

        /// <summary>
        /// Returns every markup type whose supported-format collection contains the given format,
        /// as a new list that the caller may change.
        /// </summary>
        public static IList<MetaMarkupTypes> GetMetaMarkupTypesFromFormat(FileFormats format)
        {
            // Distinct drops any markup type key that appears more than once, so each type is
            // listed once.
            return _metadataMarkupSupport.Where(x => x.Value.Contains(format))
                .Select(x => x.Key)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Gets metadata definition from specified file format.
        /// </summary>
        /// <param name="format">Format to return metadata definition to.</param>
        /// <returns>MetadataDefinition instance represents metadata of specified format.</returns>
        public static IDictionary<MetaMarkupTypes, IDictionary<Enum, MetadataItemDefinition>> GetMetadataFromFormat(FileFormats format)
        {
            // The outer dictionary is keyed by markup type, and each inner dictionary maps a
            // property enum value to its item definition.
            var metadataDefinition = new Dictionary<MetaMarkupTypes, IDictionary<Enum, MetadataItemDefinition>>();
            var metadataTypes = _metadataMarkupSupport.Where(x => x.Value.Contains(format))
                .Select(x => x.Key)
                .ToList();

            // An unsupported format yields an empty dictionary, not null, so callers can enumerate
            // the result without a check.
            if (metadataTypes.Count == 0)
                return metadataDefinition;
            else
            {
                foreach (var metadataType in metadataTypes)
                {
                    var result = new Dictionary<Enum, MetadataItemDefinition>();

                    // A markup type with a null group is skipped and gets no entry in the result,
                    // rather than an empty inner dictionary.
                    if (_metaGroups[metadataType] == null)
                        continue;

                    // The group entries are read through dynamic, so each entry only needs to
                    // expose Key and Value properties at run time; a missing member fails when the
                    // call is made, not when the code is compiled.
                    foreach (object item in _metaGroups[metadataType])
                    {
                        Enum prop = (Enum)((dynamic)item).Key;
                        MetadataItemDefinition def = (MetadataItemDefinition)((dynamic)item).Value;
                        // Dictionary.Add throws if the same property key appears twice within one
                        // group.
                        result.Add(prop, def);
                    }

                    // This Add throws if a markup type key came from the filter more than once,
                    // because no Distinct is applied here.
                    metadataDefinition.Add(metadataType, result);
                }

                return metadataDefinition;
            }
        }

        /// <summary>
        /// Gets a list of metadata definitions of specified common property.
        /// </summary>
        /// <param name="property">The common property that describes the return values semantic on the meaning of all metadata.</param>
        public static IList<MetadataItemDefinition> GetPropertyDefinitions(MetaCommonProperties property)
        {
            // Collects definitions across all markup types whose CommonProperty equals the
            // argument, so one common property can yield several definitions, for example one from
            // Exif and one from an XMP group.
            List<MetadataItemDefinition> result = new List<MetadataItemDefinition>();

            // For each metadata type
            foreach (MetaMarkupTypes metadataType in Enum.GetValues(typeof(MetaMarkupTypes)))
            {
                // For each metadata type's static properties
                foreach (var item in _metaGroups[metadataType])
                {
                    MetadataItemDefinition definition = (MetadataItemDefinition)((dynamic)item).Value;

                    // If current property represents the specified common property
                    if (definition.CommonProperty == property)
                    {
                        // Add this property to the result
                        result.Add(definition);
                    }
                }
            }

            return result;
        }

        public static MetaCommonDataTypes GetMetaCommonDataTypes(MetaCommonProperties property)
        {
            MetaCommonDataTypes result = MetaCommonDataTypes.String;
            _metadataCommonItems.TryGetValue(property, out result);
            return result;
        }

        /// <summary>
        /// Matches on the text of the enum member rather than its type or numeric value. If
        /// property is an enum member named Latitude, any definition in the group whose
        /// MetaProperty prints as "Latitude" is returned, even if it comes from a different enum
        /// type.
        /// </summary>
        public static IList<MetadataItemDefinition> GetPropertyDefinitions(MetaMarkupTypes metaType, Enum property)
        {
            IList<MetadataItemDefinition> result = new List<MetadataItemDefinition>();

            // For each metadata type's static properties
            foreach (var item in _metaGroups[metaType])
            {
                MetadataItemDefinition definition = (MetadataItemDefinition)((dynamic)item).Value;

                if (definition.MetaProperty.ToString() == property.ToString())
                    result.Add(definition);
            }

            return result;
        }

        /// <summary>
        /// Gets a list of GPS related metadata definitions.
        /// </summary>
        public static IList<MetadataItemDefinition> GetGpsPropertyDefinitions()
        {
            // These are the four fields needed to place a point: each coordinate together with its
            // reference, such as north or south.
            List<GpsProperties> gpsProperties = new List<GpsProperties>() { GpsProperties.LatitudeRef, GpsProperties.Latitude, GpsProperties.LongitudeRef, GpsProperties.Longitude };

            IList<MetadataItemDefinition> result = new List<MetadataItemDefinition>();

            // For each metadata type's static properties
            foreach (var item in _metaGroups[MetaMarkupTypes.Gps])
            {
                MetadataItemDefinition definition = (MetadataItemDefinition)((dynamic)item).Value;

                // If current metadata is representing 4 basic GPS properties
                if (gpsProperties.Contains((GpsProperties)(object)definition.MetaProperty))
                    result.Add(definition);
            }

            return result;
        }

        /// <summary>
        /// Gets whether the write operation is supported of the specified metadata value.
        /// </summary>
        /// <param name="miv">Value to validate.</param>
        /// <returns>Write support indicator.</returns>
        public static bool IsWriteSupportedMetadataItemValue(MetadataItemValue miv)
        {
            // Returns false for a null value, and also when the definition's Query text is exactly
            // "rw"; any other Query gives true.
            if (miv == null || miv.Definition.Query == "rw")
                return false;

            return true;
        }

        /// <summary>
        /// Picks a format constant in two steps: first by conceptual type (date, time or
        /// date-time), then by markup family. For example, Date with XmpExif gives ExifDateFormat,
        /// and Time with MetadataPoliciesProperties gives GpsTimeFormat.
        /// </summary>
        public static string GetConceptualDataSerializationFormat(MetaMarkupTypes metaType, MetaConceptualDataTypes dataType)
        {
            switch (dataType)
            {
                case MetaConceptualDataTypes.Date:
                    {
                        switch (metaType)
                        {
                            // Exif and the listed XMP namespaces share the Exif formats.
                            case MetaMarkupTypes.Exif:
                            case MetaMarkupTypes.XmpCore:
                            case MetaMarkupTypes.XmpDublinCore:
                            case MetaMarkupTypes.XmpExif:
                            case MetaMarkupTypes.XmpDicom:
                            case MetaMarkupTypes.XmpDynamicMedia:
                            case MetaMarkupTypes.XmpMediaManagement:
                            case MetaMarkupTypes.XmpMicrosoft:
                            case MetaMarkupTypes.XmpPhotoshop:
                            case MetaMarkupTypes.XmpRights:
                                {
                                    return Ixviro.Media.Constants.MetadataTagDefinitions.ExifDateFormat;
                                }
                            // GPS and MetadataPoliciesProperties share the GPS formats.
                            case MetaMarkupTypes.Gps:
                            case MetaMarkupTypes.MetadataPoliciesProperties:
                                {
                                    return Ixviro.Media.Constants.MetadataTagDefinitions.GpsDateFormat;
                                }
                            // Plain IPTC and XMP IPTC share one format.
                            case MetaMarkupTypes.Iptc:
                            case MetaMarkupTypes.XmpIptc:
                                {
                                    return Ixviro.Media.Constants.MetadataTagDefinitions.XmpIptc_DateFormat;
                                }
                            // Gif and tEXt have no format and fall through to the failure path
                            // below, just like markup types that are not listed.
                            case MetaMarkupTypes.Gif:
                            case MetaMarkupTypes.tEXt:
                            default: break;
                        }
                        break;
                    }
                case MetaConceptualDataTypes.Time:
                    {
                        switch (metaType)
                        {
                            case MetaMarkupTypes.Exif:
                            case MetaMarkupTypes.XmpCore:
                            case MetaMarkupTypes.XmpDublinCore:
                            case MetaMarkupTypes.XmpExif:
                            case MetaMarkupTypes.XmpDicom:
                            case MetaMarkupTypes.XmpDynamicMedia:
                            case MetaMarkupTypes.XmpMediaManagement:
                            case MetaMarkupTypes.XmpMicrosoft:
                            case MetaMarkupTypes.XmpPhotoshop:
                            case MetaMarkupTypes.XmpRights:
                                {
                                    return Ixviro.Media.Constants.MetadataTagDefinitions.ExifTimeFormat;
                                }
                            case MetaMarkupTypes.Gps:
                            case MetaMarkupTypes.MetadataPoliciesProperties:
                                {
                                    return Ixviro.Media.Constants.MetadataTagDefinitions.GpsTimeFormat;
                                }
                            case MetaMarkupTypes.Iptc:
                            case MetaMarkupTypes.XmpIptc:
                                {
                                    return Ixviro.Media.Constants.MetadataTagDefinitions.XmpIptc_TimeFormat;
                                }
                            case MetaMarkupTypes.Gif:
                            case MetaMarkupTypes.tEXt:
                            default: break;
                        }
                        break;
                    }
                case MetaConceptualDataTypes.DateTime:
                    {
                        switch (metaType)
                        {
                            case MetaMarkupTypes.Exif:
                            case MetaMarkupTypes.XmpCore:
                            case MetaMarkupTypes.XmpDublinCore:
                            case MetaMarkupTypes.XmpExif:
                            case MetaMarkupTypes.XmpDicom:
                            case MetaMarkupTypes.XmpDynamicMedia:
                            case MetaMarkupTypes.XmpMediaManagement:
                            case MetaMarkupTypes.XmpMicrosoft:
                            case MetaMarkupTypes.XmpPhotoshop:
                            case MetaMarkupTypes.XmpRights:
                                {
                                    return Ixviro.Media.Constants.MetadataTagDefinitions.ExifDateTimeFormat;
                                }
                            case MetaMarkupTypes.Gps:
                            case MetaMarkupTypes.MetadataPoliciesProperties:
                                {
                                    return Ixviro.Media.Constants.MetadataTagDefinitions.GpsDateTimeFormat;
                                }
                            case MetaMarkupTypes.Iptc:
                            case MetaMarkupTypes.XmpIptc:
                                {
                                    return Ixviro.Media.Constants.MetadataTagDefinitions.XmpIptc_DateTimeFormat;
                                }
                            case MetaMarkupTypes.Gif:
                            case MetaMarkupTypes.tEXt:
                            default: break;
                        }
                        break;
                    }
                // Any other conceptual data type also reaches the failure path.
                default: break;
            }

            // Unspecified issue.
            string message = string.Format("Unexpected behaviour occurred while retrieving DataTime serialization format: Data Type = {0}, Metadata Type = {1}.", dataType, metaType);
            // Trace.Fail reports through the configured trace listeners. Whatever they do, the
            // method ends by returning null, so callers must handle a null format.
            System.Diagnostics.Trace.Fail("No date time format supported with this metadata.", message);

            return null;
        }

        #endregion
    }
}
