using System;
using System.Text.RegularExpressions;

using Ixviro.Core.Exceptions;

namespace Ixviro.Core.Data
{
    /// <summary>
    /// The class holds a three-part release number with each part clamped to its range. Instances
    /// are created only through the FromVersion factories, because the default constructor is
    /// protected.
    /// </summary>
    [Serializable]
    public class ShortVersionInfo : IComparable<ShortVersionInfo>, IEquatable<ShortVersionInfo>
    {
        /// <summary>
        /// The pattern requires three dot-separated groups of digits, so signs and spaces are not
        /// accepted as part of a number.
        /// </summary>
        public static readonly Regex BuildVersionRegex = new Regex(@"[0-9]+\.[0-9]+\.[0-9]+", RegexOptions.Compiled);

        #region Protected Fields

        /// <summary>
        /// Gets or sets the major version number. Range : 0-99. (0 is the default.)
        /// </summary>
        protected int majorVersion;
        /// <summary>
        /// Gets or sets the minor version number. Range : 0-99. (0 is the default.)
        /// </summary>
        protected int minorVersion;
        /// <summary>
        /// Gets or sets the revision version number. Range : 0-9999. (0 is the default.)
        /// </summary>
        protected int revisionVersion;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the major version number. Range: 0-99. (0 is the default.)
        /// </summary>
        public int MajorVersion
        {
            get
            {
                return majorVersion;
            }
            set
            {
                // Values outside the range are clamped rather than rejected. For example, 120 is
                // stored as 99 and -5 as 0.
                majorVersion = value > 0 ? (value > 99 ? 99 : value) : 0;
            }
        }
        /// <summary>
        /// Gets or sets the minor version number. Range: 0-99. (0 is the default.)
        /// </summary>
        public int MinorVersion
        {
            get
            {
                return minorVersion;
            }
            set
            {
                minorVersion = value > 0 ? (value > 99 ? 99 : value) : 0;
            }
        }
        /// <summary>
        /// Gets or sets the revision version number. Range: 0-9999. (0 is the default.)
        /// </summary>
        public int RevisionVersion
        {
            get
            {
                return revisionVersion;
            }
            set
            {
                // Revision has a wider range than the other parts. For example, 12345 is stored as
                // 9999.
                revisionVersion = value > 0 ? (value > 9999 ? 9999 : value) : 0;
            }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Initalize and returns a new instance of ShortVersionInfo object with the given values.
        /// </summary>
        /// <param name="major">Major version value.</param>
        /// <param name="minor">Minor version value.</param>
        /// <param name="revision">Revision version value.</param>
        /// <returns>New instance of ShortVersionInfo object (ShortVersionInfo).</returns>
        public static ShortVersionInfo FromVersion(int major, int minor, int revision)
        {
            // Object initializers go through the setters, so every factory applies the same range
            // clamping.
            return new ShortVersionInfo
            {
                MajorVersion = major,
                MinorVersion = minor,
                RevisionVersion = revision
            };
        }
        /// <summary>
        /// Creates new ShortVersionInfo from a formated version string.
        /// </summary>
        /// <param name="version">Formatted version string from which to create ShortVersionInfo.</param>
        /// <returns>New ShortVersionInfo instance. (ShortVersionInfo)</returns>
        public static ShortVersionInfo FromVersion(string version)
        {
            // Both null and the empty string are rejected before the format check.
            if (string.IsNullOrEmpty(version))
                throw new InvalidArgumentException("version", "Null value should not be passed.");
            else
            {
                // Text that does not contain the Major.Minor.Revision digit pattern is reported
                // with its value in the message.
                if (BuildVersionRegex.IsMatch(version))
                {
                    // Each part is parsed with int.Parse, so a run of digits too long for int
                    // throws OverflowException. In-range values are then clamped by the setters,
                    // so "150.2.3" becomes 99.2.3.
                    string[] splitted = version.Split(new char[] { '.' });
                    return new ShortVersionInfo
                    {
                        MajorVersion = int.Parse(splitted[0]),
                        MinorVersion = int.Parse(splitted[1]),
                        RevisionVersion = int.Parse(splitted[2])
                    };
                }
                else
                    throw new InvalidArgumentException("version", string.Format("version should be in a format like Major.Minor.Revision \n\r Current value is {0}", version));
            }
        }
        /// <summary>
        /// Creates new ShortVersionInfo with the value of the passed version.
        /// </summary>
        /// <param name="version">The version this ShortVersionInfo should copy. (cannot be null)</param>
        /// <returns>New ShortVersionInfo object. (ShortVersionInfo)</returns>
        public static ShortVersionInfo FromVersion(ShortVersionInfo version)
        {
            // Building a new instance copies the values, so later changes to the source do not
            // reach the result.
            if (version == null)
                throw new InvalidArgumentException("version", "Cannot be null.");
            return new ShortVersionInfo
            {
                MajorVersion = version.MajorVersion,
                MinorVersion = version.MinorVersion,
                RevisionVersion = version.RevisionVersion
            };
        }
        /// <summary>
        /// Creates new ShortVersionInfo from a system version object.
        /// </summary>
        /// <param name="version">Version to create ShortVersioninfo from.</param>
        /// <returns>New ShortVersionInfo object.</returns>
        public static ShortVersionInfo FromVersion(Version version)
        {
            if (version == null)
                throw new InvalidArgumentException("version", "Cannot be null.");
            return new ShortVersionInfo
            {
                MajorVersion = version.Major,
                MinorVersion = version.Minor,
                RevisionVersion = version.Build
            };
        }

        #endregion

        #region Constructors

        /// <summary>
        /// protected default constructor.
        /// </summary>
        protected ShortVersionInfo() { }
        #endregion

        #region Methods

        /// <summary>
        /// Compares this version to another ShortVersionInfo object using semantic versioning.
        /// </summary>
        /// <param name="other">Other version to compare with this instance.</param>
        /// <returns>-1 : If this version is older,1 : If this version is newer,0 : If both versions are same, -2,2,-3,3, int.MinValue are special return values, and they indicate unwanted situations such as other version is null pointer or there is a version mismatch between these instances.</returns>
        public int CompareTo(ShortVersionInfo other)
        {
            // The size of the result shows which part differs: 3 for major, 2 for minor, 1 for
            // revision. The sign is positive when this instance is newer. For example, 1.2.3
            // compared with 1.4.0 gives -2.
            if (other == null)
            {
                // A null other gives int.MinValue, which is below zero. Through the operators, a <
                // null is true and a > null is false.
                return int.MinValue;
            }
            if (other.MajorVersion > MajorVersion)
            {
                return -3;
            }
            else if (other.MajorVersion < MajorVersion)
            {
                return 3;
            }
            else
            {
                if (other.MinorVersion > MinorVersion)
                {
                    return -2;
                }
                else if (other.MinorVersion < MinorVersion)
                {
                    return 2;
                }
                else
                {
                    if (other.RevisionVersion > RevisionVersion)
                    {
                        return -1;
                    }
                    else if (other.RevisionVersion < RevisionVersion)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        #region IEquatable ShortVersionInfo Members

        /// <summary>
        /// Determines if the another object is equal to this one.
        /// </summary>
        /// <param name="other">The other object to check to see if it is equal to this one.</param>
        /// <returns>True if they are equal, false if not.</returns>
        public bool Equals(ShortVersionInfo other)
        {
            // This delegates to the == operator, so null handling and the text comparison match
            // it.
            return this == other;
        }

        #endregion

        #region Operators & Helpers

        /// <summary>
        /// The full text form serves as the identity key for equality.
        /// </summary>
        private string GetHash()
        {
            return this.ToString();
        }

        #region == != > < >= <=

        /// <summary>
        /// Equals operator for ShortVersionInfo objects.
        /// </summary>
        /// <param name="me">Me.</param>
        /// <param name="other">Other.</param>
        /// <returns>True if both are equal,false if not.</returns>
        public static bool operator ==(ShortVersionInfo me, ShortVersionInfo other)
        {
            // The casts to object make these reference null checks instead of calls back into this
            // operator. Two nulls are equal, and a null is never equal to an instance.
            if ((object)me == null)
            {
                return (object)other == null;
            }
            if ((object)other == null)
            {
                return false;
            }

            try
            {
                #region GetHashCode Comparison
                // Equality compares the text form, so two instances are equal exactly when all
                // three clamped parts match. For example, 1.2.3 and 1.2.3 both give "1.2.3".
                return me.GetHash() == other.GetHash();
                #endregion
            }
            catch 
            {
                return false;
            }
        }
        /// <summary>
        /// Not equals operator for ShortVersionInfo objects.
        /// </summary>
        /// <param name="me">Me.</param>
        /// <param name="other">Other.</param>
        /// <returns>True if both are not equal,false if not.</returns>
        public static bool operator !=(ShortVersionInfo me, ShortVersionInfo other)
        {
            // Defined through == so the two operators always give opposite answers.
            return !(me == other);
        }
        /// <summary>
        /// Greater than operator for ShortVersionInfo objects.
        /// </summary>
        /// <param name="a">ShortVersionInfo object A to compare.</param>
        /// <param name="b">ShortVersionInfo object B to compare.</param>
        /// <returns>True if A is greater than B.</returns>
        public static bool operator >(ShortVersionInfo a, ShortVersionInfo b)
        {
            // The ordering operators rely only on the sign of CompareTo, so the 2 and 3 results
            // behave like plain 1 and -1 here.
            return a.CompareTo(b) > 0;
        }
        /// <summary>
        /// Greater than or equal operator for ShortVersionInfo objects.
        /// </summary>
        /// <param name="a">ShortVersionInfo object A to compare.</param>
        /// <param name="b">ShortVersionInfo object B to compare.</param>
        /// <returns>True if A is greater or equal to B.</returns>
        public static bool operator >=(ShortVersionInfo a, ShortVersionInfo b)
        {
            return a.CompareTo(b) >= 0;
        }
        /// <summary>
        /// Lesser than operator for ShortVersionInfo objects.
        /// </summary>
        /// <param name="a">ShortVersionInfo object A to compare.</param>
        /// <param name="b">ShortVersionInfo object B to compare.</param>
        /// <returns>True if A is lesser than B.</returns>
        public static bool operator <(ShortVersionInfo a, ShortVersionInfo b)
        {
            return a.CompareTo(b) < 0;
        }
        /// <summary>
        /// Lesser than or equal operator for ShortVersionInfo objects.
        /// </summary>
        /// <param name="a">ShortVersionInfo object A to compare.</param>
        /// <param name="b">ShortVersionInfo object B to compare.</param>
        /// <returns>True if A is lesser than or equal to B.</returns>
        public static bool operator <=(ShortVersionInfo a, ShortVersionInfo b)
        {
            return a.CompareTo(b) <= 0;
        }
        #endregion

        #endregion

        #region Object Members

        /// <summary>
        /// String representation of this instance.
        /// </summary>
        /// <returns>This instance as a formed string in internal format. (MajorVersion.MinorVersion.RevisionVersion)</returns>
        public override string ToString()
        {
            // Always shows all three parts, so 2.1.0 is "2.1.0".
            return string.Format("{0}.{1}.{2}", MajorVersion, MinorVersion, RevisionVersion);
        }
        /// <summary>
        /// Returns the short form of the version.
        /// </summary>
        /// <returns>The full version if the revision is not zero, otherwise MajorVersion.MinorVersion.</returns>
        public string ToShortString()
        {
            // A zero revision is left out of the short form. For example, 2.1.0 gives "2.1" and
            // 2.1.5 gives "2.1.5".
            if (RevisionVersion != 0)
                return this.GetHash();
            else
                return MajorVersion + "." + MinorVersion;
        }
        #endregion 

        #endregion
    }
}
