using System;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Données de réponse d'un rapport d'avis
    /// </summary>
    [Serializable]
    public class FeedbackReportResponseData : ApiResponseData
    {
        /// <summary>
        /// Obtient le message de la réponse
        /// </summary>
        public string Message { get; set; }
    }
}
