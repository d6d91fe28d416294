/*
 * Reads one licence event, a timestamp plus a user id and user name, from an XML element in layout
 * version 1. The constructor hands the element and version to the base SettingsInfo constructor.
 * AppLicenceInfo builds one of these for its purchaseEvent element and one for its generateEvent
 * element.
 */
using System;
using Ixviro.Core.Exceptions;
using System.Xml.Linq;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class AppLicenceEventInfo : SettingsInfo
    {
        public AppLicenceEventInfo(XElement node, int version)
            : base(node, version)
        {


        }

        private DateTime _Date;
        public DateTime Date
        {
            get { return _Date; }
            private set { _Date = value; }
        }

        private string _UserId;
        public string UserId
        {
            get { return _UserId; }
            private set { _UserId = value; }
        }

        private string _UserName;
        public string UserName
        {
            get { return _UserName; }
            private set { _UserName = value; }
        }

        /// <summary>
        /// Only version 1 is understood, and any other version throws InvalidArgumentException.
        /// Both attributes must be present, because a missing one leaves its XAttribute null and
        /// reading Value then throws.
        /// </summary>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            if (version == 1)
            {
                XAttribute attr_dateTicks = node.Attribute(XName.Get("dateTicks"));
                // One tick is 100 ns, so "864000000000" gives one day after DateTime.MinValue,
                // with Kind Unspecified; text that is not numeric makes long.Parse throw.
                Date = new DateTime(long.Parse(attr_dateTicks.Value));

                XAttribute attr_userId = node.Attribute(XName.Get("userId"));
                UserId = attr_userId.Value;

                // The user name comes from the element's text content rather than from an
                // attribute.
                UserName = node.Value;
            }
            else
                throw new InvalidArgumentException("version", string.Format("غیر معتبر است {0}", version));
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            throw new InvalidArgumentException("version", "غیر معتبر است");
        }
    }
}
