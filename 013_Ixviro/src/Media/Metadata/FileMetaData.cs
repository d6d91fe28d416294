/*
 * Holds the metadata of one media file, grouped by markup family at file level and per frame, and
 * answers lookups by common property. Reads go through GetMetadataValue. It scans both levels,
 * picks one value by markup precedence and caches the result per property. The GPS position is
 * assembled from four GPS properties and cached under its own key. SetMetadataValue and
 * SetGpsLocation update the stored values and refresh the matching cache entry. Removals and Clear
 * drop cache entries so the next read rescans AllData; replacing AllData directly leaves old
 * cached results in place until ClearCache is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Media.Metadata.Iptc;

namespace Ixviro.Media.Metadata
{
    /// <summary>
    /// Subclasses hold format-specific state; ImageFileMetaData is the one treated as multi-frame,
    /// and its FrameCount sizes the per-frame slots.
    /// </summary>
    public abstract class FileMetaData
    {
        /// <summary>
        /// Key under which the assembled GeoLocation is cached in _concatenatedMetadata; only the
        /// GPS methods use that dictionary.
        /// </summary>
        private const string GpsFullLocation = "GpsCoordinate";

        /// <summary>
        /// Per common property, the value last resolved or written; a stored null records that
        /// nothing was found, so that miss is not rescanned until the entry is cleared.
        /// </summary>
        private readonly IDictionary<MetaCommonProperties, MetadataItemValue> _cachedMetadataValues =
         new Dictionary<MetaCommonProperties, MetadataItemValue>();

        /// <summary>
        /// Holds values built from several stored properties; here only the GPS location, which may
        /// be cached as null.
        /// </summary>
        private readonly IDictionary<string, object> _concatenatedMetadata =
            new Dictionary<string, object>();

        /// <summary>
        /// Internal, so only types in this assembly can derive from it. FileFormat is fixed here
        /// and decides whether GPS writes and removals reach the stored values.
        /// </summary>
        internal FileMetaData(string path, FileFormats fileFormat)
        {
            OriginalPath = path;
            this.FileFormat = fileFormat;
        }        

        public string OriginalPath{ get; private set; }       

        public FileFormats FileFormat { get; private set;}       

        public string Id { get; set;}

        public DateTime CreationDate { get; set;}

        public DateTime LastAccessTime { get; set; }

        /// <summary>
        /// File-level values live in Values, keyed by markup family; per-frame values live in
        /// SubValues, keyed by frame index. Setting this property directly leaves both caches as
        /// they were.
        /// </summary>
        public MetadataValues AllData { get; set; }

        /// <summary>
        /// True when AllData is null or has neither file-level families nor frame slots. Frame
        /// slots count even when they are empty, so after Clear a file with frames is still not
        /// empty.
        /// </summary>
        public bool IsEmpty
        {
            get 
            {
                if(AllData ==null || (AllData.Values.Count ==0 &&
                    AllData.SubValues.Count ==0))
                {
                    return true;
                }                
                else
                {
                    return false;
                }	
            }
        }

        #region Public Methods

        /// <summary>
        /// Returns the resolved item with its definition rather than a string; null when the file
        /// is empty or no stored value maps to the property.
        /// </summary>
        public MetadataItemValue GetMetadataItemValue(MetaCommonProperties property)
        {  
            return GetMetadataValue(property);           
        }

        /// <summary>
        /// Same lookup as GetMetadataItemValue, rendered through ToValueString; null when nothing
        /// is found.
        /// </summary>
        public string GetProperty(MetaCommonProperties property)
        {  
            MetadataItemValue value = GetMetadataValue(property);           
            if(value !=null)
            {
                return value.ToValueString();               
            }
            return null;
        }

        /// <summary>
        /// The parser depends on the markup family of the winning value: IPTC and XMP-IPTC text
        /// goes through Date, and Exif and XMP-Exif text goes through the Exif DateTime type. A
        /// value from any other family, or text that does not parse, gives null.
        /// </summary>
        public DateTime? GetDateProperty(MetaCommonProperties property)
        {  
            MetadataItemValue value = GetMetadataValue(property);
            if(value ==null)
            {
                return null;
            }

           MetaMarkupTypes st = value.Definition.MetadataType;
           DateTime? returnValue = null;

           if(st ==MetaMarkupTypes.Iptc)
            {
                // string.Concat(object) yields the object's text, or an empty string when the
                // stored value is null.
                Date iptcD = new Date(string.Concat(value.Value));
                if(iptcD.IsValid)
                {
                    return iptcD.CurrentDateTime;
                }
            }
            else if(st == MetaMarkupTypes.XmpIptc)
            {
                Date iptcD = new Date(string.Concat(value.Value));
                if(iptcD.IsValid)
                {
                    return iptcD.CurrentDateTime;
                }
            }
            else if(st == MetaMarkupTypes.Exif)
            {
                Ixviro.Media.Metadata.Exif.DateTime iptcD = 
                    new Ixviro.Media.Metadata.Exif.DateTime(string.Concat(value.Value));
                if(iptcD.IsValid)
                {
                    return iptcD.CurrentDateTime;
                }
            }
            else if(st == MetaMarkupTypes.XmpExif)
            {
                Ixviro.Media.Metadata.Exif.DateTime iptcD =
                    new Ixviro.Media.Metadata.Exif.DateTime(string.Concat(value.Value));
                if (iptcD.IsValid)
                {
                    return iptcD.CurrentDateTime;
                }
            }

           // Reached only when no branch returned a valid date, so it is always null here.
           return returnValue;
        }

        /// <summary>
        /// Works like GetDateProperty, but IPTC and XMP-IPTC text is read with Time, while Exif and
        /// XMP-Exif text still goes through the Exif DateTime type.
        /// </summary>
        public DateTime? GetTimeProperty(MetaCommonProperties property)
        {  
            MetadataItemValue value = GetMetadataValue(property);
            if(value ==null)
            {
                return null;
            }  

           MetaMarkupTypes st = value.Definition.MetadataType;
           DateTime? returnValue = null;          

           if(st ==MetaMarkupTypes.Iptc)
            {
                Time iptcD = new Time(string.Concat(value.Value));
                if(iptcD.IsValid)
                {
                    return iptcD.CurrentDateTime;
                }
            }
            else if(st == MetaMarkupTypes.XmpIptc)
            {
                Time iptcD = new Time(string.Concat(value.Value));
                if(iptcD.IsValid)
                {
                    return iptcD.CurrentDateTime;
                }
            }
            else if(st == MetaMarkupTypes.Exif)
            {
                Ixviro.Media.Metadata.Exif.DateTime iptcD = 
                    new Ixviro.Media.Metadata.Exif.DateTime(string.Concat(value.Value));
                if(iptcD.IsValid)
                {
                    return iptcD.CurrentDateTime;
                }
            }
            else if(st == MetaMarkupTypes.XmpExif)
            {
                Ixviro.Media.Metadata.Exif.DateTime iptcD =
                    new Ixviro.Media.Metadata.Exif.DateTime(string.Concat(value.Value));
                if (iptcD.IsValid)
                {
                    return iptcD.CurrentDateTime;
                }
            }           

           return returnValue;            
        }      

        /// <summary>
        /// Builds latitude and longitude from the GPS properties stored anywhere in AllData. The
        /// result, null included, is cached under GpsFullLocation. Later calls return it without
        /// rescanning until SetGpsLocation, RemoveGpsLocation or ClearCache() resets it. An empty
        /// file returns null without caching anything.
        /// </summary>
        public GeoLocation GetGpsLocation()
        {
            if(IsEmpty)
            {
                return null;
            }

            if (_concatenatedMetadata.ContainsKey(GpsFullLocation))
            {
                return _concatenatedMetadata[GpsFullLocation] as
                    GeoLocation;
            }

            // A value is kept only if its definition is one of the GPS definitions. File-level
            // values are gathered before frame values, so when both exist the file-level one comes
            // first and is the one FirstOrDefault picks below.
            IList<MetadataItemDefinition> gpsDefinition=
                MetadataDefinitions.GetGpsPropertyDefinitions();
            IList<MetadataItemValue> gpsValues = 
                new List<MetadataItemValue>();

            foreach (MetaMarkupTypes type in AllData.Values.Keys)
            {

                foreach (MetadataItemValue value in AllData.Values[type])
                {
                    if(gpsDefinition.Contains(value.Definition))
                    {
                        gpsValues.Add(value);
                    }
                }
            }


            if (AllData.SubValues.Count > 0)
            {
                foreach (MetadataValues subType in AllData.SubValues.Values)
                {
                    foreach (KeyValuePair<MetaMarkupTypes, 
                        IList<MetadataItemValue>> pair in subType)
                    {
                        foreach (MetadataItemValue value in pair.Value)
                        {
                            if (gpsDefinition.Contains(value.Definition))
                            {
                                gpsValues.Add(value);
                            }
                        }
                    }
                }
            }

            GeoLocation returnValue = null;

            if (gpsValues.Count > 0)
            {
                try
                {
                    // Each of the four parts takes the first matching value in collection order.
                    MetadataItemValue latitude =
                        gpsValues.Where(a => (MetadataDefinitions.GpsProperties)a.
                            Definition.MetaProperty ==
                            MetadataDefinitions.GpsProperties.Latitude).
                        FirstOrDefault();
                    MetadataItemValue longitude =
                        gpsValues.Where(a => (MetadataDefinitions.GpsProperties)a.
                            Definition.MetaProperty ==
                            MetadataDefinitions.GpsProperties.Longitude).
                        FirstOrDefault();
                    MetadataItemValue latitudeRef =
                        gpsValues.Where(a => (MetadataDefinitions.GpsProperties)a.
                            Definition.MetaProperty ==
                            MetadataDefinitions.GpsProperties.LatitudeRef).
                        FirstOrDefault();
                    MetadataItemValue longitudeRef =
                        gpsValues.Where(a => (MetadataDefinitions.GpsProperties)a.
                            Definition.MetaProperty ==
                            MetadataDefinitions.GpsProperties.LongitudeRef).
                        FirstOrDefault();

                    // Latitude and longitude are both required; a missing reference only leaves
                    // that axis positive.
                    if (latitude != null && longitude != null)
                    {
                        // A value read from a file is a ulong array, one stored by SetGpsLocation
                        // a Coordinate. Any other type throws, the error is caught below, and the
                        // result stays null.
                        Coordinate latitudeCoo =
                        new Coordinate(latitude.Value as ulong[] ??
                            ((Coordinate)latitude.Value).ToArray());
                        Coordinate longitudCoo =
                            new Coordinate(longitude.Value as ulong[] ??
                            ((Coordinate)longitude.Value).ToArray());

                        // The reference is compared case-insensitively, so "s" and "S" both negate
                        // the latitude; a null text is treated as empty and leaves it positive.
                        if (latitudeRef != null &&
                            (latitudeRef.ToValueString() ?? "").ToUpperInvariant() ==
                            "S")
                        {
                            latitudeCoo.IsNegative = true;
                        }

                        if (longitudeRef != null &&
                            (longitudeRef.ToValueString() ?? "").ToUpperInvariant() ==
                            "W")
                        {
                            longitudCoo.IsNegative = true;
                        }

                        returnValue = new GeoLocation(latitudeCoo, longitudCoo);
                    }
                }
                catch (Exception exc)
                {

                    // A failure is logged and the method goes on to cache null.
                    LogManager.LogError("FileMetaData.GetGpsLocation", exc,
                        "FileFormat:");
                }
            }

                       
            // Add cannot collide here, because the key was checked at the start and nothing in
            // between adds it.
            _concatenatedMetadata.Add(GpsFullLocation, returnValue);

            return returnValue;
        }

        /// <summary>
        /// Applies no precedence, unlike GetMetadataValue. Returns every stored value with exactly
        /// this definition: in file scope when isGlobalScope is true, across all frames otherwise.
        /// Gives an empty list when none match. AllData must be non-null.
        /// </summary>
        public IList<MetadataItemValue> GetMetadataValues(bool isGlobalScope, 
            MetadataItemDefinition definition)
        {
            IList<MetadataItemValue> returnValue =
                new List<MetadataItemValue>();

            if (isGlobalScope)
            {
                if (AllData.Values.Count > 0)
                {
                    foreach (IList<MetadataItemValue> valueList in
                        AllData.Values.Values)
                    {
                        foreach (MetadataItemValue value in valueList)
                        {
                            if (value.Definition == definition)
                            {
                                returnValue.Add(value);
                            }
                        }
                    }
                }
            }
            else
            {                
                if (AllData.SubValues.Count > 0)
                {
                    foreach (MetadataValues subType in AllData.SubValues.Values)
                    {
                        foreach (KeyValuePair<MetaMarkupTypes, IList<MetadataItemValue>> pair in subType)
                        {
                            foreach (MetadataItemValue value in pair.Value)
                            {
                                if (value.Definition == definition)
                                {
                                    returnValue.Add(value);
                                }
                            }
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Caches the new location first, so GetGpsLocation returns it even for formats other than
        /// JPEG, where nothing else is stored. For JPEG, each GPS definition is written in turn
        /// through SetMetadataValue with frame index 0. A failed write is logged and the remaining
        /// definitions are still written.
        /// </summary>
        public void SetGpsLocation(GeoLocation location)
        {
            if(location ==null)
            {
                // A null location means the position is removed.
                RemoveGpsLocation();
                return;
            }

            if(_concatenatedMetadata.ContainsKey(GpsFullLocation))
            {
                _concatenatedMetadata.Remove(GpsFullLocation);                
            }

            _concatenatedMetadata.Add(GpsFullLocation, location);


            if (this.FileFormat != FileFormats.Jpeg)
            {
                return;
            }

            // The position is split into degrees, minutes and seconds once and reused for every
            // definition.
            GeoLocation.DegreesMinutesSeconds degMinSec = 
                location.ToDegreesMinutesSeconds();
            
            IEnumerator<MetadataItemDefinition> definitions =
               MetadataDefinitions.GetGpsPropertyDefinitions().GetEnumerator();

            object value = null;
            try
            {
                while (definitions.MoveNext())
                {
                    MetadataItemDefinition definition = definitions.Current;
                    // Reset for each definition, so a definition not handled by the switch is
                    // written with a null value.
                    value = null;

                    switch ((MetadataDefinitions.GpsProperties)
                    definition.MetaProperty)
                    {
                        case (MetadataDefinitions.GpsProperties.Longitude):
                            // Degrees are stored as an absolute value; the sign is carried by the
                            // reference written for LongitudeRef or LatitudeRef.
                            value = new Coordinate
                            ((double)Math.Abs(
                                degMinSec.LongitudeDegrees),
                                degMinSec.LongitudeMinutes,
                                degMinSec.LongitudeSeconds); break;

                        case (MetadataDefinitions.GpsProperties.Latitude):
                            value = new Coordinate
                            ((double)Math.Abs(
                                degMinSec.LatitudeDegrees),
                                degMinSec.LatitudeMinutes,
                                degMinSec.LatitudeSeconds); break;

                        case (MetadataDefinitions.GpsProperties.LatitudeRef):

                            // A negative position gives south or west, and zero or positive
                            // gives north or east. Example: -33 degrees is written as 33 with the
                            // reference "S"; below one degree the degrees alone are a negative zero.
                            if (location.ToLongitudeLatitude().Latitude < 0)
                            {
                                value = "S";
                            }
                            else
                            {
                                value = "N";
                            }

                            break;

                        case (MetadataDefinitions.GpsProperties.LongitudeRef):

                            // Same rule as latitude: below zero gives "W", otherwise "E".
                            if (location.ToLongitudeLatitude().Longitude < 0)
                            {
                                value = "W";
                            }
                            else
                            {
                                value = "E";
                            }

                            break;
                    }
                    try
                    {
                        // Frame index 0 writes into frame 0's slot on an ImageFileMetaData and
                        // into the file-level values on any other subclass.
                        this.SetMetadataValue
                            (0,
                            new MetadataItemValue()
                        {
                            Definition = definition,
                            Value = value
                        });
                    }
                    catch (Exception exc)
                    {
                        LogManager.LogError("FileMetaData.SetGpsLocation",
                            exc, string.Format
                            ("Value:{0}, Property:{1}, File:{2}",
                            value, definition.MetaProperty, this.OriginalPath));
                    }
                }
            }
            finally
            {
                // The enumerator is disposed whether the loop ends normally or throws.
                if (definitions != null)
                {
                    definitions.Dispose();
                }
            }   
        }

        /// <summary>
        /// Drops the cached location so the next GetGpsLocation rescans. Stored GPS values are
        /// removed only for JPEG files and only from frames. RemoveMetadata does nothing at frame
        /// scope unless this is an ImageFileMetaData, and file-level GPS values stay, so that
        /// rescan can find them again.
        /// </summary>
        public void RemoveGpsLocation()
        {            
            _concatenatedMetadata.Remove(GpsFullLocation);

            if (this.FileFormat != FileFormats.Jpeg)
            {
                return;
            }

            IEnumerator< MetadataItemDefinition> definitions =
                MetadataDefinitions.GetGpsPropertyDefinitions().GetEnumerator();

            try
            {
                while (definitions.MoveNext())
                {
                    MetadataItemDefinition definition = definitions.Current;

                    // false selects frame scope. RemoveMetadata removes only the values of this
                    // GPS definition in each frame.
                    RemoveMetadata(false, definition);
                }
            }
            finally
            {
                if (definitions != null)
                {
                    definitions.Dispose();
                }
            }            
        }

        /// <summary>
        /// Adds or updates one value. With a frame index on an ImageFileMetaData it goes to that
        /// frame; otherwise, including a null index or a subclass without frames, it goes to the
        /// file level. Within the chosen level, the list for the value's markup family is found or
        /// created. An existing entry with the same definition has its Value replaced; otherwise
        /// the item is appended.
        /// </summary>
        public void SetMetadataValue(int? frameIndex, MetadataItemValue value)
        {
            MetadataItemValue storedValue;
            ImageFileMetaData fileAsImage = null;

            // Created on the first write, so writes work on a file that had no metadata.
            if(AllData ==null)
            {
                AllData = new MetadataValues();
            }

            if (frameIndex.HasValue)
            {
                fileAsImage = this as ImageFileMetaData;
            }

            #region NotMultulFrame
            if(fileAsImage==null)
            {
                if(AllData.Values.Count ==0)
                {
                    AllData.Values.Add(value.Definition.MetadataType, 
                            new List<MetadataItemValue>() {value});
                }
                else
                {
                    if (AllData.Values.ContainsKey(value.Definition.MetadataType))
                    {                        
                        storedValue = AllData.Values[value.Definition.MetadataType].
                            FirstOrDefault
                        (
                          definitionMatch
                          => definitionMatch.Definition == value.Definition
                        );

                        // Only Value is copied; the stored item object stays in the list and the
                        // caller's item is not added.
                        if (storedValue != null)
                        {
                            storedValue.Value = value.Value;
                        }                            

                        else
                        {
                            AllData.Values[value.Definition.MetadataType].
                           Add(value);
                        }
                    }
                    else
                    {
                        AllData.Values.Add(value.Definition.MetadataType, 
                            new List<MetadataItemValue>() {value});
                    }
                }

                
            }
            #endregion

            #region MultiFrame
            else
            {
                // Frame slots are filled up to FrameCount, with keys continuing from the current
                // slot count. Example: FrameCount 3 and no slots adds keys 0, 1 and 2; with 3
                // slots nothing is added. Slots are never removed here.
                if (AllData.SubValues.Count != fileAsImage.FrameCount)
                {
                    int loopCount = AllData.SubValues.Count;

                    while (loopCount < fileAsImage.FrameCount)
                    {
                        AllData.SubValues.Add(loopCount, new MetadataValues());
                        loopCount++;                        
                    }                        
                }         

                // An index at or past the slot count stores nothing. Example: with 3 slots, index
                // 2 is written and index 3 is skipped.
                if (frameIndex.Value < AllData.SubValues.Count)
                {
                    MetadataValues frameData = AllData.SubValues[frameIndex.Value];

                    if (frameData.Values.Count == 0)
                    {
                        frameData.Values.Add(value.Definition.MetadataType,
                                new List<MetadataItemValue>() { value });
                    }
                    else
                    {
                        if (frameData.Values.ContainsKey(value.Definition.MetadataType))
                        {
                            storedValue = frameData.Values[value.Definition.MetadataType].
                                FirstOrDefault
                            (
                              definitionMatch
                              => definitionMatch.Definition == value.Definition
                            );

                            if (storedValue != null)
                            {
                                storedValue.Value = value.Value;
                            }

                            else
                            {
                                frameData.Values[value.Definition.MetadataType].
                               Add(value);
                            }
                        }
                        else
                        {
                            frameData.Values.Add(value.Definition.MetadataType,
                                new List<MetadataItemValue>() { value });
                        }
                    }
                }
                                
            }
            #endregion

            // The cache entry is replaced with the written item, so the next read of this common
            // property returns it directly instead of applying precedence across families.
            ClearCache(value.Definition.CommonProperty);
            SetInCache(value.Definition.CommonProperty, value);           
        }

        /// <summary>
        /// Removes every value with this definition and then drops the cached entry for its common
        /// property. With isGlobalScope true it removes at file level; otherwise it removes from
        /// each frame. A null AllData returns at once.
        /// </summary>
        public void RemoveMetadata(bool isGlobalScope, 
            MetadataItemDefinition definition)
        {
            if (AllData == null)
            {
                return;
            }

            if (isGlobalScope)
            {
                // Global removal drops only this definition's values from its markup family's
                // list; other properties of that family are kept.
                if (AllData.Values.ContainsKey(definition.MetadataType))
                {
                    RemoveDefinitionValues(AllData.Values[definition.MetadataType], definition);
                }
            }
            else
            {
                // Frame scope applies only to ImageFileMetaData; for other subclasses the method
                // returns before clearing the cache.
                if (!(this is ImageFileMetaData))
                {
                    return;
                }

                foreach (MetadataValues subType in AllData.SubValues.Values)
                {
                    if (subType.Values.ContainsKey(definition.MetadataType))
                    {
                        RemoveDefinitionValues(subType.Values[definition.MetadataType], definition);
                    }
                }
            }

            ClearCache(definition.CommonProperty);
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift indexes not yet visited. Example: with
        /// matches at 1 and 2 in a three-item list, 2 is removed and then 1, leaving item 0. An
        /// empty list skips the loop.
        /// </summary>
        private static void RemoveDefinitionValues(IList<MetadataItemValue> values,
            MetadataItemDefinition definition)
        {
            for (int i = values.Count - 1; i >= 0; i--)
            {
                if (values[i].Definition == definition)
                {
                    values.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Text rendering of all file-level values and frames, built by the private overload under
        /// the &lt;Metadata&gt; label.
        /// </summary>
        public string DumpData()
        {
            return DumpData(null, AllData);
        }
        
        /// <summary>
        /// FileMode.Create replaces an existing file or creates a new one; both streams are closed
        /// when the write ends, even on error.
        /// </summary>
        public void DumpData(string filepath)
        {
            using (FileStream fs = new FileStream(filepath, FileMode.Create, 
                FileAccess.Write))
            {
                using (StreamWriter sW = new StreamWriter(fs))
                {
                    sW.Write(DumpData());
                }
            }
        }

        #endregion

        #region Cache Metadata Values
        /// <summary>
        /// Gets from cache map.
        /// </summary>
        private MetadataItemValue GetMetadataValue(MetaCommonProperties property)
        {
            // Returns a cached entry when present. Otherwise collects every stored value mapped to
            // the property, file level first and then each frame. One match is returned as is.
            // With several, the one whose markup family ranks highest in GetPrecedenceValue wins;
            // on a tie the earlier-collected one wins. The outcome, null included, is cached; an
            // exception is logged and null is cached.
            if(IsEmpty)
            {
                return null;
            }

            MetadataItemValue returnValue;
            
            // TryGetValue succeeds for a cached null as well, so a property already found missing
            // returns null without a scan.
            if (_cachedMetadataValues.TryGetValue(property, out returnValue))
            {
                return returnValue;
            }


            MetadataDefinitions.GetPropertyDefinitions(property);
            List<MetadataItemValue> listServed = new List<MetadataItemValue>();

            try
            {
              
                    if (AllData.Values.Count > 0)
                    {
                        foreach(MetaMarkupTypes value in AllData.Values.Keys)
                        {
                            foreach (MetadataItemValue valueMatch in AllData.Values[value])
                            {
                                if (valueMatch.Definition.CommonProperty == property)
                                {
                                    listServed.Add(valueMatch);
                                }
                            }
                        }
                    }

                    if (AllData.SubValues.Count > 0)
                    {
                        foreach (MetadataValues subType in AllData.SubValues.Values)
                        {
                            foreach (KeyValuePair<MetaMarkupTypes, 
                                IList<MetadataItemValue>> 
                                value in subType)
                            {
                                foreach (MetadataItemValue valueMatch in value.Value)
                                {
                                    if (valueMatch.Definition.CommonProperty == property)
                                    {
                                        listServed.Add(valueMatch);                                       
                                    }
                                }
                            }
                        }
                    }

                returnValue = null;

                if (listServed.Count == 1)
                {
                    returnValue = listServed[0];
                }
                else if (listServed.Count > 1)
                {
                    // OrderByDescending is a stable sort, so equal ranks keep collection order.
                    // Example: Exif ranks 1 and XmpExif ranks 6, so the XmpExif value is returned.
                    returnValue =
                        listServed.OrderByDescending(
                            a => GetPrecedenceValue(property, 
                            a.Definition.MetadataType)).FirstOrDefault();
                }
              
            }
            catch (Exception exc)
            {
                LogManager.LogError("FileData.GetMetadataValue:", exc,
                    "Property:" + property);
            }

            this.SetInCache(property, returnValue);
            return returnValue;
            
        }

        /// <summary>
        /// Gives the rank used to choose among values of one property; a higher number wins. Listed
        /// families rank by list position, 0 to 11. A family not in the list gets 12 - (-1) + 1 =
        /// 14, above every listed one. The property argument does not affect the result.
        /// </summary>
        private int GetPrecedenceValue(MetaCommonProperties property, 
            MetaMarkupTypes mType)
        {
            IList<MetaMarkupTypes> namespaceOrder =
                new List<MetaMarkupTypes>()
                {
                    MetaMarkupTypes.MetadataPoliciesProperties,
                    MetaMarkupTypes.Exif,
                    MetaMarkupTypes.Iptc,
                    MetaMarkupTypes.XmpCore,
                    MetaMarkupTypes.XmpDublinCore,
                    MetaMarkupTypes.XmpIptc,
                    MetaMarkupTypes.XmpExif,
                    MetaMarkupTypes.XmpPhotoshop,
                    MetaMarkupTypes.XmpMediaManagement,
                    MetaMarkupTypes.XmpDynamicMedia,
                    MetaMarkupTypes.XmpDicom,
                    MetaMarkupTypes.XmpRights
                };

            
            int returnValue = namespaceOrder.IndexOf(mType);

            if(returnValue >=0)
            {
                return returnValue;
            }
            else
            {
                return namespaceOrder.Count -  namespaceOrder.IndexOf(mType)+1;
            }
        }      

        /// <summary>
        /// Frame slots are kept and only emptied, so frame indices stay valid. The caches are
        /// cleared here as well.
        /// </summary>
        public void Clear()
        {
            
            if(AllData ==null)
            {
                return;
            }

            // File-level families are removed entirely.
            AllData.Values.Clear();

            foreach(KeyValuePair<int, MetadataValues> sub in AllData.SubValues)           
            {
                sub.Value.Values.Clear();
            }

            // Both caches are cleared, including the cached GPS location.
            ClearCache();
        }

        /// <summary>
        /// Drops every cached property value and the cached GPS location; stored data is unchanged.
        /// </summary>
        public void ClearCache()
        {            
            _cachedMetadataValues.Clear();
            _concatenatedMetadata.Clear();
        }

        /// <summary>
        /// Only the per-property entry is dropped: both branches have that effect, and a missing
        /// key is left alone. The GPS location cache is not touched, so writing a GPS property
        /// through SetMetadataValue does not refresh what GetGpsLocation returns.
        /// </summary>
        public void ClearCache(MetaCommonProperties property)
        {
            if (property == MetaCommonProperties.Title)
            {
                this._cachedMetadataValues.Remove(property);
                return;
            }

            if (_cachedMetadataValues.ContainsKey(property))
            {
                _cachedMetadataValues.Remove(property);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Adds or overwrites the entry. A null value is stored too and is later served as a cached
        /// miss.
        /// </summary>
        protected void SetInCache(MetaCommonProperties property, 
            MetadataItemValue value)
        {
            if (_cachedMetadataValues.ContainsKey(property))
            {
                _cachedMetadataValues[property] = value;
            }            
            else
            {
                _cachedMetadataValues.Add(property, value);
            }
            
        } 

        #endregion

        /// <summary>
        /// Writes the label, then each markup family with its values rendered through ToString by
        /// AppendFormat, then recurses into each frame with its index as the label. A null or empty
        /// label becomes &lt;Metadata&gt;, and a null values object yields just the label.
        /// </summary>
        private string DumpData(string name, MetadataValues values)
        {
            StringBuilder sB = new StringBuilder();

            if (string.IsNullOrEmpty(name))
            {
                name = @"<Metadata>";
            }

            sB.Append(name);

            if (values != null)
            {
                sB.Append(@"<MetadataValues>");

                foreach (KeyValuePair<MetaMarkupTypes, IList<MetadataItemValue>> typedCol
                    in values.Values)
                {
                    sB.AppendFormat("<Metadata Type>{0}",typedCol.Key);
                    foreach (MetadataItemValue val in typedCol.Value)
                    {
                        sB.AppendFormat("<MetaValue>{0}</MetaValue>", val);
                    }
                    sB.AppendFormat("</Metadata Type>", typedCol.Key);
                }

                foreach (KeyValuePair<int, MetadataValues> sub in values.SubValues)
                {
                    sB.Append(DumpData(string.Format("{0}", sub.Key), 
                        sub.Value));
                }
            }

            return sB.ToString();
        }
    }
}
