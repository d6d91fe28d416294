/*
 * Reads the limits a licence places on use from attributes of one version-1 XML element. These are
 * an optional validity window, a range of app versions, allowed device types and two usage caps.
 * Every value is nullable and stays null when its attribute is absent or empty, so callers must
 * handle null for each limit.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core.Data;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class AppLicenceLimitationsInfo : SettingsInfo
    {
        public AppLicenceLimitationsInfo(XElement node, int version)
            : base(node, version)
        {


        }

        private DateTime? _StartDate;
        public DateTime? StartDate
        {
            get { return _StartDate; }
            private set { _StartDate = value; }
        }

        private DateTime? _EndDate;
        public DateTime? EndDate
        {
            get { return _EndDate; }
            private set { _EndDate = value; }
        }

        private ShortVersionInfo _MinAppVersionInfo;
        public ShortVersionInfo MinAppVersion
        {
            get { return _MinAppVersionInfo; }
            private set { _MinAppVersionInfo = value; }
        }

        private ShortVersionInfo _MaxAppVersionInfo;
        public ShortVersionInfo MaxAppVersion
        {
            get { return _MaxAppVersionInfo; }
            private set { _MaxAppVersionInfo = value; }
        }

        private DeviceTypes? _Devices;
        public DeviceTypes? Devices
        {
            get { return _Devices; }
            private set { _Devices = value; }
        }

        private long? _MaxEngineUseCount;
        public long? MaxEngineUseCount
        {
            get { return _MaxEngineUseCount; }
            private set { _MaxEngineUseCount = value; }
        }

        private long? _MaxEngineFileProcessedCount;
        public long? MaxEngineFileProcessedCount
        {
            get { return _MaxEngineFileProcessedCount; }
            private set { _MaxEngineFileProcessedCount = value; }
        }

        /// <summary>
        /// Each attribute is parsed only when it is present and non-empty. Text that is present but
        /// malformed makes its parse call throw instead of being skipped, so one bad attribute
        /// aborts the whole load.
        /// </summary>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            if (version == 1)
            {
                XAttribute attr_startDateTicks = node.Attribute(XName.Get("startDateTicks"));
                if (attr_startDateTicks != null && !string.IsNullOrEmpty(attr_startDateTicks.Value))
                {
                    // Ticks count 100 ns units from DateTime.MinValue, so "864000000000" gives one
                    // day after it, with Kind Unspecified. No order between StartDate and EndDate
                    // is checked here.
                    StartDate = new DateTime(long.Parse(attr_startDateTicks.Value));
                }

                XAttribute attr_endDateTicks = node.Attribute(XName.Get("endDateTicks"));
                if (attr_endDateTicks != null && !string.IsNullOrEmpty(attr_endDateTicks.Value))
                {
                    EndDate = new DateTime(long.Parse(attr_endDateTicks.Value));
                }

                XAttribute attr_minAppVersion = node.Attribute(XName.Get("minAppVersion"));
                if (attr_minAppVersion != null && !string.IsNullOrEmpty(attr_minAppVersion.Value))
                {
                    // Interpreting the version text is left to ShortVersionInfo.FromVersion.
                    // MinAppVersion and MaxAppVersion are not compared with each other here.
                    MinAppVersion = ShortVersionInfo.FromVersion(attr_minAppVersion.Value);
                }

                XAttribute attr_maxAppVersion = node.Attribute(XName.Get("maxAppVersion"));
                if (attr_maxAppVersion != null && !string.IsNullOrEmpty(attr_maxAppVersion.Value))
                {
                    MaxAppVersion = ShortVersionInfo.FromVersion(attr_maxAppVersion.Value);
                }


                XAttribute attr_device = node.Attribute(XName.Get("device"));
                if (attr_device != null && !string.IsNullOrEmpty(attr_device.Value))
                {
                    // The text is parsed as a byte and cast with no range check. "2" gives
                    // WindowsComputer, "0" gives None, "5" gives an unnamed enum value, and "300"
                    // makes byte.Parse throw OverflowException.
                    Devices = (DeviceTypes)byte.Parse(attr_device.Value);
                }


                XAttribute attr_maxEngUseCount = node.Attribute(XName.Get("maxEngUseCount"));
                if (attr_maxEngUseCount != null && !string.IsNullOrEmpty(attr_maxEngUseCount.Value))
                {
                    // Both caps are read as 64-bit integers, and a negative number is accepted as
                    // it stands.
                    MaxEngineUseCount = long.Parse(attr_maxEngUseCount.Value);
                }


                XAttribute attr_maxEngPasCount = node.Attribute(XName.Get("maxEngPasCount"));
                if (attr_maxEngPasCount != null && !string.IsNullOrEmpty(attr_maxEngPasCount.Value))
                {
                    MaxEngineFileProcessedCount = long.Parse(attr_maxEngPasCount.Value);
                }

            }
            else
                throw new InvalidArgumentException("version", string.Format("غیر معتبر است {0}", version));
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            throw new InvalidArgumentException("version", "غیر معتبر است");
        }

        /// <summary>
        /// The underlying byte is the value parsed from the device attribute, and only 0 and 2 have
        /// names.
        /// </summary>
        public enum DeviceTypes : byte
        {
            None = (byte)0,
            WindowsComputer = (byte)2
        }
    }
}
