using System;
using System.Linq;
using vm = Ixviro.Core.Utils.LiquidRichTextUtils;

namespace Ixviro.Core.Utils
{
    /// <summary>
    /// text compression and decompression helper functions for Liquid Rich Text Box data
    /// </summary>
    public static class LiquidRichTextUtils
    {
        /// <summary>
        /// Entries are matched by position, so an index is the number a name is swapped for; empty
        /// entries keep the other positions in place and are never replaced.
        /// </summary>
        private static readonly string[] colorNames =
        {
	        "", "", "", "", "", "Lavender", "LightBlue", "MediumBlue", "DarkSlateBlue", "DeepSkyBlue", "Turquoise", "Aqua", "PaleTurquoise", "CornflowerBlue",
	        "FloralWhite", "Navy", "Cyan", "", "", "", "", "", "SteelBlue", "RoyalBlue", "DodgerBlue", "CadetBlue", "LightSkyBlue", "PowderBlue", "DarkTurquoise",
	        "LightSeaGreen", "MediumTurquoise", "PaleTurquoise", "Indigo", "Purple", "BlueViolet", "DarkViolet", "MidnightBlue", "DarkBlue"
        };

        private static readonly string documentHeader = "DOCUMENT_HEADER";
        private static readonly string documentFooter = "DOCUMENT_FOOTER";

        /// <summary>
        /// Removes the document header and footer, replaces ''' by !@#$, marks the paragraph starts
        /// and replaces the known color names by their index.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        [NotUnitTested]
        public static string CompressData(string text)
        {
            // Null or empty input is returned unchanged, so callers get back exactly what they
            // passed.
            if (vm.IsEmpty(text))
            {
                return text;
            }

            string result = text;

            // Header and footer are removed first so the later replacements never touch their
            // text.
            result = vm.ReplaceText(result, documentHeader, string.Empty);

            result = vm.ReplaceText(result, documentFooter, string.Empty);

            result = vm.ReplaceText(result, "'''", "!@#$");

            result = vm.ReplaceText(result, "\x007b\x005c\x0070\x0061\x0072\x0064\x005c\x0071\x006c\x0020\x005c",
                        "\x007b\x005c\x0070\x0061\x0072\x0064\x005c\x0071\x006c\x0020\x005c\x002f");

            // Names are replaced in index order, each by a token built from its position, for
            // example the entry at index 6 becomes the prefix, 6, then the suffix.
            for (int i = 0; i < colorNames.Length; i++)
            {
                // Empty slots are skipped, because replacing an empty string would throw.
                if (!vm.IsEmpty(colorNames[i]))
                {
                    result = vm.ReplaceText(result, colorNames[i], vm.ConcatText("\x005c\x0025", i, "\x003b"));
                }
            }

            return result;
        }

        /// <summary>
        /// Fills the color names back in by their index and adds the document header and footer
        /// when the text does not start with the header.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        [NotUnitTested]
        public static string DeflateData(string text)
        {
            // Null or empty input is returned unchanged.
            if (vm.IsEmpty(text))
            {
                return text;
            }

            string result = text;

            // Each token built by CompressData from an array position is replaced by the color name
            // at that position.
            for (int i = colorNames.Length - 1; i >= 0; i--)
            {
                if (!vm.IsEmpty(colorNames[i]))
                {
                    result = vm.ReplaceText(result, vm.ConcatText("\x005c\x0025", i, "\x003b"), colorNames[i]);
                }
            }

            // Header and footer are added only when missing, so text that already has them is not
            // wrapped twice.
            if (!vm.StartsWithText(result, documentHeader))
            {
                result = vm.JoinText(documentHeader, result, documentFooter);
            }

            return result;
        }

        /// <summary>
        /// Compresses the data like CompressData
        /// (Html Encoded)
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        [NotUnitTested]
        public static string HtmlCompressData(string text)
        {
            if (vm.IsEmpty(text))
            {
                return text;
            }

            // Compression runs before encoding; HtmlDeflateData undoes the two steps in reverse
            // order.
            return CryptographyUtils.HtmlEncode(CompressData(text));
        }

        /// <summary>
        /// Restores the data like DeflateData
        /// (Html Encoded)
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        [NotUnitTested]
        public static string HtmlDeflateData(string text)
        {
            if (vm.IsEmpty(text))
            {
                return text;
            }

            // Decoding comes first so DeflateData sees the same text CompressData produced.
            return DeflateData(CryptographyUtils.HtmlDecode(text));
        }

        internal static bool IsEmpty(string a) { return string.IsNullOrEmpty(a); }
        internal static string ReplaceText(string a, string b, string c) { return a.Replace(b, c); }
        internal static string ConcatText(object a, object b, object c) { return string.Concat(a, b, c); }
        internal static bool StartsWithText(string a, string b) { return a.StartsWith(b); }
        internal static string JoinText(string a, string b, string c) { return a + b + c; }
    }
}
