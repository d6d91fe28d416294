/*
 * Represents Exif rational values as a numerator and a denominator. SRational and URational unpack
 * both from one 64-bit value: the low 32 bits become the numerator and the high 32 bits the
 * denominator. The base class converts to int, double, a repacked ulong or text, and returns 0
 * whenever the denominator is zero.
 */
using System;

namespace Ixviro.Media.Metadata.Exif
{
    public abstract class Rational
    {
        private int numerator;
        private int denominator;

        #region Constructors

        protected Rational()
        {
        }

        #endregion

        #region Built-in Getters & Setters

        public int Numerator
        {
            get { return numerator; }
            set { numerator = value; }
        }

        public int Denominator
        {
            get { return denominator; }
            set { denominator = value; }
        }
        #endregion Built-in Getters & Setters

        #region String Methods

        /// <summary>
        /// Gets integer equivalent of the data.
        /// </summary>
        public int ToInt()
        {
            if (this.Denominator != 0)
            {
                // Math.Round uses banker's rounding by default: 5/2 = 2.5 gives 2 and 7/2 = 3.5
                // gives 4.
                return Convert.ToInt32(Math.Round((Convert.ToDouble(Numerator) / Convert.ToDouble(Denominator))));
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets double (floating point) equivalent of the data.
        /// </summary>
        public double ToDouble()
        {
            if (this.Denominator != 0)
            {
                // Rounded to four decimals; for example, 1/3 gives 0.3333.
                return Math.Round(Convert.ToDouble(Numerator) / Convert.ToDouble(Denominator), 4);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets ulong (integer) equivalent of the data.
        /// </summary>
        public ulong ToUlong()
        {
            if (Denominator != 0)
            {
                // Packs the numerator in the low 32 bits and the denominator in the high; a
                // negative numerator keeps its raw 32-bit pattern and stays in the low bits.
                return ((ulong)(uint)this.Numerator) | ((ulong)Denominator << 32);
            }
            else
            {
                return 0;
            }
        }

        public override string ToString()
        {
            // Formatted with the current culture, so the decimal separator can differ between
            // machines.
            return this.ToDouble().ToString();
        }
        #endregion String Methods
    }

    public class SRational : Rational
    {
        private int numerator;
        private int denominator;

        #region Constructors

        public SRational(long data)
        {
            Numerator = (int)(data & 4294967295);
            Denominator = (int)((data & -4294967296) >> 32);
            base.Numerator = Numerator;
            base.Denominator = Denominator;
        }

        #endregion

        #region Built-in Getters & Setters

        new public int Numerator
        {
            get { return numerator; }
            set { numerator = value; }
        }

        new public int Denominator
        {
            get { return denominator; }
            set { denominator = value; }
        }
        #endregion Built-in Getters & Setters
    }

    public class URational : Rational
    {
        #region Constructors

        public URational(ulong data)
        {
            Numerator = (int)(data & 0xffffffff);
            Denominator = (int)((data & 0xffffffff00000000) >> 32);
        }

        #endregion
    }
}
