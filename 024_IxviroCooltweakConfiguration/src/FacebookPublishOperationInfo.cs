using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// [*REM*::]
    /// </summary>
    [Serializable]
    public class FacebookPublishOperationInfo : OperationInfo
    {
        #region Enums
        /// <summary>
        /// [FR::] Enumration des codes d'avertissements pouvant tre remonts
        /// [EN::]
        /// </summary>
        /// <remarks>
        /// >> v 1.8.2.0 - Minor update
        /// >> v 1.8.1.0 - Minor update
        /// >> v 1.7.0.0 - Initial Release
        /// </remarks>
        public enum ErrorCodes
        {
            /// <summary>
            /// [FR::] Nom d'album invalide
            /// [EN::]
            /// </summary>
            InvalidAlbumName = 1
        }
        #endregion

        #region Constantes
        /// <summary>
        /// Facebook's max photo per albums
        /// </summary>
        public const int MaxPhotoPerAlbum = 1000;

        /// <summary>
        /// [*REM*::]
        /// </summary>
        public const long MaxPhotoByteWeight = 15728640L; // 15 MB
        #endregion

        /// <summary>
        /// [*REM*::]
        /// </summary>
        public FacebookPublishOperationInfo()
            : base(OperationTypes.FacebookPublish)
        {
        }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <param name="node"></param>
        /// <param name="version"></param>
        public FacebookPublishOperationInfo(XElement node, int version)
            : base(OperationTypes.FacebookPublish, node, version)
        {
        }

        #region Champs privs
        /// <summary>
        /// [FR::] Format d'images supports
        /// [EN::]
        /// </summary>
        private static readonly IList<FileFormats> _SupportedFormats = new List<FileFormats>
        {
            FileFormats.Jpeg, FileFormats.Jpg, FileFormats.Png, FileFormats.Gif
        };

        /// <summary>
        /// [FR::] Expression rgulire pour l'accs au nom de l'album
        /// [EN::]
        /// </summary>
        private static readonly Regex RegexAlbumName = new Regex(@"[^a-zA-Z0-9]");
        #endregion

        #region Properties publiques
        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <value>Toujours <see langword="true"/></value>
        /// <remarks>
        /// >> v 1.8.0.0 - Initial Release
        /// </remarks>
        public override bool IsWorkflowWindowItem
        {
            // This always returns true for this operation type.
            get
            {
                return true;
            }
        }
        #endregion

        #region Methodes Publiques
        /// <summary>
        /// [FR::] Retourne les statistiques de l'opration
        /// [EN::]
        /// </summary>
        /// <returns>ATTENTION: Array possible, segments non spars par des slashes</returns>
        /// <remarks>
        /// >> v 1.7.0.0 - Initial Release
        /// </remarks>
        public override string GetStatsData()
        {
            return null;
        }
        #endregion

        #region Methode Protected
        /// <summary>
        /// [FR::] Directive de prparation des paramtres internes de l'opration
        /// [EN::] Prepares the internal settings of the action
        /// </summary>
        /// <remarks>
        /// >> v 1.7.0.0 - Initial Release
        /// >> v 1.7.0.0 - Initial Release
        /// </remarks>
        protected override void InitializeInternal()
        {
            // Publishing handles many files in one run but never allows more than one instance at
            // a time.
            IsExtraction = false;
            IsMultipleFileProcess = true;
            IsMultipleInstanceAllowed = false;
        }

        /// <summary>
        /// [FR::] Directive de chargement des donnes internes depuis un fichier xml
        /// [EN::] Loads the internal data from an xml blob
        /// </summary>
        /// <param name="node">ATTENTION: Ne pas utiliser XmlParser.TryExtractValue pour les clefs sur plus d'un niveau</param>
        /// <param name="version">Encoding version</param>
        /// <remarks>
        /// >> v 1.7.0.0 - Initial Release
        /// >> v 1.7.0.0 - Initial Release
        /// </remarks>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Par dfaut par d'ordre de conditions
            Conditions = string.Empty;

            // The base values are loaded first because the switch below reads Version, which
            // LoadBaseXmlNodeInternal sets, and not the version argument.
            LoadBaseXmlNodeInternal(node, version);
            switch (Version)
            {
                case 1:
                    var xmlParameters = node.Element(XName.Get("parameters"));
                    // A missing parameters element is accepted only in Live parameter mode; in
                    // every other mode it throws.
                    if (xmlParameters == null && ParameterMode != OperationParametersDefinitionModes.Live)
                    {
                        throw new InvalidArgumentException("Operator should contain non empty setting for Parameters", "facebook_publish");
                    }

                    if (xmlParameters == null)
                    {
                        // In Live mode with no parameters element, loading stops here with the
                        // base values only.
                        return;
                    }

                    break;
                default:
                    throw new InvalidArgumentException(
                        "The version of the action is not valid",
                        string.Format("Version {0} is unsupported for operation of type {1}", Version, OperationType)
                    );
            }
        }

        /// <summary>
        /// [FR::] Directive de sauvegarde des donnes internes vers un fichier xml
        /// [EN::] Saves the internal settings to an xml blob
        /// </summary>
        /// <param name="version">Attribut de l'objet XmlElement</param>
        /// <returns>Xml objet</returns>
        /// <remarks>
        /// >> v 1.7.0.0 - Initial Release
        /// >> v 1.7.0.0 - Intial Release
        /// </remarks>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            // The switch is on the Version property while the base node is built with the version
            // argument; a Version other than 1 throws.
            switch (Version)
            {
                case 1:
                    // state
                    var returnVar = GetBaseXmlNodeInternal(version);

                    // parameters
                    var xmlParameters = new XElement(XName.Get("parameters"));
                    // An empty parameters element is always written, so a reload outside Live mode
                    // does not fail the parameters check.
                    returnVar.Add(xmlParameters);

                    return returnVar;
                default:
                    throw new InvalidArgumentException(
                        "The version of the action is not valid",
                        string.Format("Version {0} is unsupported for operation of type {1}", Version, OperationType)
                    );
            }
        }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <param name="formats"></param>
        /// <returns></returns>
        public override IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats)
        {
            if (formats != null)
            {
                // The result keeps only the formats this operation supports that also appear in
                // the given list, in _SupportedFormats order; a null list returns every supported
                // format.
                return _SupportedFormats.Intersect(formats).ToList();
            }

            return _SupportedFormats;
        }

        /// <summary>
        /// Ensure that the actual operation has a minimal mandatory set of options
        /// </summary>
        /// <returns>Validation status</returns>
        protected override OperatorValidationStatus ValidateInternal()
        {
            // Validation adds no rules here, so it returns an empty status.
            var returnVar = new OperatorValidationStatus();

            return returnVar;
        }
        #endregion
    }
}
