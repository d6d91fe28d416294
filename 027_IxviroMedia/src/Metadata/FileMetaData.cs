/*
 * Holds a file's parsed metadata and answers lookups for common properties by searching both the
 * top-level groups in AllData.Values and the per-frame groups in AllData.SubValues. GetProperty,
 * GetDateProperty and GetTimeProperty all go through GetMetadataValue. GetMetadataValue picks one
 * value per property, ranking sources with GetPriority when several match, and keeps the pick in
 * _cache. GetGpsLocation gathers GPS values the same way, builds a GeoLocation from latitude,
 * longitude and their reference letters, and keeps it in _cachedProperties. DumpData renders the
 * whole tree as bracketed text, recursing into sub-values. Both caches keep whatever the first
 * lookup found, so AllData has to be filled before any lookup.
 */
namespace Ixviro.Media.Metadata
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Ixviro.Core.Enums;
    using Ixviro.Media.Metadata.Exif;
    using Ixviro.Media.Metadata.Gps;
    using Ixviro.Media.Metadata.Iptc;

    /// <summary>
    /// Abstract metadata class
    /// </summary>
    public abstract class FileMetaData
    {
        #region Members
        /// <summary>
        /// Stores GetMetadataValue results by common property. A null entry records that nothing
        /// matched, so the scan is not repeated for that property.
        /// </summary>
        private readonly IDictionary<MetadataDefinitions.CommonProperties, MetadataItemValue> _cache = new Dictionary<MetadataDefinitions.CommonProperties, MetadataItemValue>();
        /// <summary>
        /// Stores derived values by name. Only "GpsLocation" is stored here, and a null entry means
        /// no location could be built.
        /// </summary>
        private readonly IDictionary<string, object> _cachedProperties = new Dictionary<string, object>();

        private string _originalPath;
        private FileFormats _fileFormat;
        private string _id;
        private System.DateTime _creationDate;
        private System.DateTime _lastAccessTime;
        private MetadataValues _metadataValues;
        #endregion

        #region Constructor
        /// <summary>
        /// Internal, so only types in this assembly can derive. AllData stays null until it is set,
        /// which makes IsEmpty true.
        /// </summary>
        internal FileMetaData(string originalPath, FileFormats fileFormat)
        {
            this.OriginalPath = originalPath;
            this.FileFormat = fileFormat;
        }
        #endregion

        #region Public Properties
        public string OriginalPath
        {
            get { return this._originalPath; }
            private set { this._originalPath = value; }
        }

        public FileFormats FileFormat
        {
            get { return this._fileFormat; }
            private set { this._fileFormat = value; }
        }

        public string Id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        public System.DateTime CreationDate
        {
            get { return this._creationDate; }
            set { this._creationDate = value; }
        }

        public System.DateTime LastAccessTime
        {
            get { return this._lastAccessTime; }
            set { this._lastAccessTime = value; }
        }

        /// <summary>
        /// Values maps a metadata type to its list of item values, and SubValues maps a key to a
        /// nested MetadataValues. Either collection may be empty.
        /// </summary>
        public MetadataValues AllData
        {
            get { return this._metadataValues; }
            set { this._metadataValues = value; }
        }

        /// <summary>
        /// True when AllData is null or has neither groups nor sub-values. Lookups return null
        /// early in that case and leave both caches untouched.
        /// </summary>
        public bool IsEmpty
        {
            get { return this.AllData == null || (this.AllData.Values.Count == 0 && this.AllData.SubValues.Count == 0); }
        }
        #endregion

        #region Metadata Methods
        /// <summary>
        /// Returns the picked value's string form, or null when no source holds the property.
        /// </summary>
        public string GetProperty(MetadataDefinitions.CommonProperties property)
        {
            var value = this.GetMetadataValue(property);
            return value?.ToValueString();
        }

        /// <summary>
        /// Parses the picked value's text with a parser chosen by its source. IPTC and XMP-IPTC
        /// values use Date, and EXIF and XMP-EXIF values use the DateTime type in scope here. Any
        /// other source, or text that fails IsValid, yields null, and a null raw value is parsed as
        /// an empty string.
        /// </summary>
        public System.DateTime? GetDateProperty(MetadataDefinitions.CommonProperties property)
        {
            var value = this.GetMetadataValue(property);
            if (value == null)
                return null;

            switch (value.Definition.MetadataType)
            {
                case MetadataDefinitions.MetadataTypes.Iptc:
                case MetadataDefinitions.MetadataTypes.XmpIptc:
                    var iptcDate = new Date(value.Value?.ToString() ?? string.Empty);
                    if (iptcDate.IsValid == false)
                        return null;

                    return iptcDate.CurrentDateTime;

                case MetadataDefinitions.MetadataTypes.Exif:
                case MetadataDefinitions.MetadataTypes.XmpExif:
                    var exifDate = new DateTime(value.Value?.ToString() ?? string.Empty);
                    if (exifDate.IsValid == false)
                        return null;

                    return exifDate.CurrentDateTime;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Same shape as GetDateProperty, except that IPTC sources are parsed as Iptc.Time. EXIF
        /// sources use the same DateTime parser as GetDateProperty.
        /// </summary>
        public System.DateTime? GetTimeProperty(MetadataDefinitions.CommonProperties property)
        {
            var value = this.GetMetadataValue(property);
            if (value == null)
                return null;

            switch (value.Definition.MetadataType)
            {
                case MetadataDefinitions.MetadataTypes.Iptc:
                case MetadataDefinitions.MetadataTypes.XmpIptc:
                    var iptcDate = new Iptc.Time(value.Value?.ToString() ?? string.Empty);
                    if (iptcDate.IsValid == false)
                        return null;

                    return iptcDate.CurrentDateTime;

                case MetadataDefinitions.MetadataTypes.Exif:
                case MetadataDefinitions.MetadataTypes.XmpExif:
                    var exifDate = new DateTime(value.Value?.ToString() ?? string.Empty);
                    if (exifDate.IsValid == false)
                        return null;

                    return exifDate.CurrentDateTime;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Gathers every value whose definition is in the GPS definition set. Top-level values come
        /// first, then frame values in dictionary order, so the FirstOrDefault picks below favour
        /// top-level values.
        /// </summary>
        public GeoLocation GetGpsLocation()
        {
            if (this.IsEmpty)
                return null;

            // A cached null is returned as is, so a file without a usable location is scanned only
            // once.
            if (this._cachedProperties.ContainsKey("GpsLocation"))
                return this._cachedProperties["GpsLocation"] as GeoLocation;

            var gpsProperties = MetadataDefinitions.GetGpsPropertyDefinitions();
            var gpsValues = new List<MetadataItemValue>();

            if (this.AllData.Values.Count > 0)
            {
                foreach (var valueList in this.AllData.Values.Values)
                {
                    foreach (var value in valueList)
                    {
                        if (gpsProperties.Contains(value.Definition))
                            gpsValues.Add(value);
                    }
                }
            }

            if (this.AllData.SubValues.Count > 0)
            {
                foreach (var values in this.AllData.SubValues.Values)
                {
                    foreach (var entry in values.Values)
                    {
                        foreach (var value in entry.Value)
                        {
                            if (gpsProperties.Contains(value.Definition))
                                gpsValues.Add(value);
                        }
                    }
                }
            }

            GeoLocation geolocation = null;

            if (gpsValues.Count > 0)
            {
                // Any exception in here is swallowed and leaves geolocation null. That includes a
                // value that is not a ulong[] or a MetaProperty that cannot be unboxed to
                // GpsProperties.
                try
                {
                    var latitude = gpsValues.Where(CheckIsLatitudePropertyValue).FirstOrDefault();
                    var longitude = gpsValues.Where(CheckIsLongitudePropertyValue).FirstOrDefault();

                    // Both parts are required, so a file with only a latitude gives no location.
                    if (latitude != null && longitude != null)
                    {
                        var latitudeCoordinate = new Coordinate((ulong[])latitude.Value);
                        var longitudeCoordinate = new Coordinate((ulong[])longitude.Value);

                        var latitudeValue = gpsValues.Where(CheckIsLatitudeRefPropertyValue).FirstOrDefault();
                        if (latitudeValue != null)
                        {
                            // The reference text is upper-cased invariantly, so "s" counts as
                            // well. A missing reference leaves the coordinate positive.
                            if ((latitudeValue.ToValueString() ?? string.Empty).ToUpperInvariant() == "S")
                                latitudeCoordinate.IsNegative = true;
                        }

                        var longitudeValue = gpsValues.Where(CheckIsLongitudeRefPropertyValue).FirstOrDefault();
                        if (longitudeValue != null)
                        {
                            if ((longitudeValue.ToValueString() ?? string.Empty).ToUpperInvariant() == "W")
                                longitudeCoordinate.IsNegative = true;
                        }

                        geolocation = new GeoLocation(latitudeCoordinate, longitudeCoordinate);
                    }
                }
                catch
                {
                }
            }

            // Null is cached too. Add cannot hit an existing key here because the ContainsKey
            // check above returned early.
            this._cachedProperties.Add("GpsLocation", geolocation);

            return geolocation;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Scans every top-level and frame value for a definition tied to the property. One match
        /// is returned directly; with several, the one whose source scores highest in GetPriority
        /// wins. OrderByDescending is stable, so ties keep scan order, with top-level values before
        /// frame values.
        /// </summary>
        MetadataItemValue GetMetadataValue(MetadataDefinitions.CommonProperties property)
        {
            if (this.IsEmpty)
                return null;

            MetadataItemValue itemValue = null;

            if (this._cache.TryGetValue(property, out itemValue))
                return itemValue;

            MetadataDefinitions.GetPropertyDefinitions(property);
            var values = new List<MetadataItemValue>();

            if (this.AllData.Values.Count > 0)
            {
                foreach (var valueList in this.AllData.Values.Values)
                {
                    foreach (var value in valueList)
                    {
                        if (value.Definition.CommonProperty == property)
                            values.Add(value);
                    }
                }
            }

            if (this.AllData.SubValues.Count > 0)
            {
                foreach (var part in this.AllData.SubValues.Values)
                {
                    foreach (var kvp in part.Values)
                    {
                        foreach (var value in kvp.Value)
                        {
                            if (value.Definition.CommonProperty == property)
                                values.Add(value);
                        }
                    }
                }
            }

            // With zero matches itemValue stays null, and that null is cached just like a hit.
            itemValue = null;

            try
            {
                if (values.Count == 1)
                {
                    itemValue = values[0];
                }
                else
                {
                    if (values.Count > 1)
                    {
                        // Example: an Iptc value scores 12 and an XmpIptc value scores 8, so the
                        // Iptc one is chosen.
                        var targetValue = values.OrderByDescending(a => this.GetPriority(property, a.Definition.MetadataType)).FirstOrDefault();
                        itemValue = targetValue;
                    }
                }
            }
            catch
            {
            }

            // Reached only after a cache miss, so Add cannot meet an existing key.
            this._cache.Add(property, itemValue);

            return itemValue;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// AllData is passed straight to BuildDumpData, which walks it without a null check, so it
        /// must be set.
        /// </summary>
        public string DumpData()
        {
            return this.BuildDumpData(null, this.AllData);
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. The writer uses StreamWriter's default
        /// encoding and is flushed when disposed.
        /// </summary>
        public void DumpData(string filepath)
        {
            using (var stream = new FileStream(filepath, FileMode.Create,
                FileAccess.Write))
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(this.DumpData());
                }
            }
        }
        #endregion

        #region Private Dump
        /// <summary>
        /// Writes exp, or "-" when it is empty. Each group then gets a "[key]" header, one line per
        /// value from its ToString, and a "[/key]" footer. Each sub-value is rendered by a
        /// recursive call whose prefix is its bracketed key, and the line breaks come from the
        /// newline inside each verbatim string.
        /// </summary>
        private string BuildDumpData(string exp, MetadataValues values)
        {
            var sb = new StringBuilder();

            if (string.IsNullOrEmpty(exp))
                exp = "-";

            sb.Append(exp);

            foreach (var fileTypeValue in values.Values)
            {
                sb.AppendFormat(@"
[{0}]", fileTypeValue.Key);

                foreach (var value in fileTypeValue.Value)
                {
                    sb.AppendFormat(@"
{0}", value);
                }

                sb.AppendFormat(@"
[/{0}]", fileTypeValue.Key);
            }

            foreach (var subValue in values.SubValues)
            {
                sb.Append(BuildDumpData(string.Format(@"[{0}]", subValue.Key), subValue.Value));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Ranks a source by its position in the list, with earlier entries scoring higher, using
        /// Count - index + 1. MetadataPoliciesProperties at index 0 scores 13, Iptc 12, Exif 11 and
        /// XmpRights at index 11 scores 2. An unlisted type scores -1, below every listed one, and
        /// the list is rebuilt on each call.
        /// </summary>
        private int GetPriority(MetadataDefinitions.CommonProperties prop, MetadataDefinitions.MetadataTypes type)
        {
            var priority = new List<MetadataDefinitions.MetadataTypes>();
            priority.Add(MetadataDefinitions.MetadataTypes.MetadataPoliciesProperties);
            priority.Add(MetadataDefinitions.MetadataTypes.Iptc);
            priority.Add(MetadataDefinitions.MetadataTypes.Exif);
            priority.Add(MetadataDefinitions.MetadataTypes.XmpCore);
            priority.Add(MetadataDefinitions.MetadataTypes.XmpDublinCore);
            priority.Add(MetadataDefinitions.MetadataTypes.XmpIptc);
            priority.Add(MetadataDefinitions.MetadataTypes.XmpExif);
            priority.Add(MetadataDefinitions.MetadataTypes.XmpPhotoshop);
            priority.Add(MetadataDefinitions.MetadataTypes.XmpMediaManagement);
            priority.Add(MetadataDefinitions.MetadataTypes.XmpDynamicMedia);
            priority.Add(MetadataDefinitions.MetadataTypes.XmpDicom);
            priority.Add(MetadataDefinitions.MetadataTypes.XmpRights);

            var index = priority.IndexOf(type);
            if (index < 0)
                return index;

            return priority.Count - priority.IndexOf(type) + 1;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// These four predicates compare MetaProperty with a GpsProperties member by casting
        /// through object. A boxed value that cannot be unboxed to GpsProperties throws, and the
        /// try in GetGpsLocation catches it.
        /// </summary>
        private static bool CheckIsLatitudePropertyValue(MetadataItemValue block)
        {
            return (MetadataDefinitions.GpsProperties)(object)block.Definition.MetaProperty == MetadataDefinitions.GpsProperties.Latitude;
        }

        private static bool CheckIsLongitudePropertyValue(MetadataItemValue block)
        {
            return (MetadataDefinitions.GpsProperties)(object)block.Definition.MetaProperty == MetadataDefinitions.GpsProperties.Longitude;
        }

        private static bool CheckIsLatitudeRefPropertyValue(MetadataItemValue block)
        {
            return (MetadataDefinitions.GpsProperties)(object)block.Definition.MetaProperty == MetadataDefinitions.GpsProperties.LatitudeRef;
        }

        private static bool CheckIsLongitudeRefPropertyValue(MetadataItemValue block)
        {
            return (MetadataDefinitions.GpsProperties)(object)block.Definition.MetaProperty == MetadataDefinitions.GpsProperties.LongitudeRef;
        }
        #endregion
    }
}
