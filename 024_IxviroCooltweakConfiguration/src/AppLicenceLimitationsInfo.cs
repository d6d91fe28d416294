/*
 * Holds the optional limits of a licence, all read from attributes of one XML element: a date
 * window, an application version range, allowed device kinds and two usage ceilings. Each property
 * starts null and is set only when its attribute is present and non-empty, so a caller can tell an
 * absent limit from one that was given. Only version 1 can be read, and writing back always
 * throws.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Ixviro.Core.Data;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration {
    [Serializable]
    public class AppLicenceLimitationsInfo : SettingsInfo {
        private DateTime? startDate;
        private DateTime? endDate;
        private ShortVersionInfo minAppVersion;
        private ShortVersionInfo maxAppVersion;
        private DeviceTypes? devices;
        private long? maxEngineUseCount;
        private long? maxEngineFileProcessedCount;

        /// <summary>
        /// This is the only constructor, so instances come solely from XML.
        /// </summary>
        public AppLicenceLimitationsInfo(XElement node, int version)
            : base(node, version) {
        }

        public DateTime? StartDate {
            get { return startDate; }
            private set { startDate = value; }
        }

        public DateTime? EndDate {
            get { return endDate; }
            private set { endDate = value; }
        }

        public ShortVersionInfo MinAppVersion {
            get { return minAppVersion; }
            private set { minAppVersion = value; }
        }

        public ShortVersionInfo MaxAppVersion {
            get { return maxAppVersion; }
            private set { maxAppVersion = value; }
        }

        public DeviceTypes? Devices {
            get { return devices; }
            private set { devices = value; }
        }

        public long? MaxEngineUseCount {
            get { return maxEngineUseCount; }
            private set { maxEngineUseCount = value; }
        }

        public long? MaxEngineFileProcessedCount {
            get { return maxEngineFileProcessedCount; }
            private set { maxEngineFileProcessedCount = value; }
        }

        /// <summary>
        /// The enum is backed by a byte so that the Devices attribute can be parsed with byte.Parse
        /// and cast straight to it.
        /// </summary>
        public enum DeviceTypes : byte {
            None = 0,
            WindowsComputer = 2
        }

        #region SettingsInfo Members

        protected override void LoadFromXmlNodeInternal(XElement node, int version) {
            if(version == 1) {
                XAttribute startDateAttribute = node.Attribute(XName.Get("StartDate"));
                if(startDateAttribute != null && !string.IsNullOrEmpty(startDateAttribute.Value)) {
                    // The attribute holds a tick count, not a formatted date: "0" gives
                    // DateTime.MinValue, and one day is 864000000000 ticks. Non-numeric text makes
                    // long.Parse throw, and a count above DateTime.MaxValue.Ticks makes the
                    // DateTime constructor throw.
                    StartDate = new DateTime(long.Parse(startDateAttribute.Value));
                }
                XAttribute endDateAttribute = node.Attribute(XName.Get("EndDate"));
                if(endDateAttribute != null && !string.IsNullOrEmpty(endDateAttribute.Value)) {
                    // This is parsed on its own, the same way as StartDate, so the two dates are
                    // not compared while loading.
                    EndDate = new DateTime(long.Parse(endDateAttribute.Value));
                }

                // Both version bounds go through ShortVersionInfo.FromVersion and are stored
                // separately, and their order is not checked here.
                XAttribute minAppVersionAttribute = node.Attribute(XName.Get("MinAppVersion"));
                if(minAppVersionAttribute != null && !string.IsNullOrEmpty(minAppVersionAttribute.Value)) {
                    MinAppVersion = ShortVersionInfo.FromVersion(minAppVersionAttribute.Value);
                }

                XAttribute maxAppVersionAttribute = node.Attribute(XName.Get("MaxAppVersion"));
                if(maxAppVersionAttribute != null && !string.IsNullOrEmpty(maxAppVersionAttribute.Value)) {
                    MaxAppVersion = ShortVersionInfo.FromVersion(maxAppVersionAttribute.Value);
                }

                XAttribute devicesAttribute = node.Attribute(XName.Get("Devices"));
                if(devicesAttribute != null && !string.IsNullOrEmpty(devicesAttribute.Value)) {
                    // Any byte value is accepted and cast, even one that names no enum member: "5"
                    // gives (DeviceTypes)5. "256" or a negative number makes byte.Parse throw.
                    Devices = (DeviceTypes)byte.Parse(devicesAttribute.Value);
                }

                XAttribute maxEngineUseCountAttribute = node.Attribute(XName.Get("MaxEngineUseCount"));
                if(maxEngineUseCountAttribute != null && !string.IsNullOrEmpty(maxEngineUseCountAttribute.Value)) {
                    // This is parsed as a 64-bit count with no range check, so zero or negative
                    // values are kept as written; the next attribute is handled the same way.
                    MaxEngineUseCount = long.Parse(maxEngineUseCountAttribute.Value);
                }

                XAttribute maxEngineFileProcessedCountAttribute = node.Attribute(XName.Get("MaxEngineFileProcessedCount"));
                if(maxEngineFileProcessedCountAttribute != null && !string.IsNullOrEmpty(maxEngineFileProcessedCountAttribute.Value)) {
                    MaxEngineFileProcessedCount = long.Parse(maxEngineFileProcessedCountAttribute.Value);
                }
                return;
            }
            // Reached only for a version other than 1, after nothing has been assigned.
            throw new InvalidArgumentException("version", string.Format("Specified version number could not be parsed. Version number(s) supported: {0}.", version));
        }

        /// <summary>
        /// Always throws, so the limits can be read but never saved.
        /// </summary>
        protected override XElement SaveToXmlNodeInternal(int version) {
            throw new InvalidArgumentException("Only loading the setting information from xml is supported", "This object cannot be saved in this version of the application.");
        }

        #endregion
    }
}
