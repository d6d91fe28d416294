using System;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Données de la réponse de la vérification de la mise à jour
    /// </summary>
    [Serializable]
    public class UpdateCheckResponseDataV3 : ApiResponseData
    {
        /// <summary>
        /// Obtient s'il y a des mises à jours disponibles
        /// </summary>
        public bool IsUpdateAvailable { get; set; }

        /// <summary>
        /// Obtient s'il s'agit d'une mise à jour partielle ou complète
        /// </summary>
        public bool IsPartialUpdate { get; set; }

        /// <summary>
        /// Obtient s'il s'agit d'une mise à jour obligatoire
        /// </summary>
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Obtient s'il faut montrer ou non la progression du téléchargement
        /// </summary>
        public bool IsProgressVisible { get; set; }

        /// <summary>
        /// Obtient si l'utilisateur doit être informé de la mise à jour après sa parution
        /// </summary>
        public bool IsUserNotifiedAfterUpdate { get; set; }

        /// <summary>
        /// Obtient la version de la mise à jour disponible
        /// </summary>
        public string LatestVersion { get; set; }

        /// <summary>
        /// Obtient les informations du package de mise à jour complet
        /// </summary>
        public UpdateCheckResponseData FullPackage { get; set; }

        /// <summary>
        /// Obtient les informations du package de mise à jour partiel
        /// </summary>
        public UpdateCheckResponseData PartialPackage { get; set; }
        
    }
}
