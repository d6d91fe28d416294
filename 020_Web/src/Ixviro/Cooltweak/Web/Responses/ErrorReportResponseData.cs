using System;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Données de réponse d'un rapport d'erreur
    /// </summary>
    [Serializable]
    public class ErrorReportResponseData : ApiResponseData
    {
        /// <summary>
        /// Obtient le message de la réponse
        /// </summary>
        public string Message { get; set; }
    }
}
