/*
 * Holds a registry key location as a settings item (a scope, a key path and a value name) and
 * reads and writes it as attributes of a registryKeyInfo XML element. Loading and saving both
 * accept only format version 1 and throw InvalidArgumentException for any other version.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class RegistryKeyInfo : SettingsInfo
    {
        #region Constructors

        public RegistryKeyInfo()
        { }

        public RegistryKeyInfo(XElement node, int version)
            : base(node, version)
        { }

        #endregion

        #region Public Properties

        public RegistryKeyScopes Scope { get; set; }

        public string KeyPath { get; set; }

        public string Name { get; set; }

        #endregion

        #region Loading & Saving

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // These are reset before the version check, so a missing or empty path or name
            // attribute gives an empty string. Scope is not reset and keeps its current value when
            // the scope attribute is missing or empty.
            this.KeyPath = string.Empty;
            this.Name = string.Empty;

            if (version == 1)
            {
                var scopeAttribute = node.Attribute(XName.Get("scope"));
                if (scopeAttribute != null && !string.IsNullOrEmpty(scopeAttribute.Value))
                {
                    this.Scope = scopeAttribute.Value.ConvertTo(RegistryKeyScopes.Application);
                }
                var keyPathAttribute = node.Attribute(XName.Get("path"));
                if (keyPathAttribute != null && !string.IsNullOrEmpty(keyPathAttribute.Value))
                {
                    this.KeyPath = keyPathAttribute.Value;
                }
                var nameAttribute = node.Attribute(XName.Get("name"));
                if (nameAttribute != null && !string.IsNullOrEmpty(nameAttribute.Value))
                {
                    this.Name = nameAttribute.Value;
                }
            }
            else
            {
                throw new InvalidArgumentException("version", "Invalid RegistryKeyInfo version {0}. Allowed versions are (1).".FormatString(version));
            }
        }

        protected override System.Xml.Linq.XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                // A null path or name is written as an empty attribute, so loading it back gives
                // an empty string rather than null. Scope is written by its enum name, which is
                // the text the loader converts back.
                var element = new XElement(XName.Get("registryKeyInfo"),
                                            new XAttribute(XName.Get("scope"), this.Scope.ToString()),
                                            new XAttribute(XName.Get("path"), this.KeyPath ?? string.Empty),
                                            new XAttribute(XName.Get("name"), this.Name ?? string.Empty));
                return element;
            }
            else
            {
                throw new InvalidArgumentException("version", "Invalid RegistryKeyInfo version {0}. Allowed versions are (1).".FormatString(version));
            }
        }

        #endregion
    }
}
