using System;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Données de la réponse à une demande de téléchargement d'un pack de langue
    /// </summary>
    [Serializable]
    public class DownloadLanguagePackResponseData : ApiResponseData
    {
        /// <summary>
        /// Obtient l'identifiant du pack
        /// </summary>
        public string PackageId { get; set; }

        /// <summary>
        /// Obtient la culture du pack
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// Obtient les données brutes (byte[]) du fichier .clp au format JSON
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Obtient la taille en octets des données brutes
        /// </summary>
        public long DataLength { get; set; }

        /// <summary>
        /// Obtient le checksum des données du fichier
        /// </summary>
        public string DataHash { get; set; }
    }
}
