using System;

namespace Ixviro.Cooltweak.Web.Requests
{
    /// <summary>
    /// Données spécifiques à envoyer pour les rapports de statistiques de l'éditeur
    /// </summary>
    [Serializable]
    public class EditorStatsReportRequestData : StatsReportRequestData
    {
        #region Properties
        /// <summary>
        /// Obtient les statistiques des menus contextuels
        /// </summary>
        public StatsContextMenuData Menus { get; set; }

        /// <summary>
        /// Obtient les statistiques des commandes
        /// </summary>
        public StatsCommandData Commands { get; set; }

        /// <summary>
        /// Obtient si la culture de l'interface a changée au cours de la session
        /// </summary>
        public bool HasCultureChanged { get; set; }

        /// <summary>
        /// Obtient si les données personnelles ont été effacées au cours de la session
        /// </summary>
        public bool HasClearedPersonnalData { get; set; }

        /// <summary>
        /// Obtient si le DPI a été modifié au cours de la session
        /// </summary>
        public bool HasDPIModified { get; set; }

        /// <summary>
        /// Obtient si le répertoire de travail a été modifié au cours de la session
        /// </summary>
        public bool HasChangedWorkingDirectory { get; set; }

        /// <summary>
        /// Obtient si un raccourci clavier a été utilisé au cours de la session
        /// </summary>
        public bool IsKeyboardShortcutUsed { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a créée une nouvelle entrée
        /// </summary>
        public int UserMenuTweakCreationCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a créé un nouveau dossier
        /// </summary>
        public int UserMenuFolderCreationCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a supprimé une entrée
        /// </summary>
        public int UserMenuDeletionCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a déplacé une entrée
        /// </summary>
        public int UserMenuMovedCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a renommé une entrée
        /// </summary>
        public int UserMenuRenamedCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a changé l'icône d'une entrée
        /// </summary>
        public int UserMenuIconChangedCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a copiée une entrée
        /// </summary>
        public int UserMenuCopiedCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a collée une entrée
        /// </summary>
        public int UserMenuPastedCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a créée une nouvelle entrée
        /// </summary>
        public int OperationCreationCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a supprimé une entrée
        /// </summary>
        public int OperationDeletionCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a mise à jour une entrée
        /// </summary>
        public int OperationUpdateCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a déplacé une entrée
        /// </summary>
        public int OperationMovedCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a collée une entrée
        /// </summary>
        public int OperatorPastedCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur a copiée une entrée
        /// </summary>
        public int OperationCopyCount { get; set; }

        /// <summary>
        /// Obtient le nombre de fois où l'utilisateur à testé une opération
        /// </summary>
        public int OperationTestCount { get; set; }

        /// <summary>
        /// Obtient le nombre de mises à jour du chemin initial
        /// </summary>
        public int InitialPathUpdateCount { get; set; }

        /// <summary>
        /// Obtient le nombre de mises à jour du nom initial
        /// </summary>
        public int InitialNameUpdateCount { get; set; }

        /// <summary>
        /// Obtient le nombre de mises à jour du chemin traité
        /// </summary>
        public int ProcessedPathUpdateCount { get; set; }

        /// <summary>
        /// Obtient le nombre de mises à jour du nom traité
        /// </summary>
        public int ProcessedNameUpdateCount { get; set; }

        /// <summary>
        /// Mode de sélection de l'opération
        /// </summary>
        public int ApplicationMode { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Constructeur
        /// </summary>
        public EditorStatsReportRequestData()
        {
            // The base class is expected to expose ApplicationName; this value tells editor
            // reports apart from engine ones.
            this.ApplicationName = "Editor";
            // Both sub-objects are created up front so counters can be incremented without null
            // checks.
            this.Menus = new StatsContextMenuData();
            this.Commands = new StatsCommandData();
        }
        #endregion
    }
}
