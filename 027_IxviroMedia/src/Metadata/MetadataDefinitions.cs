/*
 * Declares the static lookup tables for a metadata definition catalogue. There is one dictionary
 * per metadata family (IPTC, EXIF, GIF, PNG, GPS, policies and several XMP schemas), keyed by that
 * family's property enum and yielding a MetadataItemDefinition, plus tables that relate metadata
 * types to file formats and to enum sets.
 */
namespace Ixviro.Media.Metadata
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Core.Enums;

    public static partial class MetadataDefinitions
    {
        #region Static Fields

        /// <summary>
        /// Like the other tables, this is static readonly, so the reference can be assigned only
        /// during type initialization.
        /// </summary>
        private static readonly IDictionary<IptcProperties, MetadataItemDefinition> IptcDefinition;

        /// <summary>
        /// Values are lists, so one metadata type can relate to several file formats, and a format
        /// may appear under more than one type.
        /// </summary>
        private static readonly IDictionary<MetadataTypes, IList<FileFormats>> MetaTypes;

        /// <summary>
        /// Values are non-generic IEnumerable, so one dictionary can hold sequences of different
        /// enum types; readers must cast each element.
        /// </summary>
        private static readonly IDictionary<MetadataTypes, IEnumerable> MetaTypeToEnumMap;

        private static readonly IDictionary<ExifProperties, MetadataItemDefinition> ExifDefinition;

        private static readonly IDictionary<GifProperties, MetadataItemDefinition> GifDefinition;

        private static readonly IDictionary<PngProperties, MetadataItemDefinition> PngDefinition;

        private static readonly IDictionary<MetadataPoliciesProperties, MetadataItemDefinition> MetadataPoliciesDefinition;

        private static readonly IDictionary<XmpCore, MetadataItemDefinition> XmpCoreDefinition;

        private static readonly IDictionary<XmpDublinCore, MetadataItemDefinition> XmpDublinCoreDefinition;

        private static readonly IDictionary<XmpPhotoshop, MetadataItemDefinition> XmpPhotoshopDefinition;

        private static readonly IDictionary<XmpExif, MetadataItemDefinition> XmpExifDefinition;

        private static readonly IDictionary<XmpDicom, MetadataItemDefinition> XmpDicomDefinition;

        private static readonly IDictionary<XmpIptc, MetadataItemDefinition> XmpIptcDefinition;

        private static readonly IDictionary<XmpDynamicMedia, MetadataItemDefinition> XmpDynamicMediaDefinition;

        private static readonly IDictionary<XmpMediaManagement, MetadataItemDefinition> XmpMediaManagementDefinition;

        private static readonly IDictionary<XmpMicrosoft, MetadataItemDefinition> XmpMicrosoftDefinition;

        private static readonly IDictionary<XmpRights, MetadataItemDefinition> XmpRightsDefinition;

        private static readonly IDictionary<GpsProperties, MetadataItemDefinition> GpsDefinition;

        /// <summary>
        /// Unlike the tables, this delegate is not readonly and can be reassigned; its signature
        /// turns a MetaTypes entry into a MetadataTypes, matching a selector over that dictionary.
        /// </summary>
        private static Func<KeyValuePair<MetadataTypes, IList<FileFormats>>, MetadataTypes> keyAsAFileType;

        #endregion
    }
}
