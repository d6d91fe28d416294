namespace Ixviro.Core.Enums
{
    /// <summary>
    /// How ColorExtensions.ToString writes a color. The callers of the different versions name
    /// the same forms differently: those names stand here as aliases of the form they mean.
    /// </summary>
    public enum ColorFormats
    {
        /// <summary>The color's own ToString.</summary>
        ColorEnum = 0,
        /// <summary>#RRGGBB</summary>
        HexaRGB,
        /// <summary>RRGGBB</summary>
        HexaRGBNoHash,
        /// <summary>#AARRGGBB</summary>
        HexaARGB,
        /// <summary>AARRGGBB</summary>
        HexaARGBNoHash,
        /// <summary>R,G,B</summary>
        ByteListRBG,
        /// <summary>A,R,G,B</summary>
        ByteListARBG,

        Argb = HexaARGB,
        ArgbHex = HexaARGB,
        AARRGGBBwithoutPrefix = HexaARGBNoHash,
    }
}
