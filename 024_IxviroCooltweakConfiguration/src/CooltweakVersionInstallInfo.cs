/*
 * Records one install entry, made of a ShortVersionInfo version, a date and a user name, and maps
 * it to and from an "Install" element with three attributes. Loading resets all three fields to
 * empty values, then fills in each attribute that is present and non-empty. Saving writes all
 * three attributes, using an empty string for a null version or user and the date's tick count as
 * text. CooltweakSettings creates one of these per "Install" child and passes its own format
 * version; only version 1 is handled here.
 */
using Ixviro.Core.Data;
using Ixviro.Core.Exceptions;
using System;
using System.Xml.Linq;

namespace Ixviro.Cooltweak.Configuration
{
    public class CooltweakVersionInstallInfo : SettingsInfo
    {
        #region Properties
        private 	  ShortVersionInfo  version;
        public 	      ShortVersionInfo  Version
        {
            [System.Diagnostics.DebuggerStepThrough]
            get     { return version;  }
            [System.Diagnostics.DebuggerStepThrough]
            set     { version = value; }
        }

        private 	  DateTime          date;
        public 	      DateTime          Date
        {
            [System.Diagnostics.DebuggerStepThrough]
            get     { return date;  }
            [System.Diagnostics.DebuggerStepThrough]
            set     { date = value; }
        }

        private 	  String            user;
        public 	      String            User
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return user; }
            [System.Diagnostics.DebuggerStepThrough]
            set { user = value; }
        }
        #endregion

        #region Constructor
        [System.Diagnostics.DebuggerStepThrough]
        public CooltweakVersionInstallInfo() { }

        [System.Diagnostics.DebuggerStepThrough]
        public CooltweakVersionInstallInfo(XElement node,
                                           Int32    version)    :   base(
                                                                        node,
                                                                        version)
        {
        }
        #endregion

        #region Private Methods
        [System.Diagnostics.DebuggerStepThrough]
        protected override void LoadFromXmlNodeInternal(XElement    node,
                                                        Int32       version)
        {
            // These defaults are what a missing or empty attribute leaves behind: MinValue for the
            // date and null for version and user.
            Date    = DateTime.MinValue;
            Version = null;
            User    = null;

            switch (version)
            {
                case 1:
                {
                    XAttribute attrVersion  = node.Attribute(XName.Get("Version"));
                    // The text is passed to ShortVersionInfo.FromVersion, and save writes
                    // Version.ToString(), so that pair of methods defines the stored form.
                    if (attrVersion != null &&
                        !String.IsNullOrEmpty(attrVersion.Value))
                    {   Version = ShortVersionInfo.FromVersion(attrVersion.Value);
                    }

                    XAttribute attrDate     = node.Attribute(XName.Get("Date"));
                    // The date is stored as raw ticks, so "0" reads back as DateTime.MinValue.
                    // Int64.Parse throws on non-numeric text such as a formatted date, and new
                    // DateTime throws for ticks outside its range; either one aborts the whole
                    // load.
                    if (attrDate != null &&
                        !String.IsNullOrEmpty(attrDate.Value))
                    {   Date    = new DateTime(Int64.Parse(attrDate.Value));
                    }

                    XAttribute attrUser     = node.Attribute(XName.Get("User"));
                    if (attrUser != null &&
                        !String.IsNullOrEmpty(attrUser.Value))
                    {   User    = attrUser.Value;
                    }

                    break;
                }

                default:
                {
                    throw new InvalidArgumentException(
                                    "version",
                                    $"Unknown version specified '{version}'");
                }
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            switch (version)
            {
                case 1:
                {
                    // Ticks keep full 100-nanosecond precision but not DateTimeKind, so a UTC or
                    // local date reloads with Unspecified kind. A null Version or User is written
                    // as an empty string and reads back as null.
                    XElement node = new XElement(
                                            XName.Get("Install"),
                                            new XAttribute(XName.Get("Version"),  Version?.ToString() ?? ""),
                                            new XAttribute(XName.Get("Date"),     Date.Ticks.ToString()),
                                            new XAttribute(XName.Get("User"),     User ?? ""));

                    return node;
                }

                default:
                {
                    throw new InvalidArgumentException(
                                    "version",
                                    $"Unknown version specified '{version}'");
                }
            }
        }
        #endregion
    }
}
