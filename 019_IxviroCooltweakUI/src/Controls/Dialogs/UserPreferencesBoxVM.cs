using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media.Imaging;

using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Data;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.UI;
using Ixviro.Cooltweak.UI.Controls;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Cooltweak.Web;
using Ixviro.Web.Social;

using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Wpf.ViewModels;
using Ixviro.Wpf.Tools;
using Ixviro.Medias.Tools;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs {
    /// <summary>
    /// Modèle de vue de la fenêtre des préférences utilisateurs
    /// </summary>
    public class UserPreferencesBoxVM : BaseVM, INotifyPropertyChanged {

        #region Classes Internes

        /// <summary>
        /// Décrit un pack de langue
        /// </summary>
        public class LocalizedPackageVM : BaseVM, INotifyPropertyChanged {

            /// <summary>
            /// Culture du pack de langue
            /// </summary>
            public string Culture { get; private set; }

            /// <summary>
            /// Url du drapeau du pack de langue
            /// </summary>
            protected string flagUrl;

            /// <summary>
            /// Url du drapeau du pack de langue
            /// </summary>
            public string FlagUrl {
                // Setting the URL always raises FlagUrl, but the flag image is fetched again only
                // when the URL differs from the last one requested, so assigning the same URL
                // twice costs no second download.
                get { return this.flagUrl; }
                set {
                    this.flagUrl = value;
                    OnPropertyChanged("FlagUrl");
                    // flagDataUrl is updated before the asynchronous load starts, so a later
                    // assignment of the same URL is seen as already requested.
                    if (this.flagUrl != this.flagDataUrl) {
                        this.flagDataUrl = this.flagUrl;
                        // The old image is cleared on the field without raising FlagData, so bound
                        // views keep showing it until the callback assigns the new image.
                        this.flagData = null;
                        // The callback sets FlagData through the private setter, which raises the
                        // change notification once the image is available.
                        ImageTools.LoadImageAsync(this.flagDataUrl, bi => { this.FlagData = bi; return true; });
                    }
                }
            }

            /// <summary>
            /// Image télécharger depuis FlagDataUrl
            /// </summary>
            private BitmapImage flagData;

            /// <summary>
            /// Image télécharger depuis FlagDataUrl
            /// </summary>
            public BitmapImage FlagData {
                get { return this.flagData; }
                private set {
                    this.flagData = value;
                    OnPropertyChanged("FlagData");
                }
            }

            /// <summary>
            /// Url du dernier drapeau téléchargé
            /// </summary>
            private string flagDataUrl;

            /// <summary>
            /// Libellé représentant la culture du pack
            /// </summary>
            protected string cultureLabel;

            /// <summary>
            /// Libellé représentant la culture du pack
            /// </summary>
            public string CultureLabel {
                get { return this.cultureLabel; }
                set {
                    this.cultureLabel = value;
                    OnPropertyChanged("CultureLabel");
                }
            }

            /// <summary>
            /// Liste des noms des traducteurs contributeurs à ce pack de langue
            /// </summary>
            protected readonly ObservableCollection<string> contributors = new ObservableCollection<string>();

            /// <summary>
            /// Liste des noms des traducteurs contributeurs à ce pack de langue
            /// </summary>
            public ObservableCollection<string> Contributors {
                get { return this.contributors; }
            }

            /// <summary>
            /// Résumé des contributeurs pour un pack de langue
            /// </summary>
            public string ContributorsLabelSummary {
                // This is the short form of ContributorsLabel: the joined names are cut word by
                // word at 40 characters with "..." appended, and the "Translators" prefix is not
                // counted in that limit.
                get { return Translator.GetString("Translators") + ": " + string.Join(", ", this.Contributors).WordWiseCut(40, "..."); }
            }


            /// <summary>
            /// Résumé des contributeurs pour un pack de langue
            /// </summary>
            public string ContributorsLabel {
                get { return Translator.GetString("Translators") + ": " + string.Join(", ", this.Contributors); }
            }

            /// <summary>
            /// Pourcentage de complétion d'un pack de langue 
            /// </summary>
            protected int completionPercent;

            /// <summary>
            /// Pourcentage de complétion d'un pack de langue 
            /// </summary>
            public int CompletionPercent {
                get { return this.completionPercent; }
                set {
                    this.completionPercent = value;
                    OnPropertyChanged("CompletionPercent");
                    OnPropertyChanged("IsCompletePack");
                }
            }

            /// <summary>
            /// Défini si le pack de langue est complet ou non
            /// </summary>
            public bool IsCompletePack {
                // Only exactly 100 counts as complete. Because the constructor rounds, a pack with
                // 999 of 1000 strings (99.9) also shows 100 and counts as complete.
                get { return this.CompletionPercent == 100; }
            }

            /// <summary>
            /// Date de dernière modification du pack de langue
            /// </summary>
            protected DateTime dateLastModification;

            /// <summary>
            /// Date de dernière modification du pack de langue
            /// </summary>
            public DateTime DateLastModification {
                get { return this.dateLastModification; }
                set {
                    this.dateLastModification = value;
                    OnPropertyChanged("DateLastModification");
                    OnPropertyChanged("DateLastModificationLabel");
                }
            }

            /// <summary>
            /// Date de dernière modification du pack de langue
            /// </summary>
            public string DateLastModificationLabel {
                get {
                    try {
                        // The result has a fixed French pattern with a literal "à", whatever the
                        // interface culture.
                        return this.DateLastModification.ToLocalTime().ToString("dddd d MMMM yyyy à HH:mm");
                    }
                    catch {
                        // If the local-time conversion or formatting throws, the raw value is
                        // shown with a GMT+0 suffix, which treats it as UTC.
                        return this.DateLastModification.ToString("dddd d MMMM yyyy à HH:mm") + " (GMT+0)";
                    }
                }
            }
            /// <summary>
            /// Installation du pack bloqué ou non
            /// </summary>
            protected bool isInstallEnabled;

            /// <summary>
            /// Installation bloquer ou non (pour mettre à jour la liste des packs)
            /// </summary>
            public bool IsInstallEnabled {
                get { return this.isInstallEnabled; }
                set {
                    this.isInstallEnabled = value;
                    OnPropertyChanged("IsInstallEnabled");
                }
            }

            /// <summary>
            /// Créé une nouvelle instance de LocalizedPackageVM
            /// </summary>
            /// <param name="culture">Culture du pack</param>
            public LocalizedPackageVM(string culture) {
                this.Culture = culture;
                // Adding or removing a contributor must refresh both label properties, because
                // they are computed from the collection and have no setter to raise notifications.
                this.contributors.CollectionChanged += new NotifyCollectionChangedEventHandler(Contributors_CollectionChanged);
            }

            /// <summary>
            /// Créé une nouvelle instance de LocalizedPackageVM à partir d'une réponse provenant du serveur
            /// </summary>
            /// <param name="pack">Pack de langue</param>
            public LocalizedPackageVM(GetLanguagePackListResponseData.LanguagePackInfo pack) : this(pack.Culture) {
                this.FlagUrl = pack.FlagUrl;
                this.CultureLabel = pack.CultureLabel;
                // Completion is the share of translated strings rounded to the nearest whole
                // percent. For example, 45 of 60 strings gives 4500 / 60 = 75. Math.Max keeps the
                // divisor at least 1, so a pack that reports 0 total strings gives 0 instead of
                // dividing by zero.
                this.CompletionPercent = (int)Math.Round(
                    pack.CompleteStringCount * 100f / Math.Max(1, pack.TotalStringCount)
                );
                // The setter also raises DateLastModificationLabel, so the formatted date follows
                // this value.
                this.DateLastModification = pack.DateLastUpdate;

                // Contributors are added one at a time, so the contributor labels are notified
                // once per name.
                foreach (var contributor in pack.Contributors) {
                    this.Contributors.Add(contributor);
                }
            }

            /// <summary>
            /// Méthode appelée lorsque la liste des contributeurs récupérée est changée
            /// </summary>
            /// <param name="sender">Objet source</param>
            /// <param name="e">Evenement</param>
            void Contributors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
                OnPropertyChanged("ContributorsLabelSummary");
                OnPropertyChanged("ContributorsLabel");
            }

            /// <summary>
            /// Evénement changement de propriété
            /// </summary>
            event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged { add { this.PropertyChanged += value; } remove { this.PropertyChanged -= value; } }
        }

        /// <summary>
        /// Modèle de vue pour une valeur de résolution de DPI
        /// </summary>
        public class DpiResolutionVM : BaseVM, INotifyPropertyChanged {

            /// <summary>
            /// Unité des dimensions
            /// </summary>
            protected SizeUnits unit;

            /// <summary>
            /// Type d'unité de mesure
            /// </summary>
            public SizeUnits Unit {
                get { return this.unit; }
                set {
                    this.unit = value;
                    OnPropertyChanged("Unit");
                }
            }

            /// <summary>
            /// Résolution
            /// </summary>
            protected int dpi = WpfBitmapTools.WpfWorkingDPI;

            /// <summary>
            /// Résolution
            /// </summary>
            public int Dpi {
                get { return this.dpi; }
                set {
                    // The value is clamped to at least 1. Zero or negative input, such as 0 or
                    // -72, is stored as 1 and never reaches the stored preferences.
                    this.dpi = value > 0 ? value : 1;
                    OnPropertyChanged("Dpi");
                }
            }

            /// <summary>
            /// Evénement changement de propriété
            /// </summary>
            event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged { add { this.PropertyChanged += value; } remove { this.PropertyChanged -= value; } }
        }

        /// <summary>
        /// Décrit un compte enregistré
        /// </summary>
        public class PrefSavedAccountVM : BaseVM, IEquatable<PrefSavedAccountVM>, INotifyPropertyChanged {
            /// <summary>
            /// Service de connexion
            /// </summary>
            private OnlineServices service;

            /// <summary>
            /// Service de connexion
            /// </summary>
            public OnlineServices Service { 
                get { return this.service; }
                private set {
                    this.service = value;
                    OnPropertyChanged("Service");
                }
            }

            /// <summary>
            /// Liste des données d'authentification décrivant un compte
            /// </summary>
            private UserAuthData authData;

            /// <summary>
            /// Liste des données d'authentification décrivant un compte
            /// </summary>
            protected UserAuthData AuthData {
                get { return this.authData; }
                private set { 
                    this.authData = value;
                    OnPropertyChanged("AuthData");
                    // The three display properties below are computed from authData, so they are
                    // raised here together with AuthData.
                    OnPropertyChanged("UserDisplayName");
                    OnPropertyChanged("UserLogin");
                    OnPropertyChanged("UserIconPathLabel");
                }
            }

            /// <summary>
            /// Nom ou email de l'utilisatuer
            /// </summary>
            public string UserDisplayName {
                // When no display name is available, the label falls back to the localized
                // "AccountOn" text, with the translated service name inserted.
                get { return this.authData != null && !string.IsNullOrEmpty(this.authData.DisplayName) ? this.authData.DisplayName : string.Format(Translator.GetString("AccountOn"), Translator.GetString(Service)); }
            }

            /// <summary>
            /// Login de l'utilisateur
            /// </summary>
            public string UserLogin {
                // With no authentication data the login is empty, and RemoveAccount ignores
                // accounts whose login is empty.
                get { return this.authData != null ? this.authData.Login : ""; }
            }

            /// <summary>
            /// Icone de l'utilisateur du compte
            /// </summary>
            public string UserIconPathLabel {
                get { return this.authData != null ? this.authData.ProfileImagePath : ""; }
            }

            /// <summary>
            /// Créé une nouvelle instance d'un compte enregistré
            /// </summary>
            /// <param name="service">Service de connexion</param>
            /// <param name="authData">Données d'authentidication</param>
            public PrefSavedAccountVM(OnlineServices service, UserAuthData authData) {
                this.Service = service;
                this.AuthData = authData;
            }

            /// <summary>
            /// Verifie si une autre instance est identique
            /// </summary>
            /// <param name="other">Autre instance</param>
            /// <returns>Résultat de la comparaison</returns>
            public bool Equals(PrefSavedAccountVM other) {
                // Two accounts are equal when both the service and the login match; the display
                // name and the image do not take part. The string key "Service.Login" is the same
                // one used by GetHashCode, so equal accounts always produce the same hash.
                return other != null && other.Service + "." + other.UserLogin == this.Service + "." + this.UserLogin;
            }

            /// <summary>
            /// Récupère le code de hashage de cette instance
            /// </summary>
            /// <returns></returns>
            public override int GetHashCode() {
                // This must stay in step with Equals, because ObservableCollection.Remove in
                // RemoveAccount relies on Equals to find the account.
                return (this.Service + "." + this.UserLogin).GetHashCode();
            }

            /// <summary>
            /// Evénement changement de propriété
            /// </summary>
            event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged { add { this.PropertyChanged += value; } remove { this.PropertyChanged -= value; } }
        }

        /// <summary>
        /// Décrit la liste des comptes pour un service
        /// </summary>
        public class PrefSavedAccountListVM : BaseVM, INotifyPropertyChanged {
            /// <summary>
            /// Service de connexion
            /// </summary>
            private OnlineServices service;

            /// <summary>
            /// Liste des comptes
            /// </summary>
            private readonly ObservableCollection<PrefSavedAccountVM> accounts = new ObservableCollection<PrefSavedAccountVM>();

            /// <summary>
            /// Liste des comptes
            /// </summary>
            public ObservableCollection<PrefSavedAccountVM> Accounts {
                get { return this.accounts; }
            }

            /// <summary>
            /// Service de connexion
            /// </summary>
            public OnlineServices Service {
                get { return this.service; }
                protected set {
                    this.service = value;
                    OnPropertyChanged("Service");
                    // ServiceLabel is computed from Service, so it is raised together with it.
                    OnPropertyChanged("ServiceLabel");
                }
            }

            /// <summary>
            /// Libellé du service de connexion
            /// </summary>
            public string ServiceLabel {
                get {
                    return Translator.GetString(this.Service);
                }
            }

            /// <summary>
            /// Créé une nouvelle instance de PrefSavedAccountListVM avec un service donné
            /// </summary>
            /// <param name="service">Service de connexion</param>
            public PrefSavedAccountListVM(OnlineServices service) {
                this.Service = service;
            }

            /// <summary>
            /// Evénement changement de propriété
            /// </summary>
            event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged { add { this.PropertyChanged += value; } remove { this.PropertyChanged -= value; } }
        }
        #endregion

        #region Variables Membres

        /// <summary>
        /// Evenement de demande de décocher enregistrement des login/mot de passe
        /// </summary>
        public event EventHandler SaveCredentialUncheckedWithSavedAccounts;

        /// <summary>
        /// Préférences utilisateurs d'origine
        /// </summary>
        protected UserPreferenceInfo initialPreferences;

        /// <summary>
        /// Liste des cultures supportées par le processus
        /// </summary>
        protected readonly ObservableCollection<LocalizedPackageInfo> uiCultures = new ObservableCollection<LocalizedPackageInfo>();

		/// <summary>
		/// Liste des cultures supportées par le processus
		/// </summary>
		public ObservableCollection<LocalizedPackageInfo> UiCultures {
			get { return this.uiCultures; }
		}

        /// <summary>
        /// Culture courante de l'interface
        /// </summary>
        protected LocalizedPackageInfo selectedUiCulture;

        /// <summary>
        /// Culture courante de l'interface
        /// </summary>
        public LocalizedPackageInfo SelectedUiCulture {
            get { return this.selectedUiCulture; }
            set {
                this.selectedUiCulture = value;
                OnPropertyChanged("SelectedUiCulture");
                OnPropertyChanged("IsCultureExternalOverride");
            }
        }

        /// <summary>
        /// Liste des contributeurs du pack de la culture actuellement sélectionnée
        /// </summary>
        public System.Collections.Generic.IList<ContributorCardControlVM> SelectedCultureContributors {
            get {
                List<ContributorCardControlVM> contributors = new List<ContributorCardControlVM>();
                if (this.SelectedUiCulture != null) {
                    foreach (var contributor in this.SelectedUiCulture.Contributors) {
                        contributors.Add(new ContributorCardControlVM(contributor, false));
                    }
                }
                return contributors;
            }
        }

        /// <summary>
        /// Répertoire de travail temporaire
        /// </summary>
        protected string userWorkingDirectory;

        /// <summary>
        /// Répertoire de travail temporaire
        /// </summary>
        public string UserWorkingDirectory {
            get { return this.userWorkingDirectory; }
            set {
                this.userWorkingDirectory = value;
                OnPropertyChanged("UserWorkingDirectory");
            }
        }

        /// <summary>
        /// Est-ce que l'autoupgrade est activé
        /// </summary>
        protected bool isAutoUpdateInstallEnabled;

        /// <summary>
        /// Est-ce que l'autoupgrade est activé
        /// </summary>
        public bool IsAutoUpdateInstallEnabled {
            get { return this.isAutoUpdateInstallEnabled; }
            set {
                this.isAutoUpdateInstallEnabled = value;
                OnPropertyChanged("IsAutoUpdateInstallEnabled");
            }
        }

        /// <summary>
        /// Est-ce que l'autoupgrade est modifiable
        /// </summary>
        public bool IsAutoUpdateInstallEnabledEditable {
            get { return !InstallSettings.IsBetaVersion; }
        }

        /// <summary>
        /// Est-ce que l'application est une version beta
        /// </summary>
        public bool IsBetaVersion {
            get { return InstallSettings.IsBetaVersion; }
        }

        /// <summary>
        /// Initiaisation terminée
        /// </summary>
        private bool isInitialized = false;

        /// <summary>
        /// Défini si la culture utilisée est la culture courante par defaut (externe)
        /// </summary>
        public bool IsCultureExternalOverride {
            // True only when the selected culture has the same two-letter language as the culture
            // the dialog was opened with, and a downloaded pack has replaced that language. This
            // getter reads initialPreferences, so it needs Initialize to have run.
            get { return this.SelectedUiCulture.Culture != null && this.initialPreferences.Culture != null && this.initialPreferences.Culture.TwoLetterISOLanguageName == this.SelectedUiCulture.Culture.TwoLetterISOLanguageName && this.IsCurrentCultureExternalRefresh; }
        }

        /// <summary>
        /// Défini si la culture de référence est la culture de l'utilisateur
        /// </summary>
        protected bool IsCurrentCultureExternalRefresh { get; set; }

        /// <summary>
        /// Défini si la liste des packs de langues est en cours de chargement
        /// </summary>
        private bool isLoadingLocalizedPackages;

        /// <summary>
        /// Défini si la liste des packs de langues est en cours de chargement
        /// </summary>
        public bool IsLoadingLocalizedPackages {
            get { return this.isLoadingLocalizedPackages; }
            protected set {
                this.isLoadingLocalizedPackages = value;
                OnPropertyChanged("IsLoadingLocalizedPackages");
            }
        }

        /// <summary>
        /// Défini si le panneau des packs de langue doit être affiché ou non
        /// </summary>
        protected bool isLocalizedPackPanelOpen;

        /// <summary>
        /// Défini si le panneau des packs de langue doit être affiché ou non
        /// </summary>
        public bool IsLocalizedPackPanelOpen {
            get { return this.isLocalizedPackPanelOpen; }
            set {
                // The panel is opened by LoadLocalizedPackageListAsync and
                // InstallLocalizedPackage, and closed after a successful download.
                this.isLocalizedPackPanelOpen = value;
                OnPropertyChanged("IsLocalizedPackPanelOpen");
            }
        }

        /// <summary>
        /// Défini si des packages de langues additionnels sont disponibles en ligne
        /// </summary>
        public bool IsAdditionalPackageAvailable {
            // This is kept current by AdditionalPackages_CollectionChanged, because the count can
            // change without any setter being called.
            get { return this.AdditionalPackages.Count > 0; }
        }

        /// <summary>
        /// Liste additionnelle des packages de langues disponibles
        /// </summary>
        private readonly ObservableCollection<LocalizedPackageVM> additionalPackages = new ObservableCollection<LocalizedPackageVM>();

        /// <summary>
        /// Liste additionnelle des packages de langues disponibles
        /// </summary>
        public ObservableCollection<LocalizedPackageVM> AdditionalPackages {
            get { return this.additionalPackages; }
        }

        /// <summary>
        /// Défini si la fenêtre de progression doit être affichée ou non
        /// </summary>
        protected bool isProgressWindowVisible;

        /// <summary>
        /// Défini si la fenêtre de progression doit être affichée ou non
        /// </summary>
        public bool IsProgressWindowVisible {
            get { return isProgressWindowVisible; }
            set {
                this.isProgressWindowVisible = value;
                OnPropertyChanged("IsProgressWindowVisible");
                // Showing the progress window always turns the tray balloon off, so the two are
                // never both enabled by this setter. Turning the window off does not turn the
                // balloon back on.
                if (value) {
                    this.IsTrayIconBalloonEnabled = false;
                }
            }
        }

        /// <summary>
        /// Défini si la fenêtre de fin de processus doit être affichée ou non
        /// </summary>
        protected bool isProcessEndNotificationWindowEnabled;

        /// <summary>
        /// Défini si la fenêtre de fin de processus doit être affichée ou non
        /// </summary>
        public bool IsProcessEndNotificationWindowEnabled {
            get { return isProcessEndNotificationWindowEnabled; }
            set {
                isProcessEndNotificationWindowEnabled = value;
                this.OnPropertyChanged("IsProcessEndNotificationWindowEnabled");
            }
        }

        /// <summary>
        /// Défini si l'affichage s'effectue avec la ballon de l'icone systray
        /// </summary>
        protected bool isTrayIconBalloonEnabled;

        /// <summary>
        /// Défini si l'affichage s'effectue avec la ballon de l'icone systray
        /// </summary>
        public bool IsTrayIconBalloonEnabled {
            get { return isTrayIconBalloonEnabled; }
            set {
                this.isTrayIconBalloonEnabled = value;
                OnPropertyChanged("IsTrayIconBalloonEnabled");
            }
        }

        /// <summary>
        /// Défini si l'affichage des news doit contenir uniquement des informations CoolTweak
        /// </summary>
        protected bool isOnlyCoolTweakNews;

        /// <summary>
        /// Défini si l'affichage des news doit contenir uniquement des informations CoolTweak
        /// </summary>
        public bool IsOnlyCoolTweakNews {
            get { return this.isOnlyCoolTweakNews; }
            set {
                this.isOnlyCoolTweakNews = value;
                OnPropertyChanged("IsOnlyCoolTweakNews");
            }
        }

        /// <summary>
        /// Défini si l'affichage des news doit être notifié par le moteur
        /// </summary>
        protected bool isNewsNotificationEnabled;

        /// <summary>
        /// Défini si l'affichage des news doit être notifié par le moteur
        /// </summary>
        public bool IsNewsNotificationEnabled {
            get { return this.isNewsNotificationEnabled; }
            set {
                this.isNewsNotificationEnabled = value;
                OnPropertyChanged("IsNewsNotificationEnabled");
            }
        }

        /// <summary>
        /// Défini si l'enregistrement des identifiants est enregistré
        /// </summary>
        protected bool isIdSaveEnabled;

        /// <summary>
        /// Défini si l'enregistrement des identifiants est enregistré
        /// </summary>
        public bool IsIdSaveEnabled {
            get { return isIdSaveEnabled; }
            set {
                this.isIdSaveEnabled = value;
                OnPropertyChanged("IsIdSaveEnabled");

                // Si les préferences ont déjà été initialisées et que des comptes sont enregistrés
                if(this.isInitialized && this.SavedAccounts.Count > 0 && !this.IsIdSaveEnabled) {
                    this.OnSaveCredentialUncheckedWithSavedAccounts();
                }
            }
        }

        /// <summary>
        /// Liste des comptes enregistrés
        /// </summary>
        protected readonly ObservableCollection<PrefSavedAccountListVM> savedAccounts = new ObservableCollection<PrefSavedAccountListVM>();

        /// <summary>
        /// Liste des comptes enregistrés
        /// </summary>
        public ObservableCollection<PrefSavedAccountListVM> SavedAccounts {
            get { return this.savedAccounts; }
        }

        /// <summary>
        /// Défini si le bouton d'effaçage des données enregistrées doit être actif ou non
        /// </summary>
        public bool IsClearDataButtonEnabled {
            // This is also raised manually in RemoveAccount, because removing one account from a
            // group that still has other accounts does not change SavedAccounts.
            get { return this.SavedAccounts.Count > 0; }
        }

        /// <summary>
        /// Libellé du nombre de comptes enregistrés
        /// </summary>
        public string SavedAccountCountLabel {
            get {
                // The empty case checks the number of service groups. Because LoadAllSavedAccounts
                // never adds an empty group, 0 groups means 0 accounts. The other two cases count
                // accounts across all groups: 1 account gives the singular text, and 3 accounts
                // spread over 2 services gives the plural text with 3.
                return this.SavedAccounts.Count == 0
                    ? Translator.GetString("PrefSavedAccountListVM_LabelNoSavedAccount")
                    : this.SavedAccounts.Sum(s => s.Accounts.Count) == 1
                        ? Translator.GetString("PrefSavedAccountListVM_LabelOneSavedAccount")
                        : string.Format(Translator.GetString("PrefSavedAccountListVM_LabelMultipleSavedAccounts"), this.SavedAccounts.Sum(s => s.Accounts.Count));
            }
        }

        /// <summary>
        /// Liste des résolutions disponibles
        /// </summary>
        protected readonly ObservableCollection<DpiResolutionVM> resolutions = new ObservableCollection<DpiResolutionVM>();

        /// <summary>
        /// Liste des résolutions disponibles
        /// </summary>
        public IList<DpiResolutionVM> Resolutions {
            get { return this.resolutions; }
        }
        #endregion

        /// <summary>
        /// Créé une nouvelle instance de la fenêtre des préférences utilisateurs
        /// </summary>
        public UserPreferencesBoxVM() {
            // These handlers keep the computed properties (IsClearDataButtonEnabled,
            // SavedAccountCountLabel and IsAdditionalPackageAvailable) in step with their
            // collections.
            this.SavedAccounts.CollectionChanged += new NotifyCollectionChangedEventHandler(SavedAccounts_CollectionChanged);
            this.AdditionalPackages.CollectionChanged += new NotifyCollectionChangedEventHandler(AdditionalPackages_CollectionChanged);
        }

        /// <summary>
        /// Initialise la vue avec les informations de préférences utilisateurs
        /// </summary>
        /// <param name="userPreferences">Préférences utilisateurs</param>
        /// <param name="applicationInfo">Informations de l'application</param>
        public void Initialize(UserPreferenceInfo userPreferences, ApplicationInfo applicationInfo) {
            // Kept as the base for GetUserPreferences, so settings this dialog does not edit pass
            // through unchanged.
            this.initialPreferences = userPreferences;

            // This must stay false until the end of the method, so that setting IsIdSaveEnabled
            // below does not raise the confirmation event.
            this.isInitialized = false;

            // Initialisation des résolutions supportées
            this.Resolutions.Clear();
            // Every SizeUnits value always gets exactly one entry. A unit with no stored
            // resolution starts at 300 DPI, not at the class default of WpfWorkingDPI.
            foreach (SizeUnits unit in Enum.GetValues(typeof(SizeUnits))) {
                if (userPreferences.Resolutions.ContainsKey(unit)) {
                    this.Resolutions.Add(new DpiResolutionVM()
                    {
                        Unit = unit,
                        Dpi = userPreferences.Resolutions[unit].Dpi
                    });
                }
                else { this.Resolutions.Add(new DpiResolutionVM() { Unit = unit, Dpi = 300 }); }
            }

            // Initialisation de la liste des cultures supportées
            this.InitializeLocaleList(userPreferences);
            
            // Initialisation de qq indicateurs
            this.IsNewsNotificationEnabled = userPreferences.IsNewsNotificationEnabled;
            // Cleared before loading, so calling Initialize again does not duplicate account
            // groups.
            this.SavedAccounts.Clear();

            // Initialisation des préférences d'application
            this.IsProgressWindowVisible = ((userPreferences.EngineDisplayMode & EngineActionSettings.EngineDisplayModes.NoProgress) != EngineActionSettings.EngineDisplayModes.NoProgress);
            // As above: the end-of-run window is shown as enabled when the NoEndNotification flag
            // is not set.
            this.IsProcessEndNotificationWindowEnabled = ((userPreferences.EngineDisplayMode & EngineActionSettings.EngineDisplayModes.NoEndNotification) != EngineActionSettings.EngineDisplayModes.NoEndNotification);
            this.IsOnlyCoolTweakNews = userPreferences.IsCooltweakOnlyNews;
            this.UserWorkingDirectory = userPreferences.WorkingDirectory;
            this.IsAutoUpdateInstallEnabled = userPreferences.IsAutoUpdateInstallEnabled;
            // The balloon is assigned after IsProgressWindowVisible, so the stored flag decides
            // its final value even when the progress-window setter has just turned it off.
            this.IsTrayIconBalloonEnabled = ((userPreferences.EngineDisplayMode & EngineActionSettings.EngineDisplayModes.NoTrayBalloon) != EngineActionSettings.EngineDisplayModes.NoTrayBalloon);
            
            // Initialisation des préférences de comptes
            foreach (var account in this.LoadAllSavedAccounts()) {
                // Accounts are loaded before IsIdSaveEnabled is set, so the saved-account count is
                // already correct by the time that option is read.
                this.SavedAccounts.Add(account);
            }
            // Because isInitialized is still false, this assignment never raises
            // SaveCredentialUncheckedWithSavedAccounts, even when it sets false while accounts
            // exist.
            this.IsIdSaveEnabled = userPreferences.IsCredentialStorageEnabled;

            // From here on, user changes to IsIdSaveEnabled can raise the confirmation event.
            this.isInitialized = true;
        }

        /// <summary>
        /// Initialise la liste des langues supportée
        /// </summary>
        /// <param name="userPreferences"></param>
        private void InitializeLocaleList(UserPreferenceInfo userPreferences) {
            // Requires the running Application to implement ILocalizedApplication, and its package
            // list to be non-empty for the First calls below.
            ILocalizedApplication localizedApplication = Application.Current as ILocalizedApplication;
            this.UiCultures.Clear();
            foreach (var c in localizedApplication.LocalizedPackages) {
                this.UiCultures.Add(c.Value);
            }

            // Cultures are matched on their two-letter language only. If there is no match, or no
            // stored culture, the first package is selected. First throws when the list is empty.
            this.SelectedUiCulture = userPreferences.Culture != null
                ? this.UiCultures.FirstOrDefault(c => c.Culture.TwoLetterISOLanguageName == userPreferences.Culture.TwoLetterISOLanguageName) ?? this.UiCultures.First()
                : this.UiCultures.First();
        }

        /// <summary>
        /// Récupère de façon temps réel les paramètres utilisateurs
        /// </summary>
        /// <returns></returns>
        public UserPreferenceInfo GetUserPreferences() {
            // Works on a clone so that reading the current values never changes
            // initialPreferences, which stays the reference for IsCultureExternalOverride.
            UserPreferenceInfo userPreferences = this.initialPreferences.Clone();

            userPreferences.Culture = this.SelectedUiCulture.Culture;
            // Error reports, statistics reports and tooltips are always written as enabled,
            // whatever the original values were.
            userPreferences.IsErrorReportEnabled = userPreferences.IsStatsReportEnabled = true; 
            // A beta version always stores auto-update as enabled, which matches
            // IsAutoUpdateInstallEnabledEditable being false in that case.
            userPreferences.IsAutoUpdateInstallEnabled = InstallSettings.IsBetaVersion || this.IsAutoUpdateInstallEnabled;
            userPreferences.WorkingDirectory = this.UserWorkingDirectory;
            userPreferences.IsTooltipEnabled = true;
            // Each option is stored inverted, because the flag means that the feature is off (see
            // Initialize).
            userPreferences.SetEngineDisplayModeFlag(EngineActionSettings.EngineDisplayModes.NoProgress, !this.IsProgressWindowVisible);
            userPreferences.SetEngineDisplayModeFlag(EngineActionSettings.EngineDisplayModes.NoEndNotification, !this.IsProcessEndNotificationWindowEnabled);
            userPreferences.SetEngineDisplayModeFlag(EngineActionSettings.EngineDisplayModes.NoTrayBalloon, !this.IsTrayIconBalloonEnabled);
            userPreferences.IsNewsNotificationEnabled = this.IsNewsNotificationEnabled;
            userPreferences.IsCooltweakOnlyNews = this.IsOnlyCoolTweakNews;
            userPreferences.IsCredentialStorageEnabled = this.IsIdSaveEnabled;

            // The resolution map is rebuilt from the dialog rows. Since Resolutions holds one row
            // per unit, Add never meets a duplicate key here.
            userPreferences.Resolutions.Clear();
            foreach (var res in this.Resolutions) {
                userPreferences.Resolutions.Add(res.Unit, new UnitResolutionInfo() { Unit = res.Unit, Dpi = res.Dpi });
            }
            return userPreferences;
        }

        #region Gestion des Comptes

        /// <summary>
        /// Supprime un compte de l'utilisateur
        /// </summary>
        /// <param name="account">Compte à supprimer</param>
        public void RemoveAccount(PrefSavedAccountVM account) {
            // Accounts with no login are ignored, because the credential store removes accounts by
            // service and login.
            if (account != null && !string.IsNullOrEmpty(account.UserLogin)) {
                try {
                    // The stored credential is removed first. If that throws, the lists on screen
                    // are left unchanged and the error is logged.
                    CredentialManager.RemoveAccount(account.Service, account.UserLogin);

                    PrefSavedAccountListVM actualList = null;
                    int i;
                    // After the loop, i holds the index of the matching group, because the loop
                    // exits with break as soon as it finds it.
                    for (i = 0; i < this.SavedAccounts.Count; i++) {
                        if (this.SavedAccounts[i].Service == account.Service) {
                            actualList = this.SavedAccounts[i];
                            break;
                        }
                    }

                    if (actualList != null) {
                        actualList.Accounts.Remove(account);
                        if (actualList.Accounts.Count == 0) {
                            // An emptied group is removed so the list never shows a service
                            // without accounts. This also keeps the zero-group test in
                            // SavedAccountCountLabel accurate.
                            this.SavedAccounts.RemoveAt(i);
                        }
                        // Raised here as well, because removing an account from a group that is
                        // not emptied does not raise CollectionChanged on SavedAccounts.
                        OnPropertyChanged("IsClearDataButtonEnabled");
                    }
                }
                catch (Exception ex) {
                    WrappedErrorException werr = new WrappedErrorException(Translator.GetString("OperationFailed"), string.Format(Translator.GetString("UserPreferencesBoxVM_AccountRemove_MessageError"), account.Service), ex);
                    Tracer.Error("UserPreferencesBoxVM_AccountRemove_FailRemoveAccount", werr, false);
                }
            }
        }

        /// <summary>
        /// Supprime tous les comptes d'un service
        /// </summary>
        public void RemoveAllServiceAccounts(OnlineServices service) {
            try {
                // Credentials are cleared before the screen list. If the store throws, the group
                // stays visible and the error is logged.
                CredentialManager.RemoveAccounts(service);

                PrefSavedAccountListVM actualList = null;
                int i;
                for (i = 0; i < this.SavedAccounts.Count; i++) {
                    if (this.SavedAccounts[i].Service == service) {
                        actualList = this.SavedAccounts[i];
                        break;
                    }
                }

                if (actualList != null) {
                    // The group's accounts are cleared before the group is dropped, so any view
                    // still bound to that group's Accounts collection sees it emptied.
                    actualList.Accounts.Clear();
                    this.SavedAccounts.RemoveAt(i);
                }
            }
            catch (Exception ex) {
                WrappedErrorException werr = new WrappedErrorException(Translator.GetString("OperationFailed"), string.Format(Translator.GetString("UserPreferencesBoxVM_AccountAllRemove_MessageError"), service), ex);
                Tracer.Error("UserPreferencesBoxVM_AccountAllRemove_FailRemoveAccount", werr, false);
            }
        }

        /// <summary>
        /// Réinitialise tous les comptes enregistrés
        /// </summary>
        public void RemoveAllAccounts() {
            // The service list is copied first, because each call removes a group from
            // SavedAccounts while the loop is running. A service that fails is logged, and the
            // loop goes on to the others.
            foreach (var service in this.SavedAccounts.Select(s => s.Service).ToList()) {
                RemoveAllServiceAccounts(service);
            }
        }

        /// <summary>
        /// Récupère la liste de tous les comptes enregistrés
        /// </summary>
        /// <returns>Liste des comptes enregistrés organisés par service</returns>
        private IList<PrefSavedAccountListVM> LoadAllSavedAccounts() {
            List<PrefSavedAccountListVM> accounts = new List<PrefSavedAccountListVM>();
            // Several operators can map to the same service; this list keeps each service only
            // once. Operators with no mapping are skipped.
            List<OnlineServices> loadedSServices = new List<OnlineServices>();

            // Pour chaque opérateur supporté
            foreach (var current in InstallSettings.AvailableOperators) {

                // On récupère le service associé 
                if (!InstallSettings.OperatorOnlineServiceMapping.ContainsKey(current)) {
                    continue;
                }
                OnlineServices service = InstallSettings.OperatorOnlineServiceMapping[current];

                // Si le service a déjà été traité on ignore l'opérateur
                if (loadedSServices.Contains(service)) {
                    continue;
                }
                loadedSServices.Add(service);
            }

            // On parcourt les services par ordre de leurs libellés
            foreach (var service in loadedSServices.OrderBy(s => Translator.GetString(s)).ToList()) {

                // Liste des comptes enregistrés pour ce service
                IList<UserAuthData> actualAccounts = CredentialManager.GetAccountList(service, false);
                // Services with no stored accounts (a null or empty list) get no group. This keeps
                // every group non-empty.
                if (actualAccounts == null || actualAccounts.Count == 0) {
                    continue;
                }

                PrefSavedAccountListVM model = new PrefSavedAccountListVM(service);
                // On ajoute les comptes
                foreach (var account in actualAccounts) {
                    model.Accounts.Add(new PrefSavedAccountVM(service, account));
                }

                // On ajoute le model
                accounts.Add(model);
            }

            return accounts;
        }
        #endregion

        #region Gestions de packs de langues

        /// <summary>
        /// Callback appellée lorsque la liste des comptes enregistrés est changée
        /// </summary>
        /// <param name="sender">Sender source</param>
        /// <param name="e">Evenement</param>
        private void SavedAccounts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            this.OnPropertyChanged("IsClearDataButtonEnabled");
            this.OnPropertyChanged("SavedAccountCountLabel");
        }

        /// <summary>
        /// Méthode appellée lorsque la liste des packs de langues
        /// </summary>
        /// <param name="sender">Sender source</param>
        /// <param name="e">Evenement</param>
        private void AdditionalPackages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            this.OnPropertyChanged("IsAdditionalPackageAvailable");
        }

        /// <summary>
        /// Récupère la liste des packages traduits depuis le serveur
        /// </summary>
        public void LoadLocalizedPackageListAsync() {
            // A request already in progress blocks a new one. The list is cleared before the call,
            // so only the results of this request are shown.
            if (!this.IsLoadingLocalizedPackages) {
                this.IsLoadingLocalizedPackages = true;
                this.AdditionalPackages.Clear();

                CooltweakProxy proxy = ConfigurationManager.GetCooltweakProxy();
                proxy.GetLanguagePackListAsync(GetLanguagePackListAsync_Success, GetLanguagePackListAsync_Error);
                // The panel is opened right away, so the loading state is visible while the
                // request runs.
                this.IsLocalizedPackPanelOpen = true;
            }
        }

        /// <summary>
        /// Méthode appellée lorsque la récupération de la liste des packs de langues à réussie
        /// </summary>
        /// <param name="response">Réponse du serveur</param>
        /// <returns></returns>
        private bool GetLanguagePackListAsync_Success(GetLanguagePackListResponseData response) {
            // The loading flag is reset before the list is filled, including when the response has
            // no packages.
            this.IsLoadingLocalizedPackages = false;
            foreach (GetLanguagePackListResponseData.LanguagePackInfo package in response.Packages) {
                // Server packages with no identifier are left out; this check comes before the
                // installed-package lookup.
                if (string.IsNullOrEmpty(package.PackageId)) {
                    continue;
                }

                // Packages that are already installed locally, matched by PackageId, are not
                // offered again.
                if (LocalizationManager.Current.LocalizedPackages.Any(p => p.Value.PackageId == package.PackageId)) {
                    continue;
                }

                this.AdditionalPackages.Add(new LocalizedPackageVM(package));
            }
            return true;
        }

        /// <summary>
        /// Méthode appellée lorsque la récupération de la liste des packs de langues a échoué
        /// </summary>
        /// <param name="error">Exception capturée</param>
        /// <returns>Booléen</returns>
        private bool GetLanguagePackListAsync_Error(Exception error) {
            // On failure the loading state is reset and the list stays empty. The error is not
            // shown to the user.
            this.IsLoadingLocalizedPackages = false;
            return true;
        }

        /// <summary>
        /// Installe un pack de langue à partir du serveur
        /// </summary>
        /// <param name="package">Pack à installer</param>
        public void InstallLocalizedPackage(LocalizedPackageVM package) {
            // Unlike LoadLocalizedPackageListAsync, this does not check whether a load is already
            // running. The list of packs on offer is cleared while the download runs.
            this.IsLoadingLocalizedPackages = true;
            this.IsLocalizedPackPanelOpen = true;
            this.AdditionalPackages.Clear();

            CooltweakProxy proxy = ConfigurationManager.GetCooltweakProxy();
            DownloadLanguagePackRequestData request = new DownloadLanguagePackRequestData();
            request.Culture = package.Culture;
            proxy.DownloadLanguagePackAsync(request, DownloadLanguagePackAsync_Success, DownloadLanguagePackAsync_Error);
        }        

        /// <summary>
        /// Callback appellée si le téléchargement d'un pack de langue a réussi 
        /// </summary>
        /// <param name="response">Réponse du serveur</param>
        /// <returns></returns>
        private bool DownloadLanguagePackAsync_Success(DownloadLanguagePackResponseData response) {
            this.IsLoadingLocalizedPackages = false;
            // The panel is closed even when the import below fails.
            this.IsLocalizedPackPanelOpen = false;

            // Si le pack n'a pas pu être intégré
            if (!LocalizationManager.Current.ImportExternalLocalizedPackage(response)) {
                return true;
            }

            // The language list is rebuilt from the current dialog values, so the selection the
            // user made is kept unless the new pack replaces it.
            this.InitializeLocaleList(this.GetUserPreferences());
            // This marks that the culture the dialog was opened with has been refreshed from a
            // downloaded pack, which IsCultureExternalOverride depends on.
            if (initialPreferences.Culture != null && initialPreferences.Culture.ToString() == response.Culture) {
                this.IsCurrentCultureExternalRefresh = true;
            }

            // On recherche le pack téléchargé
            var search = this.UiCultures.Where(c => c.PackageId == response.PackageId);
            // The newly installed pack becomes the selection when it is found by PackageId;
            // otherwise the selection from InitializeLocaleList stays.
            LocalizedPackageInfo package = search.FirstOrDefault();
            if (package != null) {
                this.SelectedUiCulture = package;
            }
            return true;
        }

        /// <summary>
        /// Callback appellée si le téléchargement d'un pack de langue a échoué
        /// </summary>
        /// <param name="error">Erreur capturée</param>
        /// <returns></returns>
        private bool DownloadLanguagePackAsync_Error(Exception error) {
            // Only the loading flag is reset. The panel stays open, and the offered list stays
            // empty until the user loads it again.
            this.IsLoadingLocalizedPackages = false;
            return true;
        }
        #endregion

        /// <summary>
        /// Déclenche l'événement de demande de décocher l'enregistrement des identifiants
        /// </summary>
        private void OnSaveCredentialUncheckedWithSavedAccounts() {
            // The handler is raised only when at least one subscriber is attached.
            if(this.SaveCredentialUncheckedWithSavedAccounts != null) {
                this.SaveCredentialUncheckedWithSavedAccounts(this, new EventArgs());
            }
        }

        /// <summary>
        /// Evénement changement de propriété
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged { add { this.PropertyChanged += value; } remove { this.PropertyChanged -= value; } }
    }
}
