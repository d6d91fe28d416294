/*
 * Maps a registry value location, made of a scope, a key path and a value name, to and from the
 * version 1 registry-setting XML element. Loading and saving accept only version 1 and otherwise
 * throw InvalidArgumentException. Saving writes the scope by its enum name into the same rootkey
 * attribute that loading parses back.
 */
namespace Ixviro.Cooltweak.Configuration
{
	using System;
	using System.Xml.Linq;
	
	using Ixviro.Core;
	using Ixviro.Core.Exceptions;
	using Microsoft.Win32;

	[Serializable]
	public class RegistryKeyInfo : SettingsInfo
	{
		/// <summary>
		/// RegistryKeyScopes enumeration.
		/// </summary>
		public RegistryKeyScopes Scope { get; set; }

		public string KeyPath { get; set; }

		public string Name { get; set; }

		public RegistryKeyInfo()
		{
		}

		public RegistryKeyInfo(XElement node, int version) :
			base(node, version)
		{
		}

		protected override void LoadFromXmlNodeInternal(XElement node, int version)
		{
			// Scope is not reset here, so a missing or empty rootkey attribute leaves whatever
			// Scope held before the load.
			this.KeyPath = String.Empty;
			this.Name = String.Empty;

			// For version 1.
			if (version == 1)
			{
				var attrRootKey = node.Attribute(XName.Get("rootkey"));
				if (attrRootKey != null && !String.IsNullOrEmpty(attrRootKey.Value))
				{
					this.Scope = attrRootKey.Value.ConvertTo<RegistryKeyScopes>(RegistryKeyScopes.Application);
				}

				var attrKeyPath = node.Attribute(XName.Get("keypath"));
				if (attrKeyPath != null && !String.IsNullOrEmpty(attrKeyPath.Value))
				{
					this.KeyPath = attrKeyPath.Value;
				}

				var attrName = node.Attribute(XName.Get("name"));
				// Unlike keypath, an empty name attribute is kept, so a missing or empty name ends
				// as an empty string either way.
				if (attrName != null)
				{
					this.Name = attrName.Value;
				}

				return;
			}

			throw new InvalidArgumentException("version", string.Format("Version is not found: [{0}].", version));
		}

		protected override XElement SaveToXmlNodeInternal(int version)
		{
			if (version == 1)
			{
				return new XElement(
					XName.Get("registry-setting"),
					new XAttribute(XName.Get("rootkey"), this.Scope.ToString()),
					new XAttribute(XName.Get("keypath"), this.KeyPath ?? string.Empty),
					new XAttribute(XName.Get("name"), this.Name ?? string.Empty)
				);
			}

			throw new InvalidArgumentException("version", string.Format("Version is not found: [{0}].", version));
		}

	} // class
} // ns
