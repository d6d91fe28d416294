using System;
using System.IO;
using System.Xml.Linq;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media;
using Ixviro.Media.Metadata;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// [LIB::] Object qui reprsente un fichier de traitement
    /// ATTENTION L'objet file_info ne peut tre cloner, ne retourne pas toujours le bon path
    /// </summary>
    /// <remarks>
    /// >> v 1.8.4.0 - Ajout d'un contrle supplmentaire pour interdir la lecture de repertoire en tant que fichier
    /// >> v 1.8.3.0 - Ajout d'un contrle sur FileFormat.Get qui peut tre null
    /// >> v 1.8.1.0 - Gestion correct des propris d'EXIF //ATTENTION MODIFICATION DES OPTIONS LEES AU FICHIER
    /// >> v 1.8.0.0 - Changement de nom de variables d'objet
    /// >> v 1.7.0.0 - Initial Release
    /// </remarks>
    [Serializable]
    public class FileMetaInfo : SettingsInfo
    {
        #region Constructeurs publiques de l'objet
        /// <summary>
        /// [FR::] Constructeur vide
        /// [EN::]
        /// </summary>
        /// <remarks>
        /// >> v 1.7.0.0 - Initial Release
        /// </remarks>
        public FileMetaInfo()
        {
            var ff = FileFormat.Get(FileFormats.Unknown);
        }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <param name="filePath"></param>
        /// <remarks>
        /// >> v 1.7.0.0 - Initial Release
        /// </remarks>
        public FileMetaInfo(string filePath)
            : this(filePath, false)
        {
        }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="isMetaLoaded"></param>
        /// <exception cref="InvalidArgumentException"></exception>
        /// <remarks>
        /// >> v 1.8.4.0 - Ajout d'un contrle supplmentaire pour interdir la lecture de repertoire en tant que fichier
        /// >> v 1.8.3.0 - Ajout du contrle sur Format pour ne pas valoriser une valeur null
        /// >> v 1.7.0.0 - Initial Release
        /// </remarks>
        public FileMetaInfo(string filePath, bool isMetaLoaded)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new InvalidArgumentException("File path is mandatory", "InvalidFileFormatException");
            }

            File = new FileInfo(filePath);

            // This placeholder metadata stays in place for a path that does not exist, and is
            // replaced below for an existing file.
            MetaData = new UnknownFileMetaData(filePath);

            // A directory path must pass this check too, otherwise it would never be flagged with
            // the Directory format.
            if (File.Exists || Directory.Exists(filePath))
            {
                var attr = System.IO.File.GetAttributes(filePath);
                // A directory is given the Directory format and stops here, so its metadata is
                // never parsed and its creation date is never set.
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    // Mthode non approprie
                    Format = FileFormat.Get(FileFormats.Directory);
                    return;
                }

                if (isMetaLoaded)
                {
                    var o = FileMetatDataParser.Parse(filePath);
                    // When the parser returns null, unknown metadata takes its place so MetaData
                    // is never null.
                    if (o == null)
                    {
                        o = new UnknownFileMetaData(filePath);
                    }

                    MetaData = o;
                }
                else
                {
                    // When metadata is not loaded, only the creation date is copied onto the
                    // placeholder.
                    MetaData.CreationDate = File.CreationTime;
                }

                // The format comes from the metadata's file format, whether parsed or placeholder.
                Format = FileFormat.Get(MetaData.FileFormat);
            }
            else
            {
                FileFormat.Get(FileFormats.Unknown);
            }
        }

        /// <summary>
        /// [FR::] Constructeur pour l'chantillon
        /// [EN::]
        /// </summary>
        /// <param name="node"></param>
        /// <param name="version"></param>
        /// <remarks>
        /// >> v 1.8.0.0 - Initial Release
        /// v 1.7.0.0 - Initial Release
        /// </remarks>
        public FileMetaInfo(XElement node, int version)
            : base(node, version)
        {
        }
        #endregion

        #region Proprits publiques
        public string FileId { get; set; }

        /// <summary>
        /// [LIB::] File informations
        /// </summary>
        public FileInfo File { get; set; }

        /// <summary>
        /// [LIB::] Format informations
        /// </summary>
        public FileFormat Format { get; set; }

        /// <summary>
        /// [LIB::] Meta data
        /// </summary>
        public FileMetaData MetaData { get; set; }
        #endregion

        #region Methodes protected
        /// <summary>
        /// [FR::] Directive de chargement des donnes internes depuis un fichier xml
        /// [EN::] Loads the internal data from an xml blob
        /// </summary>
        /// <param name="node">ATTENTION: Ne pas utiliser Xml.Helpers pour les clefs sur plus d'un niveau</param>
        /// <param name="version">Encoding version</param>
        /// <remarks>
        /// >> v 1.7.0.0 - Initial Release
        /// </remarks>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // File and Format are reset first, so an empty node leaves both null.
            File = null;
            Format = null;
            switch (version)
            {
                case 1:
                    // The node text is the full path, written as CDATA by SaveToXmlNodeInternal.
                    if (!string.IsNullOrEmpty(node.Value))
                    {
                        File = new FileInfo(node.Value);
                    }

                    break;
                default:
                    throw new InvalidArgumentException("Version is not valid", string.Format("No settings define for version {0}", version));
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
        /// </remarks>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            switch (version)
            {
                case 1:
                    var returnVar = new XElement(
                        XName.Get("file"),
                        new XCData(File != null ? File.FullName : string.Empty)
                    );
                    return returnVar;
                default:
                    throw new InvalidArgumentException("Version is not valid", string.Format("No settings define for version {0}", version));
            }
        }
        #endregion
    }
}
