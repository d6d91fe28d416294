using System;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Données de réponse d'un rapport de statistiques
    /// </summary>
    [Serializable]
    public class StatsReportResponseData : ApiResponseData
    {
        /// <summary>
        /// Obtient le message de la réponse
        /// </summary>
        public string Message { get; set; }
    }
}
