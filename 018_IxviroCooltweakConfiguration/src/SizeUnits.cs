namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Describes a list of different size units.
    /// </summary>
    public enum SizeUnits
    {
        /// <summary>
        /// The pixel size unit.
        /// </summary>
        Pixel = 0,

        /// <summary>
        /// The millimetre size unit.
        /// </summary>
        Millimetre,

        /// <summary>
        /// The inch size unit.
        /// </summary>
        Inch,

        /// <summary>
        /// The per cent size unit.
        /// </summary>
        Percent,

        /// <summary>
        /// The pica size unit.
        /// </summary>
        Picas,

        /// <summary>
        /// The dot size unit.
        /// </summary>
        Dot,

        /// <summary>
        /// The twip size unit.
        /// </summary>
        Twip,
    }
}
