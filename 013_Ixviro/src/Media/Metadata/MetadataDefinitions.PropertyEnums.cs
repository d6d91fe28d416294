/*
 * Picks which stored definitions of a common property to use by preferring one markup type over
 * another, and declares the property names for each metadata format as enums.
 * GetMetadataDefinitionByPriority takes every definition returned by GetPropertyDefinitions for a
 * property. It keeps the entries marked MetadataPoliciesProperties if there are any, otherwise the
 * Exif entries, and otherwise all of them. The enums hold no state and have no members that call
 * each other. Apart from ExposurePrograms and LoadPriorities, each enum's values are numbered
 * implicitly from zero in declaration order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;
using Ixviro.Core;
using Ixviro.Core.Enums;

namespace Ixviro.Media.Metadata
{
    public static partial class MetadataDefinitions
    {
        /// <summary>
        /// Returns null when the property has no definitions at all, and otherwise returns a new,
        /// non-empty list. Callers must therefore check for null, and will never see an empty list.
        /// The filters keep the source order, so the first element is the first matching definition
        /// from GetPropertyDefinitions. For example, for definitions [Exif A, Other B, Exif C] with
        /// no policy-typed entry, the result is [A, C]. For [Other B] alone, both filters come up
        /// empty and the result is a copy holding [B].
        /// </summary>
        public static IList<MetadataItemDefinition> GetMetadataDefinitionByPriority(MetaCommonProperties property)
        {
            List<MetadataItemDefinition> ids = null;
            IList<MetadataItemDefinition> alias = GetPropertyDefinitions(property);
            // A null list and an empty list are both reported as null, so the fallback chain below
            // only runs on at least one definition.
            if (alias == null)
                return null;
            if (alias.Count == 0)
                return null;
            // The first preference is definitions whose markup type is MetadataPoliciesProperties.
            // If even one exists, any Exif or other definitions for the same property are left out
            // of the result.
            ids = alias.Where(a => a.MetadataType == MetaMarkupTypes.MetadataPoliciesProperties).ToList();
            if (ids == null || ids.Count == 0)
            {
                // Exif definitions are the second preference and are tried only when no
                // policy-typed definition was found.
                ids = alias.Where(a => a.MetadataType == MetaMarkupTypes.Exif).ToList();
            }
            // When neither preferred type matched, the whole list is copied. Because the list is
            // known to be non-empty at this point, the method cannot return an empty list.
            if (ids == null || ids.Count == 0)
                ids = alias.ToList();
            // The result is always a fresh List built by ToList, so adding or removing entries
            // does not change the list returned by GetPropertyDefinitions, though the definition
            // objects themselves are shared.
            return ids;
        }

		/// <summary>
		/// Values are implicit, so ApplicationName is 0, Author is 1 and the last member,
		/// GpsVersionID, is 38. Inserting or reordering members shifts the integer value of every
		/// member after the change. Any value that has been stored or cast as an integer would then
		/// point to a different name.
		/// </summary>
		public enum MetadataPoliciesProperties
		{
            ApplicationName,
			Author,
			Comment,
			Copyright,
			DateAcquired,
			Keywords,
			Rating,
			SimpleRating,
			Subject,
			Title,
			GpsAltitude,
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
			GpsVersionID
		}

        /// <summary>
        /// Implicitly numbered from zero, so Advisory is 0 and ThumbnailWidth is 18. The Rating
        /// member here is a distinct value of a distinct type from ExifProperties.Rating, so
        /// matching the two needs an explicit mapping and not an integer cast.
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
            Rating,
            Thumbnails,
            ThumbnailFormat,
            ThumbnailHeight,
            ThumbnailWidth,
        }
        /// <summary>
        /// Fourteen implicitly numbered members, from EquipmentInstitution at 0 to StudyPhysician
        /// at 13. Adding a member anywhere but the end renumbers everything after it.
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
            StudyPhysician,
        }
        /// <summary>
        /// Implicitly numbered from Contributor at 0 to Type at 14. Names such as Subject and Title
        /// also appear in other enums in this class, but they are separate types whose integer
        /// values do not line up. Here Title is 13, while in MetadataPoliciesProperties Title is 9.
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
            Type,
        }

        /// <summary>
        /// Each member's integer value is its position in this list, not any tag number from the
        /// file format. ProcessingSoftware is 0, ImageWidth is 3 and RelatedImageLength is 277.
        /// Code that needs a format's tag number has to map it separately, and reordering this long
        /// list silently renumbers every later member.
        /// </summary>
        public enum ExifProperties
        {
            ProcessingSoftware,
            NewSubfileType,
            SubfileType,
            ImageWidth,
            ImageHeight,
            BitsPerSample,
            Compression,
            PhotometricInterpretation,
            Threshholding,
            CellWidth,
            CellLength,
            FillOrder,
            DocumentName,
            ImageDescription,
            Make,
            Model,
            StripOffsets,
            Orientation,
            SamplesPerPixel,
            RowsPerStrip,
            StripByteCounts,
            XResolution,
            YResolution,
            PlanarConfiguration,
            GrayResponseUnit,
            GrayResponseCurve,
            T4Options,
            T6Options,
            ResolutionUnit,
            TransferFunction,
            Software,
            DateModified,
            Artist,
            HostComputer,
            Predictor,
            WhitePoint,
            PrimaryChromaticities,
            ColorMap,
            HalftoneHints,
            TileWidth,
            TileLength,
            TileOffsets,
            TileByteCounts,
            SubIFDs,
            InkSet,
            InkNames,
            NumberOfInks,
            DotRange,
            TargetPrinter,
            ExtraSamples,
            SampleFormat,
            SMinSampleValue,
            SMaxSampleValue,
            TransferRange,
            ClipPath,
            XClipPathUnits,
            YClipPathUnits,
            Indexed,
            JPEGTables,
            OPIProxy,
            JPEGProc,
            JPEGInterchangeFormat,
            JPEGInterchangeFormatLength,
            JPEGRestartInterval,
            JPEGLosslessPredictors,
            JPEGPointTransforms,
            JPEGQTables,
            JPEGDCTables,
            JPEGACTables,
            YCbCrCoefficients,
            YCbCrSubSampling,
            YCbCrPositioning,
            ReferenceBlackWhite,
            XMLPacket,
            Rating,
            RatingPercent,
            ImageID,
            CFARepeatPatternDim,
            CFAPattern,
            BatteryLevel,
            Copyright,
            ExposureTime,
            FNumber,
            IPTCNAA,
            ImageResources,
            ExifTag,
            InterColorProfile,
            ExposureProgram,
            ImageSpectralSensitivity,
            GPSTag,
            ImageISOSpeedRatings,
            ImageOECF,
            Interlace,
            TimeZoneOffset,
            SelfTimerMode,
            ImageDateTimeOriginal,
            ImageCompressedBitsPerPixel,
            ImageShutterSpeedValue,
            ImageApertureValue,
            ImageBrightnessValue,
            ImageExposureBiasValue,
            ImageMaxApertureValue,
            ImageSubjectDistance,
            ImageMeteringMode,
            ImageLightSource,
            ImageFlash,
            ImageFocalLength,
            ImageFlashEnergy,
            ImageSpatialFrequencyResponse,
            Noise,
            ImageFocalPlaneXResolution,
            ImageFocalPlaneYResolution,
            ImageFocalPlaneResolutionUnit,
            ImageNumber,
            SecurityClassification,
            ImageHistory,
            ImageSubjectLocation,
            ImageExposureIndex,
            TIFFEPStandardID,
            ImageSensingMethod,
            XPTitle,
            XPComment,
            XPAuthor,
            XPKeywords,
            XPSubject,
            PrintImageMatching,
            DNGVersion,
            DNGBackwardVersion,
            UniqueCameraModel,
            LocalizedCameraModel,
            ImageCFAPlaneColor,
            CFALayout,
            LinearizationTable,
            BlackLevelRepeatDim,
            BlackLevel,
            BlackLevelDeltaH,
            BlackLevelDeltaV,
            WhiteLevel,
            DefaultScale,
            DefaultCropOrigin,
            DefaultCropSize,
            ColorMatrix1,
            ColorMatrix2,
            CameraCalibration1,
            CameraCalibration2,
            ReductionMatrix1,
            ReductionMatrix2,
            AnalogBalance,
            AsShotNeutral,
            AsShotWhiteXY,
            BaselineExposure,
            BaselineNoise,
            BaselineSharpness,
            BayerGreenSplit,
            LinearResponseLimit,
            CameraSerialNumber,
            LensInfo,
            ChromaBlurRadius,
            AntiAliasStrength,
            ShadowScale,
            DNGPrivateData,
            MakerNoteSafety,
            CalibrationIlluminant1,
            CalibrationIlluminant2,
            BestQualityScale,
            RawDataUniqueID,
            OriginalRawFileName,
            OriginalRawFileData,
            ActiveArea,
            MaskedAreas,
            AsShotICCProfile,
            AsShotPreProfileMatrix,
            CurrentICCProfile,
            CurrentPreProfileMatrix,
            ColorimetricReference,
            CameraCalibrationSignature,
            ProfileCalibrationSignature,
            AsShotProfileName,
            NoiseReductionApplied,
            ProfileName,
            ProfileHueSatMapDims,
            ProfileHueSatMapData1,
            ProfileHueSatMapData2,
            ProfileToneCurve,
            ProfileEmbedPolicy,
            ProfileCopyright,
            ForwardMatrix1,
            ForwardMatrix2,
            PreviewApplicationName,
            PreviewApplicationVersion,
            PreviewSettingsName,
            PreviewSettingsDigest,
            PreviewColorSpace,
            PreviewDateTime,
            RawImageDigest,
            OriginalRawFileDigest,
            SubTileBlockSize,
            RowInterleaveFactor,
            ProfileLookTableDims,
            ProfileLookTableData,
            OpcodeList1,
            OpcodeList2,
            OpcodeList3,
            NoiseProfile,
            ImageExposureTime,
            ImageFNumber,
            ImageExposureProgram,
            SpectralSensitivity,
            ISOSpeedRatings,
            OECF,
            SensitivityType,
            StandardOutputSensitivity,
            RecommendedExposureIndex,
            ISOSpeed,
            ISOSpeedLatitudeyyy,
            ISOSpeedLatitudezzz,
            ExifVersion,
            DateTimeOriginal,
            DateTimeDigitized,
            ComponentsConfiguration,
            CompressedBitsPerPixel,
            ShutterSpeedValue,
            ApertureValue,
            BrightnessValue,
            ExposureBiasValue,
            MaxApertureValue,
            SubjectDistance,
            MeteringMode,
            LightSource,
            Flash,
            FocalLength,
            SubjectArea,
            MakerNote,
            UserComment,
            SubSecTime,
            SubSecTimeOriginal,
            SubSecTimeDigitized,
            FlashpixVersion,
            ColorSpace,
            PixelXDimension,
            PixelYDimension,
            RelatedSoundFile,
            InteroperabilityTag,
            FlashEnergy,
            SpatialFrequencyResponse,
            FocalPlaneXResolution,
            FocalPlaneYResolution,
            FocalPlaneResolutionUnit,
            SubjectLocation,
            ExposureIndex,
            SensingMethod,
            FileSource,
            SceneType,
            CFAPlaneColor,
            CustomRendered,
            ExposureMode,
            WhiteBalance,
            DigitalZoomRatio,
            FocalLengthIn35mmFilm,
            SceneCaptureType,
            GainControl,
            Contrast,
            Saturation,
            Sharpness,
            DeviceSettingDescription,
            SubjectDistanceRange,
            ImageUniqueID,
            CameraOwnerName,
            BodySerialNumber,
            LensSpecification,
            LensMake,
            LensModel,
            LensSerialNumber,
            InteroperabilityIndex,
            InteroperabilityVersion,
            RelatedImageFileFormat,
            RelatedImageWidth,
            RelatedImageLength,
        }
        /// <summary>
        /// The values are explicit, so each member keeps its number no matter how the list is
        /// ordered. An integer read from image data can be cast straight to this type: 3 becomes
        /// AperturePriority. Casting a number outside 0 to 8 does not throw, but gives a value that
        /// matches no named member, so Enum.IsDefined or a default branch is needed to catch it.
        /// </summary>
        public enum ExposurePrograms : int
        {
            Undefined = 0,
            Manual = 1,
            Normal = 2,
            AperturePriority = 3,
            ShutterPriority = 4,
            Creative = 5,
            Action = 6,
            Portrait = 7,
            Landscape = 8,
        }
        /// <summary>
        /// Implicitly numbered from ModelVersion at 0 to ConfirmedObjectSize at 111. As with the
        /// other implicit enums, a value only means something as a member of this type. Casting it
        /// to or from another format's enum pairs it with an unrelated name.
        /// </summary>
        public enum IptcProperties
        {
            ModelVersion,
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
            IPTCPictureNumber,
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
            IPTCBitsPerSample,
            SampleStructure,
            ScanningDirection,
            IPTCImageRotation,
            DataCompressionMethod,
            QuantizationMethod,
            EndPoints,
            ExcursionTolerance,
            BitsPerComponent,
            MaximumDensityRange,
            GammaCompensatedValue,
            SizeMode,
            MaxSubfileSize,
            ObjectSizeAnnounced,
            MaximumObjectSize,
            SubFile,
            ConfirmedObjectSize,
        }

        /// <summary>
        /// Implicitly numbered, so CommentText is 0, Height is 2 and LocalColorTableSize is 23. The
        /// numbering is independent of the other enums: (GifProperties)2 is Height while
        /// (GpsProperties)2 is Latitude.
        /// </summary>
        public enum GifProperties
        {
            CommentText,
            Signature,
            Height,
            GlobalColorTableFlag,
            ColorResolution,
            SortFlag,
            GlobalColorTableSize,
            BackgroundColorIndex,
            PixelAspectRatio,
            Application,
            Data,
            FrameDisposal,
            FrameUserInputFlag,
            FrameTransparencyFlag,
            FrameDelay,
            FrameTransparentColorIndex,
            FrameLeft,
            FrameTop,
            FrameWidth,
            FrameHeight,
            FrameLocalColorTableFlag,
            FrameInterlaceFlag,
            FrameSortFlag,
            LocalColorTableSize,
        }

        /// <summary>
        /// Implicitly numbered from VersionID at 0 to Differential at 30, in a different order from
        /// the Gps members of MetadataPoliciesProperties. For example, GpsProperties.Latitude is 2,
        /// while MetadataPoliciesProperties.GpsLatitude is 26, so the two sets can only be matched
        /// by name or by an explicit table.
        /// </summary>
        public enum GpsProperties
        {
            VersionID,
            LatitudeRef,
            Latitude,
            LongitudeRef,
            Longitude,
            AltitudeRef,
            Altitude,
            TimeStamp,
            Satellites,
            Status,
            MeasureMode,
            DOP,
            SpeedRef,
            Speed,
            TrackRef,
            Track,
            ImgDirectionRef,
            ImgDirection,
            MapDatum,
            DestLatitudeRef,
            DestLatitude,
            DestLongitudeRef,
            DestLongitude,
            DestBearingRef,
            DestBearing,
            DestDistanceRef,
            DestDistance,
            ProcessingMethod,
            AreaInformation,
            DateStamp,
            Differential,
        }

        /// <summary>
        /// Normal is 0, so default(LoadPriorities) and an uninitialised field of this type both
        /// mean Normal. Because the values are ordered as Low &lt; Normal &lt; High, priorities can
        /// be compared or sorted by their integer values.
        /// </summary>
        public enum LoadPriorities : int
        {
            Low = -1,
            Normal = 0,
            High = 1
        }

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
            Year,
            Month,
            Day,
            Hour,
            Minute,
            Second,
            BackgroundColor,
            Frequencies,
            ProfileName,
            ProfileData,
        }
    }
}
