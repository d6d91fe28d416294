using System;

using System.Text.RegularExpressions;
using Ixviro.Core.Exceptions;

namespace Ixviro.Core.Data
{
    /// <summary>
    /// Provides calculatable xxx.xxx.xxxx version serializer, which is highly comparatable
    /// in terms of <see cref="System.IComparable"/> and <see cref="System.IEquatable{T}"/>. 
    /// </summary>
    public class ShortVersionInfo : IComparable<ShortVersionInfo>, IEquatable<ShortVersionInfo>
    {
        /// <summary>
        /// Instances come only from the FromVersion factories or derived classes.
        /// </summary>
        protected ShortVersionInfo()
        {
        }
        /// <summary>
        /// Provides regex for validating the syntax of the given version.
        /// </summary>
        public static readonly Regex BuildVersionRegex = new Regex(@"^(\d{1,2})\.(\d{1,2})\.(\d{1,4})$",RegexOptions.Compiled);

        /// <summary>
        /// Gets/Sets the major version part
        /// </summary>
        /// <value>Value between 0-99</value>
        /// <remarks>
        /// Values less than 0, or greater than 99 would make it 0; respectively 99.
        /// </remarks>
        public int MajorVersion
        {
            get
            {
                return majorVersion;
            }
            set
            {
                // Clamps into 0..99: -5 gives 0, 150 gives 99.
                majorVersion = value > 0 ? value < 100 ? value : 99 : 0;
            }
        }

        protected int majorVersion;

        /// <summary>
        /// Gets/Sets the minor version part
        /// </summary>
        /// <value>Value between 0-99</value>
        /// <remarks>
        /// Values less than 0, or greater than 99 would make it 0; respectively 99.
        /// </remarks>
        public int MinorVersion
        {
            get
            {
                return minorVersion;
            }
            set
            {
                // Same clamping as the major part.
                minorVersion = value > 0 ? value < 100 ? value : 99 : 0;
            }
        }
        protected int minorVersion;

        /// <summary>
        /// Gets/Sets the revision version
        /// </summary>
        /// <value>Value between 0-9999</value>
        /// <remarks>
        /// Values less than 0, or greater than 9999 would make it 0; respectively 9999.
        /// </remarks>
        public int RevisionVersion
        {
            get
            {
                return revisionVersion;
            }
            set
            {
                // Clamps into 0..9999: 12345 gives 9999.
                revisionVersion = value > 0 ? value < 10000 ? value : 9999 : 0;
            }
        }
        protected int revisionVersion;

        /// <summary>
        /// Returns a version for the specified version parts
        /// </summary>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <param name="revision"></param>
        public static ShortVersionInfo FromVersion(int major, int minor, int revision)
        {
            ShortVersionInfo version = new ShortVersionInfo();
            version.MajorVersion = major;
            version.MinorVersion = minor;
            version.RevisionVersion = revision;
            return version;
        }

        /// <summary>
        /// Returns a shortly neat version for the specified version of the string of format xx.xx.xxxx
        /// </summary>
        /// <param name="version"></param>
        /// <exception cref="Ixviro.Core.Exceptions.InvalidArgumentException">Thrown when the given syntax is not conform with either xx.xx.xxxx</exception>
        /// <returns>Instance of <see cref="ShortVersionInfo"/></returns>
        public static ShortVersionInfo FromVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
                throw new InvalidArgumentException("A valid string is required for version calculation", "Please pass any valid strnig for initialization of the version");
            if (!BuildVersionRegex.IsMatch(version))
                throw new InvalidArgumentException("Unrecognized version format. ({0})", string.Format("Beklenen form - xx.xx.xxxx (x = rakam). Algılanan değer = {0}.", version));

            string[] data = version.Split('.');
            ShortVersionInfo svi = new ShortVersionInfo();
            // Leading zeros are dropped: "01.02.0003" reads as 1.2.3.
            svi.MajorVersion = int.Parse(data[0]);
            svi.MinorVersion = int.Parse(data[1]);
            svi.RevisionVersion = int.Parse(data[2]);
            return svi;



        }

        public static ShortVersionInfo FromVersion(ShortVersionInfo version)
        {
            // Copies the parts into a new instance, so changes to the copy leave version
            // untouched.
            ShortVersionInfo svi = new ShortVersionInfo();
            svi.MajorVersion = version.MajorVersion;
            svi.MinorVersion = version.MinorVersion;
            svi.RevisionVersion = version.RevisionVersion;
            return svi;
        }

        #region IComparable<ShortVersion> Members

        public int CompareTo(ShortVersionInfo other)
        {
            if (other == null)
                return int.MinValue;
            // Compares major, then minor, then revision. The size of the result, 3, 2 or 1, tells
            // which part differs; the sign is positive when this instance is the greater.
            if (other.MajorVersion > this.MajorVersion)
                return -3;
            if (other.MajorVersion < this.MajorVersion)
                return 3;
            if (other.MinorVersion > this.MinorVersion)
                return -2;
            if (other.MinorVersion < this.MinorVersion)
                return 2;
            if (other.RevisionVersion > this.RevisionVersion)
                return -1;
            if (other.RevisionVersion < this.RevisionVersion)
                return 1;
            return 0;
        }
        #endregion

        #region IEquatable<ShortVersion> Members

        public bool Equals(ShortVersionInfo other)
        {
            // Delegates to the == operator, which compares the printed forms.
            return this == other;
        }

        public static bool operator ==(ShortVersionInfo me, ShortVersionInfo other)
        {
            // The casts to object keep these null checks from calling this operator again.
            if ((object)me == null && (object)other == null)
                return true;

            if ((object)me == null || (object)other == null)
                return false;
            try
            {
                // Versions are compared through their text, so 1.2.3 equals one parsed from
                // "01.02.0003".
                return me.ToVersionString() == other.ToVersionString();
            }
            catch
            {
                return false;
            }
        }

        public static bool operator !=(ShortVersionInfo me, ShortVersionInfo other)
        {
            return !(me == other);
        }

        public static bool operator >(ShortVersionInfo a, ShortVersionInfo b)
        {
            return a.CompareTo(b) > 0;
        }

        public static bool operator >=(ShortVersionInfo a, ShortVersionInfo b)
        {
            return a.CompareTo(b) >= 0;
        }

        public static bool operator <(ShortVersionInfo a, ShortVersionInfo b)
        {
            return a.CompareTo(b) < 0;
        }

        public static bool operator <=(ShortVersionInfo a, ShortVersionInfo b)
        {
            return a.CompareTo(b) <= 0;
        }

        private string ToVersionString()
        {
            return ToString();
        }

        #endregion

        public override string ToString()
        {
            // No padding: 1.2.3 prints "1.2.3".
            return string.Format("{0}.{1}.{2}", MajorVersion, MinorVersion, RevisionVersion);
        }
    }
}
