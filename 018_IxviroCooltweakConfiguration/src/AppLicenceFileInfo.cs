/*
 * Checks the outer XML wrapper of a licence file, pulls out the raw pieces needed to open it, and
 * hands them to CryptographyManager.LoadLicenceFile, returning that call's AppLicenceInfo result.
 * LoadFromXml first checks the root element name and its version attribute. It then reads the
 * version-1 layout into a new AppLicenceFileInfo and stops with InvalidFileFormatException at the
 * first missing or empty part. The properties have private setters, so in this class only
 * LoadFromXml fills them.
 */
using System;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Core.Exceptions;
using System.Xml.Linq;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class AppLicenceFileInfo
    {
        public AppLicenceFileInfo()
        {
        }

        private int _Version;
        public int Version
        {
            get { return _Version; }
            private set { _Version = value; }
        }

        private string _ValidationHash;
        /// <summary>
        /// مجموع کنترلی
        /// </summary>
        public string ValidationHash
        {
            get { return _ValidationHash; }
            private set { _ValidationHash = value; }
        }

        private string _UserTokenId;
        public string UserTokenId
        {
            get { return _UserTokenId; }
            private set { _UserTokenId = value; }
        }

        private string _Key;
        /// <summary>
        /// کلید بازکردن رمز ها
        /// </summary>
        public string Key
        {
            get { return _Key; }
            private set { _Key = value; }
        }

        private string _Data;
        /// <summary>
        /// مشخصات مجوز
        /// </summary>
        public string Data
        {
            get { return _Data; }
            private set { _Data = value; }
        }

        public static AppLicenceInfo LoadFromXml(XDocument xmlDoc)
        {
            AppLicenceFileInfo info = new AppLicenceFileInfo();

            XElement root = xmlDoc.Root;
            #region 1. کنترل صحت فایل مجوز
            // 1. کنترل صحت فایل مجوز
            if (root == null || root.Name != XName.Get("updateInfo"))
                throw new InvalidFileFormatException("licenseFile", "فایل مجوز نا معتبر است.");

            int ver = -1;
            XAttribute attr_ver = root.Attribute(XName.Get("version"));
            // This rejects a missing attribute, non-integer text or a value below 1. For example,
            // "0" fails here, while "2" passes this check and is then rejected by the switch's
            // default case.
            if (attr_ver == null || !int.TryParse(attr_ver.Value, out ver) || ver < 1)
                throw new InvalidFileFormatException("licenseFile", "نسخه فایل مجوز غیر قابل تشخیص است.");
            info.Version = ver;
            #endregion
            #region 2. استخراج اطلاعات مرحله بندی شده
            // 2. استخراج اطلاعات مرحله بندی شده
            switch (ver)
            {
                case 1:
                    #region نسخه یک فایل مجوز
                    // tokenId
                    XAttribute attr_tokenId = root.Attribute(XName.Get("tokenId"));
                    // The root's tokenId attribute is stored in ValidationHash, not in
                    // UserTokenId. Code that reads these properties has to follow this mapping.
                    if (attr_tokenId != null && !string.IsNullOrEmpty(attr_tokenId.Value))
                        info.ValidationHash = attr_tokenId.Value;
                    else
                        throw new InvalidFileFormatException("tokenId", "شماره شناسایی کلید فایل مجوز وجود ندارد.");

                    // propNode
                    XElement node_prop = root.Element(XName.Get("prop"));
                    if (node_prop == null)
                        throw new InvalidFileFormatException("propNode", "قسمت اصلی فایل مجوز وجود ندارد.");

                    // key
                    XAttribute attr_key = node_prop.Attribute(XName.Get("key"));
                    // The prop element's key attribute fills UserTokenId.
                    if (attr_key != null && !string.IsNullOrEmpty(attr_key.Value))
                        info.UserTokenId = attr_key.Value;
                    else
                        throw new InvalidFileFormatException("key", "کلید باز کردن فایل مجوز وجود ندارد.");

                    // hash
                    XAttribute attr_hash = node_prop.Attribute(XName.Get("hash"));
                    // The prop element's hash attribute fills Key.
                    if (attr_hash != null && !string.IsNullOrEmpty(attr_hash.Value))
                        info.Key = attr_hash.Value;
                    else
                        throw new InvalidFileFormatException("hash", "مجموع کنترلی فایل مجوز وجود ندارد.");

                    // Data
                    info.Data = node_prop.Value;

                    // XElement.Value joins the text of all descendants of prop, so text inside
                    // child elements is included. Only null or empty text is rejected, so
                    // whitespace-only data passes this check.
                    if (string.IsNullOrEmpty(info.Data))
                        throw new InvalidFileFormatException("fileData", "داده فایل مجوز خالی است.");
                    #endregion
                    break;

                // Every version other than 1 ends here, so supporting a new file layout needs its
                // own case above.
                default:
                    throw new InvalidFileFormatException("version", string.Format("نسخه فایل مجوز غیر قابل پشتیبانی است: {0}", ver));
            }
            #endregion
            #region 3. پردازش فایل مجوز قفل شده و تبدیل آن به اطلاعات مجوز
            // 3. پردازش فایل مجوز قفل شده و تبدیل آن به اطلاعات مجوز
            return CryptographyManager.LoadLicenceFile(info);
            #endregion
        }
    }
}
