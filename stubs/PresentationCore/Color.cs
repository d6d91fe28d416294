// Stand-in for PresentationCore's colours under Mono (tests only): the members that the settings'
// operations (watermark, font) and Ixviro.Core's colour helpers use.
using System.Globalization;

namespace System.Windows.Media
{
    /// <summary>An ARGB colour.</summary>
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public static Color FromRgb(byte r, byte g, byte b) { return FromArgb(255, r, g, b); }

        public bool Equals(Color other) { return A == other.A && R == other.R && G == other.G && B == other.B; }
        public override bool Equals(object obj) { return obj is Color && Equals((Color)obj); }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public static bool operator ==(Color a, Color b) { return a.Equals(b); }
        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    /// <summary>The named colours that the code asks for.</summary>
    public static class Colors
    {
        public static Color Black { get { return Color.FromRgb(0, 0, 0); } }
        public static Color White { get { return Color.FromRgb(255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    /// <summary>Reads "#AARRGGBB".</summary>
    public static class ColorConverter
    {
        public static object ConvertFromString(string value)
        {
            // Only hex digits are read, unlike WPF, which also accepts named colours and #RGB,
            // #ARGB and #RRGGBB. Here "#FF0000" gives A=0, a transparent red, where WPF gives
            // opaque red.
            var argb = uint.Parse(value.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
