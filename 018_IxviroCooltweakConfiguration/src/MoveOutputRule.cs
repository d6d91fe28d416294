namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Xml.Linq;

    using Ixviro.Core;
    using Ixviro.Core.Exceptions;

    #region Class : MoveOutputRule

    /// <summary>
    /// Nesne uygulanan bir kuralın aldığı girdiyi tanımlar.
    /// </summary>
    [Serializable]
    public class MoveOutputRule : SettingsInfo
    {
        /// <summary>
        /// Dosyanın taşınacağı hedef klasörü belirlenir.
        /// </summary>
        public MoveTargets Target { get; set; }

        /// <summary>
        /// Written to XML as CDATA content of the Info element, so any characters in the path
        /// survive a save and load; a null value is saved as empty.
        /// </summary>
        public String DirectoryPath { get; set; }

        /// <summary>
        /// Left unchanged by loading when the attribute is absent or empty, so it keeps whatever
        /// value the object already held.
        /// </summary>
        public Boolean IsNewWindowOpened { get; set; }

        /// <summary>
        /// Yeni bir nesne oluşturur.
        /// </summary>
        public MoveOutputRule()
            : base()
        { }

        /// <summary>
        /// Yeni bir nesne oluşturur.
        /// </summary>
        public MoveOutputRule(XElement node, Int32 version)
            : base(node, version)
        { }

        /// <summary>
        /// Nesne özelliklerini, belirtilen şablona göre XML verisinden oluşturur.
        /// </summary>
        /// <param name="node">Nesnenin oluşturulacağı XML verisini taşır.</param>
        /// <param name="version">Kullanılacak şablon versiyonu.</param>
        protected override void LoadFromXmlNodeInternal(XElement node, Int32 version)
        {
            // Defaults are set before the version check so a missing or empty attribute leaves a
            // known value rather than a stale one.
            Target = MoveTargets.Original;
            DirectoryPath = string.Empty;

            #region [ Version : 1 ]

            if (version == 1)
            {
                var targetAttr = node.Attribute(XName.Get("Target"));

                if (targetAttr != null && String.IsNullOrEmpty(targetAttr.Value) == false)
                {
                    Target = targetAttr.Value.ConvertTo<MoveTargets>();
                }

                var isNewWindowOpenedAttr = node.Attribute(XName.Get("IsNewWindowOpened"));

                if (isNewWindowOpenedAttr != null && String.IsNullOrEmpty(isNewWindowOpenedAttr.Value) == false)
                {
                    IsNewWindowOpened = isNewWindowOpenedAttr.Value.ConvertTo<Boolean>();
                }

                // The path comes from the element's text, not an attribute, matching the CDATA
                // written on save.
                DirectoryPath = node.Value;

                return;
            }

            #endregion

            // Only version 1 is understood; any other version is rejected rather than partly
            // loaded.
            throw new InvalidArgumentException(
                @"node", string.Format(
                             Properties.Resources.Configuration_InvalidInfoFormatVersion,
                             version));
        }

        /// <summary>
        /// Nesne özelliklerini, belirtilen şablona göre XML verisine çevirir.
        /// </summary>
        /// <param name="version">Kullanılacak şablon versiyonu.</param>
        /// <returns>Nesne özelliklerini XML formatında barındırır.</returns>
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            #region [ Version : 1 ]

            if (version == 1)
            {
                return new XElement(
                    XName.Get("Info"),
                    new XAttribute(XName.Get("Target"), Target.ToString()),
                    new XAttribute(XName.Get("IsNewWindowOpened"), IsNewWindowOpened.ToString()),
                    new XCData(DirectoryPath ?? string.Empty));
            }

            #endregion

            // Saving to an unknown version fails in the same way as loading one.
            throw new InvalidArgumentException(
                @"version", string.Format(
                                Properties.Resources.Configuration_InvalidInfoFormatVersion,
                                version));
        }

        /// <summary>
        /// A path counts as valid only when DirectoryPathInfo.GetFromPath returns a non-null result
        /// for it.
        /// </summary>
        public static Boolean IsValidPath(String path)
        {
            var info = DirectoryPathInfo.GetFromPath(path);

            return (info != null);
        }

        #region [ Enums ]

        #region Enum : MoveTargets

        /// <summary>
        /// Yönlendirme kuralında yeni dosyanın taşınacağı hedef yerleşim yeri belirlenir.
        /// </summary>
        public enum MoveTargets
        {
            /// <summary>
            /// Dosya, üzerinden geldiği dosya/klasör ile aynı hedefe taşınır.
            /// </summary>
            Original,

            /// <summary>
            /// Dosya, belirtilen dosya yoluna taşınır.
            /// </summary>
            New,
        } 

        #endregion

        #endregion
    }

    #endregion
}
