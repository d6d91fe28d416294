/*
 * Holds an inclusive range of IPv4 addresses as a minimum and maximum IP, parsed from or printed
 * as "min-max", and lists or tests the addresses it covers. The setters keep the minimum at or
 * below the maximum, and the two-address Set orders its assignments around that.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ixviro.Core
{
	using Exceptions;

	/// <summary>  
	/// Implements IPRange Value Object.
	/// </summary>
	[Serializable]
	public class IPRange : IIPRules
	{
		public IPRange()
		{
		}

		public IPRange(IP minIp, IP maxIP) : this()
		{
			Set(minIp, maxIP);
		}

		public IPRange(string ipRange)
			: this()
		{
			Set(ipRange);
		}

		public static readonly Regex RegexIPRange = new Regex(string.Format(@"^({0})\-({1})$", IP.RegexIP.ToString().Replace("^", string.Empty).Replace("$", string.Empty), IP.RegexIP.ToString().Replace("^", string.Empty).Replace("$", string.Empty)), RegexOptions.Compiled);

		private IP _minIp = new IP();
		public IP MinIP { get { return _minIp; } set { if (value == null) throw new Exceptions.InvalidArgumentException("value", "IP object should be specified."); if (value > MaxIP) { _minIp = MaxIP; return; } _minIp = value; } }
		private IP _maxIp = new IP(255, 255, 255, 255);
		public IP MaxIP { get { return _maxIp; } set { if (value == null) throw new Exceptions.InvalidArgumentException("value", "IP object should be specified."); if (value < MinIP) { _maxIp = MinIP; return; } _maxIp = value; } }

		public long IpCountInRange { get { return (MaxIP.ipSum - MinIP.ipSum) + 1; } }

		public IList<IP> IpInRange
		{
			get
			{
				IList<IP> ipList = new List<IP>();

				for (IP ip = MinIP; ip <= MaxIP && ipList.Count < IpCountInRange; ip = ip.Next)
					ipList.Add(new IP(ip));

				return ipList;
			}
		}

		#region - IIPRules -

		public bool Contains(IP ip)
		{
			if (ip == null)
				throw new Exceptions.InvalidArgumentException("ip", "IP object should be specified.");

			return IsInRange(ip);
		}

		#endregion

		public void Set(string ipRange)
		{
			if (string.IsNullOrEmpty(ipRange) || !RegexIPRange.IsMatch(ipRange))
				throw new InvalidArgumentException("ipRange string", "Invalid ipRange format, expected: x.x.x.x-x.x.x.x, xxx.xxx.xxx.xxx-xxx.xxx.xxx.xxx ==> Parameter: " + ipRange);

			try
			{
				var octedStringCollection = ipRange.Split('-');
				Set(new IP(octedStringCollection[0]), new IP(octedStringCollection[1]));
			}
			catch (Exception ex)
			{
				throw new WrappedErrorException("PN5IRN-X5WDB-8J2K", "Invalid ipRange format, expected: x.x.x.x-x.x.x.x, xxx.xxx.xxx.xxx-xxx.xxx.xxx.xxx ==> Parameter: " + ipRange + "", ex);
			}
		}

		/// <summary>
		/// When the new minimum is above the current maximum, the maximum is assigned first so the
		/// new minimum is not clamped.
		/// </summary>
		public void Set(IP minIp, IP maxIp)
		{
			if (!ReferenceEquals(minIp, null) && minIp > MaxIP)
			{
				MaxIP = maxIp;
				MinIP = minIp;
				return;
			}
			MinIP = minIp;
			MaxIP = maxIp;
		}

		public bool IsInRange(IP ip)
		{
			if (ip == null)
				throw new Exceptions.InvalidArgumentException("ip", "An IP object should be specified.");

			return ip >= MinIP && ip <= MaxIP;
		}

		public override string ToString()
		{
			return string.Format("{0}-{1}", MinIP, MaxIP);
		}
	}
}
