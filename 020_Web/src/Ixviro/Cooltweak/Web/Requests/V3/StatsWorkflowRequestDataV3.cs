using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Web.Requests.V3 {
    /// <summary>
    /// Données de statistiques concernant le déroulement du processus
    /// </summary>
    public class StatsWorkflowRequestDataV3 {

        #region Service

        /// <summary>
        /// Type de service (GC = 0, OC = 1, RS = 2)
        /// </summary>
        public int ServiceType { get; set; }

        /// <summary>
        /// Nombre de comptes enregistrés
        /// </summary>
        public int SavedAccountCount { get; set; }

        /// <summary>
        /// Connexion automatique
        /// </summary>
        public bool IsOneClickConnect { get; set; }

        /// <summary>
        /// Compte enregisté
        /// </summary>
        public bool IsSavedAccount { get; set; }

        /// <summary>
        /// Nombre de comptes supprimés
        /// </summary>
        public int RemovedSavedAccountCount { get; set; }

        #endregion

        #region Files

        /// <summary>
        /// Nombre de fichiers dans la session
        /// </summary>
        public int FileCount { get; set; }

        /// <summary>
        /// Poids total des fichiers dans la session
        /// </summary>
        public long FileTotalWeight { get; set; }

        /// <summary>
        /// Liste des formats de fichiers importés
        /// </summary>
        public IList<string> FileFormats { get; set; }

        /// <summary>
        /// Taille maximale des fichiers de la session
        /// </summary>
        public int FileMaxSize { get; set; }

        /// <summary>
        /// Poids maximal des fichiers de la session
        /// </summary>
        public int FileMaxWeight { get; set; }

        #endregion

        #region Informations UI

        /// <summary>
        /// Version du navigateur web
        /// </summary>
        public string UIBrowserVersion { get; set; }

        /// <summary>
        /// Fonctionnalité "Edition en groupe" utilisée
        /// </summary>
        public bool UIIsGroupEdit { get; set; }

        /// <summary>
        /// Ordre des fichiers modifié manuellement
        /// </summary>
        public bool UIIsUserSorted { get; set; }

        /// <summary>
        /// Liste des préfixes impliqués dans l'édition en groupe
        /// </summary>
        public IList<string> UIGroupPrefixPattern { get; set; }

        /// <summary>
        /// Liste des suffixe impliqués dans l'édition en groupe
        /// </summary>
        public IList<string> UIGroupSuffixPattern { get; set; }

        /// <summary>
        /// Nombre de lignes remplies par la base de données de métamapping
        /// </summary>
        public int UIFilledFromMetaCount { get; set; }

        #endregion

        #region Informations sur le document

        /// <summary>
        /// Document contenant des positions géographiques
        /// </summary>
        public bool DocumentIsGeoLoc { get; set; }

        /// <summary>
        /// Document déplacé sur la carte
        /// </summary>
        public bool DocumentIsMoved { get; set; }

        /// <summary>
        /// Document agrandis
        /// </summary>
        public bool DocumentIsEnlarged { get; set; }

        /// <summary>
        /// Liste des action réalisées sur les lieux du document
        /// </summary>
        public IList<string> DocumentActions { get; set; }

        #endregion

        #region Processus

        /// <summary>
        /// Liste des étapes du processus réalisées
        /// </summary>
        public IList<int> WorkflowSteps { get; set; }

        /// <summary>
        /// Valeur de l'énumérante WorkflowStatus
        /// </summary>
        public int WorkflowStatus { get; set; }

        /// <summary>
        /// Nombre d'affichages de la fenêtre de relance
        /// </summary>
        public int WorkflowRetryDialogCount { get; set; }

        /// <summary>
        /// Nombre de relances
        /// </summary>
        public int WorkflowRetryCount { get; set; }

        /// <summary>
        /// Durée totale du processus en secondes
        /// </summary>
        public long WorkflowTotalDuration { get; set; }

        /// <summary>
        /// Busy box: Traitement réussi
        /// </summary>
        public bool ProcessingIsSuccess { get; set; }

        /// <summary>
        /// Busy box: Nombre de fichiers traités
        /// </summary>
        public int ProcessingFileCount { get; set; }

        /// <summary>
        /// Busy box: Traitement ordonné
        /// </summary>
        public bool ProcessingIsOrdered { get; set; }

        /// <summary>
        /// Busy box: Somme des poids des fichiers traités
        /// </summary>
        public long ProcessingTotalWeight { get; set; }

        /// <summary>
        /// Busy box: durée totale du processus en secondes
        /// </summary>
        public int ProcessingTotalDuration { get; set; }

        /// <summary>
        /// Busy box: Nombre de fichiers traités avec succès
        /// </summary>
        public int ProcessingSuccesCount { get; set; }

        /// <summary>
        /// Busy box: Nombre de fichiers traités avec warning
        /// </summary>
        public int ProcessingWarningCount { get; set; }

        /// <summary>
        /// Busy box: Nombre de fichiers traités avec erreur
        /// </summary>
        public int ProcessingErrorCount { get; set; }

        /// <summary>
        /// Busy box: Nombre de fichiers traités avec abandon
        /// </summary>
        public int ProcessingAbortCount { get; set; }

        #endregion

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public StatsWorkflowRequestDataV3() {
            // Every list starts empty, so a new object is sent with empty lists rather than nulls
            // and the Add methods work without extra setup.
            this.FileFormats = new List<string>();
            this.UIGroupPrefixPattern = new List<string>();
            this.UIGroupSuffixPattern = new List<string>();
            this.DocumentActions = new List<string>();
            this.WorkflowSteps = new List<int>();
        }

        /// <summary>
        /// Ajoute un format de fichier
        /// </summary>
        /// <param name="fileFormat">Format à ajouter</param>
        public void AddFileFormat(string fileFormat) {
            // Null or empty formats are skipped so they never show up as meaningless entries in
            // the statistics.
            if (string.IsNullOrEmpty(fileFormat)) { return; }

            // The public setter can leave the list null, so it is recreated before use.
            if (this.FileFormats == null) {
                this.FileFormats = new List<string>();
            }

            // Each format appears once no matter how many files share it: three files of one
            // format give a single entry, while FileCount still holds 3.
            if (!this.FileFormats.Contains(fileFormat)) {
                this.FileFormats.Add(fileFormat);
            }
        }

        /// <summary>
        /// Ajoute un préfixe pour l'édition en groupe
        /// </summary>
        /// <param name="prefix">Préfixe à ajouter</param>
        public void AddUIGroupPrefixPattern(string prefix) {
            // Empty prefixes are dropped; the same null-list and duplicate rules as AddFileFormat
            // apply.
            if (string.IsNullOrEmpty(prefix)) { return; }

            if (this.UIGroupPrefixPattern == null) {
                this.UIGroupPrefixPattern = new List<string>();
            }

            // The comparison uses the list's default string equality, so prefixes that differ only
            // in case are stored as separate entries.
            if (!this.UIGroupPrefixPattern.Contains(prefix)) {
                this.UIGroupPrefixPattern.Add(prefix);
            }
        }

        /// <summary>
        /// Ajoute un suffixe pour l'édition en groupe
        /// </summary>
        /// <param name="suffix">Suffixe à ajouter</param>
        public void AddUIGroupSuffixPattern(string suffix) {
            // Empty suffixes are dropped, with the same rules as the prefix list.
            if (string.IsNullOrEmpty(suffix)) { return; }

            if (this.UIGroupSuffixPattern == null) {
                this.UIGroupSuffixPattern = new List<string>();
            }

            // A suffix already present is not added again, so the list holds each suffix once.
            if (!this.UIGroupSuffixPattern.Contains(suffix)) {
                this.UIGroupSuffixPattern.Add(suffix);
            }
        }

        /// <summary>
        /// Ajoute un pas du processus
        /// </summary>
        /// <param name="step">Pas réalisé</param>
        public void AddWorkflowStep(int step) {
            // Unlike the string lists there is no empty check here: 0 is a valid step and gets
            // recorded.
            if (this.WorkflowSteps == null) {
                this.WorkflowSteps = new List<int>();
            }

            // Steps are kept in the order they first appear, and repeated steps are ignored, so
            // going back to a step does not add it again.
            if (!this.WorkflowSteps.Contains(step)) {
                this.WorkflowSteps.Add(step);
            }
        }

        /// <summary>
        /// Ajoute un action
        /// </summary>
        /// <param name="action">Action réalisée</param>
        public void AddDocumentAction(string action) {
            // Empty action names are skipped.
            if (string.IsNullOrEmpty(action)) { return; }

            if (this.DocumentActions == null) {
                this.DocumentActions = new List<string>();
            }

            // An action done several times on the document is stored only once, so this list shows
            // which actions happened, not how often.
            if (!this.DocumentActions.Contains(action)) {
                this.DocumentActions.Add(action);
            }
        }

    }
}
