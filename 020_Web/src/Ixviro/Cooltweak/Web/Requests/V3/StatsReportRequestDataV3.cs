using System;

namespace Ixviro.Cooltweak.Web.Requests.V3 {
    /// <summary>
    /// Données de base des requêtes de message d'erreur et de statistiques
    /// </summary>
    [Serializable]
    public class StatsReportRequestDataV3 : IStatsReportRequestDataV3 {

        /// <summary>
        /// Données de base de l'application
        /// </summary>
        public StatsApplicationCommonRequestDataV3 Application { get; protected set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        public StatsReportRequestDataV3() {
            // Application is created here and only a derived class can replace it, so callers can
            // fill it in without a null check.
            this.Application = new StatsApplicationCommonRequestDataV3();
        }

    }
}
