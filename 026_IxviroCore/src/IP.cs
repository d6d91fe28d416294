/*
 * Holds an IPv4 address as four byte octets that can be parsed from or printed as dotted text.
 * Addresses are compared, hashed and stepped through a single number packed from the octets, and
 * that number also rebuilds an address for Previous and Next.
 */
using System;
using System.Text.RegularExpressions;

namespace Ixviro.Core
{
	using Exceptions;

	/// <summary>  
	/// Implements IP Value Object.
	/// </summary>
	[Serializable]
	public class IP : IEquatable<IP>, IComparable<IP>, IIPRules
	{
		public IP()
		{
		}

		public IP(byte a, byte b, byte c, byte d) : this()
		{
			A = a;
			B = b;
			C = c;
			D = d;
		}

		public IP(string ip) : this()
		{
			Set(ip);
		}

		public IP(IP ip) : this()
		{
			Set(ip);
		}

		protected IP(long ipSum) : this()
		{
			Set(ipSum);
		}

		public static readonly Regex RegexIP = new Regex(@"^(\S+)\.(\S+)\.(\S+)\.(\S+)$", RegexOptions.Compiled);

		public byte A { get; set; }
		public byte B { get; set; }
		public byte C { get; set; }
		public byte D { get; set; }

		public IP Previous { get { var ipIndex = this.ipSum; return ipIndex > 0 ? new IP(ipIndex -= 1) : new IP(); } }
		public IP Next { get { var ipIndex = this.ipSum; return ipIndex < uint.MaxValue ? new IP(ipIndex += 1) : new IP((byte)255, (byte)255, (byte)255, (byte)255); } }

		internal long ipSum { get { return (long)(Math.Pow(256, 3) * A + Math.Pow(256, 2) * B + 256 * C + D); } }

		#region - IEquatable<IP> -

		public override bool Equals(Object obj)
		{
			IP ip = obj as IP;
			if (ip == null)
				return false;

			return Equals(ip);
		}

		public static bool operator ==(IP ip1, IP ip2)
		{
			if ((object)ip1 != null)
				return ip1.Equals(ip2);

			return (object)ip2 == null;
		}

		public static bool operator !=(IP ip1, IP ip2)
		{
			return !(ip1 == ip2);
		}

		public static bool operator >=(IP ip1, IP ip2)
		{
			if (ip1 == null)
				return true;

			return ip1.CompareTo(ip2) >= 0;
		}

		public static bool operator >(IP ip1, IP ip2)
		{
			if (ip1 == null)
				return true;

			return ip1.CompareTo(ip2) > 0;
		}

		public static bool operator <=(IP ip1, IP ip2)
		{
			if (ip1 == null)
				return true;

			return ip1.CompareTo(ip2) <= 0;
		}

		public static bool operator <(IP ip1, IP ip2)
		{
			if (ip1 == null)
				return true;

			return ip1.CompareTo(ip2) < 0;
		}

		public bool Equals(IP other)
		{
			// This null test goes through the overloaded operator, which ends in a reference check
			// once its left side is null, so the call does not loop.
			if (other == null)
				return false;

			return ipSum == other.ipSum;
		}

		#endregion

		#region - IComparable<IP> -

		public int CompareTo(IP other)
		{
			if (other == null)
				return int.MinValue;

			long result = ipSum - other.ipSum;

			if (result < int.MinValue)
				return int.MinValue;

			if (result > int.MaxValue)
				return int.MaxValue;

			return (int)result;
		}

		#endregion

		#region - IIPRules -

		public bool Contains(IP ip)
		{
			if (ip == null)
				throw new Exceptions.InvalidArgumentException("ip", "IP object should be specified.");

			// A single address matches only an equal address.
			return this == ip;
		}

		#endregion

		public override int GetHashCode()
		{
			return ipSum.GetHashCode();
		}

		public void Set(string ip)
		{
			if (string.IsNullOrEmpty(ip) || !RegexIP.IsMatch(ip))
				throw new InvalidArgumentException("ip string", "Invalid ip address format, expected: x.x.x.x, xxx.xxx.xxx.xxx ==> Parameter: " + ip);

			try
			{
				var octedStringCollection = ip.Split('.');
				A = byte.Parse(octedStringCollection[0]);
				B = byte.Parse(octedStringCollection[1]);
				C = byte.Parse(octedStringCollection[2]);
				D = byte.Parse(octedStringCollection[3]);
			}
			catch (Exception ex)
			{
				throw new WrappedErrorException("7NM0TMN-KPVRU-1F9R", "Invalid ip address format, expected: x.x.x.x, xxx.xxx.xxx.xxx ==> Parameter: " + ip, ex);
			}
		}

		public void Set(IP ip)
		{
			if (ip == null)
				throw new InvalidArgumentException("ip", "IP object should be specified.");

			A = ip.A;
			B = ip.B;
			C = ip.C;
			D = ip.D;
		}

		protected void Set(long ipSum)
		{
			if (ipSum <= 0)
			{
				this.A = 0;
				this.B = 0;
				this.C = 0;
				this.D = 0;
				return;
			}

			// Each shift leaves the wanted octet in the low eight bits, which the byte cast keeps,
			// so 167772161 gives 10.0.0.1.
			this.A = (byte)(ipSum >> 24);
			this.B = (byte)((ipSum << 8) >> 24);
			this.C = (byte)((ipSum << 16) >> 24);
			this.D = (byte)((ipSum << 24) >> 24);
		}

		public override string ToString()
		{
			return string.Format("{0}.{1}.{2}.{3}", A, B, C, D);
		}
	}
}
