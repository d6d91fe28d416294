using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// [LIB::] File compression settings
    /// </summary>
    /// <remarks>
    /// >> v 1.7.0.0 - Initial Release
    /// </remarks>
    [Serializable]
    public class FileCompressionInfo : SettingsInfo
    {
        #region Constructeurs protected
        /// <summary>
        /// [*REM*::] Default constructor
        /// </summary>
        protected FileCompressionInfo()
        {
        }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <param name="node"></param>
        /// <param name="version"></param>
        protected FileCompressionInfo(XElement node, int version)
            : base(node, version)
        {
        }
        #endregion

        #region Proprits
        /// <summary>
        /// [*REM*::] Format  utiliser pour l'encodage
        /// </summary>
        public virtual FileFormats Format { get; set; }
        #endregion

        #region Methodes Publiques Statiques
        /// <summary>
        /// [FR::] Factory mthod - Retourne un FileCompressionInfo adapt pour l'input
        /// [EN::]
        /// </summary>
        /// <param name="node"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static FileCompressionInfo Get(XElement node, int version)
        {
            // The node is read once as a plain FileCompressionInfo to get Format, then read again
            // by the subclass that matches that format.
            var returnVar = new FileCompressionInfo(node, version);
            switch (returnVar.Format)
            {
                case FileFormats.Jpeg:
                    return new JpegFileCompressionInfo(node, version);
                case FileFormats.Png:
                    return new PngFileCompressionInfo(node, version);
                default:
                    // For any format other than Jpeg or Png the base object is returned, which
                    // carries only Format.
                    return returnVar;
            }
        }
        #endregion

        #region Methodes Publiques
        /// <summary>
        /// [FR::] <![CDATA[ Cration d'une chane de caractres reprsentant les tats du client ]]>
        /// [EN::] <![CDATA[ Creates a string representation of the customer's state ]]>
        /// </summary>
        /// <returns></returns>
        public virtual string GetStatsData()
        {
            return Format.ToString();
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
            // When the attribute is missing or empty, Format stays Unknown.
            Format = FileFormats.Unknown;
            switch (version)
            {
                case 1:
                    var xmlFormat = node.Attribute(XName.Get("format"));
                    if (xmlFormat != null && !string.IsNullOrEmpty(xmlFormat.Value))
                    {
                        // Values are written with Format.ToString(), so this reads the enum names
                        // produced by SaveToXmlNodeInternal.
                        Format = xmlFormat.Value.ConvertTo<FileFormats>();
                    }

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
                        XName.Get("encoder"),
                        new XAttribute(XName.Get("format"), Format.ToString())
                    );

                    return returnVar;
                default:
                    throw new InvalidArgumentException("Version is not valid", string.Format("No settings define for version {0}", version));
            }
        }
        #endregion
    }
}
