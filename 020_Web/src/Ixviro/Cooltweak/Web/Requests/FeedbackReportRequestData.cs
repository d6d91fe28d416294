using System;

namespace Ixviro.Cooltweak.Web.Requests
{
    /// <summary>
    /// Données spécifiques à envoyer pour le rapport de commentaire
    /// </summary>
    [Serializable]
    public class FeedbackReportRequestData
    {
        /// <summary>
        /// Obtient le message utilisateur du commentaire
        /// </summary>
        public string UserMessage { get; set; }

        /// <summary>
        /// Obtient l'adresse email, pour le retour d'information
        /// </summary>
        public string UserMail { get; set; }

        /// <summary>
        /// Obtient le type de feedback de la demande
        /// </summary>
        public FeedbackTypes FeedbackType { get; set; }

        /// <summary>
        /// Obtient du type de fenêtre d'où a été déclenché le feedback
        /// </summary>
        public UIWindows UIWindow { get; set; }

        #region Enums
        /// <summary>
        /// Type de feedback
        /// </summary>
        public enum FeedbackTypes : byte
        {
            /// <summary>
            /// Rapport d'un bug
            /// </summary>
            BugReport = 0,

            /// <summary>
            /// Une suggestion d'amélioration ou d'utilisation
            /// </summary>
            Suggestion = 1,

            /// <summary>
            /// Intéressé à rejoindre le projet
            /// </summary>
            JoinProject = 2,

            /// <summary>
            /// Une demande de contact
            /// </summary>
            Contact = 3,
        }

        /// <summary>
        /// Type de fenêtre d'où a été déclenché le feedback
        /// </summary>
        public enum UIWindows : byte
        {
            /// <summary>
            /// Aucune
            /// </summary>
            None = 0,

            /// <summary>
            /// Fenêtre d'accueil
            /// </summary>
            MenuEditor = 1,

            /// <summary>
            /// Fenêtre d'exécution des actions
            /// </summary>
            MenuLiveEditor = 2,

            /// <summary>
            /// Fenêtre de gestion des exécutions
            /// </summary>
            WorkflowWindow = 3,
        }
        #endregion
    }
}
