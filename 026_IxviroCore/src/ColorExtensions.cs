/*
 * Turns color text into WPF Color values and formats Color values back into text. GetColor tries
 * hexadecimal forms first, then RGB or ARGB byte lists, and then a name lookup in a table built
 * once by reflection over Colors. It falls back to Transparent when nothing matches.
 */
namespace Ixviro.Core {
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;

    using Ixviro.Core.Enums;

    public static class ColorExtensions {
        /// <summary>
        /// Filled when the type is first used. Keys are the property names of Colors and are
        /// matched case-sensitively, so "Red" is found but "red" is not.
        /// </summary>
        private static IDictionary<string, Color> _Colors = Init();
        private static IDictionary<string, Color> Init() {
            IDictionary<string, Color> result = new Dictionary<string, Color>();
            Type type = typeof(Colors);
            System.Reflection.PropertyInfo[] properties = type.GetProperties();
            foreach(System.Reflection.PropertyInfo property in properties) {
                string colorName = property.Name;
                Color value = (Color)property.GetValue(null, null);
                // Stores each named color with its real value, so a lookup by name gives that color.
                result.Add(colorName, value);
            }
            return result;
        }


        public static Color GetColor(this string color) {
            if(string.IsNullOrEmpty(color))
                return Colors.Transparent;

            string hexaRGB = null;
            //"#Rrggbb";
            if(color.IsValidHexaArgbColor()) {
                hexaRGB = color;
            } else if(("#" + color).IsValidHexaArgbColor()) {
                hexaRGB = "#" + color;
            } else if(color.IsValidHexaRgbColor()) {
                hexaRGB = color.Replace("#", "#FF");
            } else if(("#" + color).IsValidHexaRgbColor()) {
                hexaRGB = ("#" + color).Replace("#", "#FF");
            }
            if(!string.IsNullOrEmpty(hexaRGB)) {
                return (Color)ColorConverter.ConvertFromString(hexaRGB);
            }

            string rgbList = null;
            //"RGB(rr, gg, bb)";
            if(color.IsValidRgbListColor()) {
                // An RGB list gets an alpha of 255 put in front. "RGB(10, 20, 30)" becomes
                // "ARGB(255, 10, 20, 30)", and after stripping it becomes "255, 10, 20, 30".
                rgbList = color.Replace("RGB(", "ARGB(255, ");
            } else if(color.IsValidArgbListColor()) {
                rgbList = color;
            }
            if(!string.IsNullOrEmpty(rgbList)) {
                // Both "(" and ")" are removed, so byte.Parse sees only the numbers.
                string result = rgbList
                    .Replace("ARGB", string.Empty)
                    .Replace("(", string.Empty)
                    .Replace(")", string.Empty)
                    .Trim();
                // Splitting needs exactly ", " between the numbers. A separator without the space,
                // such as "10,20", leaves fewer than four parts, and the text falls through to the
                // name lookup. A part outside 0 to 255 makes byte.Parse throw.
                string[] outputSet = result.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                if(outputSet.Length == 4) {
                    return new Color {
                        A = byte.Parse(outputSet[0]),
                        R = byte.Parse(outputSet[1]),
                        G = byte.Parse(outputSet[2]),
                        B = byte.Parse(outputSet[3])
                    };
                }
            }
            if(_Colors.ContainsKey(color)) {
                return _Colors[color];
            }
            return Colors.Transparent;
        }

        public static string ToString(this Color color, ColorFormats format) {
            switch(format) {
                case ColorFormats.HexaRGB:
                    // X2 writes each channel as two uppercase hex digits, so R=255, G=0, B=16
                    // gives "#FF0010"; the RGB forms leave out alpha.
                    return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
                case ColorFormats.HexaRGBNoHash:
                    return string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
                case ColorFormats.HexaARGB:
                    return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
                case ColorFormats.HexaARGBNoHash:
                    return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
                case ColorFormats.ByteListRBG:
                    // {0,3} right-aligns each byte in three characters, so R=5 prints as "  5".
                    return string.Format("RGB({0,3}, {1,3}, {2,3})", color.R, color.G, color.B);
                case ColorFormats.ByteListARBG:
                    return string.Format("ARGB({0,3}, {1,3}, {2,3}, {3,3})", color.A, color.R, color.G, color.B);
                case ColorFormats.ColorEnum:
                default:
                    return color.ToString();
            }
        }
    }
}
