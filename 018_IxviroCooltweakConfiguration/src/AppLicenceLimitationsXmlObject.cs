/*
 * Reads the restrictions on an app licence from one XML element in format version 1, where each
 * limit is an optional attribute. An attribute that is absent or empty leaves its property
 * unassigned, which for these nullable and reference properties means that limit is not set. A
 * present value must parse, or the parse call throws. Any version other than 1 is rejected with
 * InvalidArgumentException.
 */
namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Cooltweak.Web.Api;
    using Core.Data;
    using Core.Exceptions;

    [Serializable]
    public class AppLicenceLimitationsXmlObject : BaseXmlObject
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public ShortVersionInfo MinAppVersion { get; set; }
        public ShortVersionInfo MaxAppVersion { get; set; }
        public DeviceTypes? Devices { get; set; }
        public long? MaxEngineUseCount { get; set; }
        public long? MaxEngineFileProcessedCount { get; set; }
        /// <summary>
        /// Stays null, not an empty list, when the Features attribute is missing or empty.
        /// </summary>
        public IList<string> Features { get; set; }

        public AppLicenceLimitationsXmlObject(XElement node, int version)
            : base(node, version)
        {
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            if (version == 1)
            {
                XAttribute startDate = node.Attribute(XName.Get("StartDate"));
                // Like the event date, these bounds are tick counts passed to the DateTime(long)
                // constructor. For example, "0" gives DateTime.MinValue.
                if (startDate != null && !string.IsNullOrEmpty(startDate.Value))
                    StartDate = new DateTime(long.Parse(startDate.Value));
                
                XAttribute endDate = node.Attribute(XName.Get("EndDate"));
                if (endDate != null && !string.IsNullOrEmpty(endDate.Value))
                    EndDate = new DateTime(long.Parse(endDate.Value));
                
                XAttribute minAppVersion = node.Attribute(XName.Get("MinAppVersion"));
                if (minAppVersion != null && !string.IsNullOrEmpty(minAppVersion.Value))
                    MinAppVersion = ShortVersionInfo.FromVersion(minAppVersion.Value);
                
                XAttribute maxAppVersion = node.Attribute(XName.Get("MaxAppVersion"));
                if (maxAppVersion != null && !string.IsNullOrEmpty(maxAppVersion.Value))
                    MaxAppVersion = ShortVersionInfo.FromVersion(maxAppVersion.Value);

                XAttribute devices = node.Attribute(XName.Get("Devices"));
                if (devices != null && !string.IsNullOrEmpty(devices.Value))
                {
                    // The value is parsed as a byte, so a non-numeric value or a number above 255
                    // throws. Devices is set only when Enum.IsDefined reports the number as a
                    // DeviceTypes member; otherwise it is left unset.
                    byte deviceId = byte.Parse(devices.Value);
                    if (Enum.IsDefined(typeof(DeviceTypes), deviceId))
                        Devices = (DeviceTypes)deviceId;
                }

                XAttribute maxEngineUseCount = node.Attribute(XName.Get("MaxEngineUseCount"));
                // The count is taken as written, with no range check, so a zero or negative value
                // is stored unchanged.
                if (maxEngineUseCount != null && !string.IsNullOrEmpty(maxEngineUseCount.Value))
                    MaxEngineUseCount = long.Parse(maxEngineUseCount.Value);
                
                XAttribute maxEngineFileProcessedCount = node.Attribute(XName.Get("MaxEngineFileProcessedCount"));
                if (maxEngineFileProcessedCount != null && !string.IsNullOrEmpty(maxEngineFileProcessedCount.Value))
                    MaxEngineFileProcessedCount = long.Parse(maxEngineFileProcessedCount.Value);

                XAttribute features = node.Attribute(XName.Get("Features"));
                // RemoveEmptyEntries drops the blanks left by doubled or trailing commas, so
                // "a,,b," gives "a" and "b". Spaces are not trimmed, so "a, b" gives "a" and " b".
                if (features != null && !string.IsNullOrEmpty(features.Value))
                    Features = features.Value.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                return;
            }

            throw new InvalidArgumentException("version", string.Format("Version:{0} is not available.", version));
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            throw new NotImplementedException();
        }
    }
}
