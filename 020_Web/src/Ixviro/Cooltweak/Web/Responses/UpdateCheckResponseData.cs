using System;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Données de la réponse de la vérification de la mise à jour
    /// </summary>
    [Serializable]
    public class UpdateCheckResponseData : ApiResponseData
    {
        /// <summary>
        /// Obtient s'il s'agit d'une mise à jour obligatoire
        /// </summary>
        public bool IsMandatoryUpdate { get; set; }

        /// <summary>
        /// Obtient s'il y a des mises à jours disponibles
        /// </summary>
        public bool IsUpdateNeeded { get; set; }

        /// <summary>
        /// Obtient la derniere version de l'applicatif
        /// </summary>
        public string LatestVersion { get; set; }

        /// <summary>
        /// Obtient la taille à télécharger du fichier de la dernière version
        /// </summary>
        public long LatestVersionFileSize { get; set; }

        /// <summary>
        /// Obtient l'adresse de téléchargement de la dernière version
        /// </summary>
        public string LatestVersionDownloadUrl { get; set; }

        /// <summary>
        /// Obtient l'adresse des notes de la livraison de la dernière version
        /// </summary>
        public string ReleaseNotesUrl { get; set; }

        /// <summary>
        /// Obtient la signature de contrôle en sha1
        /// </summary>
        public string CheckSum { get; set; }

        /// <summary>
        /// Obtient le nom du fichier à télécharger
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Obtient la largeur du formulaire d'avis de mise à jour
        /// </summary>
        public int FormWidth { get; set; }

        /// <summary>
        /// Obtient la hauteur du formulaire d'avis de mise à jour
        /// </summary>
        public int FormHeight { get; set; }

        /// <summary>
        /// Vérifie la validité des propriétés du résulat de la mise à jour
        /// </summary>
        public bool IsValid()
        {
            // When no update is needed, the download fields are not required, so the data is valid
            // even if they are empty.
            if (!this.IsUpdateNeeded)
                return true;

            // All download fields must be present and the file size must be strictly positive. A
            // size of 0 fails even when every string is set. LatestVersion is not checked.
            return !String.IsNullOrEmpty(this.CheckSum) &&
                !String.IsNullOrEmpty(this.FileName) &&
                !String.IsNullOrEmpty(this.LatestVersionDownloadUrl) &&
                !String.IsNullOrEmpty(this.ReleaseNotesUrl) &&
                this.LatestVersionFileSize > 0;
        }
    }
}
