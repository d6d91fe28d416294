using System;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Données de réponse spécifique à la récupération du formulaire de commentaire
    /// </summary>
    [Serializable]
    public class FeedbackFormResponseData : ApiResponseData
    {
        /// <summary>
        /// Obtient le lien du formulaire de commentaires
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Obtient le lien de fin de processus du formulaire de commentaires
        /// </summary>
        public string FinishUrl { get; set; }

        /// <summary>
        /// Obtient la largeur du formulaire de commentaires
        /// </summary>
        public int FormWidth { get; set; }

        /// <summary>
        /// Obtient la hauteur du formulaire de commentaires
        /// </summary>
        public int FormHeight { get; set; }


    }
}
