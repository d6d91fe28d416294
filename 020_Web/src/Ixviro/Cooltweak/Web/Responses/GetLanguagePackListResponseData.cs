using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Données de la réponse à la demande de récupération de la liste des packs de langues disponibles
    /// </summary>
    [Serializable]
    public class GetLanguagePackListResponseData : ApiResponseData
    {
        /// <summary>
        /// Obtient la liste des packages
        /// </summary>
        public IList<LanguagePackInfo> Packages { get; set; }

        #region Nested
        /// <summary>
        /// informations relative à un pack de langue
        /// </summary>
        [Serializable]
        public class LanguagePackInfo
        {
            #region Properties
            /// <summary>
            /// Obtient l'identifiant du pack
            /// </summary>
            public string PackageId { get; set; }

            /// <summary>
            /// Obtient la culture du pack de langue
            /// </summary>
            public string Culture { get; set; }

            /// <summary>
            /// Obtient l'intitulé de la culture
            /// </summary>
            public string CultureLabel { get; set; }

            /// <summary>
            /// Obtient l'adresse du drapeau correspondant à la culture
            /// </summary>
            public string FlagUrl { get; set; }

            /// <summary>
            /// Nombre total de chaînes disponibles dans le pack
            /// </summary>
            public int TotalStringCount { get; set; }

            /// <summary>
            /// Nombre de chaînes complétées dans le pack (traductions déjà effectuées)
            /// </summary>
            public int CompleteStringCount { get; set; }

            /// <summary>
            /// Nombre de chaînes validées dans le pack (traductions relues et corrigées)
            /// </summary>
            public int ValidatedStringCount { get; set; }

            /// <summary>
            /// Obtient s'il s'agit d'un pack officiel ou tiers
            /// </summary>
            public bool IsOfficial { get; set; }

            /// <summary>
            /// Obtient la date de la dernière mise à jour du pack
            /// </summary>
            public DateTime DateLastUpdate { get; set; }

            /// <summary>
            /// Obtient la liste des personnes ayant contribué au pack
            /// </summary>
            public IList<string> Contributors { get; set; }
            #endregion
        }
        #endregion
    }
}
