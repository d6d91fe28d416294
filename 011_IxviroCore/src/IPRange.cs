/*
 * Holds an inclusive span of IPv4 addresses from MinIP to MaxIP and tests whether an address falls
 * inside it. Each setter clamps its value against the other bound, so setting either bound keeps
 * MinIP no greater than MaxIP. A range string is two addresses joined by a hyphen, checked by
 * RegexIPRange and parsed through IP.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Ixviro.Core.Exceptions;
using System.Collections.Generic;

namespace Ixviro.Core
{
    [Serializable, DebuggerDisplay(@"MinIP={MinIP.A}.{MinIP.B}.{MinIP.C}.{MinIP.D}, MaxIP={MaxIP.A}.{MaxIP.B}.{MaxIP.C}.{MaxIP.D}")]
    public class IPRange : IIPRules
    {
        private IP _minIp = new IP();

        public IP MinIP
        {
            [DebuggerStepThrough]
            get { return _minIp; }
            set
            {
                if (value == null)
                    throw new InvalidArgumentException("value", "ip");

                _minIp = (value <= this.MaxIP) ? value : this.MaxIP;
            }
        }

        private IP _maxIp = new IP(255, 255, 255, 255);

        public IP MaxIP
        {
            [DebuggerStepThrough]
            get { return _maxIp; }
            set
            {
                if (value == null)
                    throw new InvalidArgumentException("value", "ip");

                _maxIp = (value >= this.MinIP) ? value : this.MinIP;
            }
        }

        public Int64 IpCountInRange
        {
            [DebuggerStepThrough]
            get { return MaxIP.IpLongSum - MinIP.IpLongSum + 1; }
        }

        public IList<IP> IpInRange
        {
            get
            {
                var list = new List<IP>();

                var ip = MinIP;

                // Walks up from MinIP by Next, adding a copy of each address; the count check also
                // caps the list at IpCountInRange entries.
                while (ip <= MaxIP && list.Count < IpCountInRange)
                {
                    list.Add(new IP(ip));
                    ip = ip.Next;
                }

                return list;
            }
        }

        public IPRange()
        {
        }

        public IPRange(IP minIp, IP maxIP)
        {
            Set(minIp, maxIP);
        }

        public IPRange(String ipRange)
        {
            Set(ipRange);
        }

        /// <summary>
        /// Strips the anchors from IP.RegexIP and re-anchors two copies around a hyphen, so both
        /// halves get the same octet limits.
        /// </summary>
        public static readonly Regex RegexIPRange = new Regex(String.Format(@"\A{0}-{0}\z",
                                                                IP.RegexIP.ToString().Replace(@"\A", "").Replace(@"\z", "")),
                                                              RegexOptions.Compiled);

        public Boolean Contains(IP ip)
        {
            if (ip == null)
                throw new InvalidArgumentException("ip", "null");

            return IsInRange(ip);
        }

        public void Set(String ipRange)
        {
            if (String.IsNullOrEmpty(ipRange))
                throw new InvalidArgumentException("ipRange", "Cannot be null or empty.");

            if (!RegexIPRange.IsMatch(ipRange))
                throw new InvalidArgumentException("ipRange",
                                                   String.Concat(ipRange, " is not match IP range specification."));

            try
            {
                var items = ipRange.Split(new[] {'-'});
                Set(new IP(items[0]), new IP(items[1]));
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("parse",
                                                String.Concat(ipRange, " is should be ip range type."), ex);
            }
        }

        public void Set(IP minIp, IP maxIp)
        {
            if (minIp != null && minIp > MaxIP)
            {
                MaxIP = maxIp;
                MinIP = minIp;
            }
            else
            {
                MinIP = minIp;
                MaxIP = maxIp;
            }
        }

        public Boolean IsInRange(IP ip)
        {
            if (ip == null)
                throw new InvalidArgumentException("ip", "ip cannot be null");

            return ip >= MinIP && ip <= MaxIP;
        }

        public override String ToString()
        {
            return String.Format(@"{0}-{1}", MinIP, MaxIP);
        }
    }
}
