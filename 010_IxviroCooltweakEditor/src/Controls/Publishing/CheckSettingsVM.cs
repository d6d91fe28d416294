using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Services;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;
using Ixviro.Core.Utils;
using Ixviro.Web.Social.Flickr;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    /// <summary>
    /// ViewModel permettant d'interagir avec l'écran d'affichage des messages de contrôle avant la publication
    /// </summary>
    public class CheckSettingsVM : WorkflowItemBaseVM
    {
        #region Events

        /// <summary>
        /// Requête déclenchée auprès du contrôle hôte pour afficher un navigateur web et charger la page de configuration Facebook
        /// </summary>
        public event EventHandler<EventArgs<string>> FacebookBrowserRequest;

        /// <summary>
        /// Déclenche l'événement FacebookBrowserRequest
        /// </summary>
        /// <param name="url">Url de la page de configuration Facebook</param>
        private void OnFacebookBrowserRequest(string url)
        {
            // No browser is opened when the host has not subscribed; the request is simply
            // dropped.
            if (FacebookBrowserRequest != null)
                FacebookBrowserRequest(this, new EventArgs<string>(url));
        }

        /// <summary>
        /// Requête déclenchée auprès du contrôle hôte pour afficher un navigateur web et charger la page de configuration Flickr
        /// </summary>
        public event EventHandler<EventArgs<string>> FlickrBrowserRequest;

        /// <summary>
        /// Déclenche l'événement FlickrBrowserRequest
        /// </summary>
        /// <param name="url">Url de la page de configuration Flickr</param>
        private void OnFlickrBrowserRequest(string url)
        {
            if (FlickrBrowserRequest != null)
                FlickrBrowserRequest(this, new EventArgs<string>(url));
        }

        /// <summary>
        /// Requête déclenchée auprès du contrôle hôte pour afficher un navigateur web et charger la page de configuration Twitter
        /// </summary>
        public event EventHandler<EventArgs<string>> TwitterBrowserRequest;

        /// <summary>
        /// Déclenche l'événement TwitterBrowserRequest
        /// </summary>
        /// <param name="url">Url de la page de configuration Twitter</param>
        private void OnTwitterBrowserRequest(string url)
        {
            if (TwitterBrowserRequest != null)
                TwitterBrowserRequest(this, new EventArgs<string>(url));
        }

        /// <summary>
        /// Requête déclenchée auprès du contrôle hôte pour déterminer s'il doit effectuer un changement de visibilité de noeuds sur le navigateur web
        /// </summary>
        public event EventHandler<EventArgs<bool>> ChangeBrowserVisibilityRequest;

        /// <summary>
        /// Déclenche l'événement ChangeBrowserVisibilityRequest
        /// </summary>
        /// <param name="isVisible">True pour rendre visible les informations du navigateur web</param>
        private void OnChangeBrowserVisibilityRequest(bool isVisible)
        {
            if (ChangeBrowserVisibilityRequest != null)
                ChangeBrowserVisibilityRequest(this, new EventArgs<bool>(isVisible));
        }

        #endregion

        #region Récupération des informations (Binding)

        /// <summary>
        /// Retourne l'étape courante du workflow liée à ce ViewModel
        /// </summary>
        public override WorkflowSteps WorkflowStep
        {
            get { return WorkflowSteps.CheckSettings; }
        }

        /// <summary>
        /// Retourne la collection des messages du ViewModel
        /// </summary>
        public ObservableCollection<MessageTypes> Messages
        {
            get { return messages; }
        }

        /// <summary>
        /// Retourne le provider des propriétés du ViewModel
        /// </summary>
        protected new ICheckSettingsProvider Provider
        {
            // This is null when the base provider does not implement ICheckSettingsProvider.
            get { return base.Provider as ICheckSettingsProvider; }
        }

        /// <summary>
        /// Retourne si le message Facebook doit être affiché
        /// </summary>
        public bool IsFacebookAppPrivacyVisible
        {
            // A warning shows only if the provider listed it and the user has not ticked its box;
            // both conditions are re-checked on each read.
            get { return Messages.Contains(MessageTypes.FacebookAppPrivacy) && !IsFacebookAppPrivacyMessageChecked; }
        }

        /// <summary>
        /// Retourne si le message Flickr doit être affiché
        /// </summary>
        public bool IsFlickrGeoSettingsVisible
        {
            get { return Messages.Contains(MessageTypes.FlickrGeoSettings) && !IsFlickrGeoSettingsMessageChecked; }

        }

        /// <summary>
        /// Retourne si le message Twitter doit être affiché
        /// </summary>
        public bool IsTwitterGeoSettingsVisible
        {
            get { return Messages.Contains(MessageTypes.TwitterGeoSettings) && !IsTwitterGeoSettingsMessageChecked; }
        }

        /// <summary>
        /// Valeur indiquant si l'utilisateur a coché cette case afin qu'elle ne s'affiche plus
        /// </summary>
        public bool IsFacebookAppPrivacyMessageChecked
        {
            get { return isFacebookAppPrivacyMessageChecked; }
            set
            {
                isFacebookAppPrivacyMessageChecked = value;
                OnPropertyChanged("IsFacebookAppPrivacyMessageChecked");
                // Visibility is refreshed before NextStepIfEmpty runs, so IsEmpty sees the new
                // checkbox state. While the message stays visible, this also requests its settings
                // page again.
                OnMessageVisibilityChanged(MessageTypes.FacebookAppPrivacy);

                // Only checking a box can move the wizard on; unchecking it just brings the
                // warning back.
                if (value)
                    NextStepIfEmpty();
            }
        }

        /// <summary>
        /// Valeur indiquant si l'utilisateur a coché cette case afin qu'elle ne s'affiche plus
        /// </summary>
        public bool IsFlickrGeoSettingsMessageChecked
        {
            get { return isFlickrGeoSettingsMessageChecked; }
            set
            {
                isFlickrGeoSettingsMessageChecked = value;
                OnPropertyChanged("IsFlickrGeoSettingsMessageChecked");
                OnMessageVisibilityChanged(MessageTypes.FlickrGeoSettings);

                if (value)
                    NextStepIfEmpty();
            }

        }

        /// <summary>
        /// Valeur indiquant si l'utilisateur a coché cette case afin qu'elle ne s'affiche plus
        /// </summary>
        public bool IsTwitterGeoSettingsMessageChecked
        {
            get { return isTwitterGeoSettingsMessageChecked; }
            set
            {
                isTwitterGeoSettingsMessageChecked = value;
                OnPropertyChanged("IsTwitterGeoSettingsMessageChecked");
                OnMessageVisibilityChanged(MessageTypes.TwitterGeoSettings);

                if(value)
                    NextStepIfEmpty();
            }
        }

        /// <summary>
        /// Nom du fichier image à afficher sur l'entête du message Facebook "FacebookAppPrivacy"
        /// </summary>
        [LocalizableProperty]
        public string FacebookPanelImage
        {
            get { return "fb_privacy.png"; }
        }

        #endregion

        #region Champs locaux

        // Etat de la case à cocher du message Facebook
        private bool isFacebookAppPrivacyMessageChecked;

        // Etat de la case à cocher du message Flickr
        private bool isFlickrGeoSettingsMessageChecked;

        // Etat de la case à cocher du message Twitter
        private bool isTwitterGeoSettingsMessageChecked;

        // Collection observable des messages à afficher
        private readonly ObservableCollection<MessageTypes> messages = new ObservableCollection<MessageTypes>();

        #endregion

        #region Constructeur

        /// <summary>
        /// Construit un nouvel objet VM à l'aide du provider ICheckSettingsProvider indiqué
        /// </summary>
        /// <param name="provider">Provider des propriétés du ViewModel</param>
        public CheckSettingsVM(ICheckSettingsProvider provider)
            : base(provider)
        {
            // Next stays enabled from the start; the checkboxes only hide warnings and never block
            // the step.
            IsNextStepEnabled = true;
            // Any Add or Clear on the collection re-evaluates every listed message. Each visible
            // message therefore raises its browser request again on every change.
            messages.CollectionChanged += messages_CollectionChanged;
        }

        /// <summary>
        /// Evénement appelé lorsqu'un message est ajouté ou retiré de la collection "Messages"
        /// </summary>
        /// <param name="sender">Objet d'origine de l'événement</param>
        /// <param name="e">Paramètres de l'événement</param>
        void messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Par sécurité, on raffraichit tous les messages
            foreach (MessageTypes msg in Messages)
                OnMessageVisibilityChanged(msg);
        }

        /// <summary>
        /// Détecte un changement de visibilité sur un message
        /// </summary>
        /// <param name="message">Message impacté par le changement</param>
        private void OnMessageVisibilityChanged(MessageTypes message)
        {
            switch (message)
            {
                case MessageTypes.FacebookAppPrivacy:
                    OnPropertyChanged("IsFacebookAppPrivacyVisible");
                    // The settings page is requested only while the warning is shown, so a
                    // dismissed or unlisted message never opens a page.
                    if (IsFacebookAppPrivacyVisible)
                        OnFacebookBrowserRequest("https://www.facebook.com/settings?tab=applications");
                    break;
                case MessageTypes.FlickrGeoSettings:
                    OnPropertyChanged("IsFlickrGeoSettingsVisible");
                    if(IsFlickrGeoSettingsVisible)
                        OnFlickrBrowserRequest(Flickr.BaseWebUri + "/account/geo/privacy");
                    break;
                case MessageTypes.TwitterGeoSettings:
                    OnPropertyChanged("IsTwitterGeoSettingsVisible");
                    if(IsTwitterGeoSettingsVisible)
                        OnTwitterBrowserRequest("https://twitter.com/settings/account");
                    break;
            }
        }

        /// <summary>
        /// Retourne la clef à utiliser pour enregistrer l'état d'affichage d'un message
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>Clef à utiliser pour l'enregistrement des préférences de l'utilisateur</returns>
        private string GetMessagePreferenceKey(MessageTypes message)
        {
            // The check-settings provider also serves as the authentication provider whose user
            // identifies the stored preferences.
            IAuthenticationProvider provider = Provider;
            // Without a provider or an authenticated user, a fixed run of 32 '0' characters stands
            // in for the hash. All such sessions then share one key per message.
            string userIdHash = (provider != null && provider.AuthenticatedUser != null) ? CryptographyUtils.GetMD5(provider.AuthenticatedUser.Id)
                                   : string.Empty.PadLeft(32, '0');

            // The key joins the enum's integer value and a hash of the user id, so each message is
            // remembered per user. For FlickrGeoSettings the number part is "1", because the
            // members count from 0. Reordering or inserting enum members therefore changes keys
            // and leaves earlier stored choices unread.
            return string.Format("PrefCheckSettings_{0}_{1}", ((int)message).ToString("d"), userIdHash);
        }

        /// <summary>
        /// Passe à l'étape suivante si la liste est vide
        /// </summary>
        private void NextStepIfEmpty()
        {
            // Si la liste d'attente est vide, on passe directement à l'étape suivante
            if (IsEmpty())
            {
                // The step is disabled before moving on so no further checkbox change can trigger
                // a second NextStep.
                IsEnabled = false;
                NextStep();
            }
        }

        /// <summary>
        /// Indique si tous les messages sont trouvés comme étant lus par l'utilisateur
        /// </summary>
        /// <returns>True si aucun message n'est à afficher</returns>
        private bool IsEmpty()
        {
            // An empty list counts as done without consulting the visibility properties.
            if (Messages.Count == 0) return true;
            return (!IsFacebookAppPrivacyVisible) && (!IsFlickrGeoSettingsVisible) && (!IsTwitterGeoSettingsVisible);
        }

        #endregion

        #region Gestion de l'interface (interne)

        /// <summary>
        /// Se produit lorsque le retour à l'étape précédente est demandé
        /// </summary>
        /// <returns>True pour autoriser le passage à l'étape précédente</returns>
        protected override bool PreviousStepInternal()
        {
            // On autorise toujours le retour à l'étape précédente
            return true;
        }

        /// <summary>
        /// Se produit lorsque la procédure de validation de l'étape courante est traitée
        /// </summary>
        /// <returns>True pour autoriser le passage à l'étape suivante</returns>
        protected override bool NextStepInternal()
        {
            // A preference is written for every message currently listed, including unchecked
            // ones. Unchecking a box therefore overwrites an earlier dismissal, while messages
            // absent from the list keep whatever was stored before.
            foreach (MessageTypes message in Messages)
            {
                MessagePreferenceInfo preferences = null;
                switch (message)
                {
                    case MessageTypes.FacebookAppPrivacy:
                        preferences = new MessagePreferenceInfo { IsChecked = IsFacebookAppPrivacyMessageChecked };
                        break;
                    case MessageTypes.FlickrGeoSettings:
                        preferences = new MessagePreferenceInfo { IsChecked = IsFlickrGeoSettingsMessageChecked };
                        break;
                    case MessageTypes.TwitterGeoSettings:
                        preferences = new MessagePreferenceInfo { IsChecked = IsTwitterGeoSettingsMessageChecked };
                        break;
                }

                // Preferences stay null for an enum value not handled above, and such a message is
                // then never saved.
                if (preferences != null)
                {
                    try
                    {
                        // Each message is saved as a separate user entry under its per-user key,
                        // serialized without metadata.
                        Cooltweak.Configuration.ConfigurationManager.SetUserSecuredEntry(GetMessagePreferenceKey(message),
                                                                                         preferences.JSonSerialize(
                                                                                             JSonSerializeOptions
                                                                                                 .NoMeta));
                    }
                    catch (Exception ex)
                    {
                        var wrappedEx =
                            new WrappedErrorException("CheckSettingsVM_00002",
                                                      "Impossible de sérialiser les préférences de l'utilisateur", ex);
                        Tracer.Error("Erreur lors de l'écriture des préférences de l'utilisateur", wrappedEx, false);
                    }
                }
            }

            // Leaving the step is never refused, even when saving a preference failed; the error
            // is only traced.
            return true;
        }

        /// <summary>
        /// Se produit lorsque le contrôle hôte du ViewModel passe en visibilité
        /// </summary>
        protected override void OnFocusInternal()
        {
            // Focus can come back when the user returns from a later step, so the list is rebuilt
            // from the provider each time instead of appended to.
            Messages.Clear();

            // On demande au controller la liste des messages
            IList<MessageTypes> msgs = Provider.CheckUserSettings();

            // On ajoute les messages simples s'ils sont à afficher
            if (msgs != null && msgs.Count > 0)
            {
                foreach (MessageTypes msg in msgs)
                    Messages.Add(msg);
            }

            // Si la liste est vide on passe à l'étape suivante
            if (IsEmpty())
            {
                // When the provider reports nothing to warn about, the step is skipped at once.
                // The stored preferences are only read when at least one message is listed.
                IsEnabled = false;
                NextStep();
            }
            else
            {
                // Reading stops at the first entry that throws, so flags read before the failure
                // keep their new value and the remaining ones keep their previous value. The flags
                // are never reset here, so a missing entry leaves the value from an earlier visit.
                try
                {
                    // Facebook
                    string setting = Cooltweak.Configuration.ConfigurationManager.GetUserSecuredEntry(GetMessagePreferenceKey(MessageTypes.FacebookAppPrivacy));
                    if (!string.IsNullOrEmpty(setting))
                    {
                        MessagePreferenceInfo info = setting.JSonDeserialize<MessagePreferenceInfo>();
                        // The setter refreshes the warning's visibility, and a stored dismissal
                        // moves the step on once no listed warning is left to show.
                        IsFacebookAppPrivacyMessageChecked = info.IsChecked;
                    }

                    // Flickr
                    setting = Cooltweak.Configuration.ConfigurationManager.GetUserSecuredEntry(GetMessagePreferenceKey(MessageTypes.FlickrGeoSettings));
                    if (!string.IsNullOrEmpty(setting))
                    {
                        MessagePreferenceInfo info = setting.JSonDeserialize<MessagePreferenceInfo>();
                        IsFlickrGeoSettingsMessageChecked = info.IsChecked;
                    }

                    // Twitter
                    setting = Cooltweak.Configuration.ConfigurationManager.GetUserSecuredEntry(GetMessagePreferenceKey(MessageTypes.TwitterGeoSettings));
                    if (!string.IsNullOrEmpty(setting))
                    {
                        MessagePreferenceInfo info = setting.JSonDeserialize<MessagePreferenceInfo>();
                        IsTwitterGeoSettingsMessageChecked = info.IsChecked;
                    }

                }
                catch (CryptographicException)
                {
                    // Non-blocking exception
                    Tracer.Info("Les données ne sont pas déchiffrables car elles ont été encodées par une version antérieure de l'application ou par un autre utilisateur");
                }
                catch (Exception ex)
                {
                    var wrappedEx = new WrappedErrorException("CheckSettingsVM_00001", "Impossible de désérialiser les préférences de l'utilisateur", ex);
                    Tracer.Error("Erreur lors de la lecture des préférences de l'utilisateur", wrappedEx, false);
                }
            }
        }

        /// <summary>
        /// Se produit lorsque le contrôle hôte du ViewModel passe en invisibilité
        /// </summary>
        protected override void OnLostFocusInternal()
        {
            // On rafraichit les informations sur l'utilisateur (certains paramètres peuvent être modifiés sur le navigateur)
            if (Messages.Count > 0)
                ReloadUserSettings();
        }

        /// <summary>
        /// Se produit lorsque l'opérateur clique sur le bouton de fin du workflow
        /// </summary>
        protected override void OnWorkflowEndInternal()
        {
            // Par défaut aucune action en fin de workflow
        }

        /// <summary>
        /// Se produit lorsque le contrôle hôte du ViewModel transmet un résultat de dialogue à ce ViewModel
        /// </summary>
        /// <param name="results">Résultat du dialogue</param>
        protected override void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results)
        {
            // Par défaut aucun résultat de dialogue n'est géré par ce ViewModel
        }

        /// <summary>
        /// Se produit lorsque le contrôle hôte du ViewModel signale un changement de l'état de modalité du mode de dialogue interactif
        /// </summary>
        /// <param name="isModalContext">True si l'affichage est de type modal</param>
        protected override void OnHostModalContextChangeInternal(bool isModalContext)
        {
            // Sur un changement de la visibilité du dialogue interactif, on change également la visibilité du navigateur
            OnChangeBrowserVisibilityRequest(!isModalContext);
        }

        #endregion

        #region Communication asynchrone avec le provider

        /// <summary>
        /// Recharge les préférences et paramètres de l'utilisateur à partir du provider
        /// </summary>
        private void ReloadUserSettings()
        {
            // On crée un thread pour la connexion
            UpdateLoadingStatus(true, Translator.GetString("WebLoginWindow_LoadingPreferences"));

            // The calling thread waits on the returned event until it is set, so the reload has
            // ended before this method returns. The loading status is cleared here as well as in
            // the completion callback.
            AutoResetEvent evt = AsyncManager.StartAsync<AsyncManager.AsyncMethodResults<AuthenticatedUserInfo>>(LoadUserPreferencesAsync, OnLoadUserPreferencesAsyncDone);
            evt.WaitOne();
            UpdateLoadingStatus(false, null);
        }

        /// <summary>
        /// Effectue le chargement des informations de l'utilisateur de façon asynchrone
        /// </summary>
        AsyncManager.AsyncMethodResults<AuthenticatedUserInfo> LoadUserPreferencesAsync()
        {
            // Results start with no data and are filled in only on success; any exception from the
            // provider is stored rather than thrown.
            var results = new AsyncManager.AsyncMethodResults<AuthenticatedUserInfo>(null);

            try
            {
                // On procède dans un premier temps à la connexion
                IAuthenticationProvider provider = Provider;
                results.Data = provider.GetAuthenticatedUserInfo();
                results.IsSuccess = true;
                // The new user replaces the one GetMessagePreferenceKey hashes, so later reads and
                // writes may use different keys. If GetAuthenticatedUserInfo throws, this line is
                // skipped and the previous user is kept.
                Provider.AuthenticatedUser = results.Data;
            }
            catch (Exception ex)
            {
                results.IsSuccess = false;
                results.Error = ex;
            }

            return results;
        }

        /// <summary>
        /// Méthode appelée lorsque le rechargement asynchrone des données est achevé
        /// </summary>
        /// <param name="results">Résultat de l'appel asynchrone</param>
        void OnLoadUserPreferencesAsyncDone(AsyncManager.AsyncMethodResults<AuthenticatedUserInfo> results)
        {
            UpdateLoadingStatus(false, null);
        }

        #endregion

        #region Sous-classes

        /// <summary>
        /// Type d'un message à afficher
        /// </summary>
        public enum MessageTypes
        {
            /// <summary>
            /// Message "Votre application Facebook semble avoir des paramètres de confidentialité (privacy) trop larges"
            /// </summary>
            FacebookAppPrivacy,

            /// <summary>
            /// Ce message "Votre application Flickr semble avoir des paramètres (country unique) susceptibles d'empêcher 
            /// l'affichage de la carte sur les photos localisées"
            /// </summary>
            FlickrGeoSettings,

            /// <summary>
            /// Ce message "Votre application Twitter semble avoir des paramètres de confidentialité (privacy) trop larges"
            /// </summary>
            TwitterGeoSettings
        }

        /// <summary>
        /// Classe servant à enregistrer les préférences de l'utilisateur pour un message donné
        /// </summary>
        private class MessagePreferenceInfo
        {
            #region Informations sur le message

            /// <summary>
            /// Retourne ou définit si le message est coché ou non
            /// </summary>
            public bool IsChecked { get; set; }

            #endregion
        }

        #endregion
    }
}
