/*
 * Represents an IPv4 address as four byte octets and derives one 0 to 4294967295 value from them
 * that drives equality, hashing, ordering and the Previous and Next neighbours. Strings are
 * validated by RegexIP before parsing, and the protected long constructor turns a computed value
 * back into octets. Contains means an exact match, so a lone address can stand beside ranges in a
 * rule set.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Ixviro.Core.Exceptions;

namespace Ixviro.Core
{
    [Serializable, DebuggerDisplay(@"IP={A}.{B}.{C}.{D}")]
    public class IP : IEquatable<IP>, IComparable<IP>, IIPRules
    {
        public byte A { get; set; }

        public byte B { get; set; }

        public byte C { get; set; }

        public byte D { get; set; }

        public IP Previous
        {
            get
            {
                var ipSum = IpLongSum;
                return (ipSum > 0) ? new IP(ipSum - 1) : new IP();
            }
        }

        public IP Next
        {
            get
            {
                var ipSum = IpLongSum;

                while (ipSum < Int64.MaxValue)
                    return new IP(++ipSum);

                return new IP(255, 255, 255, 255);
            }
        }

        internal long IpLongSum { [DebuggerStepThrough] get { return (long) ((Math.Pow(256, 3)*A) + (Math.Pow(256, 2)*B) + (256*C) + D); } }

        public IP()
        {
        }

        public IP(byte a, byte b, byte c, byte d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public IP(String ip)
        {
            Set(ip);
        }

        public IP(IP ip)
        {
            Set(ip);
        }

        protected IP(long ipSum)
        {
            Set(ipSum);
        }

        /// <summary>
        /// Anchored with \A and \z so the whole string must be four groups, each limited to 0-255
        /// by the alternatives 250-255, 200-249 and 0-199.
        /// </summary>
        public static readonly Regex RegexIP = new Regex(
                @"\A(25[0-5]|2[0-4]\d|[1]?\d?\d).(25[0-5]|2[0-4]\d|[1]?\d?\d).(25[0-5]|2[0-4]\d|[1]?\d?\d).(25[0-5]|2[0-4]\d|[1]?\d?\d)\z",
            RegexOptions.Compiled);

        public override Boolean Equals(Object obj)
        {
            var ip = obj as IP;
            return ip != null && Equals(ip);
        }

        public static bool operator ==(IP ip1, IP ip2)
        {
            // Casting to object makes the null checks compare references instead of calling this
            // operator again.
            return ((object) ip1 == null) ? (object) ip2 == null : ip1.Equals(ip2);
        }

        public static bool operator !=(IP ip1, IP ip2)
        {
            return (!(ip1 == ip2));
        }

        public static bool operator >=(IP ip1, IP ip2)
        {
            return (ip1 == null) || ip1.CompareTo(ip2) >= 0;
        }

        public static bool operator >(IP ip1, IP ip2)
        {
            return (ip1 == null) || ip1.CompareTo(ip2) > 0;
        }

        public static bool operator <=(IP ip1, IP ip2)
        {
            return (ip1 == null) || ip1.CompareTo(ip2) <= 0;
        }

        public static bool operator <(IP ip1, IP ip2)
        {
            return (ip1 == null) || ip1.CompareTo(ip2) < 0;
        }

        public Boolean Equals(IP other)
        {
            if (ReferenceEquals(other, null))
                return false;

            // Equal values mean equal octets, since each value maps back to exactly one address.
            return (IpLongSum == other.IpLongSum);
        }

        public int CompareTo(IP other)
        {
            if (ReferenceEquals(other, null))
                return Int32.MinValue;

            // Two values can differ by up to 4294967295, beyond the int range, so the difference
            // is clamped to int; the operators here use only its sign.
            var subtractResult = (IpLongSum - other.IpLongSum);

            if (subtractResult < Int32.MinValue)
                return Int32.MinValue;

            if (subtractResult > Int32.MaxValue)
                return Int32.MaxValue;

            return (int) subtractResult;
        }

        public Boolean Contains(IP ip)
        {
            if (ip == null)
                throw new InvalidArgumentException("ip", "null");

            return this == ip;
        }

        public override Int32 GetHashCode()
        {
            return IpLongSum.GetHashCode();
        }

        public void Set(String ip)
        {
            if (String.IsNullOrEmpty(ip))
                throw new InvalidArgumentException("ip", "Cannot be null or empty.");

            // Matching first means each split part is already a number from 0 to 255 when
            // Byte.Parse runs; any exception from parsing is rethrown wrapped, with the original
            // kept inside.
            if (!RegexIP.IsMatch(ip))
                throw new InvalidArgumentException("ip", String.Concat(ip, " is not match IP specification."));

            try
            {
                var items = ip.Split(new[] {'.'});
                A = Byte.Parse(items[0]);
                B = Byte.Parse(items[1]);
                C = Byte.Parse(items[2]);
                D = Byte.Parse(items[3]);
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("parse", String.Concat(ip, " is should be ip type."), ex);
            }
        }

        public void Set(IP ip)
        {
            if (ip == null)
                throw new InvalidArgumentException("ip", "null");

            A = ip.A;
            B = ip.B;
            C = ip.C;
            D = ip.D;
        }

        protected void Set(long ipSum)
        {
            if (ipSum <= 0)
            {
                A = 0;
                B = 0;
                C = 0;
                D = 0;
                return;
            }

            // Each shift moves one octet into the lowest eight bits and the byte cast keeps only
            // those bits, so 3232235777 yields 192, 168, 1 and 1.
            A = (byte) (ipSum >> 24);
            B = (byte) ((ipSum << 8) >> 24);
            C = (byte) ((ipSum << 16) >> 24);
            D = (byte) ((ipSum << 24) >> 24);
        }

        public override String ToString()
        {
            return String.Format(@"{0}.{1}.{2}.{3}", A, B, C, D);
        }
    }
}
