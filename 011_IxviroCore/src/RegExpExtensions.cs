/*
 * Extension methods that test strings against anchored regular expressions, compiled once; each
 * returns false for null rather than passing it to the regex.
 */
using System.Text.RegularExpressions;

namespace Ixviro.Core
{
    /// <summary>
    /// Checks the text forms of a color that ColorExtensions reads: "#AARRGGBB", "#RRGGBB" and
    /// the byte lists "R,G,B" and "A,R,G,B" (optionally in parentheses, each byte 0 to 255).
    /// </summary>
    public static class RegExpExtensions
    {
        /// <summary>
        /// The alternatives cover 250-255, 200-249, 100-199 and 0-99, with spaces allowed; "256"
        /// fails, since \d?\d takes only "25" and the 6 meets neither a comma nor the end.
        /// </summary>
        private const string ByteValue = @"\s*(25[0-5]|2[0-4]\d|1\d\d|\d?\d)\s*";

        private static readonly Regex HexaArgbColor = new Regex(@"^#[0-9a-fA-F]{8}$", RegexOptions.Compiled);
        private static readonly Regex HexaRgbColor = new Regex(@"^#[0-9a-fA-F]{6}$", RegexOptions.Compiled);
        /// <summary>
        /// One byte and exactly two more after commas: "(10, 20,255)" matches, "1,2" does not.
        /// </summary>
        private static readonly Regex RgbListColor = new Regex(@"^\(?" + ByteValue + "(," + ByteValue + @"){2}\)?$", RegexOptions.Compiled);
        private static readonly Regex ArgbListColor = new Regex(@"^\(?" + ByteValue + "(," + ByteValue + @"){3}\)?$", RegexOptions.Compiled);

        private static readonly Regex Mail = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        public static bool IsValidMail(this string mail)
        {
            return mail != null && Mail.IsMatch(mail);
        }

        public static bool IsValidHexaArgbColor(this string color)
        {
            return color != null && HexaArgbColor.IsMatch(color);
        }

        public static bool IsValidHexaRgbColor(this string color)
        {
            return color != null && HexaRgbColor.IsMatch(color);
        }

        public static bool IsValidRgbListColor(this string color)
        {
            return color != null && RgbListColor.IsMatch(color);
        }

        public static bool IsValidArgbListColor(this string color)
        {
            return color != null && ArgbListColor.IsMatch(color);
        }
    }
}
