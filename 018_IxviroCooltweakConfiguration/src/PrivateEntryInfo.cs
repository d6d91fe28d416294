/*
 * Maps a keyed entry to and from the version 1 setting-info XML element: key and hash come from
 * attributes, and the encrypted payload comes from the element text, which is written back as
 * CDATA. Loading and saving both throw InvalidArgumentException for any version other than 1, and
 * equality and hashing depend on Key alone.
 */
namespace Ixviro.Cooltweak.Configuration
{
	using System;
	using System.Xml.Linq;
	using System.Configuration;
	using Ixviro.Core;
	using Ixviro.Core.Exceptions;

	#region PrivateEntryInfo

	/// <summary>
	/// Xml rule representation for 'PrivateEntryInfo'.
	/// 
	/// Xml structure is:
	/// -------------------
	/// <setting-info key="test-key-1" hash="HASH_PLACEHOLDER"><![CDATA[ENCRYPTED_VALUE_PLACEHOLDER]]></setting-info>
	/// -------------------
	/// </summary>
	[Serializable]
	public class PrivateEntryInfo : SettingsInfo, IEquatable<PrivateEntryInfo>
	{
		public string Key { get; set; }

		public string Hash { get; set; }

		public string EncryptedValue { get; set; }

		public PrivateEntryInfo()
		{
		}

		public PrivateEntryInfo(XElement node, int version) :
			base(node, version)
		{
		}

		protected override void LoadFromXmlNodeInternal(XElement node, int version)
		{
			// Clearing all three properties first means a reload keeps nothing from an earlier
			// load, and a missing or empty attribute leaves its property null.
			Key = null;
			Hash = null;
			EncryptedValue = null;

			// For Version 1
			if (version == 1)
			{
				var attrKey = node.Attribute(XName.Get("key"));
				if (attrKey != null && !String.IsNullOrEmpty(attrKey.Value))
				{
					Key = attrKey.Value;
				}

				var attrHash = node.Attribute(XName.Get("hash"));
				if (attrHash != null && !String.IsNullOrEmpty(attrHash.Value))
				{
					Hash = attrHash.Value;
				}

				// Value is the element's text with any CDATA included, so an element with no
				// content yields an empty string, not null.
				EncryptedValue = node.Value;
				return;
			}

			throw new InvalidArgumentException("version", string.Format("Version is not found: [{0}].", version));
		}

		protected override XElement SaveToXmlNodeInternal(int version)
		{
			if (version == 1)
			{
				// Nulls are written as empty strings, so a null Key or Hash reloads as null, but a
				// null EncryptedValue reloads as an empty string.
				return new XElement(
					XName.Get("setting-info"),
					new XAttribute(XName.Get("key"), this.Key ?? ""),
					new XAttribute(XName.Get("hash"), this.Hash ?? ""),
					new XCData(this.EncryptedValue ?? "")
				);
			}

			throw new InvalidArgumentException("version", string.Format("Version is not found: [{0}].", version));
		}

		/// <summary>
		/// Checks equality by Key property.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool Equals(PrivateEntryInfo other)
		{
			if (other != null)
			{
				return this.Key == other.Key;
			}

			return false;
		}

		/// <summary>
		/// Gets hash code of Key property.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// A null Key hashes the same as an empty one, which stays consistent with Equals
			// treating two null keys as equal.
			return (Key ?? "").GetHashCode();
		}

	} // class


	#endregion
} // ns
