using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Web.Requests
{
    /// <summary>
    /// Données spécifiques à envoyer pour les rapports de statistiques
    /// </summary>
    [Serializable]
    public class EngineStatsReportRequestData : StatsReportRequestData
    {
        #region Properties
        /// <summary>
        /// Obtient le code d'état de la fin du processus
        /// </summary>
        public short EndProcessStatus { get; set; }

        /// <summary>
        /// Obtient l'état de sortie du moteur
        /// </summary>
        public short EngineStatus { get; set; }

        /// <summary>
        /// Obtient le nombre de fichiers à traiter
        /// </summary>
        public int FileCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fichiers traités
        /// </summary>
        public int ProcessedFileCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fichiers ignorés
        /// </summary>
        public int SkipFileCount { get; set; }

        /// <summary>
        /// Obtient la liste des extensions de fichiers utilisée par l'opérateur
        /// </summary>
        public IList<string> FileFormats { get; set; }

        /// <summary>
        /// Obtient la liste des opérateurs
        /// </summary>
        public IList<StatsOperatorData> Operators { get; set; }

        /// <summary>
        /// Obtient le mode de sélection de l'opération
        /// </summary>
        public int ApplicationMode { get; set; }

        /// <summary>
        /// Obtient le mode de sélection d'affichage
        /// </summary>
        public short DisplayMode { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructeur
        /// </summary>
        public EngineStatsReportRequestData()
        {
            // Identifies engine reports. FileFormats and Operators are not created here and stay
            // null until they are assigned.
            this.ApplicationName = "Engine";
        }
        #endregion
    }
}
