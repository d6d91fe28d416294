using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
	/// <summary>
	/// Uygulama içerisindeki bir grup CommandInfo nesnesini gruplamak için kullanılan CommandCategory nesnesi için özgün ayarları depolar.
	/// </summary>
	[Serializable]
	public class CommandCategoryInfo : SettingsInfo
	{
		/// <summary>
		/// CommandCategory'nin içeriğinin türünü belirten bir değer döndürür.
		/// </summary>
		public enum CategoryTypes
		{
			/// <summary>
			/// CommandCategory zaten elimizde olan bir CommandInfo nesneleri sırasına sahiptir.
			/// </summary>
			StaticList = 0,
			/// <summary>
			/// CommandCategory uygulama sırasında CommandInfo içeriğini düzenleyebilen kında.
			/// </summary>
			UserCommands = 1
		}

		/// <summary>
		/// CommandCategory nesnesinin kullanıcı arayüzünde hangi label ile gösterilmesi gerektiğini alır veya belirler.
		/// </summary>
		public string Label { get; set; }
		/// <summary>
		/// Label özelliğindeki değerin sabit bir değer mi yoksa uygulama tarafından bir etiket id'sine bağlanarak dile göre düzenlenmekten oluşan bir değermi olduğunu belirtir.
		/// </summary>
		public bool IsLocalized { get; set; }
		/// <summary>
		/// Kategorinin içeriğinin türünü alır veya belirler.
		/// </summary>
		public CategoryTypes CategoryType { get; set; }
		/// <summary>
		/// Kategorinin içinde yer alan komutları sırasıyla belirten komut id'lerini içerir.
		/// </summary>
		public IList<Guid> Commands { get { return commands; } }
		protected readonly IList<Guid> commands = new List<Guid>();

		/// <summary>
		/// <see cref="CommandCategoryInfo"/> için özgün yapıcı metodu oluşturur.
		/// </summary>
		public CommandCategoryInfo()
		{ }
		/// <summary>
		/// <see cref="CommandCategoryInfo"/> için özgün yapıcı metodu oluşturur.
		/// </summary>
		/// <param name="node">Üzerinden <see cref="CommandCategoryInfo"/> nesnesini oluşturacağımızx XML node'u</param>
		/// <param name="version">XML içeriğindeki ayarın versiyonu</param>
		public CommandCategoryInfo(XElement node, int version)
			: base(node, version)
		{ }

		/// <summary>
		/// Reads only format version 1. Label, IsLocalized, CategoryType and the command list are
		/// reset first, so a missing element gives the defaults, not earlier values.
		/// </summary>
		protected override void LoadFromXmlNodeInternal(XElement node, int version)
		{
			Label = string.Empty;
			IsLocalized = false;
			XAttribute attr;
			XElement el;

			if (version == 1)
			{
				attr = node.Attribute(XName.Get("type"));
				if (attr != null && !string.IsNullOrEmpty(attr.Value))
					CategoryType = attr.Value.ConvertTo<CategoryTypes>();
				else
					CategoryType = CategoryTypes.StaticList;

				// The list is cleared in place because the field is readonly and may be shared
				// through the Commands property.
				Commands.Clear();

				el = node.Element(XName.Get("label"));
				if (el != null)
				{
					if ((attr = el.Attribute(XName.Get("localized"))) != null && !string.IsNullOrEmpty(attr.Value))
						IsLocalized = attr.Value.ConvertTo<bool>();

					Label = el.Value;
				}

				el = node.Element(XName.Get("commands"));
				// A missing commands element leaves an empty list, which is still valid.
				if (el == null)
					return;

				foreach (var el2 in el.Elements(XName.Get("command")))
				{
					// Command entries with no id are skipped; a malformed GUID makes the Guid
					// constructor throw and stops the load.
					if ((attr = el2.Attribute(XName.Get("id"))) == null || string.IsNullOrEmpty(attr.Value))
						continue;

					// Order is kept and duplicates are not removed.
					Commands.Add(new Guid(attr.Value));
				}
			}
			else
				throw new InvalidArgumentException("version", string.Format("Invalid version '{0}'!", version));
		}
		protected override XElement SaveToXmlNodeInternal(int version)
		{
			XElement el;

			if (version == 1)
			{
				el = new XElement(XName.Get("category"),
					new XAttribute(XName.Get("type"), CategoryType.ToString()),
					new XElement(XName.Get("label"), new XAttribute(XName.Get("localized"), IsLocalized.ToString().ToLowerInvariant()), new XCData(Label ?? "")));
				var els = new XElement(XName.Get("commands"));
				foreach (var item in Commands)
					els.Add(new XElement(XName.Get("command"), new XAttribute(XName.Get("id"), item.ToString())));

				el.Add(els);
				return el;
			}

			throw new InvalidArgumentException("version", string.Format("Invalid version '{0}'!", version));
		}
	}
}
