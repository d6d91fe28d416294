namespace Ixviro.Media.Metadata
{
    /// <summary>
    /// Properties shared by several metadata markups (Exif, Iptc, Xmp, ...). A definition's
    /// CommonProperty names the shared meaning of its field; None marks a field with no shared
    /// counterpart.
    /// </summary>
    public enum MetaCommonProperties
    {
        None = 0,
        ApplicationName,
        Album,
        AlbumArtist,
        Aperture,
        Artist,
        Author,
        Authors,
        CameraMaker,
        CameraModel,
        CameraOwnerName,
        CameraSerialNumber,
        Comment,
        Comments,
        Copyright,
        CreationDateTime,
        Date,
        DateCreated,
        DateDigitized,
        DateModified,
        DateTaken,
        DateTime,
        DateTimeOriginal,
        Description,
        EncodingDate,
        ExposureTime,
        Flash,
        FNumber,
        FocalLength,
        Genre,
        GpsLatitude,
        GpsLatitudeRef,
        GpsLocation,
        GpsLongitude,
        GpsLongitudeRef,
        ImageDescription,
        IsoSpeed,
        Keywords,
        LastAccessDate,
        LastModificationTime,
        LastModifyDate,
        Lens,
        LensMake,
        LensMaker,
        LensManufacturer,
        LensModel,
        LensSerialNumber,
        MakerNote,
        Manufacturer,
        ModelCode,
        ModelDescription,
        ProductName,
        ProductVersion,
        Rating,
        RatingPercent,
        Software,
        Subject,
        Tags,
        Title,
        XResolution,
        YResolution,
        Year
    }

    /// <summary>
    /// The metadata markups (blocks) a file can carry. Each one has its own property enum in
    /// MetadataDefinitions.
    /// </summary>
    public enum MetaMarkupTypes
    {
        Exif,
        Gif,
        Gps,
        Iptc,
        tEXt,

        XmpCore,
        XmpDublinCore,
        XmpExif,
        XmpDicom,
        XmpIptc,

        XmpDynamicMedia,
        XmpMediaManagement,
        XmpMicrosoft,
        XmpPhotoshop,
        XmpRights,

        MetadataPoliciesProperties
    }

    /// <summary>
    /// The kind of value a common property holds, which decides how MetadataSerializer writes,
    /// reads and labels it.
    /// </summary>
    public enum MetaCommonDataTypes
    {
        String = 0,
        DateTime,
        Keywords,
        Rating,
        GpsLocation,
        ValueList,

        // The names other callers give the same kinds of value: 007's MetadataReferential, the
        // live editor's metadata view and view model.
        SingleString = String,
        Str = String,
        Text = String,
        DateITem = DateTime,
        SetStrings = Keywords,
        Array = Keywords,
        Int = Keywords,
        ByteValue = Rating,
        Double = Rating,
        GPSCoordinates = GpsLocation
    }

    /// <summary>
    /// The part of a moment a value holds, used to pick a markup's serialization format.
    /// </summary>
    public enum MetaConceptualDataTypes
    {
        Date,
        Time,
        DateTime
    }

    /// <summary>
    /// Values of the Exif Orientation tag (274). Rotate* names say how far the picture must turn to
    /// stand upright; the Landscape/Portrait names are the same values seen from the camera.
    /// </summary>
    public enum ExifOrientations : ushort
    {
        None = 0,
        Rotate180 = 3,
        LandscapeMirrored = 3,
        Rotate90 = 6,
        PortraitNormal = 6,
        Rotate270 = 8,
        PortraitMirrored = 8
    }
}
