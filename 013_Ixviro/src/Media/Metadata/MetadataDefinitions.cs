/*
 * Holds static lookup tables that map metadata property enums (GPS, EXIF, IPTC, GIF, PNG, policies
 * and several XMP schemas) to item definitions, plus tables for markup format support,
 * common-property types and groups. As static readonly fields, each reference can be set only by
 * an initializer or the static constructor, but the dictionaries' contents stay mutable.
 */
using System.Collections;
using System.Collections.Generic;
using Ixviro.Core.Enums;

namespace Ixviro.Media.Metadata
{
    public static partial class MetadataDefinitions
    {
        private static readonly IDictionary<GpsProperties, MetadataItemDefinition> _gpsItems;

        /// <summary>
        /// One markup type can map to several supporting file formats.
        /// </summary>
        private static readonly IDictionary<MetaMarkupTypes, IList<FileFormats>> _metadataMarkupSupport;
        /// <summary>
        /// Common properties map to a data type, not a full item definition.
        /// </summary>
        private static readonly IDictionary<MetaCommonProperties, MetaCommonDataTypes> _metadataCommonItems;
        /// <summary>
        /// Values are non-generic IEnumerable, so readers must cast each element.
        /// </summary>
        private static readonly IDictionary<MetaMarkupTypes, IEnumerable> _metaGroups;

        private static readonly IDictionary<ExifProperties, MetadataItemDefinition> _exifItems;
        private static readonly IDictionary<IptcProperties, MetadataItemDefinition> _iptcItems;
        private static readonly IDictionary<GifProperties, MetadataItemDefinition> _gifItems;
        private static readonly IDictionary<PngProperties, MetadataItemDefinition> _pngItems;

        private static readonly IDictionary<MetadataPoliciesProperties, MetadataItemDefinition> _metadataPoliciesItems;

        /// <summary>
        /// Each XMP schema has its own table keyed by its own enum.
        /// </summary>
        private static readonly IDictionary<XmpCore, MetadataItemDefinition> _xmpCoreItems;
        private static readonly IDictionary<XmpDublinCore, MetadataItemDefinition> _xmpDublinCoreItems;
        private static readonly IDictionary<XmpPhotoshop, MetadataItemDefinition> _xmpPhotoshopItems;
        private static readonly IDictionary<XmpExif, MetadataItemDefinition> _xmpExifItems;
        private static readonly IDictionary<XmpDicom, MetadataItemDefinition> _xmpDicomItems;
        private static readonly IDictionary<XmpIptc, MetadataItemDefinition> _xmpIptcItems;
        private static readonly IDictionary<XmpDynamicMedia, MetadataItemDefinition> _xmpDynamicMediaItems;
        private static readonly IDictionary<XmpMediaManagement, MetadataItemDefinition> _xmpMediaManagementItems;
        private static readonly IDictionary<XmpMicrosoft, MetadataItemDefinition> _xmpMicrosoftItems;
        private static readonly IDictionary<XmpRights, MetadataItemDefinition> _xmpRightsItems;
    }
}
