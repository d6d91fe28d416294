/*
 * Answers lookup questions about metadata definitions by reading two shared static tables: kv,
 * whose entries pair a MetadataTypes key with a collection of FileFormats, and kw, indexed by
 * MetadataTypes, whose entries are read through dynamic Key and Value members as Enum to
 * MetadataItemDefinition pairs. GetMetadataFromFormat first uses kv to decide which metadata types
 * a format supports, then copies those types' definitions out of kw into new dictionaries. The
 * GetPropertyDefinitions overloads and GetGpsPropertyDefinitions scan kw and filter definitions by
 * CommonProperty or MetaProperty. None of these methods change kv or kw. The nested enums supply
 * the keys that these tables and filters compare against.
 */
using Ixviro.Core.Converters;
using Ixviro.Core.Enums;
using Ixviro.Core.Extentions;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixviro.Media.Metadata
{
    public static partial class MetadataDefinitions
    {
        /// <summary>
        /// Builds a fresh two-level map for one format: outer key is a metadata type that lists the
        /// format in kv, inner map is a copy of that type's kw entries. A caller can change the
        /// returned dictionaries without touching kw. For example, if kv pairs Exif and Gps with
        /// the format and kw[Gps] is null, the result holds only an Exif entry.
        /// </summary>
        public static IDictionary<MetadataTypes, IDictionary<Enum, MetadataItemDefinition>> GetMetadataFromFormat(FileFormats format)
        {
            IDictionary<MetadataTypes, IDictionary<Enum, MetadataItemDefinition>> result = new Dictionary<MetadataTypes, IDictionary<Enum, MetadataItemDefinition>>();

            // Collects every kv key whose format collection contains the requested format, in kv's
            // enumeration order. ToList runs the query once, so the Count test and the loop see
            // the same snapshot.
            var supportedMetaTypes = kv.Where(x => x.Value.Contains(format)).Select(x => x.Key).ToList();

            // With no matching type the caller gets a new empty dictionary, never null.
            if (supportedMetaTypes.Count == 0)
            {
                return result;
            }

            foreach (var metaType in supportedMetaTypes)
            {
                // A type that kv lists for the format but that has a null kw entry is left out of
                // the result, not added with an empty inner map.
                if (kw[metaType] != null)
                {
                    IDictionary<Enum, MetadataItemDefinition> item = new Dictionary<Enum, MetadataItemDefinition>();

                    // The loop variable is dynamic, so the entries can be read by their Key and
                    // Value members whatever the element type of kw[metaType] is. If an entry
                    // lacks those members, or they hold other types, the failure shows up at run
                    // time as a binder or cast exception, not at compile time.
                    foreach (dynamic prop in kw[metaType])
                    {
                        // Dictionary.Add throws ArgumentException if the same Enum key comes up
                        // twice in one metadata type.
                        item.Add((Enum)prop.Key, (MetadataItemDefinition)prop.Value);
                    }
                    // Add throws if metaType repeats, which can only happen if kv yields the same
                    // key more than once.
                    result.Add(metaType, item);
                }
            }
            return result;
        }

        /// <summary>
        /// Gathers the definitions of every metadata type that map to one common property, for
        /// example every definition whose CommonProperty is Authors, wherever it sits. Passing None
        /// returns the definitions whose CommonProperty is None. The result is a new list and is
        /// empty when nothing matches.
        /// </summary>
        public static IList<MetadataItemDefinition> GetPropertyDefinitions(CommonProperties property)
        {
            IList<MetadataItemDefinition> result = new List<MetadataItemDefinition>();

            // Enum.GetValues returns the MetadataTypes values sorted by their underlying value.
            // Results are therefore grouped by metadata type in that order, and within each type
            // they follow kw's enumeration order.
            foreach (MetadataTypes metaType in Enum.GetValues(typeof(MetadataTypes)))
            {
                // Unlike GetMetadataFromFormat, this loop reads kw[metaType] directly with no null
                // test. Every MetadataTypes value must therefore have a non-null entry in kw here.
                foreach (dynamic i in kw[metaType])
                {
                    // Only the Value half of each entry is needed. The cast fails at run time if
                    // it is not a MetadataItemDefinition.
                    MetadataItemDefinition def = (MetadataItemDefinition)i.Value;

                    if (def.CommonProperty == property)
                    {
                        result.Add(def);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same filter as the overload above, limited to one metadata type, so only that type's kw
        /// entry is read. The returned list is new and may be empty.
        /// </summary>
        public static IList<MetadataItemDefinition> GetPropertyDefinitions(MetadataTypes metaType, CommonProperties property)
        {
            IList<MetadataItemDefinition> result = new List<MetadataItemDefinition>();

            foreach (dynamic i in kw[metaType])
            {
                MetadataItemDefinition def = (MetadataItemDefinition)i.Value;

                if (def.CommonProperty == property)
                {
                    result.Add(def);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the Gps definitions for the latitude and longitude values and their matching Ref
        /// entries, which the four keys below select. The list follows kw[Gps]'s enumeration order,
        /// not the order of gpsKeys. A key with no definition in kw simply contributes nothing, so
        /// the list can hold fewer than four items.
        /// </summary>
        public static IList<MetadataItemDefinition> GetGpsPropertyDefinitions()
        {
            IList<GpsProperties> gpsKeys = new List<GpsProperties>()
            {
                GpsProperties.LatitudeRef,
                GpsProperties.Latitude,
                GpsProperties.LongitudeRef,
                GpsProperties.Longitude,
            };

            IList<MetadataItemDefinition> result = new List<MetadataItemDefinition>();

            foreach (dynamic i in kw[MetadataTypes.Gps])
            {
                MetadataItemDefinition itemDef = (MetadataItemDefinition)i.Value;

                // MetaProperty is boxed to object and then unboxed to GpsProperties. This works
                // only when the stored value really is a GpsProperties. Any other enum type in the
                // Gps table throws InvalidCastException, not just a failed match.
                if (gpsKeys.Contains((GpsProperties)(object)itemDef.MetaProperty))
                    result.Add(itemDef);
            }
            return result;
        }

        /// <summary>
        /// Decides whether a value may be written back. Null values and values whose definition
        /// query starts with SYSTEM.PERCEIVEDTYPE are rejected, and everything else is accepted.
        /// </summary>
        public static bool IsWriteSupportedMetadataItemValue(MetadataItemValue miv)
        {
            // A null value is reported as not writable instead of throwing.
            if (miv == null) return false;

            // StartsWith(string) is case-sensitive and culture-sensitive, so only the exact
            // upper-case prefix is excluded. Definition and its Query must be non-null here, or
            // this line throws NullReferenceException.
            if (miv.Definition.Query.StartsWith("SYSTEM.PERCEIVEDTYPE")) return false;

            return true;
        }

        /// <summary>
        /// Properties that can be reached from several metadata types. GetPropertyDefinitions
        /// compares each definition's CommonProperty against one of these values.
        /// </summary>
        public enum CommonProperties
        {
            /// <summary>
            /// Zero is the default for an unset enum field, so definitions never given a common
            /// property compare equal to None.
            /// </summary>
            None = 0,
            ApplicationName = 1,
            Authors = 2,
            Comment = 3,
            Copyright = 4,
            DateTaken = 5,
            Keywords = 6,
            Subject = 7,
            Title = 8,
            Rating = 9,
            CameraMaker = 10,
            CameraModel = 11,
            ExposureTime = 12,
            FNumber = 13,
            FocalLength = 14,
            IsoSpeed = 15,
        }

        /// <summary>
        /// Names for the Exif entries. The members are numbered consecutively from 0 in declaration
        /// order, so inserting one in the middle shifts every later value, which matters if these
        /// numbers are stored or compared numerically anywhere.
        /// </summary>
        public enum ExifProperties
        {
            ProcessingSoftware = 0,
            NewSubfileType = 1,
            SubfileType = 2,
            ImageWidth = 3,
            ImageHeight = 4,
            BitsPerSample = 5,
            Compression = 6,
            PhotometricInterpretation = 7,
            Threshholding = 8,
            CellWidth = 9,
            CellLength = 10,
            FillOrder = 11,
            DocumentName = 12,
            ImageDescription = 13,
            Make = 14,
            Model = 15,
            StripOffsets = 16,
            Orientation = 17,
            SamplesPerPixel = 18,
            RowsPerStrip = 19,
            StripByteCounts = 20,
            XResolution = 21,
            YResolution = 22,
            PlanarConfiguration = 23,
            GrayResponseUnit = 24,
            GrayResponseCurve = 25,
            T4Options = 26,
            T6Options = 27,
            ResolutionUnit = 28,
            TransferFunction = 29,
            Software = 30,
            DateModified = 31,
            Artist = 32,
            HostComputer = 33,
            Predictor = 34,
            WhitePoint = 35,
            PrimaryChromaticities = 36,
            ColorMap = 37,
            HalftoneHints = 38,
            TileWidth = 39,
            TileLength = 40,
            TileOffsets = 41,
            TileByteCounts = 42,
            SubIFDs = 43,
            InkSet = 44,
            InkNames = 45,
            NumberOfInks = 46,
            DotRange = 47,
            TargetPrinter = 48,
            ExtraSamples = 49,
            SampleFormat = 50,
            SMinSampleValue = 51,
            SMaxSampleValue = 52,
            TransferRange = 53,
            ClipPath = 54,
            XClipPathUnits = 55,
            YClipPathUnits = 56,
            Indexed = 57,
            JPEGTables = 58,
            OPIProxy = 59,
            JPEGProc = 60,
            JPEGInterchangeFormat = 61,
            JPEGInterchangeFormatLength = 62,
            JPEGRestartInterval = 63,
            JPEGLosslessPredictors = 64,
            JPEGPointTransforms = 65,
            JPEGQTables = 66,
            JPEGDCTables = 67,
            JPEGACTables = 68,
            YCbCrCoefficients = 69,
            YCbCrSubSampling = 70,
            YCbCrPositioning = 71,
            ReferenceBlackWhite = 72,
            XMLPacket = 73,
            Rating = 74,
            RatingPercent = 75,
            ImageID = 76,
            CFARepeatPatternDim = 77,
            CFAPattern = 78,
            BatteryLevel = 79,
            Copyright = 80,
            ExposureTime = 81,
            FNumber = 82,
            IPTCNAA = 83,
            ImageResources = 84,
            ExifTag = 85,
            InterColorProfile = 86,
            ExposureProgram = 87,
            ImageSpectralSensitivity = 88,
            GPSTag = 89,
            ImageISOSpeedRatings = 90,
            ImageOECF = 91,
            Interlace = 92,
            TimeZoneOffset = 93,
            SelfTimerMode = 94,
            ImageDateTimeOriginal = 95,
            ImageCompressedBitsPerPixel = 96,
            ImageShutterSpeedValue = 97,
            ImageApertureValue = 98,
            ImageBrightnessValue = 99,
            ImageExposureBiasValue = 100,
            ImageMaxApertureValue = 101,
            ImageSubjectDistance = 102,
            ImageMeteringMode = 103,
            ImageLightSource = 104,
            ImageFlash = 105,
            ImageFocalLength = 106,
            ImageFlashEnergy = 107,
            ImageSpatialFrequencyResponse = 108,
            Noise = 109,
            ImageFocalPlaneXResolution = 110,
            ImageFocalPlaneYResolution = 111,
            ImageFocalPlaneResolutionUnit = 112,
            ImageNumber = 113,
            SecurityClassification = 114,
            ImageHistory = 115,
            ImageSubjectLocation = 116,
            ImageExposureIndex = 117,
            TIFFEPStandardID = 118,
            ImageSensingMethod = 119,
            XPTitle = 120,
            XPComment = 121,
            XPAuthor = 122,
            XPKeywords = 123,
            XPSubject = 124,
            PrintImageMatching = 125,
            DNGVersion = 126,
            DNGBackwardVersion = 127,
            UniqueCameraModel = 128,
            LocalizedCameraModel = 129,
            ImageCFAPlaneColor = 130,
            CFALayout = 131,
            LinearizationTable = 132,
            BlackLevelRepeatDim = 133,
            BlackLevel = 134,
            BlackLevelDeltaH = 135,
            BlackLevelDeltaV = 136,
            WhiteLevel = 137,
            DefaultScale = 138,
            DefaultCropOrigin = 139,
            DefaultCropSize = 140,
            ColorMatrix1 = 141,
            ColorMatrix2 = 142,
            CameraCalibration1 = 143,
            CameraCalibration2 = 144,
            ReductionMatrix1 = 145,
            ReductionMatrix2 = 146,
            AnalogBalance = 147,
            AsShotNeutral = 148,
            AsShotWhiteXY = 149,
            BaselineExposure = 150,
            BaselineNoise = 151,
            BaselineSharpness = 152,
            BayerGreenSplit = 153,
            LinearResponseLimit = 154,
            CameraSerialNumber = 155,
            LensInfo = 156,
            ChromaBlurRadius = 157,
            AntiAliasStrength = 158,
            ShadowScale = 159,
            DNGPrivateData = 160,
            MakerNoteSafety = 161,
            CalibrationIlluminant1 = 162,
            CalibrationIlluminant2 = 163,
            BestQualityScale = 164,
            RawDataUniqueID = 165,
            OriginalRawFileName = 166,
            OriginalRawFileData = 167,
            ActiveArea = 168,
            MaskedAreas = 169,
            AsShotICCProfile = 170,
            AsShotPreProfileMatrix = 171,
            CurrentICCProfile = 172,
            CurrentPreProfileMatrix = 173,
            ColorimetricReference = 174,
            CameraCalibrationSignature = 175,
            ProfileCalibrationSignature = 176,
            AsShotProfileName = 177,
            NoiseReductionApplied = 178,
            ProfileName = 179,
            ProfileHueSatMapDims = 180,
            ProfileHueSatMapData1 = 181,
            ProfileHueSatMapData2 = 182,
            ProfileToneCurve = 183,
            ProfileEmbedPolicy = 184,
            ProfileCopyright = 185,
            ForwardMatrix1 = 186,
            ForwardMatrix2 = 187,
            PreviewApplicationName = 188,
            PreviewApplicationVersion = 189,
            PreviewSettingsName = 190,
            PreviewSettingsDigest = 191,
            PreviewColorSpace = 192,
            PreviewDateTime = 193,
            RawImageDigest = 194,
            OriginalRawFileDigest = 195,
            SubTileBlockSize = 196,
            RowInterleaveFactor = 197,
            ProfileLookTableDims = 198,
            ProfileLookTableData = 199,
            OpcodeList1 = 200,
            OpcodeList2 = 201,
            OpcodeList3 = 202,
            NoiseProfile = 203,
            ImageExposureTime = 204,
            ImageFNumber = 205,
            ImageExposureProgram = 206,
            SpectralSensitivity = 207,
            ISOSpeedRatings = 208,
            OECF = 209,
            SensitivityType = 210,
            StandardOutputSensitivity = 211,
            RecommendedExposureIndex = 212,
            ISOSpeed = 213,
            ISOSpeedLatitudeyyy = 214,
            ISOSpeedLatitudezzz = 215,
            ExifVersion = 216,
            DateTimeOriginal = 217,
            DateTimeDigitized = 218,
            ComponentsConfiguration = 219,
            CompressedBitsPerPixel = 220,
            ShutterSpeedValue = 221,
            ApertureValue = 222,
            BrightnessValue = 223,
            ExposureBiasValue = 224,
            MaxApertureValue = 225,
            SubjectDistance = 226,
            MeteringMode = 227,
            LightSource = 228,
            Flash = 229,
            FocalLength = 230,
            SubjectArea = 231,
            MakerNote = 232,
            UserComment = 233,
            SubSecTime = 234,
            SubSecTimeOriginal = 235,
            SubSecTimeDigitized = 236,
            FlashpixVersion = 237,
            ColorSpace = 238,
            PixelXDimension = 239,
            PixelYDimension = 240,
            RelatedSoundFile = 241,
            InteroperabilityTag = 242,
            FlashEnergy = 243,
            SpatialFrequencyResponse = 244,
            FocalPlaneXResolution = 245,
            FocalPlaneYResolution = 246,
            FocalPlaneResolutionUnit = 247,
            SubjectLocation = 248,
            ExposureIndex = 249,
            SensingMethod = 250,
            FileSource = 251,
            SceneType = 252,
            CFAPlaneColor = 253,
            CustomRendered = 254,
            ExposureMode = 255,
            WhiteBalance = 256,
            DigitalZoomRatio = 257,
            FocalLengthIn35mmFilm = 258,
            SceneCaptureType = 259,
            GainControl = 260,
            Contrast = 261,
            Saturation = 262,
            Sharpness = 263,
            DeviceSettingDescription = 264,
            SubjectDistanceRange = 265,
            ImageUniqueID = 266,
            CameraOwnerName = 267,
            BodySerialNumber = 268,
            LensSpecification = 269,
            LensMake = 270,
            LensModel = 271,
            LensSerialNumber = 272,
            InteroperabilityIndex = 273,
            InteroperabilityVersion = 274,
            RelatedImageFileFormat = 275,
            RelatedImageWidth = 276,
            RelatedImageLength = 277,
        }

        /// <summary>
        /// Names for the GIF entries, numbered consecutively from 0 like the Exif enum.
        /// </summary>
        public enum GifProperties
        {
            CommentText = 0,
            Signature = 1,
            Height = 2,
            GlobalColorTableFlag = 3,
            ColorResolution = 4,
            SortFlag = 5,
            GlobalColorTableSize = 6,
            BackgroundColorIndex = 7,
            PixelAspectRatio = 8,
            Application = 9,
            Data = 10,
            FrameDisposal = 11,
            FrameUserInputFlag = 12,
            FrameTransparencyFlag = 13,
            FrameDelay = 14,
            FrameTransparentColorIndex = 15,
            FrameLeft = 16,
            FrameTop = 17,
            FrameWidth = 18,
            FrameHeight = 19,
            FrameLocalColorTableFlag = 20,
            FrameInterlaceFlag = 21,
            FrameSortFlag = 22,
            LocalColorTableSize = 23,
        }

        /// <summary>
        /// Names for the Gps entries. LatitudeRef, Latitude, LongitudeRef and Longitude are the
        /// four that GetGpsPropertyDefinitions keeps. GetGpsPropertyDefinitions matches those four
        /// by enum value, so renumbering these members does not change which definitions it
        /// selects, as long as the stored MetaProperty values are GpsProperties.
        /// </summary>
        public enum GpsProperties
        {
            VersionID = 0,
            LatitudeRef = 1,
            Latitude = 2,
            LongitudeRef = 3,
            Longitude = 4,
            AltitudeRef = 5,
            Altitude = 6,
            TimeStamp = 7,
            Satellites = 8,
            Status = 9,
            MeasureMode = 10,
            DOP = 11,
            SpeedRef = 12,
            Speed = 13,
            TrackRef = 14,
            Track = 15,
            ImgDirectionRef = 16,
            ImgDirection = 17,
            MapDatum = 18,
            DestLatitudeRef = 19,
            DestLatitude = 20,
            DestLongitudeRef = 21,
            DestLongitude = 22,
            DestBearingRef = 23,
            DestBearing = 24,
            DestDistanceRef = 25,
            DestDistance = 26,
            ProcessingMethod = 27,
            AreaInformation = 28,
            DateStamp = 29,
            Differential = 30,
        }
    }
}
