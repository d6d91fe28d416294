using System;
using System.Collections.Generic;

using Ixviro.Core.Exceptions;

using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Responses;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Données de base d'une réponse provenant de l'API
    /// </summary>
    [Serializable]
    public abstract class ApiResponseData
    {
        #region Properties
        /// <summary>
        /// Liste des actions/commandes à effectuer lors de la réception de cette réponse
        /// </summary>
        public IList<ApiResponseAction> Actions { get; set; }

        /// <summary>
        /// Obtient s'il y a des informations à suivre
        /// </summary>
        public string Internal { get; set; }

        /// <summary>
        /// Obtient la date du serveur API en ticks
        /// </summary>
        public long Ticks { get; set; }

        /// <summary>
        /// Obtient l'identifiant de la licence cliente valide
        /// </summary>
        public long LicenceId { get; set; }

        /// <summary>
        /// Obtient le status de la licence cliente
        /// </summary>
        public Api.LicenceValidationStatus LicenceStatus { get; set; }

        /// <summary>
        /// Timestamp de la dernière news disponible au moment de la génération de la réponse
        /// </summary>
        public long? LastAvailableNews { get; set; }

        /// <summary>
        /// Détermine si l'API est à jour pour l'utilisation du canal sécurisé HTTPS
        /// </summary>
        public bool IsHttpsEnabled { get; set; }
        #endregion
    }
}
