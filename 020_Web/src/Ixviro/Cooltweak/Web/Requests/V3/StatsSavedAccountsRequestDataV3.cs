using System;

namespace Ixviro.Cooltweak.Web.Requests.V3 {
    /// <summary>
    /// Données de statistiques concernant les comptes enregistrés d'un service
    /// </summary>
    [Serializable]
    public class StatsSavedAccountsRequestDataV3 {

        /// <summary>
        /// Option d'enregistrement des comptes activée
        /// </summary>
        public bool IsSavedAccountEnabled { get; set; }

        /// <summary>
        /// Total des comptes dans la base de données
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// Nombre d'insertions
        /// </summary>
        public int InsertCount { get; set; }

        /// <summary>
        /// Nombre de mises à jour
        /// </summary>
        public int UpdateCount { get; set; }

        /// <summary>
        /// Nombre de suppressions
        /// </summary>
        public int DeleteCount { get; set; }

    }
}
