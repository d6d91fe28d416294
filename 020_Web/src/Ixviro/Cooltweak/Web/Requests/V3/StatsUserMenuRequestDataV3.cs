using System;

namespace Ixviro.Cooltweak.Web.Requests.V3 {
    /// <summary>
    /// Données de statistiques concernant les menu utilisateur
    /// </summary>
    [Serializable]
    public class StatsUserMenuRequestDataV3 {

        /// <summary>
        /// Nombre de tweaks dans le menu
        /// </summary>
        public int MenuTweakCount { get; set; }

        /// <summary>
        /// Nombre de dossiers dans le menu
        /// </summary>
        public int MenuFolderCount { get; set; }

        /// <summary>
        /// Profondeur maximale
        /// </summary>
        public int MenuMaxDepth { get; set; }

        /// <summary>
        /// Menu est unicode
        /// </summary>
        public bool MenuIsUnicode { get; set; }

        /// <summary>
        /// Nombre de commandes
        /// </summary>
        public int CommandCount { get; set; }

        /// <summary>
        /// Nombre de parties warning (---)
        /// </summary>
        public int CommandWarningCount { get; set; }

        /// <summary>
        /// Nombre de commandes vide
        /// </summary>
        public int CommandEmptyCount { get; set; }

        /// <summary>
        /// Nombre de commandes non utilisées
        /// </summary>
        public int CommandUnusedCount { get; set; }

        /// <summary>
        /// Nombre de commande avec opérateurs multiples
        /// </summary>
        public int CommandMaxOperatorCount { get; set; }

        /// <summary>
        /// Nombre de commandes contenant des opérations live :
        /// - MoveFiles
        /// - CopyFiles
        /// - RemoveFiles
        /// - MoveFolders
        /// - CopyFolders
        /// - CopyAndRemoveFolders
        /// - RemoveDir
        /// - TestFilesExist
        /// - TestFilesNotExist
        /// - TestFolderExist
        /// - TestFolderNotExist
        /// - ZipFiles
        /// - ChangeFilesAttributes
        /// - NotifyFilePathChange
        /// - NotifyFilePathChangeRegex
        /// - NotifyRegistryKeyChange
        /// - NotifyRegistryValuChange
        /// - RunHiddenCmdAndWait
        /// - RunCmdAndWait
        /// - SendFTPFile
        /// </summary>
        public int CommandLiveCount { get; set; }

        /// <summary>
        /// Nombre de commande réutilisées dans la menu
        /// </summary>
        public int OperationCount { get; set; }

    }
}
