/*
 * Fills, in the static constructor, the lookup tables of MetadataDefinitions: the file formats
 * that carry each markup, the value kind of the common properties that are not plain strings, and
 * one MetadataItemDefinition per property of every markup. Each row calls a small helper (Exif,
 * Gps, Iptc, Gif, Png, Policy or one of the local XMP helpers). The helper builds the WIC query
 * from a fixed prefix plus the row's tag number or name and passes it to Item, which creates the
 * typed definition the helper adds to its markup's dictionary. _metaGroups holds those same
 * dictionary objects, so rows added after it is filled still show through it. Every table is
 * filled with Dictionary.Add, so a second row for one key throws inside the type initializer, and
 * every later use of the class then fails with a TypeInitializationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using Ixviro.Core.Enums;
using Ixviro.Media.Metadata.Exif;
using Ixviro.Media.Metadata.Gps;

namespace Ixviro.Media.Metadata
{
    /// <summary>
    /// The definition tables: for each markup the formats that carry it, and for each property its
    /// WIC metadata query, value type and common property.
    /// </summary>
    /// <remarks>
    /// A definition holds one query, and the queries are those of a JPEG frame (/app1/ifd,
    /// /app13/irb/8bimiptc/iptc, /xmp); the policy names (System.*) are resolved by WIC for every
    /// format that has them. Values come as WIC hands them: rationals packed in a ulong (URational,
    /// SRational), GPS coordinates as three rationals (Coordinate), XMP values as text, XMP bags
    /// and sequences as string[], XMP structures as IDictionary&lt;string, object&gt;. Fields of
    /// the items of an XMP array (History, Ingredients, Markers, ...) have no single query and get
    /// no definition; nor do the IPTC datasets of no standard record (Prefs, ClassifyState,
    /// SimilarityIndex, DocumentNotes, DocumentHistory, ExifCameraInfo, CatalogSets) and
    /// XmpExif.MakerNote.
    /// </remarks>
    public static partial class MetadataDefinitions
    {
        /// <summary>
        /// First IFD of the JPEG APP1 segment. Exif appends "/{ushort=tag}" to whichever IFD path a
        /// row names, so Make (tag 271) becomes the query "/app1/ifd/{ushort=271}".
        /// </summary>
        private const string Ifd0 = "/app1/ifd";
        /// <summary>
        /// The Exif sub-IFD, one step below IFD0 in the query path. Some tag numbers occur both
        /// here and in IFD0 (33434, 33437, 36867), so for those rows only the path, not TagId,
        /// tells them apart.
        /// </summary>
        private const string ExifIfd = "/app1/ifd/exif";
        /// <summary>
        /// The Interoperability IFD, one level below the Exif IFD. Its small tag numbers (1, 2,
        /// 4096 to 4098) mean something only inside this path; InteroperabilityIndex reads as
        /// "/app1/ifd/exif/interop/{ushort=1}".
        /// </summary>
        private const string InteropIfd = "/app1/ifd/exif/interop";
        /// <summary>
        /// The GPS IFD. Gps takes no IFD argument and always prefixes this path, so every GPS row
        /// lies here: Latitude (tag 2) becomes "/app1/ifd/gps/{ushort=2}".
        /// </summary>
        private const string GpsIfd = "/app1/ifd/gps";
        /// <summary>
        /// Unlike the IFD paths this one ends with a slash, because Iptc appends the dataset name
        /// directly: "Keywords" becomes "/app13/irb/8bimiptc/iptc/Keywords". Without the slash the
        /// block path and the dataset name would run together into one step.
        /// </summary>
        private const string IptcBlock = "/app13/irb/8bimiptc/iptc/";

        /// <summary>
        /// Short alias used as the default common property of every row helper, so a row that names
        /// none is linked to no shared meaning.
        /// </summary>
        private const MetaCommonProperties None = MetaCommonProperties.None;
        /// <summary>
        /// Default conceptual type of Item and of each row helper. A row that holds no moment at
        /// all, such as ImageWidth, still carries OnDate, so a ConceptualDataType of Date does not
        /// by itself show that a field holds a date; the row's common property or an explicit
        /// argument says that.
        /// </summary>
        private const MetaConceptualDataTypes OnDate = MetaConceptualDataTypes.Date;
        /// <summary>
        /// Marks rows that hold only a time of day: the GPS TimeStamp and the IPTC Time* datasets.
        /// </summary>
        private const MetaConceptualDataTypes OnTime = MetaConceptualDataTypes.Time;
        /// <summary>
        /// Marks rows that hold a full date and time, such as the Exif date strings, the XMP dates
        /// and the PNG creation time.
        /// </summary>
        private const MetaConceptualDataTypes OnDateTime = MetaConceptualDataTypes.DateTime;

        /// <summary>
        /// Runs once, before the first use of any static member of MetadataDefinitions, so every
        /// lookup sees complete tables. The dictionaries are created before any row because each
        /// row helper adds straight into them.
        /// </summary>
        static MetadataDefinitions()
        {
            // Markup to the list of file formats that can carry it. Several entries below share
            // one list object.
            _metadataMarkupSupport = new Dictionary<MetaMarkupTypes, IList<FileFormats>>();
            // Common property to its value kind; only the kinds other than plain string get an
            // entry here.
            _metadataCommonItems = new Dictionary<MetaCommonProperties, MetaCommonDataTypes>();
            // Markup to its property dictionary. The value type is the non-generic IEnumerable
            // because each dictionary has a different key enum; enumerating one yields its
            // KeyValuePair entries as objects, which a reader has to cast.
            _metaGroups = new Dictionary<MetaMarkupTypes, IEnumerable>();

            // One dictionary for the IFD0, Exif IFD and Interoperability IFD rows, keyed by
            // ExifProperties; which IFD a row comes from lives only in its Query.
            _exifItems = new Dictionary<ExifProperties, MetadataItemDefinition>();
            // GPS IFD rows, keyed by GpsProperties; each row's TagId equals its tag number.
            _gpsItems = new Dictionary<GpsProperties, MetadataItemDefinition>();
            // IPTC dataset rows. They keep TagId 0 because Iptc passes no tag; the dataset name in
            // the query is what identifies them.
            _iptcItems = new Dictionary<IptcProperties, MetadataItemDefinition>();
            // GIF rows of both the screen-level blocks and the per-frame blocks, told apart by
            // IsFrameProperty.
            _gifItems = new Dictionary<GifProperties, MetadataItemDefinition>();
            // PNG chunk rows. All of them, gAMA, cHRM, tIME and the others included, are filed
            // under the tEXt markup by Png.
            _pngItems = new Dictionary<PngProperties, MetadataItemDefinition>();
            // Policy rows, whose Query is a System.* property name rather than a path.
            _metadataPoliciesItems = new Dictionary<MetadataPoliciesProperties, MetadataItemDefinition>();
            // First of ten XMP dictionaries, one per Xmp* markup; the local helpers in the XMP
            // region fill them.
            _xmpCoreItems = new Dictionary<XmpCore, MetadataItemDefinition>();
            _xmpDublinCoreItems = new Dictionary<XmpDublinCore, MetadataItemDefinition>();
            // Also receives the aux: and crs: rows, since the Photoshop helper adds those schemas
            // as well as photoshop:.
            _xmpPhotoshopItems = new Dictionary<XmpPhotoshop, MetadataItemDefinition>();
            _xmpExifItems = new Dictionary<XmpExif, MetadataItemDefinition>();
            _xmpDicomItems = new Dictionary<XmpDicom, MetadataItemDefinition>();
            // Receives both the Iptc4xmpCore: and the Iptc4xmpExt: rows, under the single XmpIptc
            // markup.
            _xmpIptcItems = new Dictionary<XmpIptc, MetadataItemDefinition>();
            _xmpDynamicMediaItems = new Dictionary<XmpDynamicMedia, MetadataItemDefinition>();
            // Its rows always link the common property None, since Managed takes no common
            // argument.
            _xmpMediaManagementItems = new Dictionary<XmpMediaManagement, MetadataItemDefinition>();
            _xmpMicrosoftItems = new Dictionary<XmpMicrosoft, MetadataItemDefinition>();
            // Its rows carry neither a common property nor a conceptual type of their own, since
            // Rights passes neither.
            _xmpRightsItems = new Dictionary<XmpRights, MetadataItemDefinition>();

            #region Formats of each markup, groups, common data types

            // Listed in the order of MetaMarkupTypes, so the policies come last and, written last,
            // have the final word over the markups they stand for.
            var exifFormats = new List<FileFormats> { FileFormats.Jpeg, FileFormats.Tiff };
            // One list object shared by all ten XMP markups; it differs from exifFormats only by
            // adding Gif. Changing it through one XMP entry changes it for all ten.
            var xmpFormats = new List<FileFormats> { FileFormats.Jpeg, FileFormats.Tiff, FileFormats.Gif };
            // exifFormats is stored as the same list object for Exif, Gps and Iptc, so an edit
            // made through any one of these entries is seen by the other two.
            _metadataMarkupSupport.Add(MetaMarkupTypes.Exif, exifFormats);
            // Gif metadata is listed for GIF files alone.
            _metadataMarkupSupport.Add(MetaMarkupTypes.Gif, new List<FileFormats> { FileFormats.Gif });
            // The GPS IFD lives inside the Exif segment, hence the same JPEG and TIFF list object.
            _metadataMarkupSupport.Add(MetaMarkupTypes.Gps, exifFormats);
            // IPTC shares the Exif list, so it is listed for JPEG and TIFF but not for GIF or PNG.
            _metadataMarkupSupport.Add(MetaMarkupTypes.Iptc, exifFormats);
            // The tEXt markup stands for every PNG row, whatever its chunk, so PNG is its only
            // format.
            _metadataMarkupSupport.Add(MetaMarkupTypes.tEXt, new List<FileFormats> { FileFormats.Png });
            // The XMP markups are named one by one here, so a new Xmp* value in MetaMarkupTypes
            // gets no entry in this table unless it is added to this array.
            foreach (var xmp in new[] { MetaMarkupTypes.XmpCore, MetaMarkupTypes.XmpDublinCore, MetaMarkupTypes.XmpExif, MetaMarkupTypes.XmpDicom, MetaMarkupTypes.XmpIptc, MetaMarkupTypes.XmpDynamicMedia, MetaMarkupTypes.XmpMediaManagement, MetaMarkupTypes.XmpMicrosoft, MetaMarkupTypes.XmpPhotoshop, MetaMarkupTypes.XmpRights })
                _metadataMarkupSupport.Add(xmp, xmpFormats);
            // A list of its own: JPEG, TIFF and PNG, but not GIF.
            _metadataMarkupSupport.Add(MetaMarkupTypes.MetadataPoliciesProperties, new List<FileFormats> { FileFormats.Jpeg, FileFormats.Tiff, FileFormats.Png });

            // The group entries point at dictionaries that are still empty at this point; the rows
            // added further down show through these same objects.
            _metaGroups.Add(MetaMarkupTypes.Exif, _exifItems);
            _metaGroups.Add(MetaMarkupTypes.Gif, _gifItems);
            _metaGroups.Add(MetaMarkupTypes.Gps, _gpsItems);
            _metaGroups.Add(MetaMarkupTypes.Iptc, _iptcItems);
            // The tEXt group is the PNG dictionary, matching the markup Png gives every row.
            _metaGroups.Add(MetaMarkupTypes.tEXt, _pngItems);
            _metaGroups.Add(MetaMarkupTypes.XmpCore, _xmpCoreItems);
            _metaGroups.Add(MetaMarkupTypes.XmpDublinCore, _xmpDublinCoreItems);
            _metaGroups.Add(MetaMarkupTypes.XmpExif, _xmpExifItems);
            _metaGroups.Add(MetaMarkupTypes.XmpDicom, _xmpDicomItems);
            _metaGroups.Add(MetaMarkupTypes.XmpIptc, _xmpIptcItems);
            _metaGroups.Add(MetaMarkupTypes.XmpDynamicMedia, _xmpDynamicMediaItems);
            _metaGroups.Add(MetaMarkupTypes.XmpMediaManagement, _xmpMediaManagementItems);
            _metaGroups.Add(MetaMarkupTypes.XmpMicrosoft, _xmpMicrosoftItems);
            _metaGroups.Add(MetaMarkupTypes.XmpPhotoshop, _xmpPhotoshopItems);
            _metaGroups.Add(MetaMarkupTypes.XmpRights, _xmpRightsItems);
            // After this call every MetaMarkupTypes value, sixteen in all, has a group, added in
            // enum order.
            _metaGroups.Add(MetaMarkupTypes.MetadataPoliciesProperties, _metadataPoliciesItems);

            // Every other common property holds a plain string (GetMetaCommonDataTypes' default).
            foreach (var date in new[] { MetaCommonProperties.CreationDateTime, MetaCommonProperties.Date, MetaCommonProperties.DateCreated, MetaCommonProperties.DateDigitized, MetaCommonProperties.DateModified, MetaCommonProperties.DateTaken, MetaCommonProperties.DateTime, MetaCommonProperties.DateTimeOriginal, MetaCommonProperties.EncodingDate, MetaCommonProperties.LastAccessDate, MetaCommonProperties.LastModificationTime, MetaCommonProperties.LastModifyDate })
                _metadataCommonItems.Add(date, MetaCommonDataTypes.DateTime);
            // Author and Authors join Keywords and Tags as list kinds, so every row linked to
            // Author (Exif Artist and XPAuthor, IPTC By-line, dc:creator, PNG Author,
            // System.Author) has the Keywords kind even where its T is a single string.
            foreach (var list in new[] { MetaCommonProperties.Author, MetaCommonProperties.Authors, MetaCommonProperties.Keywords, MetaCommonProperties.Tags })
                _metadataCommonItems.Add(list, MetaCommonDataTypes.Keywords);
            // Rating and RatingPercent share one kind although the rows linked to them count on
            // different scales (System.SimpleRating against System.Rating, Exif tag 18246 against
            // 18249).
            _metadataCommonItems.Add(MetaCommonProperties.Rating, MetaCommonDataTypes.Rating);
            // The scale is not part of the kind; a reader must take it from the property itself.
            _metadataCommonItems.Add(MetaCommonProperties.RatingPercent, MetaCommonDataTypes.Rating);
            // GpsLocation is the only common property of the GpsLocation kind; GpsLatitude,
            // GpsLongitude and their Ref properties have no entry and so take the string default.
            _metadataCommonItems.Add(MetaCommonProperties.GpsLocation, MetaCommonDataTypes.GpsLocation);

            #endregion

            #region Exif (TIFF 6, TIFF/EP, Exif 2.3 and DNG tags)

            // IFD0
            Exif<string>(ExifProperties.ProcessingSoftware, Ifd0, 11);
            // T is the type the definition expects for the value and the tag is the decimal Exif
            // tag number: this row's query is "/app1/ifd/{ushort=254}", with TagId 254, no common
            // property and the default OnDate.
            Exif<uint>(ExifProperties.NewSubfileType, Ifd0, 254);
            Exif<ushort>(ExifProperties.SubfileType, Ifd0, 255);
            // The IFD0 size rows; the Exif IFD's PixelXDimension and PixelYDimension are separate
            // rows with keys of their own.
            Exif<uint>(ExifProperties.ImageWidth, Ifd0, 256);
            Exif<uint>(ExifProperties.ImageHeight, Ifd0, 257);
            // Array types mark tags that hold one value per sample or entry, here one bit count
            // per channel.
            Exif<ushort[]>(ExifProperties.BitsPerSample, Ifd0, 258);
            Exif<ushort>(ExifProperties.Compression, Ifd0, 259);
            Exif<ushort>(ExifProperties.PhotometricInterpretation, Ifd0, 262);
            Exif<ushort>(ExifProperties.Threshholding, Ifd0, 263);
            Exif<ushort>(ExifProperties.CellWidth, Ifd0, 264);
            Exif<ushort>(ExifProperties.CellLength, Ifd0, 265);
            Exif<ushort>(ExifProperties.FillOrder, Ifd0, 266);
            Exif<string>(ExifProperties.DocumentName, Ifd0, 269);
            // Linked to Description, which the IPTC Caption/Abstract, dc:description and PNG
            // Description rows share, so one common property gathers fields of several markups.
            Exif<string>(ExifProperties.ImageDescription, Ifd0, 270, MetaCommonProperties.Description);
            // CameraMaker and CameraModel are linked only by these two IFD0 rows;
            // xmpDM:cameraModel links no common property.
            Exif<string>(ExifProperties.Make, Ifd0, 271, MetaCommonProperties.CameraMaker);
            Exif<string>(ExifProperties.Model, Ifd0, 272, MetaCommonProperties.CameraModel);
            Exif<uint[]>(ExifProperties.StripOffsets, Ifd0, 273);
            // Read as ushort, the type ExifOrientations is based on, so its values 3, 6 and 8
            // compare directly with this row's value.
            Exif<ushort>(ExifProperties.Orientation, Ifd0, 274);
            Exif<ushort>(ExifProperties.SamplesPerPixel, Ifd0, 277);
            Exif<uint>(ExifProperties.RowsPerStrip, Ifd0, 278);
            Exif<uint[]>(ExifProperties.StripByteCounts, Ifd0, 279);
            // XResolution and YResolution are common properties with no entry in
            // _metadataCommonItems, so they take the string kind although the value is a rational.
            Exif<URational>(ExifProperties.XResolution, Ifd0, 282, MetaCommonProperties.XResolution);
            Exif<URational>(ExifProperties.YResolution, Ifd0, 283, MetaCommonProperties.YResolution);
            Exif<ushort>(ExifProperties.PlanarConfiguration, Ifd0, 284);
            Exif<ushort>(ExifProperties.GrayResponseUnit, Ifd0, 290);
            Exif<ushort[]>(ExifProperties.GrayResponseCurve, Ifd0, 291);
            Exif<uint>(ExifProperties.T4Options, Ifd0, 292);
            Exif<uint>(ExifProperties.T6Options, Ifd0, 293);
            Exif<ushort>(ExifProperties.ResolutionUnit, Ifd0, 296);
            Exif<ushort[]>(ExifProperties.TransferFunction, Ifd0, 301);
            // Software is shared with the PNG Software row.
            Exif<string>(ExifProperties.Software, Ifd0, 305, MetaCommonProperties.Software);
            // Tag 306 is the standard's "DateTime", the date the file was last changed.
            Exif<string>(ExifProperties.DateModified, Ifd0, 306, MetaCommonProperties.DateTime, OnDateTime);
            // Artist feeds Author, whose kind is Keywords; a single Artist string and the
            // list-valued IPTC By-line map to the same property.
            Exif<string>(ExifProperties.Artist, Ifd0, 315, MetaCommonProperties.Author);
            Exif<string>(ExifProperties.HostComputer, Ifd0, 316);
            Exif<ushort>(ExifProperties.Predictor, Ifd0, 317);
            // ulong[] holds several unsigned rationals, one per element, where a single one is
            // typed URational.
            Exif<ulong[]>(ExifProperties.WhitePoint, Ifd0, 318);
            Exif<ulong[]>(ExifProperties.PrimaryChromaticities, Ifd0, 319);
            Exif<ushort[]>(ExifProperties.ColorMap, Ifd0, 320);
            Exif<ushort[]>(ExifProperties.HalftoneHints, Ifd0, 321);
            Exif<uint>(ExifProperties.TileWidth, Ifd0, 322);
            Exif<uint>(ExifProperties.TileLength, Ifd0, 323);
            Exif<uint[]>(ExifProperties.TileOffsets, Ifd0, 324);
            Exif<uint[]>(ExifProperties.TileByteCounts, Ifd0, 325);
            Exif<uint[]>(ExifProperties.SubIFDs, Ifd0, 330);
            Exif<ushort>(ExifProperties.InkSet, Ifd0, 332);
            Exif<string>(ExifProperties.InkNames, Ifd0, 333);
            Exif<ushort>(ExifProperties.NumberOfInks, Ifd0, 334);
            Exif<byte[]>(ExifProperties.DotRange, Ifd0, 336);
            Exif<string>(ExifProperties.TargetPrinter, Ifd0, 337);
            Exif<ushort[]>(ExifProperties.ExtraSamples, Ifd0, 338);
            Exif<ushort[]>(ExifProperties.SampleFormat, Ifd0, 339);
            Exif<ushort[]>(ExifProperties.SMinSampleValue, Ifd0, 340);
            Exif<ushort[]>(ExifProperties.SMaxSampleValue, Ifd0, 341);
            Exif<ushort[]>(ExifProperties.TransferRange, Ifd0, 342);
            Exif<byte[]>(ExifProperties.ClipPath, Ifd0, 343);
            // The clip path units are the only int rows of IFD0.
            Exif<int>(ExifProperties.XClipPathUnits, Ifd0, 344);
            Exif<int>(ExifProperties.YClipPathUnits, Ifd0, 345);
            Exif<ushort>(ExifProperties.Indexed, Ifd0, 346);
            Exif<byte[]>(ExifProperties.JPEGTables, Ifd0, 347);
            Exif<ushort>(ExifProperties.OPIProxy, Ifd0, 351);
            Exif<ushort>(ExifProperties.JPEGProc, Ifd0, 512);
            Exif<uint>(ExifProperties.JPEGInterchangeFormat, Ifd0, 513);
            Exif<uint>(ExifProperties.JPEGInterchangeFormatLength, Ifd0, 514);
            Exif<ushort>(ExifProperties.JPEGRestartInterval, Ifd0, 515);
            Exif<ushort[]>(ExifProperties.JPEGLosslessPredictors, Ifd0, 517);
            Exif<ushort[]>(ExifProperties.JPEGPointTransforms, Ifd0, 518);
            Exif<uint[]>(ExifProperties.JPEGQTables, Ifd0, 519);
            Exif<uint[]>(ExifProperties.JPEGDCTables, Ifd0, 520);
            Exif<uint[]>(ExifProperties.JPEGACTables, Ifd0, 521);
            Exif<ulong[]>(ExifProperties.YCbCrCoefficients, Ifd0, 529);
            Exif<ushort[]>(ExifProperties.YCbCrSubSampling, Ifd0, 530);
            Exif<ushort>(ExifProperties.YCbCrPositioning, Ifd0, 531);
            Exif<ulong[]>(ExifProperties.ReferenceBlackWhite, Ifd0, 532);
            Exif<byte[]>(ExifProperties.XMLPacket, Ifd0, 700);
            // Rating (18246) and RatingPercent (18249) are IFD0 tags read as ushort and linked to
            // the two rating commons.
            Exif<ushort>(ExifProperties.Rating, Ifd0, 18246, MetaCommonProperties.Rating);
            Exif<ushort>(ExifProperties.RatingPercent, Ifd0, 18249, MetaCommonProperties.RatingPercent);
            Exif<string>(ExifProperties.ImageID, Ifd0, 32781);
            Exif<ushort[]>(ExifProperties.CFARepeatPatternDim, Ifd0, 33421);
            Exif<byte[]>(ExifProperties.CFAPattern, Ifd0, 33422);
            Exif<URational>(ExifProperties.BatteryLevel, Ifd0, 33423);
            Exif<string>(ExifProperties.Copyright, Ifd0, 33432, MetaCommonProperties.Copyright);
            // TIFF/EP copies in IFD0 of tags that Exif keeps in its own IFD (see the Image* tags
            // further down).
            Exif<URational>(ExifProperties.ExposureTime, Ifd0, 33434);
            // The IFD0 copies of ExposureTime and FNumber link no common property; only the Exif
            // IFD rows of the same tags do.
            Exif<URational>(ExifProperties.FNumber, Ifd0, 33437);
            Exif<uint[]>(ExifProperties.IPTCNAA, Ifd0, 33723);
            Exif<byte[]>(ExifProperties.ImageResources, Ifd0, 34377);
            // ExifTag and GPSTag (34853) hold the offsets of the Exif and GPS IFDs that the
            // ExifIfd and GpsIfd paths read through; here they are listed as plain uint rows.
            Exif<uint>(ExifProperties.ExifTag, Ifd0, 34665);
            Exif<byte[]>(ExifProperties.InterColorProfile, Ifd0, 34675);
            Exif<ushort>(ExifProperties.ExposureProgram, Ifd0, 34850);
            Exif<string>(ExifProperties.ImageSpectralSensitivity, Ifd0, 34852);
            Exif<uint>(ExifProperties.GPSTag, Ifd0, 34853);
            // The IFD0 ISO row is an array, while the Exif IFD's row of the same tag reads one
            // ushort.
            Exif<ushort[]>(ExifProperties.ImageISOSpeedRatings, Ifd0, 34855);
            Exif<byte[]>(ExifProperties.ImageOECF, Ifd0, 34856);
            Exif<ushort>(ExifProperties.Interlace, Ifd0, 34857);
            // short[], a signed type, since a time zone offset can be negative.
            Exif<short[]>(ExifProperties.TimeZoneOffset, Ifd0, 34858);
            Exif<ushort>(ExifProperties.SelfTimerMode, Ifd0, 34859);
            // The IFD0 copy of tag 36867 links DateTimeOriginal, while the Exif IFD's 36867 row
            // links DateTaken; both have the DateTime kind and carry OnDateTime.
            Exif<string>(ExifProperties.ImageDateTimeOriginal, Ifd0, 36867, MetaCommonProperties.DateTimeOriginal, OnDateTime);
            Exif<URational>(ExifProperties.ImageCompressedBitsPerPixel, Ifd0, 37122);
            // SRational marks a signed rational, URational an unsigned one; the IFD0 copies of the
            // Exif IFD values keep the same signedness as their counterparts.
            Exif<SRational>(ExifProperties.ImageShutterSpeedValue, Ifd0, 37377);
            Exif<URational>(ExifProperties.ImageApertureValue, Ifd0, 37378);
            Exif<SRational>(ExifProperties.ImageBrightnessValue, Ifd0, 37379);
            Exif<SRational>(ExifProperties.ImageExposureBiasValue, Ifd0, 37380);
            Exif<URational>(ExifProperties.ImageMaxApertureValue, Ifd0, 37381);
            Exif<SRational>(ExifProperties.ImageSubjectDistance, Ifd0, 37382);
            Exif<ushort>(ExifProperties.ImageMeteringMode, Ifd0, 37383);
            Exif<ushort>(ExifProperties.ImageLightSource, Ifd0, 37384);
            Exif<ushort>(ExifProperties.ImageFlash, Ifd0, 37385);
            Exif<URational>(ExifProperties.ImageFocalLength, Ifd0, 37386);
            Exif<URational>(ExifProperties.ImageFlashEnergy, Ifd0, 37387);
            Exif<byte[]>(ExifProperties.ImageSpatialFrequencyResponse, Ifd0, 37388);
            Exif<byte[]>(ExifProperties.Noise, Ifd0, 37389);
            Exif<URational>(ExifProperties.ImageFocalPlaneXResolution, Ifd0, 37390);
            Exif<URational>(ExifProperties.ImageFocalPlaneYResolution, Ifd0, 37391);
            Exif<ushort>(ExifProperties.ImageFocalPlaneResolutionUnit, Ifd0, 37392);
            // ImageNumber is a uint with no common property.
            Exif<uint>(ExifProperties.ImageNumber, Ifd0, 37393);
            Exif<string>(ExifProperties.SecurityClassification, Ifd0, 37394);
            Exif<string>(ExifProperties.ImageHistory, Ifd0, 37395);
            Exif<ushort[]>(ExifProperties.ImageSubjectLocation, Ifd0, 37396);
            Exif<URational>(ExifProperties.ImageExposureIndex, Ifd0, 37397);
            Exif<byte[]>(ExifProperties.TIFFEPStandardID, Ifd0, 37398);
            Exif<ushort>(ExifProperties.ImageSensingMethod, Ifd0, 37399);
            // WIC hands the Windows XP tags over as text.
            Exif<string>(ExifProperties.XPTitle, Ifd0, 40091, MetaCommonProperties.Title);
            // XPComment links Comment, the same property as the GIF comment, PNG Comment and
            // System.Comment; the Exif UserComment row links Comments instead.
            Exif<string>(ExifProperties.XPComment, Ifd0, 40092, MetaCommonProperties.Comment);
            Exif<string>(ExifProperties.XPAuthor, Ifd0, 40093, MetaCommonProperties.Author);
            // XPKeywords is a single string here, yet its common property Keywords has the
            // Keywords kind, like the string[] keyword rows of IPTC, XMP and the policies.
            Exif<string>(ExifProperties.XPKeywords, Ifd0, 40094, MetaCommonProperties.Keywords);
            // XPSubject links Subject, shared with System.Subject.
            Exif<string>(ExifProperties.XPSubject, Ifd0, 40095, MetaCommonProperties.Subject);
            Exif<byte[]>(ExifProperties.PrintImageMatching, Ifd0, 50341);
            // DNGVersion starts the DNG rows, all in IFD0, none of them linked to a common
            // property except CameraSerialNumber.
            Exif<byte[]>(ExifProperties.DNGVersion, Ifd0, 50706);
            Exif<byte[]>(ExifProperties.DNGBackwardVersion, Ifd0, 50707);
            Exif<string>(ExifProperties.UniqueCameraModel, Ifd0, 50708);
            Exif<byte[]>(ExifProperties.LocalizedCameraModel, Ifd0, 50709);
            Exif<byte[]>(ExifProperties.ImageCFAPlaneColor, Ifd0, 50710);
            Exif<ushort>(ExifProperties.CFALayout, Ifd0, 50711);
            Exif<ushort[]>(ExifProperties.LinearizationTable, Ifd0, 50712);
            Exif<ushort[]>(ExifProperties.BlackLevelRepeatDim, Ifd0, 50713);
            Exif<ulong[]>(ExifProperties.BlackLevel, Ifd0, 50714);
            // long[] is the signed counterpart of ulong[]: several signed rationals, one per
            // element.
            Exif<long[]>(ExifProperties.BlackLevelDeltaH, Ifd0, 50715);
            Exif<long[]>(ExifProperties.BlackLevelDeltaV, Ifd0, 50716);
            Exif<uint[]>(ExifProperties.WhiteLevel, Ifd0, 50717);
            Exif<ulong[]>(ExifProperties.DefaultScale, Ifd0, 50718);
            Exif<uint[]>(ExifProperties.DefaultCropOrigin, Ifd0, 50719);
            Exif<uint[]>(ExifProperties.DefaultCropSize, Ifd0, 50720);
            Exif<long[]>(ExifProperties.ColorMatrix1, Ifd0, 50721);
            Exif<long[]>(ExifProperties.ColorMatrix2, Ifd0, 50722);
            Exif<long[]>(ExifProperties.CameraCalibration1, Ifd0, 50723);
            Exif<long[]>(ExifProperties.CameraCalibration2, Ifd0, 50724);
            Exif<long[]>(ExifProperties.ReductionMatrix1, Ifd0, 50725);
            Exif<long[]>(ExifProperties.ReductionMatrix2, Ifd0, 50726);
            Exif<ulong[]>(ExifProperties.AnalogBalance, Ifd0, 50727);
            Exif<ulong[]>(ExifProperties.AsShotNeutral, Ifd0, 50728);
            Exif<ulong[]>(ExifProperties.AsShotWhiteXY, Ifd0, 50729);
            Exif<SRational>(ExifProperties.BaselineExposure, Ifd0, 50730);
            Exif<URational>(ExifProperties.BaselineNoise, Ifd0, 50731);
            Exif<URational>(ExifProperties.BaselineSharpness, Ifd0, 50732);
            Exif<uint>(ExifProperties.BayerGreenSplit, Ifd0, 50733);
            Exif<URational>(ExifProperties.LinearResponseLimit, Ifd0, 50734);
            // CameraSerialNumber is also linked by BodySerialNumber,
            // MicrosoftPhoto:CameraSerialNumber and aux:SerialNumber, so four rows can answer it.
            Exif<string>(ExifProperties.CameraSerialNumber, Ifd0, 50735, MetaCommonProperties.CameraSerialNumber);
            Exif<ulong[]>(ExifProperties.LensInfo, Ifd0, 50736);
            Exif<URational>(ExifProperties.ChromaBlurRadius, Ifd0, 50737);
            Exif<URational>(ExifProperties.AntiAliasStrength, Ifd0, 50738);
            Exif<SRational>(ExifProperties.ShadowScale, Ifd0, 50739);
            Exif<byte[]>(ExifProperties.DNGPrivateData, Ifd0, 50740);
            Exif<ushort>(ExifProperties.MakerNoteSafety, Ifd0, 50741);
            Exif<ushort>(ExifProperties.CalibrationIlluminant1, Ifd0, 50778);
            Exif<ushort>(ExifProperties.CalibrationIlluminant2, Ifd0, 50779);
            Exif<URational>(ExifProperties.BestQualityScale, Ifd0, 50780);
            Exif<byte[]>(ExifProperties.RawDataUniqueID, Ifd0, 50781);
            Exif<string>(ExifProperties.OriginalRawFileName, Ifd0, 50827);
            Exif<byte[]>(ExifProperties.OriginalRawFileData, Ifd0, 50828);
            Exif<uint[]>(ExifProperties.ActiveArea, Ifd0, 50829);
            Exif<uint[]>(ExifProperties.MaskedAreas, Ifd0, 50830);
            Exif<byte[]>(ExifProperties.AsShotICCProfile, Ifd0, 50831);
            Exif<long[]>(ExifProperties.AsShotPreProfileMatrix, Ifd0, 50832);
            Exif<byte[]>(ExifProperties.CurrentICCProfile, Ifd0, 50833);
            Exif<long[]>(ExifProperties.CurrentPreProfileMatrix, Ifd0, 50834);
            Exif<ushort>(ExifProperties.ColorimetricReference, Ifd0, 50879);
            Exif<byte[]>(ExifProperties.CameraCalibrationSignature, Ifd0, 50931);
            Exif<byte[]>(ExifProperties.ProfileCalibrationSignature, Ifd0, 50932);
            Exif<string>(ExifProperties.AsShotProfileName, Ifd0, 50934);
            Exif<URational>(ExifProperties.NoiseReductionApplied, Ifd0, 50935);
            Exif<string>(ExifProperties.ProfileName, Ifd0, 50936);
            Exif<uint[]>(ExifProperties.ProfileHueSatMapDims, Ifd0, 50937);
            // The float[] rows carry the DNG profile tables.
            Exif<float[]>(ExifProperties.ProfileHueSatMapData1, Ifd0, 50938);
            Exif<float[]>(ExifProperties.ProfileHueSatMapData2, Ifd0, 50939);
            Exif<float[]>(ExifProperties.ProfileToneCurve, Ifd0, 50940);
            Exif<uint>(ExifProperties.ProfileEmbedPolicy, Ifd0, 50941);
            Exif<string>(ExifProperties.ProfileCopyright, Ifd0, 50942);
            Exif<long[]>(ExifProperties.ForwardMatrix1, Ifd0, 50964);
            Exif<long[]>(ExifProperties.ForwardMatrix2, Ifd0, 50965);
            Exif<string>(ExifProperties.PreviewApplicationName, Ifd0, 50966);
            Exif<string>(ExifProperties.PreviewApplicationVersion, Ifd0, 50967);
            Exif<string>(ExifProperties.PreviewSettingsName, Ifd0, 50968);
            Exif<byte[]>(ExifProperties.PreviewSettingsDigest, Ifd0, 50969);
            Exif<uint>(ExifProperties.PreviewColorSpace, Ifd0, 50970);
            // A date and time with no common property, so only this row's OnDateTime marks it as a
            // moment.
            Exif<string>(ExifProperties.PreviewDateTime, Ifd0, 50971, None, OnDateTime);
            Exif<byte[]>(ExifProperties.RawImageDigest, Ifd0, 50972);
            Exif<byte[]>(ExifProperties.OriginalRawFileDigest, Ifd0, 50973);
            Exif<uint[]>(ExifProperties.SubTileBlockSize, Ifd0, 50974);
            Exif<uint>(ExifProperties.RowInterleaveFactor, Ifd0, 50975);
            Exif<uint[]>(ExifProperties.ProfileLookTableDims, Ifd0, 50981);
            Exif<float[]>(ExifProperties.ProfileLookTableData, Ifd0, 50982);
            Exif<byte[]>(ExifProperties.OpcodeList1, Ifd0, 51008);
            Exif<byte[]>(ExifProperties.OpcodeList2, Ifd0, 51009);
            Exif<byte[]>(ExifProperties.OpcodeList3, Ifd0, 51022);
            // Last IFD0 row and the only Exif row typed double[].
            Exif<double[]>(ExifProperties.NoiseProfile, Ifd0, 51041);

            // Exif IFD
            Exif<URational>(ExifProperties.ImageExposureTime, ExifIfd, 33434, MetaCommonProperties.ExposureTime);
            // The Exif IFD rows link the capture commons; ImageFNumber links FNumber, which its
            // IFD0 twin does not.
            Exif<URational>(ExifProperties.ImageFNumber, ExifIfd, 33437, MetaCommonProperties.FNumber);
            Exif<ushort>(ExifProperties.ImageExposureProgram, ExifIfd, 34850);
            Exif<string>(ExifProperties.SpectralSensitivity, ExifIfd, 34852);
            // A single ushort linked to IsoSpeed; the IFD0 row of the same tag is an array with no
            // common property.
            Exif<ushort>(ExifProperties.ISOSpeedRatings, ExifIfd, 34855, MetaCommonProperties.IsoSpeed);
            Exif<byte[]>(ExifProperties.OECF, ExifIfd, 34856);
            Exif<ushort>(ExifProperties.SensitivityType, ExifIfd, 34864);
            Exif<uint>(ExifProperties.StandardOutputSensitivity, ExifIfd, 34865);
            Exif<uint>(ExifProperties.RecommendedExposureIndex, ExifIfd, 34866);
            // The sensitivity rows of tags 34864 to 34869 are plain numbers with no common
            // property.
            Exif<uint>(ExifProperties.ISOSpeed, ExifIfd, 34867);
            Exif<uint>(ExifProperties.ISOSpeedLatitudeyyy, ExifIfd, 34868);
            Exif<uint>(ExifProperties.ISOSpeedLatitudezzz, ExifIfd, 34869);
            Exif<byte[]>(ExifProperties.ExifVersion, ExifIfd, 36864);
            // The Exif IFD's original date feeds DateTaken, as exif:DateTimeOriginal in XMP does.
            Exif<string>(ExifProperties.DateTimeOriginal, ExifIfd, 36867, MetaCommonProperties.DateTaken, OnDateTime);
            // DateDigitized is shared with exif:DateTimeDigitized.
            Exif<string>(ExifProperties.DateTimeDigitized, ExifIfd, 36868, MetaCommonProperties.DateDigitized, OnDateTime);
            Exif<byte[]>(ExifProperties.ComponentsConfiguration, ExifIfd, 37121);
            Exif<URational>(ExifProperties.CompressedBitsPerPixel, ExifIfd, 37122);
            Exif<SRational>(ExifProperties.ShutterSpeedValue, ExifIfd, 37377);
            // Only this row links Aperture; MaxApertureValue and the IFD0 copy link nothing.
            Exif<URational>(ExifProperties.ApertureValue, ExifIfd, 37378, MetaCommonProperties.Aperture);
            Exif<SRational>(ExifProperties.BrightnessValue, ExifIfd, 37379);
            Exif<SRational>(ExifProperties.ExposureBiasValue, ExifIfd, 37380);
            Exif<URational>(ExifProperties.MaxApertureValue, ExifIfd, 37381);
            Exif<URational>(ExifProperties.SubjectDistance, ExifIfd, 37382);
            Exif<ushort>(ExifProperties.MeteringMode, ExifIfd, 37383);
            Exif<ushort>(ExifProperties.LightSource, ExifIfd, 37384);
            // Flash as one ushort linked to Flash; the XMP exif:Flash row is a structure with no
            // common property.
            Exif<ushort>(ExifProperties.Flash, ExifIfd, 37385, MetaCommonProperties.Flash);
            // FocalLength is linked only here; the IFD0 copy and exif:FocalLength link nothing.
            Exif<URational>(ExifProperties.FocalLength, ExifIfd, 37386, MetaCommonProperties.FocalLength);
            Exif<ushort[]>(ExifProperties.SubjectArea, ExifIfd, 37396);
            // MakerNote is raw bytes linked to a common property of the string kind.
            Exif<byte[]>(ExifProperties.MakerNote, ExifIfd, 37500, MetaCommonProperties.MakerNote);
            // UserComment links Comments, not Comment, so it stays apart from the XP, GIF, PNG and
            // policy comments.
            Exif<string>(ExifProperties.UserComment, ExifIfd, 37510, MetaCommonProperties.Comments);
            // The sub-second strings carry no conceptual type of their own and keep Item's OnDate.
            Exif<string>(ExifProperties.SubSecTime, ExifIfd, 37520);
            Exif<string>(ExifProperties.SubSecTimeOriginal, ExifIfd, 37521);
            Exif<string>(ExifProperties.SubSecTimeDigitized, ExifIfd, 37522);
            Exif<byte[]>(ExifProperties.FlashpixVersion, ExifIfd, 40960);
            Exif<ushort>(ExifProperties.ColorSpace, ExifIfd, 40961);
            Exif<uint>(ExifProperties.PixelXDimension, ExifIfd, 40962);
            Exif<uint>(ExifProperties.PixelYDimension, ExifIfd, 40963);
            Exif<string>(ExifProperties.RelatedSoundFile, ExifIfd, 40964);
            // Offset of the Interoperability IFD that the InteropIfd rows read through.
            Exif<uint>(ExifProperties.InteroperabilityTag, ExifIfd, 40965);
            Exif<URational>(ExifProperties.FlashEnergy, ExifIfd, 41483);
            Exif<byte[]>(ExifProperties.SpatialFrequencyResponse, ExifIfd, 41484);
            Exif<URational>(ExifProperties.FocalPlaneXResolution, ExifIfd, 41486);
            Exif<URational>(ExifProperties.FocalPlaneYResolution, ExifIfd, 41487);
            Exif<ushort>(ExifProperties.FocalPlaneResolutionUnit, ExifIfd, 41488);
            Exif<ushort[]>(ExifProperties.SubjectLocation, ExifIfd, 41492);
            Exif<URational>(ExifProperties.ExposureIndex, ExifIfd, 41493);
            Exif<ushort>(ExifProperties.SensingMethod, ExifIfd, 41495);
            Exif<byte[]>(ExifProperties.FileSource, ExifIfd, 41728);
            Exif<byte[]>(ExifProperties.SceneType, ExifIfd, 41729);
            // The Exif IFD's CFAPattern tag (41730).
            Exif<byte[]>(ExifProperties.CFAPlaneColor, ExifIfd, 41730);
            Exif<ushort>(ExifProperties.CustomRendered, ExifIfd, 41985);
            Exif<ushort>(ExifProperties.ExposureMode, ExifIfd, 41986);
            Exif<ushort>(ExifProperties.WhiteBalance, ExifIfd, 41987);
            Exif<URational>(ExifProperties.DigitalZoomRatio, ExifIfd, 41988);
            Exif<ushort>(ExifProperties.FocalLengthIn35mmFilm, ExifIfd, 41989);
            Exif<ushort>(ExifProperties.SceneCaptureType, ExifIfd, 41990);
            Exif<ushort>(ExifProperties.GainControl, ExifIfd, 41991);
            Exif<ushort>(ExifProperties.Contrast, ExifIfd, 41992);
            Exif<ushort>(ExifProperties.Saturation, ExifIfd, 41993);
            Exif<ushort>(ExifProperties.Sharpness, ExifIfd, 41994);
            Exif<byte[]>(ExifProperties.DeviceSettingDescription, ExifIfd, 41995);
            Exif<ushort>(ExifProperties.SubjectDistanceRange, ExifIfd, 41996);
            Exif<string>(ExifProperties.ImageUniqueID, ExifIfd, 42016);
            // CameraOwnerName is shared with aux:OwnerName.
            Exif<string>(ExifProperties.CameraOwnerName, ExifIfd, 42032, MetaCommonProperties.CameraOwnerName);
            // Second Exif row for CameraSerialNumber, read from the Exif IFD rather than IFD0.
            Exif<string>(ExifProperties.BodySerialNumber, ExifIfd, 42033, MetaCommonProperties.CameraSerialNumber);
            Exif<ulong[]>(ExifProperties.LensSpecification, ExifIfd, 42034);
            // LensMake links LensMake, while MicrosoftPhoto:LensManufacturer links
            // LensManufacturer, a separate common property.
            Exif<string>(ExifProperties.LensMake, ExifIfd, 42035, MetaCommonProperties.LensMake);
            // LensModel is shared with MicrosoftPhoto:LensModel; LensSerialNumber below is linked
            // only here.
            Exif<string>(ExifProperties.LensModel, ExifIfd, 42036, MetaCommonProperties.LensModel);
            Exif<string>(ExifProperties.LensSerialNumber, ExifIfd, 42037, MetaCommonProperties.LensSerialNumber);

            // Interoperability IFD
            Exif<string>(ExifProperties.InteroperabilityIndex, InteropIfd, 1);
            // InteroperabilityVersion is raw bytes, as ExifVersion and FlashpixVersion are.
            Exif<byte[]>(ExifProperties.InteroperabilityVersion, InteropIfd, 2);
            Exif<string>(ExifProperties.RelatedImageFileFormat, InteropIfd, 4096);
            Exif<uint>(ExifProperties.RelatedImageWidth, InteropIfd, 4097);
            // Last Exif row; every Exif key above is unique, or the Add in Exif would throw.
            Exif<uint>(ExifProperties.RelatedImageLength, InteropIfd, 4098);

            #endregion

            #region Gps (Exif GPS IFD)

            // Gps rows pass only the tag: VersionID reads "/app1/ifd/gps/{ushort=0}" and, like
            // every GPS row, gets TagId equal to its tag.
            Gps<byte[]>(GpsProperties.VersionID, 0);
            // The Ref rows hold their reference as text beside the unsigned coordinate, each
            // linked to its own common property.
            Gps<string>(GpsProperties.LatitudeRef, 1, MetaCommonProperties.GpsLatitudeRef);
            // Latitude links GpsLatitude, the same common property as System.GPS.Latitude, whose T
            // is double[] instead of Coordinate.
            Gps<Coordinate>(GpsProperties.Latitude, 2, MetaCommonProperties.GpsLatitude);
            Gps<string>(GpsProperties.LongitudeRef, 3, MetaCommonProperties.GpsLongitudeRef);
            Gps<Coordinate>(GpsProperties.Longitude, 4, MetaCommonProperties.GpsLongitude);
            // AltitudeRef is the only byte row of the GPS IFD.
            Gps<byte>(GpsProperties.AltitudeRef, 5);
            Gps<URational>(GpsProperties.Altitude, 6);
            // TimeStamp is the only OnTime row outside IPTC, and its T is ulong[] rather than
            // text.
            Gps<ulong[]>(GpsProperties.TimeStamp, 7, None, OnTime);
            // The text rows of the GPS IFD from here on link no common property.
            Gps<string>(GpsProperties.Satellites, 8);
            Gps<string>(GpsProperties.Status, 9);
            Gps<string>(GpsProperties.MeasureMode, 10);
            Gps<URational>(GpsProperties.DOP, 11);
            Gps<string>(GpsProperties.SpeedRef, 12);
            Gps<URational>(GpsProperties.Speed, 13);
            Gps<string>(GpsProperties.TrackRef, 14);
            Gps<URational>(GpsProperties.Track, 15);
            Gps<string>(GpsProperties.ImgDirectionRef, 16);
            Gps<URational>(GpsProperties.ImgDirection, 17);
            Gps<string>(GpsProperties.MapDatum, 18);
            Gps<string>(GpsProperties.DestLatitudeRef, 19);
            // The destination coordinates use Coordinate like Latitude and Longitude but link no
            // common property.
            Gps<Coordinate>(GpsProperties.DestLatitude, 20);
            Gps<string>(GpsProperties.DestLongitudeRef, 21);
            Gps<Coordinate>(GpsProperties.DestLongitude, 22);
            Gps<string>(GpsProperties.DestBearingRef, 23);
            Gps<URational>(GpsProperties.DestBearing, 24);
            Gps<string>(GpsProperties.DestDistanceRef, 25);
            Gps<URational>(GpsProperties.DestDistance, 26);
            Gps<byte[]>(GpsProperties.ProcessingMethod, 27);
            Gps<byte[]>(GpsProperties.AreaInformation, 28);
            // DateStamp is the GPS date as text, marked OnDate; MetadataTagDefinitions gives
            // "yyyy:MM:dd" as the Gps date form.
            Gps<string>(GpsProperties.DateStamp, 29, None, OnDate);
            // Last GPS row; Differential is read as ushort.
            Gps<ushort>(GpsProperties.Differential, 30);

            #endregion

            #region Iptc (IIM datasets, by their names; "/" in a name is escaped)

            // Envelope record (1)
            Iptc<ushort>(IptcProperties.ModelVersion, "Model Version");
            // string[] marks datasets that may repeat within one IPTC block, each occurrence one
            // element.
            Iptc<string[]>(IptcProperties.Destination, "Destination");
            Iptc<ushort>(IptcProperties.FileFormat, "File Format");
            Iptc<ushort>(IptcProperties.FileVersion, "File Format Version");
            Iptc<string>(IptcProperties.ServiceIdentifier, "Service Identifier");
            Iptc<string>(IptcProperties.EnvelopeNumber, "Envelope Number");
            Iptc<string[]>(IptcProperties.ProductID, "Product I.D.");
            Iptc<string>(IptcProperties.EnvelopePriority, "Envelope Priority");
            // DateSent and TimeSent split one moment into an OnDate and an OnTime row;
            // MetadataTagDefinitions spells the IPTC forms "yyyyMMdd" and "HHmmsszzz".
            Iptc<string>(IptcProperties.DateSent, "Date Sent", None, OnDate);
            Iptc<string>(IptcProperties.TimeSent, "Time Sent", None, OnTime);
            Iptc<string>(IptcProperties.CodedCharacterSet, "Coded Character Set");
            // The query uses the dataset's name "UNO", not the enum name UniqueObjectName; the
            // query text, not the enum, is what the definition stores.
            Iptc<string>(IptcProperties.UniqueObjectName, "UNO");
            Iptc<ushort>(IptcProperties.ARMIdentifier, "ARM Identifier");
            Iptc<ushort>(IptcProperties.ARMVersion, "ARM Version");
            // Application record (2)
            Iptc<ushort>(IptcProperties.RecordVersion, "Record Version");
            Iptc<string>(IptcProperties.ObjectTypeReference, "Object Type Reference");
            Iptc<string[]>(IptcProperties.ObjectAttributeReference, "Object Attribute Reference");
            // ObjectName links Title, as dc:title, XPTitle, PNG Title and System.Title do.
            Iptc<string>(IptcProperties.ObjectName, "Object Name", MetaCommonProperties.Title);
            Iptc<string>(IptcProperties.EditStatus, "Edit Status");
            Iptc<string>(IptcProperties.EditorialUpdate, "Editorial Update");
            Iptc<string>(IptcProperties.Urgency, "Urgency");
            Iptc<string[]>(IptcProperties.SubjectReference, "Subject Reference");
            Iptc<string>(IptcProperties.Category, "Category");
            Iptc<string>(IptcProperties.FixtureIdentifier, "Fixture Identifier");
            // Keywords is a string[] of repeated datasets, linked to the Keywords common property.
            Iptc<string[]>(IptcProperties.Keywords, "Keywords", MetaCommonProperties.Keywords);
            Iptc<string[]>(IptcProperties.ContentLocationCode, "Content Location Code");
            Iptc<string[]>(IptcProperties.ContentLocationName, "Content Location Name");
            // The release and expiration datasets, like the Sent pair, come as OnDate and OnTime
            // halves with no common property.
            Iptc<string>(IptcProperties.ReleaseDate, "Release Date", None, OnDate);
            Iptc<string>(IptcProperties.ReleaseTime, "Release Time", None, OnTime);
            Iptc<string>(IptcProperties.ExpirationDate, "Expiration Date", None, OnDate);
            Iptc<string>(IptcProperties.ExpirationTime, "Expiration Time", None, OnTime);
            Iptc<string>(IptcProperties.SpecialInstructions, "Special Instructions");
            Iptc<string>(IptcProperties.ActionAdvised, "Action Advised");
            Iptc<string[]>(IptcProperties.ReferenceService, "Reference Service");
            // A list of dates: string[] with OnDate.
            Iptc<string[]>(IptcProperties.ReferenceDate, "Reference Date", None, OnDate);
            Iptc<string[]>(IptcProperties.ReferenceNumber, "Reference Number");
            // Only the date half links DateCreated; Time Created carries OnTime and no common
            // property.
            Iptc<string>(IptcProperties.DateCreated, "Date Created", MetaCommonProperties.DateCreated, OnDate);
            Iptc<string>(IptcProperties.TimeCreated, "Time Created", None, OnTime);
            Iptc<string>(IptcProperties.DigitalCreationDate, "Digital Creation Date", None, OnDate);
            Iptc<string>(IptcProperties.DigitalCreationTime, "Digital Creation Time", None, OnTime);
            Iptc<string>(IptcProperties.OriginatingProgram, "Originating Program");
            Iptc<string>(IptcProperties.ProgramVersion, "Program Version");
            Iptc<string>(IptcProperties.ObjectCycle, "Object Cycle");
            // By-line is the IPTC author list, linked to Author.
            Iptc<string[]>(IptcProperties.By_line, "By-line", MetaCommonProperties.Author);
            Iptc<string[]>(IptcProperties.By_lineTitle, "By-line Title");
            Iptc<string>(IptcProperties.City, "City");
            Iptc<string>(IptcProperties.Sub_location, "Sub-location");
            // The C# literal holds a backslash before the slash, so the query is
            // "/app13/irb/8bimiptc/iptc/Province\/State" and the slash stays part of the dataset
            // name instead of starting a new step.
            Iptc<string>(IptcProperties.Province_State, "Province\\/State");
            Iptc<string>(IptcProperties.Country_PrimaryLocationCode, "Country\\/Primary Location Code");
            Iptc<string>(IptcProperties.Country_PrimaryLocationName, "Country\\/Primary Location Name");
            Iptc<string>(IptcProperties.OriginalTransmissionReference, "Original Transmission Reference");
            Iptc<string>(IptcProperties.Headline, "Headline");
            Iptc<string>(IptcProperties.Credit, "Credit");
            Iptc<string>(IptcProperties.Source, "Source");
            Iptc<string>(IptcProperties.CopyrightNotice, "Copyright Notice", MetaCommonProperties.Copyright);
            Iptc<string[]>(IptcProperties.Contact, "Contact");
            // Caption/Abstract links Description, with its slash escaped the same way.
            Iptc<string>(IptcProperties.Caption_Abstract, "Caption\\/Abstract", MetaCommonProperties.Description);
            Iptc<string[]>(IptcProperties.Writer_Editor, "Writer\\/Editor");
            Iptc<byte[]>(IptcProperties.RasterizedCaption, "Rasterized Caption");
            Iptc<string>(IptcProperties.ImageType, "Image Type");
            Iptc<string>(IptcProperties.ImageOrientation, "Image Orientation");
            Iptc<string>(IptcProperties.LanguageIdentifier, "Language Identifier");
            Iptc<string>(IptcProperties.AudioType, "Audio Type");
            Iptc<string>(IptcProperties.AudioSamplingRate, "Audio Sampling Rate");
            Iptc<string>(IptcProperties.AudioSamplingResolution, "Audio Sampling Resolution");
            Iptc<string>(IptcProperties.AudioDuration, "Audio Duration");
            Iptc<string>(IptcProperties.AudioOutcue, "Audio Outcue");
            Iptc<string>(IptcProperties.JobID, "Job ID");
            Iptc<string>(IptcProperties.MasterDocumentID, "Master Document ID");
            Iptc<string>(IptcProperties.ShortDocumentID, "Short Document ID");
            Iptc<string>(IptcProperties.UniqueDocumentID, "Unique Document ID");
            Iptc<string>(IptcProperties.OwnerID, "Owner ID");
            // The query names begin "ObjectData Preview" while the enum names drop "Data".
            Iptc<ushort>(IptcProperties.ObjectPreviewFileFormat, "ObjectData Preview File Format");
            Iptc<ushort>(IptcProperties.ObjectPreviewFileVersion, "ObjectData Preview File Format Version");
            Iptc<byte[]>(IptcProperties.ObjectPreviewData, "ObjectData Preview Data");
            // NewsPhoto record (3)
            Iptc<string>(IptcProperties.IPTCPictureNumber, "Picture Number");
            // The NewsPhoto query names differ from the enum names: "Pixels per Line" for
            // PixelPerLine, "Number of Lines" for NumberOfLine.
            Iptc<ushort>(IptcProperties.PixelPerLine, "Pixels per Line");
            Iptc<ushort>(IptcProperties.NumberOfLine, "Number of Lines");
            Iptc<ushort>(IptcProperties.PixelSizeInScanningDirection, "Pixel Size in Scanning Direction");
            Iptc<ushort>(IptcProperties.PixelSizePerpendicularToScanningDirection, "Pixel Size Perpendicular to Scanning Direction");
            // The query says "Supplement Type" while the enum says SupplementalType.
            Iptc<byte>(IptcProperties.SupplementalType, "Supplement Type");
            // The query keeps the British spelling "Colour" of the dataset name; renaming the enum
            // does not touch it.
            Iptc<ushort>(IptcProperties.ColorRepresentation, "Colour Representation");
            Iptc<byte>(IptcProperties.InterchangeColorSpace, "Interchange Colour Space");
            Iptc<byte>(IptcProperties.ColorSequence, "Colour Sequence");
            Iptc<byte[]>(IptcProperties.ICC_Profile, "ICC Input Colour Profile");
            Iptc<byte[]>(IptcProperties.LookupTable, "Lookup Table");
            Iptc<ushort>(IptcProperties.NumIndexEntries, "Number of Index Entries");
            Iptc<byte[]>(IptcProperties.ColorPalette, "Colour Palette");
            Iptc<byte>(IptcProperties.IPTCBitsPerSample, "Number of Bits per Sample");
            Iptc<byte>(IptcProperties.SampleStructure, "Sampling Structure");
            Iptc<byte>(IptcProperties.ScanningDirection, "Scanning Direction");
            Iptc<byte>(IptcProperties.IPTCImageRotation, "Image Rotation");
            Iptc<uint>(IptcProperties.DataCompressionMethod, "Data Compression Method");
            // "Quantisation" likewise keeps the dataset's own spelling.
            Iptc<byte>(IptcProperties.QuantizationMethod, "Quantisation Method");
            Iptc<byte[]>(IptcProperties.EndPoints, "End Points");
            Iptc<byte>(IptcProperties.ExcursionTolerance, "Excursion Tolerance");
            Iptc<byte>(IptcProperties.BitsPerComponent, "Bits per Component");
            Iptc<ushort>(IptcProperties.MaximumDensityRange, "Maximum Density Range");
            Iptc<ushort>(IptcProperties.GammaCompensatedValue, "Gamma Compensated Value");
            // Pre-ObjectData (7), ObjectData (8) and Post-ObjectData (9) records
            Iptc<byte>(IptcProperties.SizeMode, "Size Mode");
            Iptc<uint>(IptcProperties.MaxSubfileSize, "Max Subfile Size");
            // The size rows of the ObjectData records are read as uint.
            Iptc<uint>(IptcProperties.ObjectSizeAnnounced, "ObjectData Size Announced");
            Iptc<uint>(IptcProperties.MaximumObjectSize, "Maximum ObjectData Size");
            Iptc<byte[]>(IptcProperties.SubFile, "Subfile");
            // Last IPTC row; no IPTC row has a tag, so all keep TagId 0.
            Iptc<uint>(IptcProperties.ConfirmedObjectSize, "Confirmed ObjectData Size");

            #endregion

            #region Gif (screen descriptor, extensions and, per frame, image descriptor and graphic control)

            // Gif's third parameter is isFrameProperty and its fourth common, so this row writes
            // false to reach the Comment common property; it is the only GIF row that links one.
            Gif<string>(GifProperties.CommentText, "/commentext/TextEntry", false, MetaCommonProperties.Comment);
            // The logical screen descriptor rows are file-level and leave IsFrameProperty false.
            Gif<byte[]>(GifProperties.Signature, "/logscrdesc/Signature");
            Gif<ushort>(GifProperties.Height, "/logscrdesc/Height");
            Gif<bool>(GifProperties.GlobalColorTableFlag, "/logscrdesc/GlobalColorTableFlag");
            Gif<byte>(GifProperties.ColorResolution, "/logscrdesc/ColorResolution");
            Gif<bool>(GifProperties.SortFlag, "/logscrdesc/SortFlag");
            Gif<byte>(GifProperties.GlobalColorTableSize, "/logscrdesc/GlobalColorTableSize");
            Gif<byte>(GifProperties.BackgroundColorIndex, "/logscrdesc/BackgroundColorIndex");
            Gif<byte>(GifProperties.PixelAspectRatio, "/logscrdesc/PixelAspectRatio");
            // The application extension's name and data come as raw bytes.
            Gif<byte[]>(GifProperties.Application, "/appext/Application");
            Gif<byte[]>(GifProperties.Data, "/appext/Data");
            // true sets IsFrameProperty: the graphic control and image descriptor rows describe a
            // frame, not the file.
            Gif<byte>(GifProperties.FrameDisposal, "/grctlext/Disposal", true);
            Gif<bool>(GifProperties.FrameUserInputFlag, "/grctlext/UserInputFlag", true);
            Gif<bool>(GifProperties.FrameTransparencyFlag, "/grctlext/TransparencyFlag", true);
            // FrameDelay is read as ushort.
            Gif<ushort>(GifProperties.FrameDelay, "/grctlext/Delay", true);
            Gif<byte>(GifProperties.FrameTransparentColorIndex, "/grctlext/TransparentColorIndex", true);
            Gif<ushort>(GifProperties.FrameLeft, "/imgdesc/Left", true);
            Gif<ushort>(GifProperties.FrameTop, "/imgdesc/Top", true);
            Gif<ushort>(GifProperties.FrameWidth, "/imgdesc/Width", true);
            Gif<ushort>(GifProperties.FrameHeight, "/imgdesc/Height", true);
            Gif<bool>(GifProperties.FrameLocalColorTableFlag, "/imgdesc/LocalColorTableFlag", true);
            Gif<bool>(GifProperties.FrameInterlaceFlag, "/imgdesc/InterlaceFlag", true);
            Gif<bool>(GifProperties.FrameSortFlag, "/imgdesc/SortFlag", true);
            // LocalColorTableSize belongs to the image descriptor, so it is a frame row although
            // its name lacks the Frame prefix.
            Gif<byte>(GifProperties.LocalColorTableSize, "/imgdesc/LocalColorTableSize", true);

            #endregion

            #region Png (tEXt keywords, iTXt, gAMA, cHRM, sRGB, tIME, bKGD, hIST, iCCP chunks)

            // {str=Title} picks the tEXt chunk whose keyword is Title, so each keyword is a row of
            // its own.
            Png<string>(PngProperties.Title, "/tEXt/{str=Title}", MetaCommonProperties.Title);
            Png<string>(PngProperties.Author, "/tEXt/{str=Author}", MetaCommonProperties.Author);
            Png<string>(PngProperties.Description, "/tEXt/{str=Description}", MetaCommonProperties.Description);
            Png<string>(PngProperties.Copyright, "/tEXt/{str=Copyright}", MetaCommonProperties.Copyright);
            // tEXt has no date format (GetConceptualDataSerializationFormat), so its time is text
            // of no common property.
            Png<string>(PngProperties.CreationTime, "/tEXt/{str=Creation Time}", None, OnDateTime);
            // Software is shared with the Exif Software row.
            Png<string>(PngProperties.Software, "/tEXt/{str=Software}", MetaCommonProperties.Software);
            Png<string>(PngProperties.Disclaimer, "/tEXt/{str=Disclaimer}");
            Png<string>(PngProperties.Warning, "/tEXt/{str=Warning}");
            Png<string>(PngProperties.Source, "/tEXt/{str=Source}");
            // Comment is shared with the Exif XPComment, GIF and policy comment rows.
            Png<string>(PngProperties.Comment, "/tEXt/{str=Comment}", MetaCommonProperties.Comment);
            // Rows of other chunks go through Png as well, so they too are filed under the tEXt
            // markup.
            Png<uint>(PngProperties.ImageGamma, "/gAMA/ImageGamma");
            // The iTXt rows read one iTXt chunk's fields without picking it by keyword.
            Png<string>(PngProperties.Keyword, "/iTXt/Keyword");
            Png<byte>(PngProperties.CompressionFlag, "/iTXt/CompressionFlag");
            Png<string>(PngProperties.LanguageTag, "/iTXt/LanguageTag");
            Png<string>(PngProperties.TranslatedKeyword, "/iTXt/TranslatedKeyword");
            Png<string>(PngProperties.TextEntry, "/iTXt/TextEntry");
            Png<uint>(PngProperties.WhitePointX, "/cHRM/WhitePointX");
            Png<uint>(PngProperties.WhitePointY, "/cHRM/WhitePointY");
            Png<uint>(PngProperties.RedX, "/cHRM/RedX");
            Png<uint>(PngProperties.RedY, "/cHRM/RedY");
            Png<uint>(PngProperties.GreenX, "/cHRM/GreenX");
            Png<uint>(PngProperties.GreenY, "/cHRM/GreenY");
            Png<uint>(PngProperties.BlueX, "/cHRM/BlueX");
            Png<uint>(PngProperties.BlueY, "/cHRM/BlueY");
            Png<byte>(PngProperties.RenderingIntent, "/sRGB/RenderingIntent");
            // The tIME chunk's parts are separate number rows, none marked as a date beyond Item's
            // default.
            Png<ushort>(PngProperties.Year, "/tIME/Year");
            Png<byte>(PngProperties.Month, "/tIME/Month");
            Png<byte>(PngProperties.Day, "/tIME/Day");
            Png<byte>(PngProperties.Hour, "/tIME/Hour");
            Png<byte>(PngProperties.Minute, "/tIME/Minute");
            Png<byte>(PngProperties.Second, "/tIME/Second");
            // BackgroundColor and Frequencies are ushort[].
            Png<ushort[]>(PngProperties.BackgroundColor, "/bKGD/BackgroundColor");
            Png<ushort[]>(PngProperties.Frequencies, "/hIST/Frequencies");
            Png<string>(PngProperties.ProfileName, "/iCCP/ProfileName");
            // Last PNG row: the ICC profile's bytes.
            Png<byte[]>(PngProperties.ProfileData, "/iCCP/ProfileData");

            #endregion

            #region Photo metadata policies (System.* properties, which WIC maps onto each format)

            // Policy uses the System.* name as the whole query, with no prefix, TagId 0 and the
            // default OnDate.
            Policy<string>(MetadataPoliciesProperties.ApplicationName, "System.ApplicationName", MetaCommonProperties.ApplicationName);
            // System.Author is a string[], in line with the list kind of Author.
            Policy<string[]>(MetadataPoliciesProperties.Author, "System.Author", MetaCommonProperties.Author);
            Policy<string>(MetadataPoliciesProperties.Comment, "System.Comment", MetaCommonProperties.Comment);
            Policy<string>(MetadataPoliciesProperties.Copyright, "System.Copyright", MetaCommonProperties.Copyright);
            // T is FILETIME, the struct brought in from System.Runtime.InteropServices.ComTypes;
            // this row links no common property.
            Policy<FILETIME>(MetadataPoliciesProperties.DateAcquired, "System.DateAcquired");
            // System.Keywords is a string[] linked to Keywords.
            Policy<string[]>(MetadataPoliciesProperties.Keywords, "System.Keywords", MetaCommonProperties.Keywords);
            // System.Rating counts 1 to 99, System.SimpleRating the stars, 1 to 5.
            Policy<uint>(MetadataPoliciesProperties.Rating, "System.Rating", MetaCommonProperties.RatingPercent);
            // SimpleRating links Rating and System.Rating links RatingPercent, the same split as
            // the Exif tags 18246 and 18249.
            Policy<uint>(MetadataPoliciesProperties.SimpleRating, "System.SimpleRating", MetaCommonProperties.Rating);
            Policy<string>(MetadataPoliciesProperties.Subject, "System.Subject", MetaCommonProperties.Subject);
            Policy<string>(MetadataPoliciesProperties.Title, "System.Title", MetaCommonProperties.Title);
            // The GPS policy rows take doubles where the GPS IFD rows take URational.
            Policy<double>(MetadataPoliciesProperties.GpsAltitude, "System.GPS.Altitude");
            Policy<byte>(MetadataPoliciesProperties.GpsAltitudeRef, "System.GPS.AltitudeRef");
            Policy<string>(MetadataPoliciesProperties.GpsAreaInformation, "System.GPS.AreaInformation");
            // A second FILETIME row, again with no common property.
            Policy<FILETIME>(MetadataPoliciesProperties.GpsDate, "System.GPS.Date");
            Policy<double>(MetadataPoliciesProperties.GpsDestBearing, "System.GPS.DestBearing");
            Policy<string>(MetadataPoliciesProperties.GpsDestBearingRef, "System.GPS.DestBearingRef");
            Policy<double>(MetadataPoliciesProperties.GpsDestDistance, "System.GPS.DestDistance");
            Policy<string>(MetadataPoliciesProperties.GpsDestDistanceRef, "System.GPS.DestDistanceRef");
            // double[] for the destination coordinates, with no common property.
            Policy<double[]>(MetadataPoliciesProperties.GpsDestLatitude, "System.GPS.DestLatitude");
            Policy<string>(MetadataPoliciesProperties.GpsDestLatitudeRef, "System.GPS.DestLatitudeRef");
            Policy<double[]>(MetadataPoliciesProperties.GpsDestLongitude, "System.GPS.DestLongitude");
            Policy<string>(MetadataPoliciesProperties.GpsDestLongitudeRef, "System.GPS.DestLongitudeRef");
            Policy<ushort>(MetadataPoliciesProperties.GpsDifferential, "System.GPS.Differential");
            Policy<double>(MetadataPoliciesProperties.GpsDOP, "System.GPS.DOP");
            Policy<double>(MetadataPoliciesProperties.GpsImgDirection, "System.GPS.ImgDirection");
            Policy<string>(MetadataPoliciesProperties.GpsImgDirectionRef, "System.GPS.ImgDirectionRef");
            // GpsLatitude with its Ref, and the Longitude pair below, are the only GPS policies
            // linked to common properties.
            Policy<double[]>(MetadataPoliciesProperties.GpsLatitude, "System.GPS.Latitude", MetaCommonProperties.GpsLatitude);
            Policy<string>(MetadataPoliciesProperties.GpsLatitudeRef, "System.GPS.LatitudeRef", MetaCommonProperties.GpsLatitudeRef);
            Policy<double[]>(MetadataPoliciesProperties.GpsLongitude, "System.GPS.Longitude", MetaCommonProperties.GpsLongitude);
            Policy<string>(MetadataPoliciesProperties.GpsLongitudeRef, "System.GPS.LongitudeRef", MetaCommonProperties.GpsLongitudeRef);
            Policy<string>(MetadataPoliciesProperties.GpsMapDatum, "System.GPS.MapDatum");
            Policy<string>(MetadataPoliciesProperties.GpsMeasureMode, "System.GPS.MeasureMode");
            Policy<string>(MetadataPoliciesProperties.GpsProcessingMethod, "System.GPS.ProcessingMethod");
            Policy<string>(MetadataPoliciesProperties.GpsSatellites, "System.GPS.Satellites");
            Policy<double>(MetadataPoliciesProperties.GpsSpeed, "System.GPS.Speed");
            Policy<string>(MetadataPoliciesProperties.GpsSpeedRef, "System.GPS.SpeedRef");
            Policy<double>(MetadataPoliciesProperties.GpsTrack, "System.GPS.Track");
            Policy<string>(MetadataPoliciesProperties.GpsTrackRef, "System.GPS.TrackRef");
            // Last policy row.
            Policy<byte[]>(MetadataPoliciesProperties.GpsVersionID, "System.GPS.VersionID");

            #endregion

            #region Xmp schemas (prefix:name under /xmp; a field of a structure follows its parent)

            // Each local helper binds one schema's markup and dictionary and prefixes "/xmp/":
            // "xmp:Rating" becomes "/xmp/xmp:Rating". TagId 0 and the frame flag come from Item's
            // defaults.
            void Core<T>(XmpCore p, string path, MetaCommonProperties c = None, MetaConceptualDataTypes k = OnDate) => _xmpCoreItems.Add(p, Item<T>(MetaMarkupTypes.XmpCore, p, "/xmp/" + path, c, k));
            // Dublin Core rows may name a common property and a conceptual type.
            void DublinCore<T>(XmpDublinCore p, string path, MetaCommonProperties c = None, MetaConceptualDataTypes k = OnDate) => _xmpDublinCoreItems.Add(p, Item<T>(MetaMarkupTypes.XmpDublinCore, p, "/xmp/" + path, c, k));
            // Dicom has no common parameter, so its rows always link None and their third argument
            // is the conceptual type.
            void Dicom<T>(XmpDicom p, string path, MetaConceptualDataTypes k = OnDate) => _xmpDicomItems.Add(p, Item<T>(MetaMarkupTypes.XmpDicom, p, "/xmp/" + path, None, k));
            // XExif is named so to stay apart from the Exif row helper of the IFD tables.
            void XExif<T>(XmpExif p, string path, MetaCommonProperties c = None, MetaConceptualDataTypes k = OnDate) => _xmpExifItems.Add(p, Item<T>(MetaMarkupTypes.XmpExif, p, "/xmp/" + path, c, k));
            // XIptc likewise links None and takes the conceptual type third.
            void XIptc<T>(XmpIptc p, string path, MetaConceptualDataTypes k = OnDate) => _xmpIptcItems.Add(p, Item<T>(MetaMarkupTypes.XmpIptc, p, "/xmp/" + path, None, k));
            // Dynamic media rows may name a common property and a conceptual type.
            void Media<T>(XmpDynamicMedia p, string path, MetaCommonProperties c = None, MetaConceptualDataTypes k = OnDate) => _xmpDynamicMediaItems.Add(p, Item<T>(MetaMarkupTypes.XmpDynamicMedia, p, "/xmp/" + path, c, k));
            // Managed links None; its third argument is the conceptual type.
            void Managed<T>(XmpMediaManagement p, string path, MetaConceptualDataTypes k = OnDate) => _xmpMediaManagementItems.Add(p, Item<T>(MetaMarkupTypes.XmpMediaManagement, p, "/xmp/" + path, None, k));
            // MicrosoftPhoto rows may name a common property and a conceptual type.
            void Microsoft<T>(XmpMicrosoft p, string path, MetaCommonProperties c = None, MetaConceptualDataTypes k = OnDate) => _xmpMicrosoftItems.Add(p, Item<T>(MetaMarkupTypes.XmpMicrosoft, p, "/xmp/" + path, c, k));
            // One helper for the photoshop:, aux: and crs: rows, which all land in
            // _xmpPhotoshopItems under the XmpPhotoshop markup.
            void Photoshop<T>(XmpPhotoshop p, string path, MetaCommonProperties c = None, MetaConceptualDataTypes k = OnDate) => _xmpPhotoshopItems.Add(p, Item<T>(MetaMarkupTypes.XmpPhotoshop, p, "/xmp/" + path, c, k));
            // Rights passes neither a common property nor a conceptual type, so its rows take None
            // and Item's OnDate.
            void Rights<T>(XmpRights p, string path) => _xmpRightsItems.Add(p, Item<T>(MetaMarkupTypes.XmpRights, p, "/xmp/" + path, None));

            // xmp: (XMP basic). PageInfo and Thumbnails are arrays; their items' fields have no
            // definition.
            Core<string[]>(XmpCore.Advisory, "xmp:Advisory");
            Core<string>(XmpCore.BaseURL, "xmp:BaseURL");
            // xmp:CreateDate links DateCreated, as photoshop:DateCreated and IPTC Date Created do.
            Core<string>(XmpCore.CreateDate, "xmp:CreateDate", MetaCommonProperties.DateCreated, OnDateTime);
            // CreatorTool links ApplicationName, shared with System.ApplicationName.
            Core<string>(XmpCore.CreatorTool, "xmp:CreatorTool", MetaCommonProperties.ApplicationName);
            Core<string>(XmpCore.Label, "xmp:Label");
            // MetadataDate is a full date-time but links no common property.
            Core<string>(XmpCore.MetadataDate, "xmp:MetadataDate", None, OnDateTime);
            // ModifyDate links DateModified, while the Exif tag 306 row links DateTime.
            Core<string>(XmpCore.ModifyDate, "xmp:ModifyDate", MetaCommonProperties.DateModified, OnDateTime);
            Core<string>(XmpCore.Nickname, "xmp:Nickname");
            // PageInfo and Thumbnails are typed IDictionary, the type the structure rows use.
            Core<IDictionary<string, object>>(XmpCore.PageInfo, "xmp:PageInfo");
            // xmp:Rating is text linked to Rating, so one common property is fed by a string here
            // and by numbers in the Exif and policy rows.
            Core<string>(XmpCore.Rating, "xmp:Rating", MetaCommonProperties.Rating);
            Core<IDictionary<string, object>>(XmpCore.Thumbnails, "xmp:Thumbnails");

            // dc: (Dublin Core). The language alternatives are read in their default language.
            DublinCore<string[]>(XmpDublinCore.Contributor, "dc:contributor");
            DublinCore<string>(XmpDublinCore.Coverage, "dc:coverage");
            // dc:creator is the XMP author list.
            DublinCore<string[]>(XmpDublinCore.Creator, "dc:creator", MetaCommonProperties.Author);
            // dc:date is a list of date strings marked OnDateTime and linked to Date.
            DublinCore<string[]>(XmpDublinCore.Date, "dc:date", MetaCommonProperties.Date, OnDateTime);
            // The "/x-default" step makes the query "/xmp/dc:description/x-default".
            DublinCore<string>(XmpDublinCore.Description, "dc:description/x-default", MetaCommonProperties.Description);
            DublinCore<string>(XmpDublinCore.Format, "dc:format");
            DublinCore<string>(XmpDublinCore.Identifier, "dc:identifier");
            DublinCore<string[]>(XmpDublinCore.Language, "dc:language");
            DublinCore<string[]>(XmpDublinCore.Publisher, "dc:publisher");
            DublinCore<string[]>(XmpDublinCore.Relation, "dc:relation");
            DublinCore<string>(XmpDublinCore.Rights, "dc:rights/x-default", MetaCommonProperties.Copyright);
            DublinCore<string>(XmpDublinCore.Source, "dc:source");
            // dc:subject is the keyword bag.
            DublinCore<string[]>(XmpDublinCore.Subject, "dc:subject", MetaCommonProperties.Keywords);
            // dc:title links Title.
            DublinCore<string>(XmpDublinCore.Title, "dc:title/x-default", MetaCommonProperties.Title);
            DublinCore<string[]>(XmpDublinCore.Type, "dc:type");

            // DICOM:
            Dicom<string>(XmpDicom.EquipmentInstitution, "DICOM:EquipmentInstitution");
            // No DICOM row links a common property.
            Dicom<string>(XmpDicom.EquipmentManufacturer, "DICOM:EquipmentManufacturer");
            // The query name PatientDOB differs from the enum's PatientBirthDate; OnDate, passed
            // third, is the conceptual type.
            Dicom<string>(XmpDicom.PatientBirthDate, "DICOM:PatientDOB", OnDate);
            Dicom<string>(XmpDicom.PatientID, "DICOM:PatientID");
            Dicom<string>(XmpDicom.PatientName, "DICOM:PatientName");
            Dicom<string>(XmpDicom.PatientSex, "DICOM:PatientSex");
            // SeriesDateTime and StudyDateTime are the DICOM rows marked OnDateTime.
            Dicom<string>(XmpDicom.SeriesDateTime, "DICOM:SeriesDateTime", OnDateTime);
            Dicom<string>(XmpDicom.SeriesDescription, "DICOM:SeriesDescription");
            Dicom<string>(XmpDicom.SeriesModality, "DICOM:SeriesModality");
            Dicom<string>(XmpDicom.SeriesNumber, "DICOM:SeriesNumber");
            Dicom<string>(XmpDicom.StudyDateTime, "DICOM:StudyDateTime", OnDateTime);
            Dicom<string>(XmpDicom.StudyDescription, "DICOM:StudyDescription");
            Dicom<string>(XmpDicom.StudyID, "DICOM:StudyID");
            Dicom<string>(XmpDicom.StudyPhysician, "DICOM:StudyPhysician");

            // exif: (the Exif schema; its GPS fields keep the tag names)
            XExif<string>(XmpExif.ApertureValue, "exif:ApertureValue");
            XExif<string>(XmpExif.BrightnessValue, "exif:BrightnessValue");
            // A structure row comes before its fields: CFAPattern reads the whole IDictionary, and
            // the next rows read "/xmp/exif:CFAPattern/exif:Columns", Rows and Values.
            XExif<IDictionary<string, object>>(XmpExif.CFAPattern, "exif:CFAPattern");
            XExif<string>(XmpExif.CFAPatternColumns, "exif:CFAPattern/exif:Columns");
            XExif<string>(XmpExif.CFAPatternRows, "exif:CFAPattern/exif:Rows");
            // The Values field is a string[].
            XExif<string[]>(XmpExif.CFAPatternValues, "exif:CFAPattern/exif:Values");
            XExif<string>(XmpExif.ColorSpace, "exif:ColorSpace");
            XExif<string[]>(XmpExif.ComponentsConfiguration, "exif:ComponentsConfiguration");
            XExif<string>(XmpExif.CompressedBitsPerPixel, "exif:CompressedBitsPerPixel");
            XExif<string>(XmpExif.Contrast, "exif:Contrast");
            XExif<string>(XmpExif.CustomRendered, "exif:CustomRendered");
            // DateTimeDigitized links DateDigitized.
            XExif<string>(XmpExif.DateTimeDigitized, "exif:DateTimeDigitized", MetaCommonProperties.DateDigitized, OnDateTime);
            // DateTimeOriginal links DateTaken.
            XExif<string>(XmpExif.DateTimeOriginal, "exif:DateTimeOriginal", MetaCommonProperties.DateTaken, OnDateTime);
            // DeviceSettingDescription is a structure with its fields read one by one below it.
            XExif<IDictionary<string, object>>(XmpExif.DeviceSettingDescription, "exif:DeviceSettingDescription");
            XExif<string>(XmpExif.DeviceSettingDescriptionColumns, "exif:DeviceSettingDescription/exif:Columns");
            XExif<string>(XmpExif.DeviceSettingDescriptionRows, "exif:DeviceSettingDescription/exif:Rows");
            XExif<string[]>(XmpExif.DeviceSettingDescriptionSettings, "exif:DeviceSettingDescription/exif:Settings");
            XExif<string>(XmpExif.DigitalZoomRatio, "exif:DigitalZoomRatio");
            XExif<string>(XmpExif.ExifVersion, "exif:ExifVersion");
            // The enum says ExposureCompensation but the query reads exif:ExposureBiasValue.
            XExif<string>(XmpExif.ExposureCompensation, "exif:ExposureBiasValue");
            XExif<string>(XmpExif.ExposureIndex, "exif:ExposureIndex");
            XExif<string>(XmpExif.ExposureMode, "exif:ExposureMode");
            XExif<string>(XmpExif.ExposureProgram, "exif:ExposureProgram");
            XExif<string>(XmpExif.ExposureTime, "exif:ExposureTime");
            XExif<string>(XmpExif.FileSource, "exif:FileSource");
            // Flash is a structure; its fields follow in enum-name order, so FlashpixVersion sits
            // among them without belonging to it.
            XExif<IDictionary<string, object>>(XmpExif.Flash, "exif:Flash");
            XExif<string>(XmpExif.FlashEnergy, "exif:FlashEnergy");
            // Each Flash field reads one step below the structure, e.g.
            // "/xmp/exif:Flash/exif:Fired".
            XExif<string>(XmpExif.FlashFired, "exif:Flash/exif:Fired");
            XExif<string>(XmpExif.FlashFunction, "exif:Flash/exif:Function");
            XExif<string>(XmpExif.FlashMode, "exif:Flash/exif:Mode");
            XExif<string>(XmpExif.FlashpixVersion, "exif:FlashpixVersion");
            XExif<string>(XmpExif.FlashRedEyeMode, "exif:Flash/exif:RedEyeMode");
            XExif<string>(XmpExif.FlashReturn, "exif:Flash/exif:Return");
            XExif<string>(XmpExif.FNumber, "exif:FNumber");
            XExif<string>(XmpExif.FocalLength, "exif:FocalLength");
            // The enum says FocalLengthIn35mmFormat, the query FocalLengthIn35mmFilm.
            XExif<string>(XmpExif.FocalLengthIn35mmFormat, "exif:FocalLengthIn35mmFilm");
            XExif<string>(XmpExif.FocalPlaneResolutionUnit, "exif:FocalPlaneResolutionUnit");
            XExif<string>(XmpExif.FocalPlaneXResolution, "exif:FocalPlaneXResolution");
            XExif<string>(XmpExif.FocalPlaneYResolution, "exif:FocalPlaneYResolution");
            XExif<string>(XmpExif.GainControl, "exif:GainControl");
            // The exif: GPS fields are text and, unlike the GPS IFD rows, link no common property.
            XExif<string>(XmpExif.GPSAltitude, "exif:GPSAltitude");
            XExif<string>(XmpExif.GPSAltitudeRef, "exif:GPSAltitudeRef");
            XExif<string>(XmpExif.GPSAreaInformation, "exif:GPSAreaInformation");
            XExif<string>(XmpExif.GPSDestBearing, "exif:GPSDestBearing");
            XExif<string>(XmpExif.GPSDestBearingRef, "exif:GPSDestBearingRef");
            XExif<string>(XmpExif.GPSDestDistance, "exif:GPSDestDistance");
            XExif<string>(XmpExif.GPSDestDistanceRef, "exif:GPSDestDistanceRef");
            XExif<string>(XmpExif.GPSDestLatitude, "exif:GPSDestLatitude");
            XExif<string>(XmpExif.GPSDestLongitude, "exif:GPSDestLongitude");
            XExif<string>(XmpExif.GPSDifferential, "exif:GPSDifferential");
            XExif<string>(XmpExif.GPSDOP, "exif:GPSDOP");
            XExif<string>(XmpExif.GPSImgDirection, "exif:GPSImgDirection");
            XExif<string>(XmpExif.GPSImgDirectionRef, "exif:GPSImgDirectionRef");
            // GPSLatitude is text here, where the GPS IFD row expects a Coordinate.
            XExif<string>(XmpExif.GPSLatitude, "exif:GPSLatitude");
            XExif<string>(XmpExif.GPSLongitude, "exif:GPSLongitude");
            XExif<string>(XmpExif.GPSMapDatum, "exif:GPSMapDatum");
            XExif<string>(XmpExif.GPSMeasureMode, "exif:GPSMeasureMode");
            XExif<string>(XmpExif.GPSProcessingMethod, "exif:GPSProcessingMethod");
            XExif<string>(XmpExif.GPSSatellites, "exif:GPSSatellites");
            XExif<string>(XmpExif.GPSSpeed, "exif:GPSSpeed");
            XExif<string>(XmpExif.GPSSpeedRef, "exif:GPSSpeedRef");
            XExif<string>(XmpExif.GPSStatus, "exif:GPSStatus");
            // GPSDateTime reads exif:GPSTimeStamp and is marked OnDateTime, where the GPS IFD's
            // TimeStamp is OnTime.
            XExif<string>(XmpExif.GPSDateTime, "exif:GPSTimeStamp", None, OnDateTime);
            XExif<string>(XmpExif.GPSTrack, "exif:GPSTrack");
            XExif<string>(XmpExif.GPSTrackRef, "exif:GPSTrackRef");
            XExif<string>(XmpExif.GPSVersionID, "exif:GPSVersionID");
            XExif<string>(XmpExif.ImageUniqueID, "exif:ImageUniqueID");
            // ISO reads exif:ISOSpeedRatings as a string[].
            XExif<string[]>(XmpExif.ISO, "exif:ISOSpeedRatings");
            XExif<string>(XmpExif.LightSource, "exif:LightSource");
            XExif<string>(XmpExif.MaxApertureValue, "exif:MaxApertureValue");
            XExif<string>(XmpExif.MeteringMode, "exif:MeteringMode");
            XExif<string>(XmpExif.NativeDigest, "exif:NativeDigest");
            // The enum name Opto_ElectricConvFactor maps to the exif:OECF structure, whose fields
            // follow.
            XExif<IDictionary<string, object>>(XmpExif.Opto_ElectricConvFactor, "exif:OECF");
            XExif<string>(XmpExif.OECFColumns, "exif:OECF/exif:Columns");
            XExif<string[]>(XmpExif.OECFNames, "exif:OECF/exif:Names");
            XExif<string>(XmpExif.OECFRows, "exif:OECF/exif:Rows");
            XExif<string[]>(XmpExif.OECFValues, "exif:OECF/exif:Values");
            // ExifImageWidth and ExifImageHeight read the PixelXDimension and PixelYDimension
            // fields.
            XExif<string>(XmpExif.ExifImageWidth, "exif:PixelXDimension");
            XExif<string>(XmpExif.ExifImageHeight, "exif:PixelYDimension");
            XExif<string>(XmpExif.RelatedSoundFile, "exif:RelatedSoundFile");
            XExif<string>(XmpExif.Saturation, "exif:Saturation");
            XExif<string>(XmpExif.SceneCaptureType, "exif:SceneCaptureType");
            XExif<string>(XmpExif.SceneType, "exif:SceneType");
            XExif<string>(XmpExif.SensingMethod, "exif:SensingMethod");
            XExif<string>(XmpExif.Sharpness, "exif:Sharpness");
            XExif<string>(XmpExif.ShutterSpeedValue, "exif:ShutterSpeedValue");
            XExif<IDictionary<string, object>>(XmpExif.SpatialFrequencyResponse, "exif:SpatialFrequencyResponse");
            XExif<string>(XmpExif.SpatialFrequencyResponseColumns, "exif:SpatialFrequencyResponse/exif:Columns");
            XExif<string[]>(XmpExif.SpatialFrequencyResponseNames, "exif:SpatialFrequencyResponse/exif:Names");
            XExif<string>(XmpExif.SpatialFrequencyResponseRows, "exif:SpatialFrequencyResponse/exif:Rows");
            XExif<string[]>(XmpExif.SpatialFrequencyResponseValues, "exif:SpatialFrequencyResponse/exif:Values");
            XExif<string>(XmpExif.SpectralSensitivity, "exif:SpectralSensitivity");
            XExif<string[]>(XmpExif.SubjectArea, "exif:SubjectArea");
            XExif<string>(XmpExif.SubjectDistance, "exif:SubjectDistance");
            XExif<string>(XmpExif.SubjectDistanceRange, "exif:SubjectDistanceRange");
            XExif<string[]>(XmpExif.SubjectLocation, "exif:SubjectLocation");
            // exif:UserComment is read in its default language and, unlike the Exif IFD row, links
            // no common property.
            XExif<string>(XmpExif.UserComment, "exif:UserComment/x-default");
            XExif<string>(XmpExif.WhiteBalance, "exif:WhiteBalance");

            // Iptc4xmpCore: (CountryCode to SubjectCode), then Iptc4xmpExt:. ArtworkOrObject,
            // LocationCreated, LocationShown and RegistryID are arrays; their items' fields have
            // no definition.
            XIptc<string>(XmpIptc.CountryCode, "Iptc4xmpCore:CountryCode");
            // CreatorContactInfo is a structure; its Ci* fields below each add one step to its
            // path.
            XIptc<IDictionary<string, object>>(XmpIptc.CreatorContactInfo, "Iptc4xmpCore:CreatorContactInfo");
            XIptc<string>(XmpIptc.CreatorCity, "Iptc4xmpCore:CreatorContactInfo/Iptc4xmpCore:CiAdrCity");
            // CreatorCountry reads the field CiAdrCtry.
            XIptc<string>(XmpIptc.CreatorCountry, "Iptc4xmpCore:CreatorContactInfo/Iptc4xmpCore:CiAdrCtry");
            XIptc<string>(XmpIptc.CreatorAddress, "Iptc4xmpCore:CreatorContactInfo/Iptc4xmpCore:CiAdrExtadr");
            XIptc<string>(XmpIptc.CreatorPostalCode, "Iptc4xmpCore:CreatorContactInfo/Iptc4xmpCore:CiAdrPcode");
            XIptc<string>(XmpIptc.CreatorRegion, "Iptc4xmpCore:CreatorContactInfo/Iptc4xmpCore:CiAdrRegion");
            XIptc<string>(XmpIptc.CreatorWorkEmail, "Iptc4xmpCore:CreatorContactInfo/Iptc4xmpCore:CiEmailWork");
            XIptc<string>(XmpIptc.CreatorWorkTelephone, "Iptc4xmpCore:CreatorContactInfo/Iptc4xmpCore:CiTelWork");
            XIptc<string>(XmpIptc.CreatorWorkURL, "Iptc4xmpCore:CreatorContactInfo/Iptc4xmpCore:CiUrlWork");
            XIptc<string>(XmpIptc.IntellectualGenre, "Iptc4xmpCore:IntellectualGenre");
            XIptc<string>(XmpIptc.Location, "Iptc4xmpCore:Location");
            XIptc<string[]>(XmpIptc.Scene, "Iptc4xmpCore:Scene");
            XIptc<string[]>(XmpIptc.SubjectCode, "Iptc4xmpCore:SubjectCode");
            // AdditionalModelInformation reads Iptc4xmpExt:AddlModelInfo.
            XIptc<string>(XmpIptc.AdditionalModelInformation, "Iptc4xmpExt:AddlModelInfo");
            XIptc<IDictionary<string, object>>(XmpIptc.ArtworkOrObject, "Iptc4xmpExt:ArtworkOrObject");
            XIptc<string[]>(XmpIptc.ControlledVocabularyTerm, "Iptc4xmpExt:CVterm");
            XIptc<string>(XmpIptc.DigitalImageGUID, "Iptc4xmpExt:DigImageGUID");
            // The query keeps the lower-case "f" of DigitalSourcefileType.
            XIptc<string>(XmpIptc.DigitalSourceFileType, "Iptc4xmpExt:DigitalSourcefileType");
            XIptc<string>(XmpIptc.DigitalSourceType, "Iptc4xmpExt:DigitalSourceType");
            // Event is a language alternative read through "/x-default".
            XIptc<string>(XmpIptc.Event, "Iptc4xmpExt:Event/x-default");
            // IptcLastEdited is marked OnDateTime, passed third since XIptc takes no common
            // property.
            XIptc<string>(XmpIptc.IPTCLastEdited, "Iptc4xmpExt:IptcLastEdited", OnDateTime);
            XIptc<IDictionary<string, object>>(XmpIptc.LocationCreated, "Iptc4xmpExt:LocationCreated");
            XIptc<IDictionary<string, object>>(XmpIptc.LocationShown, "Iptc4xmpExt:LocationShown");
            XIptc<string>(XmpIptc.MaxAvailHeight, "Iptc4xmpExt:MaxAvailHeight");
            XIptc<string>(XmpIptc.MaxAvailWidth, "Iptc4xmpExt:MaxAvailWidth");
            XIptc<string[]>(XmpIptc.ModelAge, "Iptc4xmpExt:ModelAge");
            XIptc<string[]>(XmpIptc.OrganisationInImageCode, "Iptc4xmpExt:OrganisationInImageCode");
            XIptc<string[]>(XmpIptc.OrganisationInImageName, "Iptc4xmpExt:OrganisationInImageName");
            XIptc<string[]>(XmpIptc.PersonInImage, "Iptc4xmpExt:PersonInImage");
            // The query writes RegistryId with a lower-case d.
            XIptc<IDictionary<string, object>>(XmpIptc.RegistryID, "Iptc4xmpExt:RegistryId");

            // xmpDM: (dynamic media). ContributedMedia, Markers and Tracks are arrays; their
            // items' fields have no definition.
            Media<string>(XmpDynamicMedia.AbsPeakAudioFilePath, "xmpDM:absPeakAudioFilePath");
            // xmpDM:album links Album; Genre below is the only other dynamic media common.
            Media<string>(XmpDynamicMedia.Album, "xmpDM:album", MetaCommonProperties.Album);
            Media<string>(XmpDynamicMedia.AltTapeName, "xmpDM:altTapeName");
            // altTimecode is a structure whose three fields follow.
            Media<IDictionary<string, object>>(XmpDynamicMedia.AltTimecode, "xmpDM:altTimecode");
            Media<string>(XmpDynamicMedia.AltTimecodeTimeFormat, "xmpDM:altTimecode/xmpDM:timeFormat");
            Media<string>(XmpDynamicMedia.AltTimecodeTimeValue, "xmpDM:altTimecode/xmpDM:timeValue");
            Media<string>(XmpDynamicMedia.AltTimecodeValue, "xmpDM:altTimecode/xmpDM:value");
            Media<string>(XmpDynamicMedia.AudioChannelType, "xmpDM:audioChannelType");
            Media<string>(XmpDynamicMedia.AudioCompressor, "xmpDM:audioCompressor");
            // audioModDate is marked OnDateTime with no common property.
            Media<string>(XmpDynamicMedia.AudioModDate, "xmpDM:audioModDate", None, OnDateTime);
            Media<string>(XmpDynamicMedia.AudioSampleRate, "xmpDM:audioSampleRate");
            Media<string>(XmpDynamicMedia.AudioSampleType, "xmpDM:audioSampleType");
            Media<IDictionary<string, object>>(XmpDynamicMedia.BeatSpliceParams, "xmpDM:beatSpliceParams");
            Media<string>(XmpDynamicMedia.BeatSpliceParamsRiseInDecibel, "xmpDM:beatSpliceParams/xmpDM:riseInDecibel");
            // A structure inside a structure: riseInTimeDuration is itself an IDictionary, and its
            // fields add a third step,
            // "/xmp/xmpDM:beatSpliceParams/xmpDM:riseInTimeDuration/xmpDM:scale".
            Media<IDictionary<string, object>>(XmpDynamicMedia.BeatSpliceParamsRiseInTimeDuration, "xmpDM:beatSpliceParams/xmpDM:riseInTimeDuration");
            Media<string>(XmpDynamicMedia.BeatSpliceParamsRiseInTimeDurationScale, "xmpDM:beatSpliceParams/xmpDM:riseInTimeDuration/xmpDM:scale");
            Media<string>(XmpDynamicMedia.BeatSpliceParamsRiseInTimeDurationValue, "xmpDM:beatSpliceParams/xmpDM:riseInTimeDuration/xmpDM:value");
            Media<string>(XmpDynamicMedia.BeatSpliceParamsUseFileBeatsMarker, "xmpDM:beatSpliceParams/xmpDM:useFileBeatsMarker");
            Media<string>(XmpDynamicMedia.CameraAngle, "xmpDM:cameraAngle");
            Media<string>(XmpDynamicMedia.CameraLabel, "xmpDM:cameraLabel");
            Media<string>(XmpDynamicMedia.CameraModel, "xmpDM:cameraModel");
            Media<string>(XmpDynamicMedia.CameraMove, "xmpDM:cameraMove");
            Media<string>(XmpDynamicMedia.Client, "xmpDM:client");
            // DMComment links no common property, unlike the Comment rows of other markups.
            Media<string>(XmpDynamicMedia.DMComment, "xmpDM:comment");
            Media<string>(XmpDynamicMedia.Composer, "xmpDM:composer");
            Media<IDictionary<string, object>>(XmpDynamicMedia.ContributedMedia, "xmpDM:contributedMedia");
            Media<string>(XmpDynamicMedia.Director, "xmpDM:director");
            Media<string>(XmpDynamicMedia.DirectorPhotography, "xmpDM:directorPhotography");
            // duration is a structure with scale and value fields.
            Media<IDictionary<string, object>>(XmpDynamicMedia.Duration, "xmpDM:duration");
            Media<string>(XmpDynamicMedia.DurationScale, "xmpDM:duration/xmpDM:scale");
            Media<string>(XmpDynamicMedia.DurationValue, "xmpDM:duration/xmpDM:value");
            Media<string>(XmpDynamicMedia.Engineer, "xmpDM:engineer");
            Media<string>(XmpDynamicMedia.FileDataRate, "xmpDM:fileDataRate");
            // Genre is linked only by this row.
            Media<string>(XmpDynamicMedia.Genre, "xmpDM:genre", MetaCommonProperties.Genre);
            Media<string>(XmpDynamicMedia.Good, "xmpDM:good");
            Media<string>(XmpDynamicMedia.Instrument, "xmpDM:instrument");
            Media<IDictionary<string, object>>(XmpDynamicMedia.IntroTime, "xmpDM:introTime");
            Media<string>(XmpDynamicMedia.IntroTimeScale, "xmpDM:introTime/xmpDM:scale");
            Media<string>(XmpDynamicMedia.IntroTimeValue, "xmpDM:introTime/xmpDM:value");
            Media<string>(XmpDynamicMedia.Key, "xmpDM:key");
            Media<string>(XmpDynamicMedia.LogComment, "xmpDM:logComment");
            Media<string>(XmpDynamicMedia.Loop, "xmpDM:loop");
            Media<IDictionary<string, object>>(XmpDynamicMedia.Markers, "xmpDM:markers");
            // metadataModDate is marked OnDateTime with no common property.
            Media<string>(XmpDynamicMedia.MetadataModDate, "xmpDM:metadataModDate", None, OnDateTime);
            Media<string>(XmpDynamicMedia.NumberOfBeats, "xmpDM:numberOfBeats");
            Media<IDictionary<string, object>>(XmpDynamicMedia.OutCue, "xmpDM:outCue");
            Media<string>(XmpDynamicMedia.OutCueScale, "xmpDM:outCue/xmpDM:scale");
            Media<string>(XmpDynamicMedia.OutCueValue, "xmpDM:outCue/xmpDM:value");
            Media<string>(XmpDynamicMedia.ProjectName, "xmpDM:projectName");
            Media<IDictionary<string, object>>(XmpDynamicMedia.ProjectRef, "xmpDM:projectRef");
            Media<string>(XmpDynamicMedia.ProjectRefPath, "xmpDM:projectRef/xmpDM:path");
            Media<string>(XmpDynamicMedia.ProjectRefType, "xmpDM:projectRef/xmpDM:type");
            Media<string>(XmpDynamicMedia.PullDown, "xmpDM:pullDown");
            Media<string>(XmpDynamicMedia.RelativePeakAudioFilePath, "xmpDM:relativePeakAudioFilePath");
            Media<IDictionary<string, object>>(XmpDynamicMedia.RelativeTimestamp, "xmpDM:relativeTimestamp");
            Media<string>(XmpDynamicMedia.RelativeTimestampScale, "xmpDM:relativeTimestamp/xmpDM:scale");
            Media<string>(XmpDynamicMedia.RelativeTimestampValue, "xmpDM:relativeTimestamp/xmpDM:value");
            // releaseDate and shotDate are marked OnDateTime; shotDay is not.
            Media<string>(XmpDynamicMedia.ReleaseDate, "xmpDM:releaseDate", None, OnDateTime);
            Media<IDictionary<string, object>>(XmpDynamicMedia.ResampleParams, "xmpDM:resampleParams");
            Media<string>(XmpDynamicMedia.ResampleParamsQuality, "xmpDM:resampleParams/xmpDM:quality");
            Media<string>(XmpDynamicMedia.ScaleType, "xmpDM:scaleType");
            Media<string>(XmpDynamicMedia.ShotDate, "xmpDM:shotDate", None, OnDateTime);
            Media<string>(XmpDynamicMedia.ShotDay, "xmpDM:shotDay");
            Media<string>(XmpDynamicMedia.ShotLocation, "xmpDM:shotLocation");
            Media<string>(XmpDynamicMedia.ShotName, "xmpDM:shotName");
            Media<string>(XmpDynamicMedia.ShotNumber, "xmpDM:shotNumber");
            Media<string>(XmpDynamicMedia.ShotSize, "xmpDM:shotSize");
            Media<string>(XmpDynamicMedia.SpeakerPlacement, "xmpDM:speakerPlacement");
            Media<IDictionary<string, object>>(XmpDynamicMedia.StartTimecode, "xmpDM:startTimecode");
            Media<string>(XmpDynamicMedia.StartTimecodeTimeFormat, "xmpDM:startTimecode/xmpDM:timeFormat");
            Media<string>(XmpDynamicMedia.StartTimecodeTimeValue, "xmpDM:startTimecode/xmpDM:timeValue");
            Media<string>(XmpDynamicMedia.StartTimecodeValue, "xmpDM:startTimecode/xmpDM:value");
            Media<string>(XmpDynamicMedia.StretchMode, "xmpDM:stretchMode");
            Media<string>(XmpDynamicMedia.TakeNumber, "xmpDM:takeNumber");
            Media<string>(XmpDynamicMedia.TapeName, "xmpDM:tapeName");
            Media<string>(XmpDynamicMedia.Tempo, "xmpDM:tempo");
            Media<IDictionary<string, object>>(XmpDynamicMedia.TimeScaleParams, "xmpDM:timeScaleParams");
            Media<string>(XmpDynamicMedia.TimeScaleParamsFrameOverlappingPercentage, "xmpDM:timeScaleParams/xmpDM:frameOverlappingPercentage");
            Media<string>(XmpDynamicMedia.TimeScaleParamsFrameSize, "xmpDM:timeScaleParams/xmpDM:frameSize");
            Media<string>(XmpDynamicMedia.TimeScaleParamsQuality, "xmpDM:timeScaleParams/xmpDM:quality");
            Media<string>(XmpDynamicMedia.TimeSignature, "xmpDM:timeSignature");
            Media<string>(XmpDynamicMedia.TrackNumber, "xmpDM:trackNumber");
            // The query keeps the capital T of xmpDM:Tracks.
            Media<IDictionary<string, object>>(XmpDynamicMedia.Tracks, "xmpDM:Tracks");
            Media<string>(XmpDynamicMedia.VideoAlphaMode, "xmpDM:videoAlphaMode");
            // This colour structure's fields use the xmpG: prefix inside an xmpDM: structure.
            Media<IDictionary<string, object>>(XmpDynamicMedia.VideoAlphaPremultipleColor, "xmpDM:videoAlphaPremultipleColor");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorA, "xmpDM:videoAlphaPremultipleColor/xmpG:A");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorB, "xmpDM:videoAlphaPremultipleColor/xmpG:B");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorBlack, "xmpDM:videoAlphaPremultipleColor/xmpG:black");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorBlue, "xmpDM:videoAlphaPremultipleColor/xmpG:blue");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorCyan, "xmpDM:videoAlphaPremultipleColor/xmpG:cyan");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorGreen, "xmpDM:videoAlphaPremultipleColor/xmpG:green");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorL, "xmpDM:videoAlphaPremultipleColor/xmpG:L");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorMagenta, "xmpDM:videoAlphaPremultipleColor/xmpG:magenta");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorMode, "xmpDM:videoAlphaPremultipleColor/xmpG:mode");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorRed, "xmpDM:videoAlphaPremultipleColor/xmpG:red");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorSwatchName, "xmpDM:videoAlphaPremultipleColor/xmpG:swatchName");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorTint, "xmpDM:videoAlphaPremultipleColor/xmpG:tint");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorType, "xmpDM:videoAlphaPremultipleColor/xmpG:type");
            Media<string>(XmpDynamicMedia.VideoAlphaPremultipleColorYellow, "xmpDM:videoAlphaPremultipleColor/xmpG:yellow");
            Media<string>(XmpDynamicMedia.VideoAlphaUnityIsTransparent, "xmpDM:videoAlphaUnityIsTransparent");
            Media<string>(XmpDynamicMedia.VideoColorSpace, "xmpDM:videoColorSpace");
            Media<string>(XmpDynamicMedia.VideoCompressor, "xmpDM:videoCompressor");
            Media<string>(XmpDynamicMedia.VideoFieldOrder, "xmpDM:videoFieldOrder");
            Media<string>(XmpDynamicMedia.VideoFrameRate, "xmpDM:videoFrameRate");
            // videoFrameSize's fields use the stDim: prefix.
            Media<IDictionary<string, object>>(XmpDynamicMedia.VideoFrameSize, "xmpDM:videoFrameSize");
            Media<string>(XmpDynamicMedia.VideoFrameSizeH, "xmpDM:videoFrameSize/stDim:h");
            Media<string>(XmpDynamicMedia.VideoFrameSizeUnit, "xmpDM:videoFrameSize/stDim:unit");
            Media<string>(XmpDynamicMedia.VideoFrameSizeW, "xmpDM:videoFrameSize/stDim:w");
            Media<string>(XmpDynamicMedia.VideoModDate, "xmpDM:videoModDate", None, OnDateTime);
            Media<string>(XmpDynamicMedia.VideoPixelAspectRatio, "xmpDM:videoPixelAspectRatio");
            // Last dynamic media row.
            Media<string>(XmpDynamicMedia.VideoPixelDepth, "xmpDM:videoPixelDepth");

            // xmpMM: (media management). DerivedFrom, ManagedFrom and RenditionOf are single
            // resource references; History, Ingredients, Manifest and Versions are arrays, whose
            // items' fields (History*, Ingredients*, Manifest*, Versions*) have no definition.
            Managed<IDictionary<string, object>>(XmpMediaManagement.DerivedFrom, "xmpMM:DerivedFrom");
            // stRef:alternatePaths is the only string[] field of a reference; DerivedFrom,
            // ManagedFrom and RenditionOf repeat the same field list.
            Managed<string[]>(XmpMediaManagement.DerivedFromAlternatePaths, "xmpMM:DerivedFrom/stRef:alternatePaths");
            Managed<string>(XmpMediaManagement.DerivedFromDocumentID, "xmpMM:DerivedFrom/stRef:documentID");
            Managed<string>(XmpMediaManagement.DerivedFromFilePath, "xmpMM:DerivedFrom/stRef:filePath");
            Managed<string>(XmpMediaManagement.DerivedFromFromPart, "xmpMM:DerivedFrom/stRef:fromPart");
            Managed<string>(XmpMediaManagement.DerivedFromInstanceID, "xmpMM:DerivedFrom/stRef:instanceID");
            // lastModifyDate is marked OnDateTime, passed third since Managed takes no common
            // property.
            Managed<string>(XmpMediaManagement.DerivedFromLastModifyDate, "xmpMM:DerivedFrom/stRef:lastModifyDate", OnDateTime);
            Managed<string>(XmpMediaManagement.DerivedFromManager, "xmpMM:DerivedFrom/stRef:manager");
            Managed<string>(XmpMediaManagement.DerivedFromManagerVariant, "xmpMM:DerivedFrom/stRef:managerVariant");
            Managed<string>(XmpMediaManagement.DerivedFromManageTo, "xmpMM:DerivedFrom/stRef:manageTo");
            Managed<string>(XmpMediaManagement.DerivedFromManageUI, "xmpMM:DerivedFrom/stRef:manageUI");
            Managed<string>(XmpMediaManagement.DerivedFromMaskMarkers, "xmpMM:DerivedFrom/stRef:maskMarkers");
            Managed<string>(XmpMediaManagement.DerivedFromOriginalDocumentID, "xmpMM:DerivedFrom/stRef:originalDocumentID");
            Managed<string>(XmpMediaManagement.DerivedFromPartMapping, "xmpMM:DerivedFrom/stRef:partMapping");
            Managed<string>(XmpMediaManagement.DerivedFromRenditionClass, "xmpMM:DerivedFrom/stRef:renditionClass");
            Managed<string>(XmpMediaManagement.DerivedFromRenditionParams, "xmpMM:DerivedFrom/stRef:renditionParams");
            Managed<string>(XmpMediaManagement.DerivedFromToPart, "xmpMM:DerivedFrom/stRef:toPart");
            Managed<string>(XmpMediaManagement.DerivedFromVersionID, "xmpMM:DerivedFrom/stRef:versionID");
            // DocumentID and InstanceID are plain text rows of the schema's top level.
            Managed<string>(XmpMediaManagement.DocumentID, "xmpMM:DocumentID");
            Managed<IDictionary<string, object>>(XmpMediaManagement.History, "xmpMM:History");
            Managed<IDictionary<string, object>>(XmpMediaManagement.Ingredients, "xmpMM:Ingredients");
            Managed<string>(XmpMediaManagement.InstanceID, "xmpMM:InstanceID");
            Managed<string>(XmpMediaManagement.LastURL, "xmpMM:LastURL");
            Managed<IDictionary<string, object>>(XmpMediaManagement.ManagedFrom, "xmpMM:ManagedFrom");
            Managed<string[]>(XmpMediaManagement.ManagedFromAlternatePaths, "xmpMM:ManagedFrom/stRef:alternatePaths");
            Managed<string>(XmpMediaManagement.ManagedFromDocumentID, "xmpMM:ManagedFrom/stRef:documentID");
            Managed<string>(XmpMediaManagement.ManagedFromFilePath, "xmpMM:ManagedFrom/stRef:filePath");
            Managed<string>(XmpMediaManagement.ManagedFromFromPart, "xmpMM:ManagedFrom/stRef:fromPart");
            Managed<string>(XmpMediaManagement.ManagedFromInstanceID, "xmpMM:ManagedFrom/stRef:instanceID");
            Managed<string>(XmpMediaManagement.ManagedFromLastModifyDate, "xmpMM:ManagedFrom/stRef:lastModifyDate", OnDateTime);
            Managed<string>(XmpMediaManagement.ManagedFromManager, "xmpMM:ManagedFrom/stRef:manager");
            Managed<string>(XmpMediaManagement.ManagedFromManagerVariant, "xmpMM:ManagedFrom/stRef:managerVariant");
            Managed<string>(XmpMediaManagement.ManagedFromManageTo, "xmpMM:ManagedFrom/stRef:manageTo");
            Managed<string>(XmpMediaManagement.ManagedFromManageUI, "xmpMM:ManagedFrom/stRef:manageUI");
            Managed<string>(XmpMediaManagement.ManagedFromMaskMarkers, "xmpMM:ManagedFrom/stRef:maskMarkers");
            Managed<string>(XmpMediaManagement.ManagedFromOriginalDocumentID, "xmpMM:ManagedFrom/stRef:originalDocumentID");
            Managed<string>(XmpMediaManagement.ManagedFromPartMapping, "xmpMM:ManagedFrom/stRef:partMapping");
            Managed<string>(XmpMediaManagement.ManagedFromRenditionClass, "xmpMM:ManagedFrom/stRef:renditionClass");
            Managed<string>(XmpMediaManagement.ManagedFromRenditionParams, "xmpMM:ManagedFrom/stRef:renditionParams");
            Managed<string>(XmpMediaManagement.ManagedFromToPart, "xmpMM:ManagedFrom/stRef:toPart");
            Managed<string>(XmpMediaManagement.ManagedFromVersionID, "xmpMM:ManagedFrom/stRef:versionID");
            Managed<string>(XmpMediaManagement.Manager, "xmpMM:Manager");
            Managed<string>(XmpMediaManagement.ManagerVariant, "xmpMM:ManagerVariant");
            Managed<string>(XmpMediaManagement.ManageTo, "xmpMM:ManageTo");
            Managed<string>(XmpMediaManagement.ManageUI, "xmpMM:ManageUI");
            Managed<IDictionary<string, object>>(XmpMediaManagement.Manifest, "xmpMM:Manifest");
            Managed<string>(XmpMediaManagement.OriginalDocumentID, "xmpMM:OriginalDocumentID");
            // Pantry is typed IDictionary like the other structure rows.
            Managed<IDictionary<string, object>>(XmpMediaManagement.Pantry, "xmpMM:Pantry");
            Managed<string>(XmpMediaManagement.PreservedFileName, "xmpMM:PreservedFileName");
            Managed<string>(XmpMediaManagement.RenditionClass, "xmpMM:RenditionClass");
            Managed<IDictionary<string, object>>(XmpMediaManagement.RenditionOf, "xmpMM:RenditionOf");
            Managed<string[]>(XmpMediaManagement.RenditionOfAlternatePaths, "xmpMM:RenditionOf/stRef:alternatePaths");
            Managed<string>(XmpMediaManagement.RenditionOfDocumentID, "xmpMM:RenditionOf/stRef:documentID");
            Managed<string>(XmpMediaManagement.RenditionOfFilePath, "xmpMM:RenditionOf/stRef:filePath");
            Managed<string>(XmpMediaManagement.RenditionOfFromPart, "xmpMM:RenditionOf/stRef:fromPart");
            Managed<string>(XmpMediaManagement.RenditionOfInstanceID, "xmpMM:RenditionOf/stRef:instanceID");
            Managed<string>(XmpMediaManagement.RenditionOfLastModifyDate, "xmpMM:RenditionOf/stRef:lastModifyDate", OnDateTime);
            Managed<string>(XmpMediaManagement.RenditionOfManager, "xmpMM:RenditionOf/stRef:manager");
            Managed<string>(XmpMediaManagement.RenditionOfManagerVariant, "xmpMM:RenditionOf/stRef:managerVariant");
            Managed<string>(XmpMediaManagement.RenditionOfManageTo, "xmpMM:RenditionOf/stRef:manageTo");
            Managed<string>(XmpMediaManagement.RenditionOfManageUI, "xmpMM:RenditionOf/stRef:manageUI");
            Managed<string>(XmpMediaManagement.RenditionOfMaskMarkers, "xmpMM:RenditionOf/stRef:maskMarkers");
            Managed<string>(XmpMediaManagement.RenditionOfOriginalDocumentID, "xmpMM:RenditionOf/stRef:originalDocumentID");
            Managed<string>(XmpMediaManagement.RenditionOfPartMapping, "xmpMM:RenditionOf/stRef:partMapping");
            Managed<string>(XmpMediaManagement.RenditionOfRenditionClass, "xmpMM:RenditionOf/stRef:renditionClass");
            Managed<string>(XmpMediaManagement.RenditionOfRenditionParams, "xmpMM:RenditionOf/stRef:renditionParams");
            Managed<string>(XmpMediaManagement.RenditionOfToPart, "xmpMM:RenditionOf/stRef:toPart");
            Managed<string>(XmpMediaManagement.RenditionOfVersionID, "xmpMM:RenditionOf/stRef:versionID");
            Managed<string>(XmpMediaManagement.RenditionParams, "xmpMM:RenditionParams");
            Managed<string>(XmpMediaManagement.SaveID, "xmpMM:SaveID");
            Managed<string>(XmpMediaManagement.VersionID, "xmpMM:VersionID");
            // Last media management row.
            Managed<IDictionary<string, object>>(XmpMediaManagement.Versions, "xmpMM:Versions");

            // MicrosoftPhoto:
            Microsoft<string>(XmpMicrosoft.CameraSerialNumber, "MicrosoftPhoto:CameraSerialNumber", MetaCommonProperties.CameraSerialNumber);
            // MicrosoftPhoto:DateAcquired is text with OnDateTime, while System.DateAcquired is a
            // FILETIME; neither links a common property.
            Microsoft<string>(XmpMicrosoft.DateAcquired, "MicrosoftPhoto:DateAcquired", None, OnDateTime);
            Microsoft<string>(XmpMicrosoft.FlashManufacturer, "MicrosoftPhoto:FlashManufacturer");
            Microsoft<string>(XmpMicrosoft.FlashModel, "MicrosoftPhoto:FlashModel");
            // The LastKeyword lists link no common property.
            Microsoft<string[]>(XmpMicrosoft.LastKeywordIPTC, "MicrosoftPhoto:LastKeywordIPTC");
            Microsoft<string[]>(XmpMicrosoft.LastKeywordXMP, "MicrosoftPhoto:LastKeywordXMP");
            // LensManufacturer is linked only here.
            Microsoft<string>(XmpMicrosoft.LensManufacturer, "MicrosoftPhoto:LensManufacturer", MetaCommonProperties.LensManufacturer);
            Microsoft<string>(XmpMicrosoft.LensModel, "MicrosoftPhoto:LensModel", MetaCommonProperties.LensModel);
            // The enum and the common property say RatingPercent; the query reads
            // "MicrosoftPhoto:Rating".
            Microsoft<string>(XmpMicrosoft.RatingPercent, "MicrosoftPhoto:Rating", MetaCommonProperties.RatingPercent);

            // photoshop: (AuthorsPosition to Urgency). DocumentAncestors and TextLayers are
            // arrays; their items' fields (DocumentAncestorID, TextLayerName, TextLayerText) have
            // no definition.
            Photoshop<string>(XmpPhotoshop.AuthorsPosition, "photoshop:AuthorsPosition");
            // The photoshop: rows are text except the list and structure rows.
            Photoshop<string>(XmpPhotoshop.CaptionWriter, "photoshop:CaptionWriter");
            Photoshop<string>(XmpPhotoshop.Category, "photoshop:Category");
            Photoshop<string>(XmpPhotoshop.City, "photoshop:City");
            Photoshop<string>(XmpPhotoshop.ColorMode, "photoshop:ColorMode");
            Photoshop<string>(XmpPhotoshop.Country, "photoshop:Country");
            Photoshop<string>(XmpPhotoshop.Credit, "photoshop:Credit");
            // photoshop:DateCreated links DateCreated and is marked OnDateTime.
            Photoshop<string>(XmpPhotoshop.DateCreated, "photoshop:DateCreated", MetaCommonProperties.DateCreated, OnDateTime);
            // DocumentAncestors is typed IDictionary like the structure rows.
            Photoshop<IDictionary<string, object>>(XmpPhotoshop.DocumentAncestors, "photoshop:DocumentAncestors");
            Photoshop<string>(XmpPhotoshop.Headline, "photoshop:Headline");
            Photoshop<string>(XmpPhotoshop.History, "photoshop:History");
            // ICCProfileName reads photoshop:ICCProfile.
            Photoshop<string>(XmpPhotoshop.ICCProfileName, "photoshop:ICCProfile");
            Photoshop<string>(XmpPhotoshop.Instructions, "photoshop:Instructions");
            Photoshop<string>(XmpPhotoshop.LegacyIPTCDigest, "photoshop:LegacyIPTCDigest");
            Photoshop<string>(XmpPhotoshop.SidecarForExtension, "photoshop:SidecarForExtension");
            Photoshop<string>(XmpPhotoshop.Source, "photoshop:Source");
            Photoshop<string>(XmpPhotoshop.State, "photoshop:State");
            // SupplementalCategories is a string[].
            Photoshop<string[]>(XmpPhotoshop.SupplementalCategories, "photoshop:SupplementalCategories");
            Photoshop<IDictionary<string, object>>(XmpPhotoshop.TextLayers, "photoshop:TextLayers");
            Photoshop<string>(XmpPhotoshop.TransmissionReference, "photoshop:TransmissionReference");
            Photoshop<string>(XmpPhotoshop.Urgency, "photoshop:Urgency");
            // aux: (ApproximateFocusDistance to SerialNumber)
            Photoshop<string>(XmpPhotoshop.ApproximateFocusDistance, "aux:ApproximateFocusDistance");
            // The aux: rows are filed under the XmpPhotoshop markup.
            Photoshop<string>(XmpPhotoshop.Firmware, "aux:Firmware");
            Photoshop<string>(XmpPhotoshop.FlashCompensation, "aux:FlashCompensation");
            Photoshop<string>(XmpPhotoshop.ImageNumber, "aux:ImageNumber");
            // Lens is linked only by this row.
            Photoshop<string>(XmpPhotoshop.Lens, "aux:Lens", MetaCommonProperties.Lens);
            Photoshop<string>(XmpPhotoshop.LensID, "aux:LensID");
            Photoshop<string>(XmpPhotoshop.LensInfo, "aux:LensInfo");
            // OwnerName links CameraOwnerName, shared with the Exif row.
            Photoshop<string>(XmpPhotoshop.OwnerName, "aux:OwnerName", MetaCommonProperties.CameraOwnerName);
            // SerialNumber links CameraSerialNumber.
            Photoshop<string>(XmpPhotoshop.SerialNumber, "aux:SerialNumber", MetaCommonProperties.CameraSerialNumber);
            // crs: (Camera Raw settings, AlreadyApplied to Whites2012). GradientBasedCorrections,
            // PaintBasedCorrections, RedEyeInfo, RetouchInfo and the tone curves are arrays; the
            // correction items' fields (GradientBasedCorr*, PaintCorrection*,
            // PaintBasedCorrectionMasks) have no definition.
            Photoshop<string>(XmpPhotoshop.AlreadyApplied, "crs:AlreadyApplied");
            // The crs: rows are text, except the list and structure rows among them.
            Photoshop<string>(XmpPhotoshop.AutoBrightness, "crs:AutoBrightness");
            Photoshop<string>(XmpPhotoshop.AutoContrast, "crs:AutoContrast");
            Photoshop<string>(XmpPhotoshop.AutoExposure, "crs:AutoExposure");
            Photoshop<string>(XmpPhotoshop.AutoLateralCA, "crs:AutoLateralCA");
            Photoshop<string>(XmpPhotoshop.AutoShadows, "crs:AutoShadows");
            Photoshop<string>(XmpPhotoshop.Blacks2012, "crs:Blacks2012");
            Photoshop<string>(XmpPhotoshop.BlueHue, "crs:BlueHue");
            Photoshop<string>(XmpPhotoshop.BlueSaturation, "crs:BlueSaturation");
            Photoshop<string>(XmpPhotoshop.Brightness, "crs:Brightness");
            Photoshop<string>(XmpPhotoshop.CameraProfile, "crs:CameraProfile");
            Photoshop<string>(XmpPhotoshop.CameraProfileDigest, "crs:CameraProfileDigest");
            Photoshop<string>(XmpPhotoshop.ChromaticAberrationB, "crs:ChromaticAberrationB");
            Photoshop<string>(XmpPhotoshop.ChromaticAberrationR, "crs:ChromaticAberrationR");
            Photoshop<string>(XmpPhotoshop.Clarity, "crs:Clarity");
            Photoshop<string>(XmpPhotoshop.Clarity2012, "crs:Clarity2012");
            Photoshop<string>(XmpPhotoshop.ColorNoiseReduction, "crs:ColorNoiseReduction");
            Photoshop<string>(XmpPhotoshop.ColorNoiseReductionDetail, "crs:ColorNoiseReductionDetail");
            Photoshop<string>(XmpPhotoshop.Contrast2012, "crs:Contrast2012");
            Photoshop<string>(XmpPhotoshop.Converter, "crs:Converter");
            Photoshop<string>(XmpPhotoshop.ConvertToGrayscale, "crs:ConvertToGrayscale");
            Photoshop<string>(XmpPhotoshop.CropAngle, "crs:CropAngle");
            Photoshop<string>(XmpPhotoshop.CropBottom, "crs:CropBottom");
            Photoshop<string>(XmpPhotoshop.CropConstrainToWarp, "crs:CropConstrainToWarp");
            Photoshop<string>(XmpPhotoshop.CropHeight, "crs:CropHeight");
            Photoshop<string>(XmpPhotoshop.CropLeft, "crs:CropLeft");
            Photoshop<string>(XmpPhotoshop.CropRight, "crs:CropRight");
            Photoshop<string>(XmpPhotoshop.CropTop, "crs:CropTop");
            Photoshop<string>(XmpPhotoshop.CropUnit, "crs:CropUnit");
            // CropUnit and CropUnits are two separate rows with their own keys.
            Photoshop<string>(XmpPhotoshop.CropUnits, "crs:CropUnits");
            Photoshop<string>(XmpPhotoshop.CropWidth, "crs:CropWidth");
            Photoshop<string>(XmpPhotoshop.Defringe, "crs:Defringe");
            Photoshop<string>(XmpPhotoshop.Exposure, "crs:Exposure");
            Photoshop<string>(XmpPhotoshop.Exposure2012, "crs:Exposure2012");
            Photoshop<string>(XmpPhotoshop.FillLight, "crs:FillLight");
            // GradientBasedCorrections is typed IDictionary like the structure rows.
            Photoshop<IDictionary<string, object>>(XmpPhotoshop.GradientBasedCorrections, "crs:GradientBasedCorrections");
            Photoshop<string>(XmpPhotoshop.GrainAmount, "crs:GrainAmount");
            Photoshop<string>(XmpPhotoshop.GrainFrequency, "crs:GrainFrequency");
            Photoshop<string>(XmpPhotoshop.GrainSize, "crs:GrainSize");
            Photoshop<string>(XmpPhotoshop.GrayMixerAqua, "crs:GrayMixerAqua");
            Photoshop<string>(XmpPhotoshop.GrayMixerBlue, "crs:GrayMixerBlue");
            Photoshop<string>(XmpPhotoshop.GrayMixerGreen, "crs:GrayMixerGreen");
            Photoshop<string>(XmpPhotoshop.GrayMixerMagenta, "crs:GrayMixerMagenta");
            Photoshop<string>(XmpPhotoshop.GrayMixerOrange, "crs:GrayMixerOrange");
            Photoshop<string>(XmpPhotoshop.GrayMixerPurple, "crs:GrayMixerPurple");
            Photoshop<string>(XmpPhotoshop.GrayMixerRed, "crs:GrayMixerRed");
            Photoshop<string>(XmpPhotoshop.GrayMixerYellow, "crs:GrayMixerYellow");
            Photoshop<string>(XmpPhotoshop.GreenHue, "crs:GreenHue");
            Photoshop<string>(XmpPhotoshop.GreenSaturation, "crs:GreenSaturation");
            Photoshop<string>(XmpPhotoshop.HasCrop, "crs:HasCrop");
            Photoshop<string>(XmpPhotoshop.HasSettings, "crs:HasSettings");
            Photoshop<string>(XmpPhotoshop.HighlightRecovery, "crs:HighlightRecovery");
            Photoshop<string>(XmpPhotoshop.Highlights2012, "crs:Highlights2012");
            Photoshop<string>(XmpPhotoshop.HueAdjustmentAqua, "crs:HueAdjustmentAqua");
            Photoshop<string>(XmpPhotoshop.HueAdjustmentBlue, "crs:HueAdjustmentBlue");
            Photoshop<string>(XmpPhotoshop.HueAdjustmentGreen, "crs:HueAdjustmentGreen");
            Photoshop<string>(XmpPhotoshop.HueAdjustmentMagenta, "crs:HueAdjustmentMagenta");
            Photoshop<string>(XmpPhotoshop.HueAdjustmentOrange, "crs:HueAdjustmentOrange");
            Photoshop<string>(XmpPhotoshop.HueAdjustmentPurple, "crs:HueAdjustmentPurple");
            Photoshop<string>(XmpPhotoshop.HueAdjustmentRed, "crs:HueAdjustmentRed");
            Photoshop<string>(XmpPhotoshop.HueAdjustmentYellow, "crs:HueAdjustmentYellow");
            Photoshop<string>(XmpPhotoshop.IncrementalTemperature, "crs:IncrementalTemperature");
            Photoshop<string>(XmpPhotoshop.IncrementalTint, "crs:IncrementalTint");
            Photoshop<string>(XmpPhotoshop.LensManualDistortionAmount, "crs:LensManualDistortionAmount");
            Photoshop<string>(XmpPhotoshop.LensProfileChromaticAberrationScale, "crs:LensProfileChromaticAberrationScale");
            Photoshop<string>(XmpPhotoshop.LensProfileDigest, "crs:LensProfileDigest");
            Photoshop<string>(XmpPhotoshop.LensProfileDistortionScale, "crs:LensProfileDistortionScale");
            Photoshop<string>(XmpPhotoshop.LensProfileEnable, "crs:LensProfileEnable");
            Photoshop<string>(XmpPhotoshop.LensProfileFilename, "crs:LensProfileFilename");
            Photoshop<string>(XmpPhotoshop.LensProfileName, "crs:LensProfileName");
            Photoshop<string>(XmpPhotoshop.LensProfileSetup, "crs:LensProfileSetup");
            Photoshop<string>(XmpPhotoshop.LensProfileVignettingScale, "crs:LensProfileVignettingScale");
            Photoshop<string>(XmpPhotoshop.LuminanceAdjustmentAqua, "crs:LuminanceAdjustmentAqua");
            Photoshop<string>(XmpPhotoshop.LuminanceAdjustmentBlue, "crs:LuminanceAdjustmentBlue");
            Photoshop<string>(XmpPhotoshop.LuminanceAdjustmentGreen, "crs:LuminanceAdjustmentGreen");
            Photoshop<string>(XmpPhotoshop.LuminanceAdjustmentMagenta, "crs:LuminanceAdjustmentMagenta");
            Photoshop<string>(XmpPhotoshop.LuminanceAdjustmentOrange, "crs:LuminanceAdjustmentOrange");
            Photoshop<string>(XmpPhotoshop.LuminanceAdjustmentPurple, "crs:LuminanceAdjustmentPurple");
            Photoshop<string>(XmpPhotoshop.LuminanceAdjustmentRed, "crs:LuminanceAdjustmentRed");
            Photoshop<string>(XmpPhotoshop.LuminanceAdjustmentYellow, "crs:LuminanceAdjustmentYellow");
            Photoshop<string>(XmpPhotoshop.LuminanceNoiseReductionContrast, "crs:LuminanceNoiseReductionContrast");
            Photoshop<string>(XmpPhotoshop.LuminanceNoiseReductionDetail, "crs:LuminanceNoiseReductionDetail");
            Photoshop<string>(XmpPhotoshop.LuminanceSmoothing, "crs:LuminanceSmoothing");
            Photoshop<string>(XmpPhotoshop.MoireFilter, "crs:MoireFilter");
            Photoshop<IDictionary<string, object>>(XmpPhotoshop.PaintBasedCorrections, "crs:PaintBasedCorrections");
            Photoshop<string>(XmpPhotoshop.ParametricDarks, "crs:ParametricDarks");
            Photoshop<string>(XmpPhotoshop.ParametricHighlights, "crs:ParametricHighlights");
            Photoshop<string>(XmpPhotoshop.ParametricHighlightSplit, "crs:ParametricHighlightSplit");
            Photoshop<string>(XmpPhotoshop.ParametricLights, "crs:ParametricLights");
            Photoshop<string>(XmpPhotoshop.ParametricMidtoneSplit, "crs:ParametricMidtoneSplit");
            Photoshop<string>(XmpPhotoshop.ParametricShadows, "crs:ParametricShadows");
            Photoshop<string>(XmpPhotoshop.ParametricShadowSplit, "crs:ParametricShadowSplit");
            Photoshop<string>(XmpPhotoshop.PerspectiveHorizontal, "crs:PerspectiveHorizontal");
            Photoshop<string>(XmpPhotoshop.PerspectiveRotate, "crs:PerspectiveRotate");
            Photoshop<string>(XmpPhotoshop.PerspectiveScale, "crs:PerspectiveScale");
            Photoshop<string>(XmpPhotoshop.PerspectiveVertical, "crs:PerspectiveVertical");
            Photoshop<string>(XmpPhotoshop.PostCropVignetteAmount, "crs:PostCropVignetteAmount");
            Photoshop<string>(XmpPhotoshop.PostCropVignetteFeather, "crs:PostCropVignetteFeather");
            Photoshop<string>(XmpPhotoshop.PostCropVignetteHighlightContrast, "crs:PostCropVignetteHighlightContrast");
            Photoshop<string>(XmpPhotoshop.PostCropVignetteMidpoint, "crs:PostCropVignetteMidpoint");
            Photoshop<string>(XmpPhotoshop.PostCropVignetteRoundness, "crs:PostCropVignetteRoundness");
            Photoshop<string>(XmpPhotoshop.PostCropVignetteStyle, "crs:PostCropVignetteStyle");
            Photoshop<string>(XmpPhotoshop.ProcessVersion, "crs:ProcessVersion");
            Photoshop<string>(XmpPhotoshop.RawFileName, "crs:RawFileName");
            // RedEyeInfo and RetouchInfo are string[].
            Photoshop<string[]>(XmpPhotoshop.RedEyeInfo, "crs:RedEyeInfo");
            Photoshop<string>(XmpPhotoshop.RedHue, "crs:RedHue");
            Photoshop<string>(XmpPhotoshop.RedSaturation, "crs:RedSaturation");
            Photoshop<string[]>(XmpPhotoshop.RetouchInfo, "crs:RetouchInfo");
            Photoshop<string>(XmpPhotoshop.SaturationAdjustmentAqua, "crs:SaturationAdjustmentAqua");
            Photoshop<string>(XmpPhotoshop.SaturationAdjustmentBlue, "crs:SaturationAdjustmentBlue");
            Photoshop<string>(XmpPhotoshop.SaturationAdjustmentGreen, "crs:SaturationAdjustmentGreen");
            Photoshop<string>(XmpPhotoshop.SaturationAdjustmentMagenta, "crs:SaturationAdjustmentMagenta");
            Photoshop<string>(XmpPhotoshop.SaturationAdjustmentOrange, "crs:SaturationAdjustmentOrange");
            Photoshop<string>(XmpPhotoshop.SaturationAdjustmentPurple, "crs:SaturationAdjustmentPurple");
            Photoshop<string>(XmpPhotoshop.SaturationAdjustmentRed, "crs:SaturationAdjustmentRed");
            Photoshop<string>(XmpPhotoshop.SaturationAdjustmentYellow, "crs:SaturationAdjustmentYellow");
            Photoshop<string>(XmpPhotoshop.Shadows, "crs:Shadows");
            Photoshop<string>(XmpPhotoshop.Shadows2012, "crs:Shadows2012");
            Photoshop<string>(XmpPhotoshop.ShadowTint, "crs:ShadowTint");
            Photoshop<string>(XmpPhotoshop.SharpenDetail, "crs:SharpenDetail");
            Photoshop<string>(XmpPhotoshop.SharpenEdgeMasking, "crs:SharpenEdgeMasking");
            Photoshop<string>(XmpPhotoshop.SharpenRadius, "crs:SharpenRadius");
            Photoshop<string>(XmpPhotoshop.Smoothness, "crs:Smoothness");
            Photoshop<string>(XmpPhotoshop.SplitToningBalance, "crs:SplitToningBalance");
            Photoshop<string>(XmpPhotoshop.SplitToningHighlightHue, "crs:SplitToningHighlightHue");
            Photoshop<string>(XmpPhotoshop.SplitToningHighlightSaturation, "crs:SplitToningHighlightSaturation");
            Photoshop<string>(XmpPhotoshop.SplitToningShadowHue, "crs:SplitToningShadowHue");
            Photoshop<string>(XmpPhotoshop.SplitToningShadowSaturation, "crs:SplitToningShadowSaturation");
            Photoshop<string>(XmpPhotoshop.Tint, "crs:Tint");
            // The tone curves are string[].
            Photoshop<string[]>(XmpPhotoshop.ToneCurve, "crs:ToneCurve");
            Photoshop<string[]>(XmpPhotoshop.ToneCurveBlue, "crs:ToneCurveBlue");
            Photoshop<string[]>(XmpPhotoshop.ToneCurveGreen, "crs:ToneCurveGreen");
            Photoshop<string>(XmpPhotoshop.ToneCurveName, "crs:ToneCurveName");
            Photoshop<string>(XmpPhotoshop.ToneCurveName2012, "crs:ToneCurveName2012");
            Photoshop<string[]>(XmpPhotoshop.ToneCurvePV2012, "crs:ToneCurvePV2012");
            Photoshop<string[]>(XmpPhotoshop.ToneCurvePV2012Blue, "crs:ToneCurvePV2012Blue");
            Photoshop<string[]>(XmpPhotoshop.ToneCurvePV2012Green, "crs:ToneCurvePV2012Green");
            Photoshop<string[]>(XmpPhotoshop.ToneCurvePV2012Red, "crs:ToneCurvePV2012Red");
            Photoshop<string[]>(XmpPhotoshop.ToneCurveRed, "crs:ToneCurveRed");
            Photoshop<string>(XmpPhotoshop.Version, "crs:Version");
            Photoshop<string>(XmpPhotoshop.Vibrance, "crs:Vibrance");
            Photoshop<string>(XmpPhotoshop.VignetteAmount, "crs:VignetteAmount");
            Photoshop<string>(XmpPhotoshop.VignetteMidpoint, "crs:VignetteMidpoint");
            // Last crs: row.
            Photoshop<string>(XmpPhotoshop.Whites2012, "crs:Whites2012");

            // xmpRights:
            Rights<string>(XmpRights.Certificate, "xmpRights:Certificate");
            // The xmpRights: rows all link None and keep OnDate.
            Rights<string>(XmpRights.Marked, "xmpRights:Marked");
            // Owner is a string[].
            Rights<string[]>(XmpRights.Owner, "xmpRights:Owner");
            // UsageTerms is read in its default language.
            Rights<string>(XmpRights.UsageTerms, "xmpRights:UsageTerms/x-default");
            // Last row of the constructor; every table is complete once it returns.
            Rights<string>(XmpRights.WebStatement, "xmpRights:WebStatement");

            #endregion
        }

        #region Table rows

        /// <summary>
        /// Builds one row's definition and returns it typed as MetadataItemDefinition, so one
        /// dictionary value type holds rows of any T. The defaults (OnDate, TagId 0, no frame flag)
        /// hold unless a helper passes more; only Exif and Gps pass a tag, and only Gif passes the
        /// frame flag.
        /// </summary>
        private static MetadataItemDefinition Item<T>(MetaMarkupTypes markup, Enum property, string query, MetaCommonProperties common, MetaConceptualDataTypes conceptual = OnDate, int tagId = 0, bool isFrameProperty = false)
        {
            // Each argument goes into the property of the same meaning; T is kept only as the
            // object's generic type argument.
            return new MetadataItemDefinition<T>
            {
                MetadataType = markup,
                MetaProperty = property,
                Query = query,
                CommonProperty = common,
                ConceptualDataType = conceptual,
                TagId = tagId,
                IsFrameProperty = isFrameProperty
            };
        }

        /// <summary>
        /// Adds one Exif row to _exifItems; the caller picks the IFD, and the tag goes both into
        /// the query and into TagId.
        /// </summary>
        private static void Exif<T>(ExifProperties property, string ifd, int tag, MetaCommonProperties common = None, MetaConceptualDataTypes conceptual = OnDate)
        {
            // For ExifIfd and tag 37386 the query is "/app1/ifd/exif/{ushort=37386}"; the tag is
            // written in decimal. A second row with the same ExifProperties key throws here, even
            // with another IFD.
            _exifItems.Add(property, Item<T>(MetaMarkupTypes.Exif, property, ifd + "/{ushort=" + tag + "}", common, conceptual, tag));
        }

        /// <summary>
        /// Like Exif, with the IFD fixed to GpsIfd.
        /// </summary>
        private static void Gps<T>(GpsProperties property, int tag, MetaCommonProperties common = None, MetaConceptualDataTypes conceptual = OnDate)
        {
            // Altitude, tag 6, becomes "/app1/ifd/gps/{ushort=6}" with TagId 6.
            _gpsItems.Add(property, Item<T>(MetaMarkupTypes.Gps, property, GpsIfd + "/{ushort=" + tag + "}", common, conceptual, tag));
        }

        /// <summary>
        /// IPTC rows are found by dataset name, not number, so no tag is passed and TagId stays 0.
        /// </summary>
        private static void Iptc<T>(IptcProperties property, string name, MetaCommonProperties common = None, MetaConceptualDataTypes conceptual = OnDate)
        {
            // The name is appended as written, escaped slashes included: "Caption\/Abstract"
            // becomes "/app13/irb/8bimiptc/iptc/Caption\/Abstract".
            _iptcItems.Add(property, Item<T>(MetaMarkupTypes.Iptc, property, IptcBlock + name, common, conceptual));
        }

        /// <summary>
        /// Takes the full query from the caller; its parameter order puts isFrameProperty before
        /// common, so a common property needs the flag written out.
        /// </summary>
        private static void Gif<T>(GifProperties property, string query, bool isFrameProperty = false, MetaCommonProperties common = None)
        {
            // Passes OnDate and TagId 0 explicitly only to reach the frame flag, Item's last
            // parameter; no GIF row has a conceptual type of its own.
            _gifItems.Add(property, Item<T>(MetaMarkupTypes.Gif, property, query, common, OnDate, 0, isFrameProperty));
        }

        /// <summary>
        /// Files every PNG row under the tEXt markup, whatever chunk its query reads.
        /// </summary>
        private static void Png<T>(PngProperties property, string query, MetaCommonProperties common = None, MetaConceptualDataTypes conceptual = OnDate)
        {
            // The query is stored unchanged, so "/tEXt/{str=Title}" becomes the row's Query, with
            // TagId 0.
            _pngItems.Add(property, Item<T>(MetaMarkupTypes.tEXt, property, query, common, conceptual));
        }

        /// <summary>
        /// Takes no conceptual type, so every policy row keeps Item's OnDate, the FILETIME rows
        /// included.
        /// </summary>
        private static void Policy<T>(MetadataPoliciesProperties property, string name, MetaCommonProperties common = None)
        {
            // The System.* name is stored as the Query itself, with no path prefix; a duplicate
            // MetadataPoliciesProperties key throws.
            _metadataPoliciesItems.Add(property, Item<T>(MetaMarkupTypes.MetadataPoliciesProperties, property, name, common));
        }

        #endregion
    }
}
