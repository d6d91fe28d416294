using System;

namespace Ixviro.Cooltweak.Web.Requests
{
    /// <summary>
    /// Données spécifiques à envoyer pour le téléchargement du pack de langue
    /// </summary>
    [Serializable]
    public class DownloadLanguagePackRequestData
    {
        /// <summary>
        /// Obtient la culture du pack à télécharger
        /// </summary>
        public string Culture { get; set; }

    }
}
