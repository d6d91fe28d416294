using System;

using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Responses;


namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Réponse renvoyée par l'API
    /// </summary>
    [Serializable]
    public class ApiResponse
    {
        /// <summary>
        /// Obtient l'état de la réponse
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Code retourné par l'API
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Message d'erreur ou de succès émanant des API
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Erreur relative au traitement de la requête
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Données de la réponse
        /// </summary>
        public string Data { get; set; }
    }
}
