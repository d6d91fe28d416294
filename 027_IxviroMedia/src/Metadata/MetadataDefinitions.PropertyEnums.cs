/*
 * Nested public enums in the static partial class MetadataDefinitions name the metadata properties
 * that can be addressed, one enum per metadata family. MetadataTypes picks a family, and
 * LoadPriorities is a three-step scale. No enum here sets an underlying type, so each one is an
 * int. Apart from LoadPriorities, no member has an explicit value, so members are numbered 0, 1, 2
 * and so on in declaration order. Adding, removing or reordering a member therefore changes the
 * number of every member after it, and any integer stored or used as an index would then name a
 * different property. The same member name can appear in several enums with different numbers, so
 * converting between enums has to go by name, not by cast.
 */
namespace Ixviro.Media.Metadata
  {
    public static partial class MetadataDefinitions
      {
        #region Public - enum IptcProperties

        /// <summary>
        /// Holds 112 members numbered 0 to 111 in declaration order, with no gaps between the
        /// commented groups. ModelVersion is 0, ARMIdentifier is 12, CatalogSets is 81 and
        /// ConfirmedObjectSize is 111.
        /// </summary>
        public enum IptcProperties
          {
            // envelope properties
            ModelVersion,
            /// <summary>
            /// Destination is 1 because ModelVersion above it takes the implicit 0, and every later
            /// member counts on from here by one.
            /// </summary>
            Destination,
            FileFormat,
            FileVersion,
            ServiceIdentifier,
            EnvelopeNumber,
            ProductID,
            EnvelopePriority,
            DateSent,
            TimeSent,
            CodedCharacterSet,
            UniqueObjectName,

            // application record properties
            ARMIdentifier,
            ARMVersion,
            RecordVersion,
            ObjectTypeReference,
            ObjectAttributeReference,
            ObjectName,
            EditStatus,
            EditorialUpdate,
            Urgency,
            SubjectReference,
            Category,
            FixtureIdentifier,
            /// <summary>
            /// Keywords is 24 here but 5 in MetadataPoliciesProperties. Casting this value straight
            /// to MetadataPoliciesProperties gives 24, which there is GpsImgDirection, so matching
            /// across these enums must use ToString and Enum.Parse.
            /// </summary>
            Keywords,

            ContentLocationCode,
            ContentLocationName,

            ReleaseDate,
            ReleaseTime,

            ExpirationDate,
            ExpirationTime,

            SpecialInstructions,
            ActionAdvised,
            ReferenceService,
            ReferenceDate,
            ReferenceNumber,

            DateCreated,
            TimeCreated,
            DigitalCreationDate,
            DigitalCreationTime,
            OriginatingProgram,
            ProgramVersion,

            ObjectCycle,
            By_line,
            By_lineTitle,
            City,
            Sub_location,
            Province_State,
            Country_PrimaryLocationCode,
            Country_PrimaryLocationName,
            OriginalTransmissionReference,
            Headline,
            Credit,
            Source,
            CopyrightNotice,
            Contact,
            Caption_Abstract,
            Writer_Editor,
            RasterizedCaption,
            ImageType,
            ImageOrientation,
            LanguageIdentifier,
            AudioType,
            AudioSamplingRate,
            AudioSamplingResolution,
            AudioDuration,
            AudioOutcue,
            JobID,
            MasterDocumentID,
            ShortDocumentID,
            UniqueDocumentID,
            OwnerID,
            ObjectPreviewFileFormat,
            ObjectPreviewFileVersion,
            ObjectPreviewData,
            Prefs,
            ClassifyState,
            SimilarityIndex,
            DocumentNotes,
            DocumentHistory,
            ExifCameraInfo,
            CatalogSets,

            // ObjectData
            IPTCPictureNumber,      // PictureNumber
            PixelPerLine,
            NumberOfLine,
            PixelSizeInScanningDirection,
            PixelSizePerpendicularToScanningDirection,
            SupplementalType,
            ColorRepresentation,
            InterchangeColorSpace,
            ColorSequence,
            ICC_Profile,
            LookupTable,
            NumIndexEntries,
            ColorPalette,
            IPTCBitsPerSample,      // BitsPerSample
            SampleStructure,
            ScanningDirection,
            IPTCImageRotation,      // ImageRotation
            DataCompressionMethod,
            QuantizationMethod,
            EndPoints,
            ExcursionTolerance,
            BitsPerComponent,
            MaximumDensityRange,
            /// <summary>
            /// GammaCompensatedValue is 105, closing the 24-member block that runs from 82.
            /// </summary>
            GammaCompensatedValue,

            // Object specific size information
            SizeMode,
            MaxSubfileSize,
            ObjectSizeAnnounced,
            MaximumObjectSize,

            // Record 8 fields
            SubFile,
            /// <summary>
            /// ConfirmedObjectSize is the last member, at 111. Appending after it is the only
            /// change that leaves every existing number as it is.
            /// </summary>
            ConfirmedObjectSize
          }
        #endregion
        #region Public - enum LoadPriorities

        /// <summary>
        /// Unlike the other enums here, the members carry explicit values around zero. Normal is
        /// therefore also default(LoadPriorities), the value of an unassigned field of this type,
        /// and numeric comparison orders them Low &lt; Normal &lt; High.
        /// </summary>
        public enum LoadPriorities
          {
            /// <summary>
            /// Low is -1, so it sorts below the default. Any other int can still be cast to this
            /// type: for example (LoadPriorities)2 is a valid value with no name, and
            /// Enum.IsDefined returns false for it.
            /// </summary>
            Low = -1,
            Normal = 0,
            High = 1,
          }
        #endregion
        #region Public - enum MetadataPoliciesProperties

        /// <summary>
        /// Ten general members come first, numbered 0 to 9. The GPS members follow, from
        /// GpsAltitude at 10 to GpsVersionID at 38, for 39 members in all.
        /// </summary>
        public enum MetadataPoliciesProperties
          {
            ApplicationName,
            Author,
            Comment,
            Copyright,
            /// <summary>
            /// DateAcquired is 4 here but 1 in XmpMicrosoft.
            /// </summary>
            DateAcquired,
            /// <summary>
            /// Keywords is 5 and Rating is 6 here. XmpCore.Rating is 14 and IptcProperties.Keywords
            /// is 24, so the same name never implies the same number.
            /// </summary>
            Keywords,
            Rating,
            SimpleRating,
            Subject,
            Title,

            // GPS
            GpsAltitude,
            /// <summary>
            /// GpsAltitudeRef is 11. These GPS names use Gps casing while XmpExif uses GPS, and
            /// Enum.Parse is case-sensitive unless ignoreCase is passed, so "GpsAltitude" parses
            /// only into this enum.
            /// </summary>
            GpsAltitudeRef,
            GpsAreaInformation,
            GpsDate,
            GpsDestBearing,
            GpsDestBearingRef,
            GpsDestDistance,
            GpsDestDistanceRef,
            GpsDestLatitude,
            GpsDestLatitudeRef,
            GpsDestLongitude,
            GpsDestLongitudeRef,
            GpsDifferential,

            /// <summary>
            /// GpsDOP is 23; the blank line before it has no effect on numbering.
            /// </summary>
            GpsDOP,
            GpsImgDirection,
            GpsImgDirectionRef,
            GpsLatitude,
            GpsLatitudeRef,
            GpsLongitude,
            GpsLongitudeRef,
            GpsMapDatum,
            GpsMeasureMode,
            GpsProcessingMethod,
            GpsSatellites,
            GpsSpeed,
            GpsSpeedRef,
            GpsTrack,
            GpsTrackRef,
            /// <summary>
            /// GpsVersionID is 38. The trailing comma after it is allowed by the language and adds
            /// no member.
            /// </summary>
            GpsVersionID,
          }
        #endregion
        #region Public - enum MetadataTypes

        /// <summary>
        /// Sixteen members, from Exif at 0 to MetadataPoliciesProperties at 15. Several names equal
        /// nested enum types in this class, such as XmpCore, XmpDicom and
        /// MetadataPoliciesProperties. MetadataTypes.XmpCore is a value, while
        /// MetadataDefinitions.XmpCore is a type, and the two are not linked by the language.
        /// </summary>
        public enum MetadataTypes
          {
            Exif,
            Gif,
            Gps,
            Iptc,
            /// <summary>
            /// tEXt is 4 and keeps its mixed casing, so ToString gives "tEXt", and a case-sensitive
            /// Enum.Parse of "TEXT" or "Text" throws.
            /// </summary>
            tEXt,

            /// <summary>
            /// XmpCore is 5. The members starting with Xmp run from here to XmpRights at 14, with a
            /// blank line that does not affect numbering.
            /// </summary>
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

            /// <summary>
            /// MetadataPoliciesProperties is 15 and the last member. The value is always reached as
            /// MetadataTypes.MetadataPoliciesProperties, while the bare name inside this class
            /// resolves to the nested enum type.
            /// </summary>
            MetadataPoliciesProperties,
          }
        #endregion
        #region Public - enum PngProperties

        /// <summary>
        /// 35 members numbered 0 to 34, from Title at 0 to ProfileData at 34.
        /// </summary>
        public enum PngProperties
          {
            Title,
            Author,
            Description,
            Copyright,
            CreationTime,
            Software,
            Disclaimer,
            Warning,
            Source,
            Comment,
            ImageGamma,
            /// <summary>
            /// Keyword is singular and is 11 here, whereas IptcProperties and
            /// MetadataPoliciesProperties spell it Keywords. A lookup by name from those enums does
            /// not find this member.
            /// </summary>
            Keyword,
            CompressionFlag,
            LanguageTag,
            TranslatedKeyword,
            TextEntry,
            WhitePointX,
            WhitePointY,
            RedX,
            RedY,
            GreenX,
            GreenY,
            BlueX,
            BlueY,
            RenderingIntent,
            /// <summary>
            /// Year to Second are 25 to 30 and adjacent in that order. Any arithmetic that steps
            /// from Year to the later date parts depends on that order staying unchanged.
            /// </summary>
            Year,
            Month,
            Day,
            Hour,
            Minute,
            Second,
            BackgroundColor,
            Frequencies,
            ProfileName,
            /// <summary>
            /// ProfileData is 34, the last member.
            /// </summary>
            ProfileData
          }
        #endregion
        #region Public - enum XmpCore

        /// <summary>
        /// 19 members, from Advisory at 0 to ThumbnailWidth at 18. PageInfo is 8, and
        /// PageImageFormat and PageImageHeight at 9 and 10 come before PageImage at 11, so these
        /// names are not ordered alphabetically.
        /// </summary>
        public enum XmpCore
          {
            Advisory,
            BaseURL,
            CreateDate,
            CreatorTool,
            Label,
            MetadataDate,
            ModifyDate,
            Nickname,
            PageInfo,
            PageImageFormat,
            PageImageHeight,
            PageImage,
            PageImagePageNumber,
            PageImageWidth,
            /// <summary>
            /// Rating is 14 here. MetadataPoliciesProperties has Rating at 6 and SimpleRating at 7,
            /// and XmpMicrosoft has RatingPercent at 8.
            /// </summary>
            Rating,
            Thumbnails,
            ThumbnailFormat,
            ThumbnailHeight,
            ThumbnailWidth,
          }
        #endregion
        #region Public - enum XmpDicom

        /// <summary>
        /// 14 members, from EquipmentInstitution at 0 to StudyPhysician at 13.
        /// </summary>
        public enum XmpDicom
          {
            EquipmentInstitution,
            EquipmentManufacturer,
            PatientBirthDate,
            PatientID,
            PatientName,
            PatientSex,
            SeriesDateTime,
            SeriesDescription,
            SeriesModality,
            SeriesNumber,
            StudyDateTime,
            StudyDescription,
            StudyID,
            StudyPhysician
          }
        #endregion
        #region Public - enum XmpDublinCore

        /// <summary>
        /// 15 members, from Contributor at 0 to Type at 14. Title is 13 here, while
        /// PngProperties.Title is 0 and MetadataPoliciesProperties.Title is 9.
        /// </summary>
        public enum XmpDublinCore
          {
            Contributor,
            Coverage,
            Creator,
            Date,
            Description,
            Format,
            Identifier,
            Language,
            Publisher,
            Relation,
            Rights,
            Source,
            Subject,
            Title,
            /// <summary>
            /// Type is an ordinary identifier in C#, not a keyword, so it needs no escaping and is
            /// written XmpDublinCore.Type.
            /// </summary>
            Type
          }
        #endregion
        #region Public - enum XmpDynamicMedia

        /// <summary>
        /// 151 members numbered 0 to 150. The list is flat, and related fields are linked only by a
        /// shared name prefix: Duration, DurationScale and DurationValue are 38, 39 and 40, with no
        /// nesting that the language enforces.
        /// </summary>
        public enum XmpDynamicMedia
          {
            AbsPeakAudioFilePath,
            Album,
            AltTapeName,
            AltTimecode,
            AltTimecodeTimeFormat,
            AltTimecodeTimeValue,
            AltTimecodeValue,
            AudioChannelType,
            AudioCompressor,
            AudioModDate,
            AudioSampleRate,
            AudioSampleType,
            BeatSpliceParams,
            BeatSpliceParamsRiseInDecibel,
            BeatSpliceParamsRiseInTimeDuration,
            BeatSpliceParamsRiseInTimeDurationScale,
            BeatSpliceParamsRiseInTimeDurationValue,
            BeatSpliceParamsUseFileBeatsMarker,
            CameraAngle,
            CameraLabel,
            CameraModel,
            CameraMove,
            Client,
            DMComment,
            Composer,
            ContributedMedia,
            ContributedMediaDuration,
            ContributedMediaDurationScale,
            ContributedMediaDurationValue,
            ContributedMediaManaged,
            ContributedMediaPath,
            ContributedMediaStartTime,
            ContributedMediaStartTimeScale,
            ContributedMediaStartTimeValue,
            ContributedMediaTrack,
            ContributedMediaWebStatement,
            Director,
            DirectorPhotography,
            Duration,
            DurationScale,
            DurationValue,
            Engineer,
            FileDataRate,
            Genre,
            Good,
            Instrument,
            IntroTime,
            IntroTimeScale,
            IntroTimeValue,
            Key,
            LogComment,
            Loop,
            /// <summary>
            /// Markers is 52, and its fields MarkersComment to MarkersType fill 53 to 65. The same
            /// field names repeat under the TracksMarkers prefix, starting at 107.
            /// </summary>
            Markers,
            MarkersComment,
            MarkersCuePointParams,
            MarkersCuePointParamsKey,
            MarkersCuePointParamsValue,
            MarkersCuePointType,
            MarkersDuration,
            MarkersLocation,
            MarkersName,
            MarkersProbability,
            MarkersSpeaker,
            MarkersStartTime,
            MarkersTarget,
            MarkersType,
            MetadataModDate,
            NumberOfBeats,
            OutCue,
            OutCueScale,
            OutCueValue,
            ProjectName,
            ProjectRef,
            ProjectRefPath,
            ProjectRefType,
            PullDown,
            RelativePeakAudioFilePath,
            RelativeTimestamp,
            RelativeTimestampScale,
            RelativeTimestampValue,
            ReleaseDate,
            ResampleParams,
            ResampleParamsQuality,
            ScaleType,
            ShotDate,
            ShotDay,
            ShotLocation,
            ShotName,
            ShotNumber,
            ShotSize,
            SpeakerPlacement,
            StartTimecode,
            StartTimecodeTimeFormat,
            StartTimecodeTimeValue,
            StartTimecodeValue,
            StretchMode,
            TakeNumber,
            TapeName,
            Tempo,
            TimeScaleParams,
            TimeScaleParamsFrameOverlappingPercentage,
            TimeScaleParamsFrameSize,
            TimeScaleParamsQuality,
            TimeSignature,
            TrackNumber,
            Tracks,
            TracksFrameRate,
            TracksMarkers,
            TracksMarkersComment,
            TracksMarkersCuePointParams,
            TracksMarkersCuePointParamsKey,
            TracksMarkersCuePointParamsValue,
            TracksMarkersCuePointType,
            TracksMarkersDuration,
            TracksMarkersLocation,
            TracksMarkersName,
            TracksMarkersProbability,
            TracksMarkersSpeaker,
            TracksMarkersStartTime,
            TracksMarkersTarget,
            TracksMarkersType,
            TracksTrackName,
            TracksTrackType,
            VideoAlphaMode,
            VideoAlphaPremultipleColor,
            VideoAlphaPremultipleColorA,
            VideoAlphaPremultipleColorB,
            VideoAlphaPremultipleColorBlack,
            VideoAlphaPremultipleColorBlue,
            VideoAlphaPremultipleColorCyan,
            VideoAlphaPremultipleColorGreen,
            VideoAlphaPremultipleColorL,
            VideoAlphaPremultipleColorMagenta,
            VideoAlphaPremultipleColorMode,
            VideoAlphaPremultipleColorRed,
            VideoAlphaPremultipleColorSwatchName,
            VideoAlphaPremultipleColorTint,
            VideoAlphaPremultipleColorType,
            VideoAlphaPremultipleColorYellow,
            VideoAlphaUnityIsTransparent,
            VideoColorSpace,
            VideoCompressor,
            VideoFieldOrder,
            VideoFrameRate,
            VideoFrameSize,
            VideoFrameSizeH,
            VideoFrameSizeUnit,
            VideoFrameSizeW,
            VideoModDate,
            VideoPixelAspectRatio,
            /// <summary>
            /// VideoPixelDepth is 150, the last member.
            /// </summary>
            VideoPixelDepth
          }
        #endregion
        #region Public - enum XmpExif

        /// <summary>
        /// 99 members, from ApertureValue at 0 to WhiteBalance at 98.
        /// </summary>
        public enum XmpExif
          {
            ApertureValue,
            BrightnessValue,
            CFAPattern,
            CFAPatternColumns,
            CFAPatternRows,
            CFAPatternValues,
            ColorSpace,
            ComponentsConfiguration,
            CompressedBitsPerPixel,
            Contrast,
            CustomRendered,
            DateTimeDigitized,
            DateTimeOriginal,
            DeviceSettingDescription,
            DeviceSettingDescriptionColumns,
            DeviceSettingDescriptionRows,
            DeviceSettingDescriptionSettings,
            DigitalZoomRatio,
            ExifVersion,
            ExposureCompensation,
            ExposureIndex,
            ExposureMode,
            ExposureProgram,
            ExposureTime,
            FileSource,
            Flash,
            FlashEnergy,
            FlashFired,
            FlashFunction,
            FlashMode,
            FlashpixVersion,
            FlashRedEyeMode,
            FlashReturn,
            FNumber,
            FocalLength,
            FocalLengthIn35mmFormat,
            FocalPlaneResolutionUnit,
            FocalPlaneXResolution,
            FocalPlaneYResolution,
            GainControl,
            /// <summary>
            /// GPSAltitude is 40. These GPS members do not pair one to one with those in
            /// MetadataPoliciesProperties: this enum has GPSDateTime and GPSStatus, while that one
            /// has GpsDate and no status member.
            /// </summary>
            GPSAltitude,
            GPSAltitudeRef,
            GPSAreaInformation,
            GPSDestBearing,
            GPSDestBearingRef,
            GPSDestDistance,
            GPSDestDistanceRef,
            GPSDestLatitude,
            GPSDestLongitude,
            GPSDifferential,
            GPSDOP,
            GPSImgDirection,
            GPSImgDirectionRef,
            GPSLatitude,
            GPSLongitude,
            GPSMapDatum,
            GPSMeasureMode,
            GPSProcessingMethod,
            GPSSatellites,
            GPSSpeed,
            GPSSpeedRef,
            GPSStatus,
            GPSDateTime,
            GPSTrack,
            GPSTrackRef,
            GPSVersionID,
            ImageUniqueID,
            ISO,
            LightSource,
            MakerNote,
            MaxApertureValue,
            MeteringMode,
            NativeDigest,
            /// <summary>
            /// Opto_ElectricConvFactor is 73. The underscore is part of the name, so ToString keeps
            /// it and Enum.Parse needs it.
            /// </summary>
            Opto_ElectricConvFactor,
            OECFColumns,
            OECFNames,
            OECFRows,
            OECFValues,
            /// <summary>
            /// ExifImageWidth and ExifImageHeight are 78 and 79, placed after the OECF members
            /// rather than beside other Image names.
            /// </summary>
            ExifImageWidth,
            ExifImageHeight,
            RelatedSoundFile,
            Saturation,
            SceneCaptureType,
            SceneType,
            SensingMethod,
            Sharpness,
            ShutterSpeedValue,
            SpatialFrequencyResponse,
            SpatialFrequencyResponseColumns,
            SpatialFrequencyResponseNames,
            SpatialFrequencyResponseRows,
            SpatialFrequencyResponseValues,
            SpectralSensitivity,
            SubjectArea,
            SubjectDistance,
            SubjectDistanceRange,
            SubjectLocation,
            UserComment,
            /// <summary>
            /// WhiteBalance is 98, the last member.
            /// </summary>
            WhiteBalance
          }
        #endregion
        #region Public - enum XmpIptc

        /// <summary>
        /// 51 members, from CountryCode at 0 to RegistryOrganisationID at 50. LocationCreated and
        /// LocationShown each carry the same six fields under their prefix, at 28 to 34 and 35 to
        /// 41.
        /// </summary>
        public enum XmpIptc
          {
            CountryCode,
            CreatorContactInfo,
            CreatorCity,
            CreatorCountry,
            CreatorAddress,
            CreatorPostalCode,
            CreatorRegion,
            CreatorWorkEmail,
            CreatorWorkTelephone,
            CreatorWorkURL,
            IntellectualGenre,
            Location,
            Scene,
            SubjectCode,
            AdditionalModelInformation,
            ArtworkOrObject,
            ArtworkCopyrightNotice,
            ArtworkCreator,
            ArtworkDateCreated,
            ArtworkSource,
            ArtworkSourceInventoryNo,
            ArtworkTitle,
            ControlledVocabularyTerm,
            DigitalImageGUID,
            DigitalSourceFileType,
            DigitalSourceType,
            Event,
            IPTCLastEdited,
            LocationCreated,
            LocationCreatedCity,
            LocationCreatedCountryCode,
            LocationCreatedCountryName,
            LocationCreatedProvinceState,
            LocationCreatedSublocation,
            LocationCreatedWorldRegion,
            LocationShown,
            LocationShownCity,
            LocationShownCountryCode,
            LocationShownCountryName,
            LocationShownProvinceState,
            LocationShownSublocation,
            LocationShownWorldRegion,
            MaxAvailHeight,
            MaxAvailWidth,
            ModelAge,
            OrganisationInImageCode,
            OrganisationInImageName,
            PersonInImage,
            RegistryID,
            RegistryItemID,
            RegistryOrganisationID
          }
        #endregion
        #region Public - enum XmpMediaManagement

        /// <summary>
        /// 128 members, from DerivedFrom at 0 to VersionsVersion at 127. DerivedFrom, Ingredients,
        /// ManagedFrom, ManifestReference and RenditionOf are each followed by the same 17 field
        /// names under their own prefix.
        /// </summary>
        public enum XmpMediaManagement
          {
            DerivedFrom,
            DerivedFromAlternatePaths,
            DerivedFromDocumentID,
            DerivedFromFilePath,
            DerivedFromFromPart,
            DerivedFromInstanceID,
            DerivedFromLastModifyDate,
            DerivedFromManager,
            DerivedFromManagerVariant,
            DerivedFromManageTo,
            DerivedFromManageUI,
            DerivedFromMaskMarkers,
            DerivedFromOriginalDocumentID,
            DerivedFromPartMapping,
            DerivedFromRenditionClass,
            DerivedFromRenditionParams,
            DerivedFromToPart,
            DerivedFromVersionID,
            DocumentID,
            History,
            HistoryAction,
            HistoryChanged,
            HistoryInstanceID,
            HistoryParameters,
            HistorySoftwareAgent,
            HistoryWhen,
            /// <summary>
            /// Ingredients is 26, and its 17 prefixed fields follow at 27 to 43.
            /// </summary>
            Ingredients,
            IngredientsAlternatePaths,
            IngredientsDocumentID,
            IngredientsFilePath,
            IngredientsFromPart,
            IngredientsInstanceID,
            IngredientsLastModifyDate,
            IngredientsManager,
            IngredientsManagerVariant,
            IngredientsManageTo,
            IngredientsManageUI,
            IngredientsMaskMarkers,
            IngredientsOriginalDocumentID,
            IngredientsPartMapping,
            IngredientsRenditionClass,
            IngredientsRenditionParams,
            IngredientsToPart,
            IngredientsVersionID,
            InstanceID,
            LastURL,
            ManagedFrom,
            ManagedFromAlternatePaths,
            ManagedFromDocumentID,
            ManagedFromFilePath,
            ManagedFromFromPart,
            ManagedFromInstanceID,
            ManagedFromLastModifyDate,
            ManagedFromManager,
            ManagedFromManagerVariant,
            ManagedFromManageTo,
            ManagedFromManageUI,
            ManagedFromMaskMarkers,
            ManagedFromOriginalDocumentID,
            ManagedFromPartMapping,
            ManagedFromRenditionClass,
            ManagedFromRenditionParams,
            ManagedFromToPart,
            ManagedFromVersionID,
            Manager,
            ManagerVariant,
            ManageTo,
            ManageUI,
            Manifest,
            ManifestLinkForm,
            ManifestPlacedResolutionUnit,
            ManifestPlacedXResolution,
            ManifestPlacedYResolution,
            ManifestReference,
            ManifestReferenceAlternatePaths,
            ManifestReferenceDocumentID,
            ManifestReferenceFilePath,
            ManifestReferenceFromPart,
            ManifestReferenceInstanceID,
            ManifestReferenceLastModifyDate,
            ManifestReferenceManager,
            ManifestReferenceManagerVariant,
            ManifestReferenceManageTo,
            ManifestReferenceManageUI,
            ManifestReferenceMaskMarkers,
            ManifestReferenceOriginalDocumentID,
            ManifestReferencePartMapping,
            ManifestReferenceRenditionClass,
            ManifestReferenceRenditionParams,
            ManifestReferenceToPart,
            ManifestReferenceVersionID,
            OriginalDocumentID,
            Pantry,
            PreservedFileName,
            RenditionClass,
            RenditionOf,
            RenditionOfAlternatePaths,
            RenditionOfDocumentID,
            RenditionOfFilePath,
            RenditionOfFromPart,
            RenditionOfInstanceID,
            RenditionOfLastModifyDate,
            RenditionOfManager,
            RenditionOfManagerVariant,
            RenditionOfManageTo,
            RenditionOfManageUI,
            RenditionOfMaskMarkers,
            RenditionOfOriginalDocumentID,
            RenditionOfPartMapping,
            RenditionOfRenditionClass,
            RenditionOfRenditionParams,
            RenditionOfToPart,
            RenditionOfVersionID,
            RenditionParams,
            SaveID,
            VersionID,
            Versions,
            VersionsComments,
            VersionsEvent,
            VersionsEventAction,
            VersionsEventChanged,
            VersionsEventInstanceID,
            VersionsEventParameters,
            VersionsEventSoftwareAgent,
            VersionsEventWhen,
            VersionsModifier,
            VersionsModifyDate,
            /// <summary>
            /// VersionsVersion is 127, the last member.
            /// </summary>
            VersionsVersion
          }
        #endregion
        #region Public - enum XmpMicrosoft

        /// <summary>
        /// Nine members numbered 0 to 8. DateAcquired is 1 here but 4 in
        /// MetadataPoliciesProperties.
        /// </summary>
        public enum XmpMicrosoft
          {
            CameraSerialNumber,
            DateAcquired,
            FlashManufacturer,
            FlashModel,
            LastKeywordIPTC,
            LastKeywordXMP,
            LensManufacturer,
            LensModel,
            /// <summary>
            /// RatingPercent is 8, the last member, and is a separate name from Rating in XmpCore
            /// and MetadataPoliciesProperties.
            /// </summary>
            RatingPercent
          }
        #endregion
      }
  }
