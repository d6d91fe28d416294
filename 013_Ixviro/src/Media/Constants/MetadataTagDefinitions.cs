namespace Ixviro.Media.Constants
{
    /// <summary>
    /// Text formats under which each metadata markup stores dates and times (see
    /// MetadataDefinitions.GetConceptualDataSerializationFormat). Exif and Xmp follow the Exif
    /// "yyyy:MM:dd HH:mm:ss" form, Gps its date stamp, Iptc its "yyyyMMdd" and "HHmmsszzz" fields.
    /// </summary>
    public static class MetadataTagDefinitions
    {
        public const string ExifDateFormat = "yyyy:MM:dd";
        public const string ExifTimeFormat = "HH:mm:ss";
        public const string ExifDateTimeFormat = "yyyy:MM:dd HH:mm:ss";

        public const string GpsDateFormat = "yyyy:MM:dd";
        public const string GpsTimeFormat = "HH:mm:ss";
        public const string GpsDateTimeFormat = "yyyy:MM:dd HH:mm:ss";

        public const string XmpIptc_DateFormat = "yyyyMMdd";
        public const string XmpIptc_TimeFormat = "HHmmsszzz";
        public const string XmpIptc_DateTimeFormat = "yyyyMMddHHmmsszzz";
    }
}
