/*
 * Represents one coordinate as degrees, minutes and seconds, each an unsigned rational. The sign
 * is kept separately in IsNegative, which neither constructor sets. ToArray turns the three parts
 * back into ulong values, and ToString formats them with degree, minute and second marks but no
 * sign.
 */
namespace Ixviro.Media.Metadata.Gps
{
    using Ixviro.Media.Metadata.Exif;

    public class Coordinate
    {
        private bool _negative;

        private URational _degrees;
        private URational _minutes;
        private URational _secondes;

        /// <summary>
        /// With two elements, data[0] becomes Degrees and data[1] is divided by 100. The whole part
        /// of that becomes Minutes, and the fraction times 60, truncated, becomes Secondes, so {48,
        /// 5150} gives 48, 51 and 30. Three elements are taken as they are, while null or any other
        /// length leaves all three parts unset.
        /// </summary>
        public Coordinate(ulong[] data)
        {
            if (data == null)
                return;

            if (data.Length == 2)
            {
                this.Degrees = new URational(data[0]);

                var minutes = (data[1] / 100d);
                this.Minutes = new URational((ulong)System.Math.Floor(minutes));
                this.Secondes = new URational((ulong)((minutes - System.Math.Floor(minutes)) * 60));
            }
            else if (data.Length == 3)
            {
                this.Degrees = new URational(data[0]);
                this.Minutes = new URational(data[1]);
                this.Secondes = new URational(data[2]);
            }
        }

        /// <summary>
        /// Takes degrees, minutes and seconds as they are, each kept as an unsigned rational.
        /// </summary>
        public Coordinate(double degrees, double minutes, double seconds)
        {
            this.Degrees = new URational(degrees);
            this.Minutes = new URational(minutes);
            this.Secondes = new URational(seconds);
        }

        public bool IsNegative
        {
            get { return this._negative; }
            set { this._negative = value; }
        }

        public URational Degrees
        {
            get { return this._degrees; }
            set { this._degrees = value; }
        }

        public URational Minutes
        {
            get { return this._minutes; }
            set { this._minutes = value; }
        }

        public URational Secondes
        {
            get { return this._secondes; }
            set { this._secondes = value; }
        }

        public ulong[] ToArray()
        {
            var result = new ulong[3];
            result[0] = this.Degrees.ToUlong();
            result[1] = this.Minutes.ToUlong();
            result[2] = this.Secondes.ToUlong();

            return result;
        }

        public override string ToString()
        {
            return string.Format(@"{0}° {1}' {2}""", this.Degrees, this.Minutes, this.Secondes);
        }
    }
}
