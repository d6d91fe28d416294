using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Web.Requests.V3 {
    /// <summary>
    /// Données de statistiques concernant la fenêtre de préférences
    /// </summary>
    [Serializable]
    public class StatsPreferencesBoxRequestDataV3 {

        /// <summary>
        /// Culture modifiée
        /// </summary>
        public bool IsCultureChanged { get; set; }

        /// <summary>
        /// Dpi modifié
        /// </summary>
        public bool IsDPIChanged { get; set; }

        /// <summary>
        /// Dossier de travail modifié
        /// </summary>
        public bool IsWorkingDirChanged { get; set; }

        /// <summary>
        /// Données personnelles effacées
        /// </summary>
        public bool IsPersonalDataClear { get; set; }

        /// <summary>
        /// Liste des packages de langue téléchargées
        /// </summary>
        public bool IsLocalizedPackageListLoaded { get; set; }

        /// <summary>
        /// Nombre d'installations de packages de langue
        /// </summary>
        public int LocalizedPackageInstallCount { get; set; }

        /// <summary>
        /// Liste des cultures des packages de laguages installés depuis la fenêtre
        /// </summary>
        public IList<string> InstalledLocalizedPackages { get; set; }

        /// <summary>
        /// Installation de mise à jour automatique
        /// </summary>
        public bool IsAutoUpdateInstall { get; set; }

        /// <summary>
        /// Affiche de message de fin d'exécution
        /// </summary>
        public bool IsNewsDisplay { get; set; }

        /// <summary>
        /// Animiation de l'apparition des message de fin d'exécution
        /// </summary>
        public bool IsEndNotificationVisible { get; set; }

        /// <summary>
        /// Affiche des messages de progression du traitement de l'action
        /// </summary>
        public bool IsProcessProgressVisible { get; set; }

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public StatsPreferencesBoxRequestDataV3() {
            // The list starts empty rather than null, so AddLocalizedPackageInstall and the
            // serialized payload never see a missing list on a freshly built object.
            this.InstalledLocalizedPackages = new List<string>();
        }

        /// <summary>
        /// Ajoute une installation de package de langue
        /// </summary>
        public void AddLocalizedPackageInstall(string culture) {
            // The counter goes up on every call, even for a culture already listed, so it counts
            // installs while the list only holds distinct cultures: installing "fr" twice gives a
            // count of 2 and one entry.
            this.LocalizedPackageInstallCount++;
            // Guards against the list having been set to null through the public setter or by a
            // deserializer.
            if (this.InstalledLocalizedPackages == null) {
                this.InstalledLocalizedPackages = new List<string>();
            }
            // Duplicate cultures are kept out; null is not rejected here, so a null culture is
            // added once like any other value.
            if (!this.InstalledLocalizedPackages.Contains(culture)) {
                this.InstalledLocalizedPackages.Add(culture);
            }
        }

    }
}
