using System;
using System.Globalization;

namespace Ixviro.Media.Metadata.Exif {
    /// <summary>
    /// Base for EXIF fractions. The denominator is never zero, so the conversions below never
    /// divide by zero.
    /// </summary>
    public abstract class Rational {
        /// <summary>
        /// Get the numerator of the rational number.
        /// </summary>
        public int Numerator { get; set; }

        private int denominator = 1;

        /// <summary>
        /// Gets the denominator of the rational number.
        /// <remarks>A denominator of <b>0</b> is replaced by <b>1</b>.</remarks>
        /// </summary>
        public int Denominator {
            get => denominator;
            set => denominator = value == 0 ? 1 : value;
        }

        protected Rational() { }

        protected Rational(int numerator, int denumerator) => Set(numerator, denumerator);
        protected Rational(double data) => Set(data);
        protected virtual void Set(int numerator, int denumerator) {
            Numerator = numerator;
            Denominator = denumerator;
        }
        protected virtual void Set(double data) {
            // A more complex approach seems not necessary for the usual use case.
            Denominator = 1000;
            // Keeps three decimal places, truncated toward zero: 1.2345 gives 1234/1000.
            Numerator = (int)(data * Denominator);
        }
        public int ToInt() => Convert.ToInt32(Math.Round(Convert.ToDouble(Numerator) / Convert.ToDouble(Denominator)));
        public double ToDouble() => Math.Round(Convert.ToDouble(Numerator) / Convert.ToDouble(Denominator), 4);
        /// <summary>
        /// Packs the numerator into the low 32 bits and the denominator into the high 32 bits; 1/2
        /// gives 0x0000000200000001.
        /// </summary>
        public ulong ToUlong() => (uint)Numerator | (ulong)((uint)Denominator) << 32;
        /// <summary>
        /// Rounds twice, first to 4 and then to 3 places; 2/3 prints as "0.667".
        /// </summary>
        public override string ToString() => Math.Round(ToDouble(), 3, MidpointRounding.ToEven).ToString(CultureInfo.InvariantCulture);
        public abstract object ToBitmapMetadataQueryValue();
    }
}
