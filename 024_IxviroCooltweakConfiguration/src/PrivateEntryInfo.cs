/*
 * Stores one keyed private entry: a key and a hash as attributes, and an encrypted value as the
 * CDATA text of a privateData element. Entries compare and hash by Key alone.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class PrivateEntryInfo : SettingsInfo, IEquatable<PrivateEntryInfo>
    {
        #region Init
        public PrivateEntryInfo()
        {
        }
        public PrivateEntryInfo(XElement node, int version) : base(node, version)
        {
        }
        #endregion

        #region IPrivateEntryInfo

        #region Properties
        public string Key { get; set; }

        public string Hash { get; set; }

        public string EncryptedValue { get; set; }
        #endregion

        #endregion

        #region Cloning & Serialization
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Cleared first, so missing or empty attributes give null.
            this.Key = null;
            this.Hash = null;
            this.EncryptedValue = null;

            if (version == 1)
            {
                var attribute = node.Attribute(XName.Get("key"));
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    this.Key = attribute.Value;
                }

                attribute = node.Attribute(XName.Get("hash"));
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    this.Hash = attribute.Value;
                }

                // Element text, CDATA included, is read as-is; an element with no text gives an
                // empty string.
                this.EncryptedValue = node.Value;
            }
            else
            {
                throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersion, version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                // Null fields are written as empty strings. On reload, an empty key or hash
                // becomes null again, while an empty value stays an empty string.
                var result = new XElement(XName.Get("privateData")
                                        , new XAttribute(XName.Get("key"), this.Key ?? string.Empty)
                                        , new XAttribute(XName.Get("hash"), this.Hash ?? string.Empty)
                                        , new XCData(this.EncryptedValue ?? string.Empty));

                return result;
            }

            throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersion, version));
        }
        #endregion

        #region IEquatable<IPrivateEntryInfo> Members

        public bool Equals(PrivateEntryInfo other)
        {
            // Ordinal comparison of Key only. Hash and EncryptedValue are ignored, and two null
            // keys are equal.
            return other != null && this.Key == other.Key;
        }

        public override int GetHashCode()
        {
            // A null Key hashes like an empty one, so equal keys always give equal hashes.
            return (this.Key ?? string.Empty).GetHashCode();
        }
        #endregion
    }
}
