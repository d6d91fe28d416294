/*
 * Keeps the history of install attempts for each application version, keyed by the version's
 * string form. Loading rebuilds the dictionary from UpgradeVersion children, and saving writes
 * each entry back through its own SaveToXmlNode, which produces that element. AddAppInstallLine
 * records a new attempt. It creates the version's entry on first use, sets the entry's overall
 * state from the latest attempt, and marks it ignored once three attempts have failed.
 * IsIgnoredUpgradeVersion reads that flag back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Kullanıcının Uygulama Güncelleme Listesi
    /// </summary>
    [Serializable]
    public class UserAppUpgradesInfo : SettingsInfo
    {
        /// <summary>
        /// Readonly, so one dictionary instance lives as long as the object; Upgrades hands out
        /// this same instance, so callers can edit it too.
        /// </summary>
        private readonly IDictionary<string, UserAppVersionUpgradesInfo> upgrades = new Dictionary<string, UserAppVersionUpgradesInfo>();

        public UserAppUpgradesInfo() { }

        public UserAppUpgradesInfo(XElement node, int version) : base(node, version) { }

        public IDictionary<string, UserAppVersionUpgradesInfo> Upgrades
        {
            get
            {
                return upgrades;
            }
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Cleared first so a reload replaces the current entries instead of merging with them.
            Upgrades.Clear();

            if (version == 1)
            {
                UserAppVersionUpgradesInfo upg;
                foreach (var item in node.Elements(XName.Get("UpgradeVersion")))
                {
                    upg = new UserAppVersionUpgradesInfo(item, version);
                    // When two children share a version string, the first one read is kept and
                    // later ones are dropped.
                    if (!Upgrades.ContainsKey((upg.Version).ToString()))
                    {
                        Upgrades.Add((upg.Version).ToString(), upg);
                    }
                }
                return;
            }
            throw new InvalidArgumentException(Properties.Resources.InvalidXmlNodeFormat, string.Format(Properties.Resources.InvalidVersionFormat, version));
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                XElement nd = new XElement(XName.Get("Upgrades"));
                // Entries are written in dictionary enumeration order; each entry builds its own
                // element and install children.
                foreach (var item in Upgrades)
                {
                    nd.Add(item.Value.SaveToXmlNode(version));
                }
                return nd;
            }
            throw new InvalidArgumentException(Properties.Resources.InvalidXmlNodeFormat, string.Format(Properties.Resources.InvalidVersionFormat, version));
        }

        /// <summary>
        /// Versiyona ait yükleme satırı ekler
        /// </summary>
        /// <param name="version">Yükleme satırı eklenecek versiyon</param>
        /// <param name="state">Versiyonun yükleme durumu</param>
        /// <param name="message">Sürüm hakkında bir yazı notu</param>
        /// <param name="data">İlgili sürüm yüklemesine dair kontrol data'sı</param>
        public void AddAppInstallLine(ShortVersionInfo version, UserAppVersionInstallInfo.InstallStates state, string message = null, string data = null)
        {
            // A null version throws before anything is recorded or created.
            if (version == null)
            {
                throw new InvalidArgumentException("Verilmesi zorunlu değişken Versiyon için geçerli bir değere sahip değil", "version");
            }

            // The attempt is stamped with local time. It is stored as ticks when saved, so the
            // local or UTC kind is not kept after a save and load.
            UserAppVersionInstallInfo inst = new UserAppVersionInstallInfo()
            {
                Data = data,
                Date = DateTime.Now,
                InstallState = state,
                Message = message
            };

            UserAppVersionUpgradesInfo upg;
            // The first attempt for a version creates its entry; the entry is then updated below
            // in the same way as an existing one.
            if (!Upgrades.ContainsKey(version.ToString()))
            {
                upg = new UserAppVersionUpgradesInfo()
                {
                    Version = version,
                };
                Upgrades.Add(version.ToString(), upg);
            }

            {
                UserAppVersionUpgradesInfo versionItem = Upgrades[version.ToString()];
                // The version's overall state follows only the latest attempt: Ok maps to Ok, and
                // every other install state, UserAbort included, maps to Error.
                versionItem.InstallState = state == UserAppVersionInstallInfo.InstallStates.Ok ? UserAppVersionUpgradesInfo.VersionInstallStates.Ok : UserAppVersionUpgradesInfo.VersionInstallStates.Error;
                versionItem.Installs.Add(inst);
                // Counts every non-Ok attempt ever recorded for the version, not just consecutive
                // ones: DownloadError, Ok, InstallError, UserAbort gives 3 and sets IsIgnored.
                // Nothing here clears the flag, so a later success leaves the version ignored.
                if (versionItem.Installs.Where(x => x.InstallState != UserAppVersionInstallInfo.InstallStates.Ok).Count() >= 3)
                {
                    versionItem.IsIgnored = true;
                }
            }
        }

        /// <summary>
        /// Gönderilen Versiyonun yoksayılıyor mu?         
        /// </summary>
        /// <param name="version">yoksayılıyor mu denetlenecek versiyon</param>
        public bool IsIgnoredUpgradeVersion(ShortVersionInfo version)
        {
            if (version == null)
            {
                throw new InvalidArgumentException("Verilmesi zorunlu değişken Versiyon için geçerli bir değere sahip değil", "version");
            }

            UserAppVersionUpgradesInfo val = null;
            // An unknown version is reported as not ignored; true is returned only for an existing
            // entry whose IsIgnored flag is set.
            if ((Upgrades.TryGetValue(version.ToString(), out val) && val.IsIgnored))
            {
                return true;
            }
            return false;
        }

    }
}
