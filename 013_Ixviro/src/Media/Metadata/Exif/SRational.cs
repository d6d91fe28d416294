using System;
using System.Globalization;
using System.Linq;

namespace Ixviro.Media.Metadata.Exif {
    /// <summary>
    /// This class represents a signed rational number in the EXIF metadata.
    /// <para>Signed rational numbers are integers(denoted as ℤ) which can contain negative numbers. (e.g. -234, 54, etc.)</para>
    /// </summary>
    public class SRational : Rational {
        /// <summary>
        /// Creates a new instance of <see cref="SRational"/> with a given <paramref name="data"/> which holds the numerator in its lower and the denominator in its upper 32 bits.
        /// </summary>
        /// <param name="data">The data to set as the rational.</param>
        public SRational(long data) => Set(data);
        /// <summary>
        /// Denominator 0 is stored as 1.
        /// </summary>
        public SRational(int numerator, int denumerator) : base(numerator, denumerator) { }

        /// <summary>
        /// Keeps three decimal places, truncated toward zero: -0.5 gives -500/1000.
        /// </summary>
        public SRational(double data) : base(data) { }

        /// <summary>
        /// Creates a new instance of <see cref="SRational"/> for a supplied <paramref name="data"/> string.
        /// </summary>
        /// <param name="data">The data string to parse.</param>
        /// <remarks>Integral values above <see cref="Int32.MaxValue"/> are read as a packed numerator and denominator;
        /// all other values are parsed as a <see cref="double"/>.</remarks>
        public SRational(string data) => Set(data);

        public static SRational Get(object value) {
            if (value == null) return new SRational((string)null);
            if (value.GetType() == typeof(long)) return new SRational((long)value);
            if (value.GetType() == typeof(double)) return new SRational((double)value);
            return new SRational($"{value}");
        }
        protected void Set(long data) {
            // The low 32 bits become the numerator, reinterpreted as signed, so 0xFFFFFFFF gives
            // -1.
            Numerator = (int)(data & uint.MaxValue);
            // Masking keeps the upper bits, and the arithmetic shift keeps the sign of the top
            // half.
            Denominator = (int)((data & ~(long)uint.MaxValue) >> 32);
        }

        protected void Set(string data) {
            if (String.IsNullOrEmpty(data)) {
                Numerator = 0;
                return;
            }

            // Normalize the exponential form
            string data_str = data.Replace("E+", "e+");

            // Exponent strings are sent to double parsing, since Int64.TryParse rejects them.
            if (data_str.Contains("e+")) {
                Set(double.Parse(data_str, CultureInfo.InvariantCulture));
                return;
            }

            long data_value = 0;
            if (!Int64.TryParse(data_str, out data_value)) {
                Set(double.Parse(data_str, CultureInfo.InvariantCulture));
            } else {
                // Negative integers never unpack; "-5" is parsed as a double and gives -5000/1000.
                if (data_value > Int32.MaxValue) {
                    Set(data_value);
                } else {
                    Set(double.Parse(data_str, CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Emits a one-element array holding the decimal value.
        /// </summary>
        public override object ToBitmapMetadataQueryValue() => new double[] { (double)Numerator / (double)Denominator };
    }
}
