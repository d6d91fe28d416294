using System;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Action applicative renvoyée par l'API
    /// </summary>
    [Serializable]
    public class ApiResponseAction
    {
        #region Properties
        /// <summary>
        /// Obtient l'action/commande à effectuer lors de la réception de cette réponse
        /// </summary>
        public Api.ApiResponseActions Action { get; set; }

        /// <summary>
        /// Obtient les données de l'action au format JSON
        /// </summary>
        public string Data { get; set; }
        #endregion
    }
}
