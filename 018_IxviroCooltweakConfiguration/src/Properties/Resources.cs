// The messages and names that this part's classes read from its resources (Properties.Resources,
// Resources.Internal.Invariant, Languages, Localizer), written from their callers.
namespace Ixviro.Cooltweak.Configuration.Properties
{
    /// <summary>
    /// Every member is a const, so its text is copied into each calling assembly when that assembly
    /// is compiled; a changed text reaches a caller only once the caller is rebuilt.
    /// </summary>
    public static class Resources
    {
        public const string Configuration_InvalidInfoFormatVersion = "Unsupported settings format version: {0}";
        public const string Com_UdnFormat = "The output format is not defined.";
        /// <summary>
        /// Formats two numbers with at most six decimals and no trailing zeros: 48.8566 and 2.3522
        /// give "48.8566, 2.3522", and 1.23456789 is rounded to "1.234568".
        /// </summary>
        public const string FmtFavPlaceDefaultLabelCoords = "{0:0.######}, {1:0.######}";
        public const string FmtErrorUnsupportedSysVersion = "Unsupported version: {0}";
        public const string FmtUnsupportedSysVersion = "Unsupported version: {0}";
        public const string DataFavPlaceNodeName = "FavoritePlace";
        public const string UnsupportedVersion = "Unsupported version: {0}";
        /// <summary>
        /// Under string.Format the doubled braces become single ones, so the argument name yields
        /// "{%name%}".
        /// </summary>
        public const string CommandPatternMarkup = "{{%{0}%}}";
        public const string ExCantCreateVersionDataForOperation = "Version {0} is not supported for operation {1}.";
        public const string ExODSInvalidWidth = "The width is invalid.";
        public const string ExODSInvalidHeight = "The height is invalid.";
        public const string InvalidXmlNodeFormat = "Invalid settings node.";
        public const string InvalidVersionFormat = "Unsupported settings version: {0}";
    }
}

namespace Ixviro.Cooltweak.Configuration.Resources.Internal
{
    public static class Invariant
    {
        public const string InvalidSerializationVersion = "Unsupported serialization version: {0}";
    }
}

namespace Ixviro.Cooltweak.Configuration
{
    public static class Languages
    {
        public const string Error_UnknownSerializedDataVersion = "Unknown serialized data version: {0}";
        /// <summary>
        /// Joins the two arguments with a slash, as "3/5" for 3 and 5.
        /// </summary>
        public const string FormatQualityIndicator = "{0}/{1}";
        /// <summary>
        /// Puts a name first and a quality in brackets after it, as "Photo (quality 80)" for
        /// "Photo" and 80.
        /// </summary>
        public const string UserQualityIndicatiorText = "{0} (quality {1})";
        public const string FormatModeIndicator = "{0}/{1}";
        public const string UserModeIndicatiorText = "{0} ({1})";
    }

    public static class Localizer
    {
        public const string CommonError = "Error";
    }
}
