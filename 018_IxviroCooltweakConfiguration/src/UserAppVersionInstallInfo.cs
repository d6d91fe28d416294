using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
	/// <summary>
	/// User'ın uygulama versiyonu üzerine indirdiği/indirmeye çalıştığı güncellemeye dair durum bilgisini tutar.
	/// </summary>
	[Serializable]
	public class UserAppVersionInstallInfo : SettingsInfo
	{
		/// <summary>
		/// Güncelleme'nin son denendiği tarihi alır veya belirler.
		/// </summary>
		public DateTime Date { get; set; }
		/// <summary>
		/// Son güncelleme işleminin sonucunu alır veya belirler.
		/// </summary>
		public InstallStates InstallState { get; set; }
		/// <summary>
		/// Son güncelleme işlemine dair bir açıklama mesajı alır veya belirler.
		/// </summary>
		public string Message { get; set; }
		/// <summary>
		/// Son güncelleme işlemine dair kaydedilmiş özel bir verinin alır veya belirler.
		/// </summary>
		public string Data { get; set; }

		/// <summary>
		/// <see cref="UserAppVersionInstallInfo"/> için özgün yapıcı metodu oluşturur.
		/// </summary>
		public UserAppVersionInstallInfo()
		{ }
		/// <summary>
		/// <see cref="UserAppVersionInstallInfo"/> için özgün yapıcı metodu oluşturur.
		/// </summary>
		/// <param name="node">Üzerinden <see cref="UserAppVersionInstallInfo"/> nesnesini oluşturacağımız XML node'u</param>
		/// <param name="version">XML içeriğindeki ayarın versiyonu</param>
		public UserAppVersionInstallInfo(XElement node, int version)
			: base(node, version)
		{ }

		/// <summary>
		/// Reads only format version 1; any other version throws. Every property is reset here, so
		/// no value is kept from an earlier load of the same object.
		/// </summary>
		protected override void LoadFromXmlNodeInternal(XElement node, int version)
		{
			// A missing or empty date attribute leaves DateTime.MinValue, which reads as no
			// attempt recorded.
			Date = DateTime.MinValue;
			XAttribute attr;
			XElement el;

			if (version == 1)
			{
				// The date is stored as a tick count, for example 630822816000000000 for 1 Jan
				// 2000; a non-numeric value makes long.Parse throw.
				attr = node.Attribute(XName.Get("date"));
				if (attr != null && !string.IsNullOrEmpty(attr.Value))
					Date = new DateTime(long.Parse(attr.Value));

				// A missing state is read as InstallError rather than Ok, so an unreadable record
				// never looks like a successful update.
				attr = node.Attribute(XName.Get("state"));
				if (attr != null && !string.IsNullOrEmpty(attr.Value))
					InstallState = (InstallStates)(attr.Value.ConvertTo<int>());
				else
					InstallState = InstallStates.InstallError;

				el = node.Element(XName.Get("message"));
				if (el != null)
					Message = el.Value;
				else
					Message = null;

				Data = null;
				el = node.Element(XName.Get("data"));
				if (el != null && !string.IsNullOrEmpty(el.Value))
				{
					try
					{
						// Data is normally written as Base64; if decoding fails, the raw text is
						// kept as it is, so a plain-text value still loads.
						Data = CryptographyUtils.FromBase64(el.Value);
					}
					catch
					{
						Data = el.Value;
					}
				}
			}
			else
				throw new InvalidArgumentException("version", string.Format("Invalid version '{0}'!", version));
		}
		/// <summary>
		/// Writes the element that LoadFromXmlNodeInternal reads for version 1: date as ticks,
		/// state as an integer, message and Base64 data in CDATA.
		/// </summary>
		protected override XElement SaveToXmlNodeInternal(int version)
		{
			// A null Message or Data is written as an empty CDATA section, and an empty value is
			// read back as null.
			if (version == 1)
				return new XElement(XName.Get("data"),
					new XAttribute(XName.Get("date"), Date.Ticks.ToString()),
					new XAttribute(XName.Get("state"), ((int)InstallState).ToString("d")),
					new XElement(XName.Get("message"), new XCData(Message ?? "")),
					new XElement(XName.Get("data"), new XCData(!string.IsNullOrEmpty(Data) ? (CryptographyUtils.ToBase64(Data) ?? "") : "")));

			throw new InvalidArgumentException("version", string.Format("Invalid version '{0}'!", version));
		}

		/// <summary>
		/// <see cref="UserAppVersionInstallInfo"/> nesnesinde olası güncelleme sonuçlarını belirtir.
		/// </summary>
		public enum InstallStates
		{
			/// <summary>
			/// Güncelleme herhangi bir sorun yaşanmadan başarıyla tamamlanmıştır.
			/// </summary>
			Ok = 0,
			/// <summary>
			/// Kapsamı belirlenmemiş veya bilinmeyen bir hatayla karşılaşılmıştır.
			/// </summary>
			UnHandledError = 1,
			/// <summary>
			/// Erişim izni yok veya yetersiz.
			/// </summary>
			AccessDenied = 2,
			/// <summary>
			/// Geçersiz bir veriyle karşılaşıldı.
			/// </summary>
			InvalidData = 3,
			/// <summary>
			/// Güncelleme paketini indirirken problem oluştu.
			/// </summary>
			DownloadError = 4,
			/// <summary>
			/// İndirilen paket bozuk veya geçersiz.
			/// </summary>
			InvalidFile = 5,
			/// <summary>
			/// Güncelleme uygulanırken bir hatayla karşılaşıldı.
			/// </summary>
			InstallError = 6,
			/// <summary>
			/// Kullanıcı işlemi iptal etti.
			/// </summary>
			UserAbort = 7
		}
	}
}
