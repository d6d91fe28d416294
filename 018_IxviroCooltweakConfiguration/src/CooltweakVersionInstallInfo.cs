/*
 * Stores one install record (a short version, an install date and a user name) as an "install" XML
 * element with three attributes, for encoding version 1 only. Loading resets every field before
 * reading, so missing or empty attributes leave null or DateTime.MinValue, and saving writes those
 * back as empty strings or tick counts that load into the same values.
 */
namespace Ixviro.Cooltweak.Configuration
{
    #region Using Directives
    using System;
    using System.Xml.Linq;
    using Ixviro.Core.Data;
    using Ixviro.Core.Exceptions;
    #endregion

    public class CooltweakVersionInstallInfo : SettingsInfo
    {
        #region Fields
        private ShortVersionInfo version;
        private DateTime date;
        private string user;
        #endregion

        #region Properties
        public ShortVersionInfo Version
        {
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }

        public DateTime Date
        {
            get
            {
                return this.date;
            }
            set
            {
                this.date = value;
            }
        }

        public string User
        {
            get
            {
                return this.user;
            }
            set
            {
                this.user = value;
            }
        }
        #endregion

        #region Constructors
        public CooltweakVersionInstallInfo()
        {
        }

        public CooltweakVersionInstallInfo(XElement node, int version)
            : base(node, version)
        {
        }
        #endregion

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Defaults used when the date or version attribute is missing or empty.
            this.Date = DateTime.MinValue;

            this.Version = null;

            XAttribute versionAttr = node.Attribute(XName.Get("version"));
            if (versionAttr != null)
            {
                if (!string.IsNullOrEmpty(versionAttr.Value))
                    this.Version = ShortVersionInfo.FromVersion(versionAttr.Value);
            }

            XAttribute dateAttr = node.Attribute(XName.Get("date"));
            if (dateAttr != null)
            {
                if (!string.IsNullOrEmpty(dateAttr.Value))
                    this.Date = new DateTime(long.Parse(dateAttr.Value));
            }

            this.User = null;
            // Version and date are already assigned before this check, so an unsupported version
            // throws after those fields have changed.
            if (version == 1)
            {
                // The user name is kept in the attribute named "value".
                XAttribute userAttr = node.Attribute(XName.Get("value"));
                if (userAttr != null && !string.IsNullOrEmpty(userAttr.Value))
                {
                    this.User = userAttr.Value;
                }
            }
            else
            {
                throw new InvalidArgumentException("node", string.Format("Xml element is invalid for the version {0}.", version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
                return new XElement(XName.Get("install"),
                                    new XAttribute(XName.Get("version"), this.Version == null ? "" : this.Version.ToString()),
                                    new XAttribute(XName.Get("date"), this.Date.Ticks.ToString()),
                                    new XAttribute(XName.Get("value"), this.User ?? ""));
            else
                throw new InvalidArgumentException("version", string.Format("\"version\" must be \"{0}\" for \"ObjectSettings\".", version));
        }
    }
}
