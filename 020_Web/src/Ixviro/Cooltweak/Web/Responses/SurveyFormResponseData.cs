using System;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Données de réponse spécifique à la récupération du formulaire de sondage
    /// </summary>
    [Serializable]
    public class SurveyFormResponseData : ApiResponseData
    {
        /// <summary>
        /// Obtient le lien du formulaire de sondage
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Obtient le lien de fin de processus du formulaire de sondage
        /// </summary>
        public string FinishUrl { get; set; }

        /// <summary>
        /// Obtient la largeur du formulaire de sondage
        /// </summary>
        public int FormWidth { get; set; }

        /// <summary>
        /// Obtient la hauteur du formulaire de sondage
        /// </summary>
        public int FormHeight { get; set; }


    }
}
