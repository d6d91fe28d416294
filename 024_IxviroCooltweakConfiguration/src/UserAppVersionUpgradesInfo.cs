/*
 * Groups the install attempts for one application version with that version's overall state and an
 * ignore flag. It is saved as an UpgradeVersion element whose attributes hold the version text,
 * the numeric state and the flag. These are followed by one child per install record, each written
 * by that record's own SaveToXmlNode. Loading resets the fields and empties the list before
 * reading, defaulting to no version, Error and not ignored. Only format version 1 is accepted in
 * either direction.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Kullanıcı Uygulamanın Versiyon Yükleme Bilgilerini Tutan Model     
    /// </summary>
    [Serializable]
    public class UserAppVersionUpgradesInfo : SettingsInfo
    {
        /// <summary>
        /// A readonly list exposed through Installs; callers append to it directly, as
        /// AddAppInstallLine in UserAppUpgradesInfo does.
        /// </summary>
        private readonly IList<UserAppVersionInstallInfo> installs = new List<UserAppVersionInstallInfo>();

        public UserAppVersionUpgradesInfo() { }

        public UserAppVersionUpgradesInfo(XElement node, int version) : base(node, version) { }

        public ShortVersionInfo Version { get; set; }

        public VersionInstallStates InstallState { get; set; }

        public bool IsIgnored { get; set; }

        public IList<UserAppVersionInstallInfo> Installs
        {
            get
            {
                return installs;
            }
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            Version = null;
            InstallState = VersionInstallStates.Error;
            IsIgnored = false;

            // Emptied before the version test, so a reload never keeps attempts from the previous
            // state, even when it then throws.
            Installs.Clear();

            if (version == 1)
            {
                XAttribute atrVer = node.Attribute(XName.Get("Version"));
                if (atrVer != null && !string.IsNullOrEmpty(atrVer.Value))
                {
                    // Reached only for a non-empty attribute. Because saving writes a null Version
                    // as an empty string, a null version is still null after a save and load.
                    Version = ShortVersionInfo.FromVersion(atrVer.Value);
                }

                XAttribute atrState = node.Attribute(XName.Get("State"));
                if (atrState != null && !string.IsNullOrEmpty(atrState.Value))
                {
                    InstallState = (VersionInstallStates)atrState.Value.ConvertTo<int>();
                }

                XAttribute atrIs = node.Attribute(XName.Get("IsIgnored"));
                if (atrIs != null && !string.IsNullOrEmpty(atrIs.Value))
                {
                    // Saving writes the flag with bool.ToString, giving "True" or "False", and
                    // ConvertTo<bool> reads it back here.
                    IsIgnored = atrIs.Value.ConvertTo<bool>();
                }

                UserAppVersionInstallInfo inst;
                // Each install record ("data", as UserAppVersionInstallInfo saves it) loads with
                // the same format version as its parent.
                foreach (var item in node.Elements(XName.Get("data")))
                {
                    inst = new UserAppVersionInstallInfo(item, version);
                    Installs.Add(inst);
                }
                return;
            }
            throw new InvalidArgumentException(Properties.Resources.InvalidXmlNodeFormat, string.Format(Properties.Resources.InvalidVersionFormat, version));
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                // A null Version becomes an empty attribute rather than being omitted, and State
                // uses the "d" format, so Error is written as "1".
                XElement nd = new XElement(XName.Get("UpgradeVersion"),
                    new XAttribute(XName.Get("Version"), Version != null ? Version.ToString() : string.Empty),
                    new XAttribute(XName.Get("State"), InstallState.ToString("d")),
                    new XAttribute(XName.Get("IsIgnored"), IsIgnored.ToString())
                    );
                // Install records are written in list order, so their order survives a save and
                // load.
                foreach (var item in Installs)
                {
                    nd.Add(item.SaveToXmlNode(version));
                }

                return nd;
            }
            throw new InvalidArgumentException(Properties.Resources.InvalidXmlNodeFormat, string.Format(Properties.Resources.InvalidVersionFormat, version));
        }

        /// <summary>
        /// Versiyonun İndirilme veya Yükleme Durumu
        /// </summary>
        public enum VersionInstallStates
        {
            /// <summary>
            /// Hata Yok
            /// </summary>
            Ok = 0,
            /// <summary>
            /// Hata Var
            /// </summary>
            Error = 1
        }
    }
}
