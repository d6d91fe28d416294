using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// [LIB::] Encoding settings
    /// </summary>
    /// <remarks>
    /// >> v 1.7.0.0 - Initial Release
    /// </remarks>
    [Serializable]
    public class FileOutputCompressionInfo : SettingsInfo
    {
        #region Enums
        /// <summary>
        /// [LIB::] Enum CompressionOptions
        /// </summary>
        public enum CompressionOptions
        {
            /// <summary>
            /// Automatic option
            /// </summary>
            Auto,

            /// <summary>
            /// Best quality option
            /// </summary>
            BestQuality,

            /// <summary>
            /// Weight option
            /// </summary>
            Weight,

            /// <summary>
            /// Encoders are written to XML only when this option is selected.
            /// </summary>
            Manual
        }
        #endregion

        #region Fields privs
        private long weight;
        #endregion

        #region Fields protected
        /// <summary>
        /// List des encodeurs configurs
        /// </summary>
        private readonly IList<FileCompressionInfo> encoders = new List<FileCompressionInfo>();
        #endregion

        #region Constructeurs publiques
        /// <summary>
        /// [*REM*::]
        /// </summary>
        public FileOutputCompressionInfo()
        {
            // Both constructors guarantee a Jpeg encoder; the XML constructor calls it again after
            // loading has run.
            EnsureMinimalEncoderAvailability();
        }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <param name="node"></param>
        /// <param name="version"></param>
        public FileOutputCompressionInfo(XElement node, int version)
            : base(node, version)
        {
            EnsureMinimalEncoderAvailability();
        }
        #endregion

        #region Proprits
        /// <summary>
        /// [*REM*::]
        /// </summary>
        public CompressionOptions CompressionOption { get; set; }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        public long Weight
        {
            get
            {
                return weight;
            }
            set
            {
                // Negative weights are stored as 0.
                weight = Math.Max(value, 0);
            }
        }

        /// <summary>
        /// [FR::] Liste des encodeurs
        /// [EN::]
        /// </summary>
        /// <value>List des encodeurs</value>
        public IList<FileCompressionInfo> Encoders
        {
            get
            {
                return encoders;
            }
        }
        #endregion

        #region Methodes Protected
        /// <summary>
        /// [FR::] Directive de lecture du document de configuration de la fonction active
        /// [EN::] Load from Xml Node internal implementation
        /// </summary>
        /// <param name="node"><![CDATA[ Noeud xml contenant les informations de configuration ]]></param>
        /// <param name="version"><![CDATA[ Version du document de configuration  ]]></param>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Values are reset before reading, so a missing option gives BestQuality and a missing
            // weight gives 0.
            CompressionOption = CompressionOptions.BestQuality;
            // Clearing avoids duplicate encoders; the Jpeg encoder added by construction is gone
            // until EnsureMinimalEncoderAvailability runs again.
            Encoders.Clear();
            Weight = 0;
            switch (version)
            {
                case 1:
                    var xmlCompressionOption = node.Attribute(XName.Get("option"));
                    if (xmlCompressionOption != null && !string.IsNullOrEmpty(xmlCompressionOption.Value))
                    {
                        CompressionOption = xmlCompressionOption.Value.ConvertTo<CompressionOptions>();
                    }

                    var xmlWeight = node.Attribute(XName.Get("weight"));
                    if (xmlWeight != null && !string.IsNullOrEmpty(xmlWeight.Value))
                    {
                        Weight = xmlWeight.Value.ConvertTo<long>();
                    }

                    foreach (var xmlevalitem in node.Elements(XName.Get("encoder")))
                    {
                        // Each encoder node is turned into its format-specific subclass by
                        // FileCompressionInfo.Get.
                        Encoders.Add(FileCompressionInfo.Get(xmlevalitem, version));
                    }

                    EnsureMinimalEncoderAvailability();
                    break;
                default:
                    throw new InvalidArgumentException("Version is not valid", string.Format("No settings define for version {0}", version));
            }
        }

        /// <summary>
        /// [FR::] Directive de sauvegarde des informations de configuration du client en document xml
        /// [EN::] Save to Xml Node internal implementation
        /// </summary>
        /// <param name="version">Version du document de configuration </param>
        /// <returns>Noeud xml contenant les informations de configuration</returns>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            switch (version)
            {
                case 1:
                    var returnVar = new XElement(
                        XName.Get("encoding"),
                        new XAttribute(XName.Get("option"), CompressionOption.ToString()),
                        new XAttribute(XName.Get("weight"), Weight.ToString())
                    );

                    // With any option other than Manual, no encoders are written, so a reload gets
                    // only the default Jpeg encoder.
                    if (CompressionOption == CompressionOptions.Manual)
                    {
                        foreach (var elem in Encoders)
                        {
                            returnVar.Add(elem.SaveToXmlNode(version));
                        }
                    }

                    return returnVar;
                default:
                    throw new InvalidArgumentException("Version is not valid", string.Format("No settings define for version {0}", version));
            }
        }
        #endregion

        #region Methodes Protect
        protected void EnsureMinimalEncoderAvailability()
        {
            // At most one default is added, and only when no encoder with the Jpeg format exists
            // yet.
            if (Encoders.Count(o => o.Format == FileFormats.Jpeg) == 0)
            {
                Encoders.Add(new JpegFileCompressionInfo());
            }
        }
        #endregion
    }
}
