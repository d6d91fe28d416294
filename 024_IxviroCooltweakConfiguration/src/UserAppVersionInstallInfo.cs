/*
 * Records one install attempt: when it happened, how it ended, and an optional message and data
 * text. In format version 1 it is stored as an Install element. The date and state go into
 * attributes as a tick count and the enum's numeric value, while Message and Data are written as
 * CDATA child elements. Loading resets every field to a default (MinValue, InstallError and nulls)
 * before reading, so any missing part keeps its default. Any other version throws.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Kullanıcı Uygulama Versiyon Yükleme Başarı Satırı     
    /// </summary>
    [Serializable]
    public class UserAppVersionInstallInfo : SettingsInfo
    {
        public UserAppVersionInstallInfo() { }

        public UserAppVersionInstallInfo(XElement node, int version) : base(node, version) { }

        public DateTime Date { get; set; }

        public InstallStates InstallState { get; set; }

        public string Message { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// Defaults are set before the version check, so the object is reset even when the version
        /// is rejected.
        /// </summary>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            Date = DateTime.MinValue;
            InstallState = InstallStates.InstallError;
            Message = null;
            Data = null;

            if (version == 1)
            {
                XAttribute atrDate = node.Attribute(XName.Get("Date"));
                if (atrDate != null && !string.IsNullOrEmpty(atrDate.Value))
                {
                    // The ticks are parsed with long.Parse, so a non-numeric value throws
                    // FormatException. The rebuilt DateTime has Unspecified kind, whatever kind
                    // the saved value had.
                    Date = new DateTime(long.Parse(atrDate.Value));
                }

                XAttribute atrState = node.Attribute(XName.Get("State"));
                if (atrState != null && !string.IsNullOrEmpty(atrState.Value))
                {
                    // The number is cast without a range check, so a value such as 9 loads as an
                    // undefined InstallStates value instead of failing.
                    InstallState = (InstallStates)atrState.Value.ConvertTo<int>();
                }

                XElement el = node.Element(XName.Get("Message"));
                if (el != null)
                {
                    // An empty element yields an empty string, so a null Message saved as empty
                    // CDATA comes back as "" rather than null; the same holds for Data.
                    Message = el.Value;
                }

                XElement dt = node.Element(XName.Get("Data"));
                if (dt != null)
                {
                    Data = dt.Value;
                }
                return;
            }
            throw new InvalidArgumentException(Configuration.InvalidXmlNodeFormat, string.Format(Configuration.InvalidVersionFormat, version));
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                // The "d" format writes the state's number, for example InstallError as "6", which
                // matches the integer conversion on load. Message and Data are always written,
                // even when empty.
                XElement nd = new XElement(XName.Get("Install"),
                    new XAttribute(XName.Get("Date"), Date.Ticks.ToString()),
                    new XAttribute(XName.Get("State"), InstallState.ToString("d")),
                    new XElement(XName.Get("Message"), new XCData(Message ?? string.Empty)),
                    new XElement(XName.Get("Data"), new XCData(Data ?? string.Empty))
                    );
                return nd;
            }
            throw new InvalidArgumentException(Configuration.InvalidXmlNodeFormat, string.Format(Configuration.InvalidVersionFormat, version));
        }

        /// <summary>
        /// Kurulum Durumu
        /// </summary>
        public enum InstallStates
        {
            /// <summary>
            /// Hata Yok
            /// </summary>
            Ok = 0,
            /// <summary>
            /// Beklenmedik Hata (C#)
            /// </summary>
            UnHandledError = 1,
            /// <summary>
            /// Kurulum Dosyasına Erişim Yok
            /// </summary>
            AccessDenied = 2,
            /// <summary>
            /// Kurulum Dosyası İçeriği Okunamaz, Geçersiz
            /// </summary>
            InvalidData = 3,
            /// <summary>
            /// Kurulum dosyası indirilirken hata oluştu
            /// </summary>
            DownloadError = 4,
            /// <summary>
            /// Kurulum dosyası geçersiz
            /// </summary>
            InvalidFile = 5,
            /// <summary>
            /// Kurulum hatası
            /// </summary>
            InstallError = 6,
            /// <summary>
            /// Kurulum kullanıcı tarafından iptal edildi
            /// </summary>
            UserAbort = 7
        }
    }
}
