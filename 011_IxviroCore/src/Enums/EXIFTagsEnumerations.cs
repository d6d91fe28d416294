/*
 * Maps the numeric codes stored in EXIF and TIFF image tags to named values. System.ComponentModel
 * Description attributes give readable labels to multi-word names. Each enum's underlying type
 * matches the width of its tag's stored value: ushort for SHORT tags and byte for SceneType. A raw
 * value read from a file casts to these enums without error even when it matches no listed member,
 * so callers need to check for unnamed codes themselves.
 */
using System.ComponentModel;

namespace Ixviro.Core.Enums
{
    /// <summary>
    /// No member has value 0, so a default-initialized field of this type holds an unnamed value
    /// rather than Unknown.
    /// </summary>
    public enum ExifTagSampleFormat : ushort
    {
        [Description("Unsigned Integer")]
        UnsignedInteger = 1,
        [Description("Two's Complement Signed Integer")]
        TwosComplementSignedInteger = 2,
        [Description("IEEE Floating Point")]
        IEEEFloatingPoint = 3, /* 32 or 64 Bits */
        /// <summary>
        /// This is the only member here without a Description attribute, so a label lookup that
        /// reads the attribute finds none. In TIFF, this code marks data of undefined format.
        /// </summary>
        Unknown = 4,
        [Description("Complex Integer")]
        ComplexInteger = 5,
        [Description("IEEE Floating PointAlt")]
        IEEEFloatingPointAlt = 6 /* 32 or 64 Bits */
    }
    

    public enum ExifTagSaturation : ushort
    {
        Normal = 0,
        [Description("Low Saturation")]
        LowSaturation = 1,
        [Description("High Saturation")]
        HighSaturation = 2
    }

    public enum ExifTagSceneCaptureType : ushort
    {
        Standard = 0,
        Landscape = 1,
        Portrait = 2,
        [Description("Night Scene")]
        NightScene = 3
    }
    
    /// <summary>
    /// The enum is backed by byte because the EXIF SceneType tag holds a single byte. Only value 1
    /// is named.
    /// </summary>
    public enum ExifTagSceneType : byte
    {
        [Description("Directly Photographed Image")]
        DirectlyPhotographedImage = 1
    }

    public enum ExifTagSensingMethod : ushort
    {
        Unknown = 1,
        [Description("One Chip Color Area Sensor")]
        OneChipColorAreaSensor = 2,
        [Description("Two Chip Color Area Sensor")]
        TwoChipColorAreaSensor = 3,
        [Description("Three Chip Color Area Sensor")]
        ThreeChipColorAreaSensor = 4,
        [Description("Color Sequential Area Sensor")]
        ColorSequentialAreaSensor = 5,
        /// <summary>
        /// Code 6 is skipped, so a raw value of 6 casts to an unnamed member and Enum.IsDefined
        /// reports false for it.
        /// </summary>
        [Description("Trilinear Sensor")]
        TrilinearSensor = 7,
        [Description("Color Sequential Linear Sensor")]
        ColorSequentialLinearSensor = 8
    }

    public enum ExifTagSharpness : ushort
    {
        Normal = 0,
        Soft = 1,
        Hard = 2
    }

    public enum ExifTagSubjectDistanceRange : ushort
    {
        Unknown = 0,
        Macro = 1,
        [Description("Close View")]
        CloseView = 2,
        [Description("Distant View")]
        DistantView = 3
    }
    
    public enum ExifTagThreshholding : ushort
    {
        [Description("No Dither Or Halftone")]
        NoDitherOrHalftone = 1,
        [Description("Ordered Dither Or Halftone")]
        OrderedDitherOrHalftone = 2,
        [Description("Randomized Dither")]
        RandomizedDither = 3
    }

    public enum ExifTagWhiteBalance : ushort
    {
        [Description("Auto White Balance")]
        AutoWhiteBalance = 0,
        [Description("Manual White Balance")]
        ManualWhiteBalance = 1
    }
    
    /// <summary>
    /// Value 0 is unnamed, so default(ExifTagYCbCrPositioning) matches neither Centered nor
    /// CoSited.
    /// </summary>
    public enum ExifTagYCbCrPositioning : ushort
    {
        Centered = 1,
        CoSited = 2
    }
}
