using System;
using System.Globalization;

namespace Ixviro.Media.Metadata.Exif {
    /// <summary>
    /// This class represents an unsigned rational number in the EXIF metadata.
    /// <para>Unsigned rational numbers are natural numbers (denoted as ℕ) which are not negative (e.g. 12, 135, etc.)</para>
    /// </summary>
    public class URational : Rational {
        /// <summary>
        /// Creates a new instance of <see cref="URational"/> for a given <see cref="ulong"/>.
        /// </summary>
        /// <param name="data">The data to set as the rational number.</param>
        public URational(ulong data) => Set(data);

        /// <summary>
        /// Creates a new instance of <see cref="URational"/> with a given <paramref name="numerator"/> and <paramref name="denumerator"/>. The values are expected to be non-negative.
        /// </summary>
        /// <param name="numerator">The numerator.</param>
        /// <param name="denumerator">The denominator.</param>
        public URational(int numerator, int denumerator) : base(numerator, denumerator) { }

        /// <summary>
        /// Creates a new instance of <see cref="URational"/> with a given <see cref="double"/> which has three decimal digits accuracy at maximum.
        /// </summary>
        /// <param name="data">The data to set as the rational.</param>
        public URational(double data) : base(data) { }

        /// <summary>
        /// Creates a new instance of <see cref="URational"/> for a supplied <paramref name="data"/> string.
        /// </summary>
        /// <param name="data">The data string to parse.</param>
        /// <remarks>Integral values above <see cref="Int32.MaxValue"/> are read as a packed numerator and denominator;
        /// all other values are parsed as a <see cref="double"/>.</remarks>
        public URational(string data) => Set(data);

        /// <summary>
        /// Doubles and ulongs keep their own meaning; any other type goes through its string form
        /// and the string parser.
        /// </summary>
        public static URational Get(object value) {
            // A null value yields 0/1.
            if (value == null) return new URational((string)null);
            if (value.GetType() == typeof(double)) return new URational((double)value);
            if (value.GetType() == typeof(ulong)) return new URational((ulong)value);
            return new URational($"{value}");
        }
        protected void Set(ulong data) {
            Numerator = (int)(data & uint.MaxValue);
            // The upper 32 bits become the denominator; an upper half of zero becomes 1 through
            // the setter.
            Denominator = (int)((data & ~(ulong)uint.MaxValue) >> 32);
        }

        protected void Set(string data) {
            // Empty input sets only the numerator, leaving the denominator as it was.
            if (String.IsNullOrEmpty (data)) {
                Numerator = 0;
                return;
            }

            // Normalize the exponential form
            string data_str = data.Replace ("E+", "e+");

            // Exponent strings such as "1.5E+3" go straight to the double path, because
            // ulong.TryParse rejects them.
            if (data_str.Contains ("e+")) {
                Set (double.Parse (data_str, CultureInfo.InvariantCulture));
                return;
            }

            ulong data_value = 0;
            if (!ulong.TryParse (data_str, out data_value)) {
                Set (double.Parse (data_str, CultureInfo.InvariantCulture));
            } else {
                // Only integers above Int32.MaxValue are unpacked; "4294967298" gives 2/1. Smaller
                // integers such as "42" become 42000/1000.
                if (data_value > Int32.MaxValue) {
                    Set (data_value);
                } else {
                    Set (double.Parse (data_str, CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Emits a one-element array holding the decimal value, not a numerator/denominator pair.
        /// </summary>
        public override object ToBitmapMetadataQueryValue() => new double[] { (double)Numerator / (double)Denominator };
    }
}
