/*
 * Runs the publishing workflow step that checks the user's account settings on social services and
 * walks the user through each problem found. On focus, the provider's CheckUserSettings result
 * fills the Messages collection. Every change to that collection re-runs UpdateMessageView, which
 * keeps at most one current message and handles it with a warning dialog, an error dialog or a
 * silent removal. A message leaves the collection when the user dismisses its dialog, or at once
 * if the user earlier asked not to be notified again; that choice is kept per user and per message
 * type in secured configuration entries. Once the collection is empty the step disables itself
 * and, if selected, moves on, while browser events let the view open the matching settings page.
 */
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Cooltweak.UI.Services.Facebook;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.Web;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Security;
using Ixviro.Core.Serializers;
using System.Security.Cryptography;
using System.Windows;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Web.Social;
using Ixviro.Web.Social.Flickr;
using Ixviro.Core;
using Newtonsoft.Json;
using Ixviro.Core.Enums;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    /// <summary>
    /// Workflow step view model whose progress is driven by the contents of Messages rather than by
    /// user navigation buttons.
    /// </summary>
    public class CheckSettingsVM : WorkflowItemBaseVM
    {
        #region Types

        /// <summary>
        /// Each value is a settings problem the provider can report; they are handled one by one in
        /// the order they sit in Messages.
        /// </summary>
        public enum MessageTypes
        {
            FacebookAppPrivacy,
            FacebookMandatoryPermissionMissing,
            FlickrGeoSettings,
            TwitterGeoSettings,
            Web500pxMandatoryPermissionMissing
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs<string>> WebBrowserRequest;
        private void OnWebBrowserRequest(string url)
        {
            // The handler is copied to a local first so a subscriber removing itself between the
            // null check and the call cannot cause a null invocation.
            EventHandler<EventArgs<string>> eWebBrowserRequest = WebBrowserRequest;
            if (eWebBrowserRequest != null)
            {
                eWebBrowserRequest(this, new EventArgs<string>(url));
            }
        }

        public event EventHandler<EventArgs<bool>> ChangeBrowserVisibilityRequest;
        private void OnChangeBrowserVisibilityRequest(bool isVisible)
        {
            EventHandler<EventArgs<bool>> eChangeBrowserVisibilityRequest = ChangeBrowserVisibilityRequest;
            if (eChangeBrowserVisibilityRequest != null)
            {
                eChangeBrowserVisibilityRequest(this, new EventArgs<bool>(isVisible));
            }
        }

        #endregion

        /// <summary>
        /// Pending problems, with the head being the one on screen. Its CollectionChanged handler
        /// drives the whole step, so any Add, Remove or Clear can show a dialog or advance the
        /// workflow.
        /// </summary>
        private readonly ObservableCollection<MessageTypes> messages = new ObservableCollection<MessageTypes>();
        /// <summary>
        /// Set only around the Clear in OnFocusInternal, so that when no message was current,
        /// emptying the list does not advance the step before the new settings are loaded.
        /// </summary>
        private bool isMessageInitialization = false;

        public CheckSettingsVM(Services.ICheckSettingsProvider provider) : base(provider) 
        {
            IsNextStepEnabled = true;
            // Subscribed here, before any Add, so the first message added in OnFocusInternal is
            // shown at once.
            messages.CollectionChanged += new NotifyCollectionChangedEventHandler(messages_CollectionChanged);
        }

        #region Properties

        public override WorkflowSteps WorkflowStep
        {
            get { return WorkflowSteps.CheckSettings; }
        }

        public ObservableCollection<MessageTypes> Messages
        {
            get { return messages; }
        }

        /// <summary>
        /// Hides the base Provider with the narrower type; yields null if the base provider does
        /// not implement ICheckSettingsProvider.
        /// </summary>
        protected new Services.ICheckSettingsProvider Provider
        {
            get { return base.Provider as Services.ICheckSettingsProvider; }
        }

        public bool IsWebBrowserVisible
        {
            get { return isWebBrowserVisible; }
            set
            {
                isWebBrowserVisible = value;
                OnPropertyChanged("IsWebBrowserVisible");
            }
        }

        [Ixviro.Wpf.ViewModels.LocalizableProperty()]
        public string FacebookPanelImage
        {
            get { return "Facebook.png"; }
        }

        protected string actionMessageText;
        protected Core.Enums.ErrorGravities actionMessageType;

        public string ActionMessageText
        {
            get { return actionMessageText; }
            set
            {
                actionMessageText = value;
                OnPropertyChanged("ActionMessageText");
            }
        }

        public Core.Enums.ErrorGravities ActionMessageType
        {
            get { return actionMessageType; }
            set
            {
                actionMessageType = value;
                OnPropertyChanged("ActionMessageType");
                // The icon URL is derived from the type, so bindings to it are told to refresh
                // too.
                OnPropertyChanged("ActionMessageTypeIconUrl");
            }
        }

        public string ActionMessageTypeIconUrl
        {
            get
            {
                var gravity = ActionMessageType;
                // The enum's default value means no message, so no icon; Warning maps to the
                // warning image and every other value to the error image.
                if (gravity == default(Core.Enums.ErrorGravities))
                {
                    return null;
                }
                return (gravity == Core.Enums.ErrorGravities.Warning) ? "Warning.png" : "Error.png";
            }
        }

        #endregion

        #region Message ViewModel

        private void messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateMessageView();
        }

        #region Messages

        /// <summary>
        /// Message currently on screen; null between messages. It is assigned before
        /// OnMessageVisibilityChanged runs, so a handler that removes it synchronously re-enters
        /// UpdateMessageView and hides it correctly.
        /// </summary>
        private MessageTypes? currentMessage;
        protected bool isWebBrowserVisible = false;

        /// <summary>
        /// Shows one message at a time. While the current message is still in the collection
        /// nothing changes; once it is removed it is hidden, and the next message is shown or, if
        /// the list is empty, the step advances.
        /// </summary>
        private void UpdateMessageView()
        {
            if (currentMessage != null)
            {
                if (Messages.Contains(currentMessage.Value))
                {
                    return;
                }
                // Example: Messages is [A, B] with A current. Removing A hides A and clears
                // currentMessage; NextStepIfEmpty does nothing with one item left, so the code
                // falls through and B becomes current. Removing B then hides B, NextStepIfEmpty
                // finds the list empty and advances, and the early return follows.
                OnMessageVisibilityChanged(currentMessage.Value, false);
                currentMessage = null;
                NextStepIfEmpty();
                if (Messages.Count == 0)
                    return;
            }
            // Always picks the head of the list, so messages are shown in insertion order.
            currentMessage = (Messages.Count > 0) ? (MessageTypes?)Messages[0] : null;
            if (currentMessage != null)
            {
                OnMessageVisibilityChanged(currentMessage.Value, true);
            }
            else if (!isMessageInitialization)
            {
                // Reached when the list is empty and nothing was current, such as after a Clear
                // outside initialization.
                NextStepIfEmpty();
            }
        }

        /// <summary>
        /// This method needs to be called for each message happened in the current step when it is closed.
        /// </summary>
        /// <param name="message">The message enum value to be notified.</param>
        private void OnMessageVisibilityChanged(MessageTypes message, bool isVisible)
        {
            // Cleared for every call, so hiding a message blanks the action text and each shown
            // case sets its own text.
            this.ActionMessageText = null;
            switch (message)
            {
                case MessageTypes.FacebookAppPrivacy:
                    {
                        if (!isVisible)
                        {
                            break;
                        }
                        // Looked up under a key built from the current AuthenticatedUser, so the
                        // stored choice is per user.
                        MessagePreferenceInfo pref = GetMessagePreference(MessageTypes.FacebookAppPrivacy);
                        if (pref.IsChecked)
                        {
                            // If facebook privacy preference is checked, do not display that screen but update the internal state only and continue
                            this.Messages.Remove(message);
                        }
                        else
                        {
                            this.ActionMessageText = Translator.GetString("MessageFacebookAppPrivacy");
                            this.ActionMessageType = Core.Enums.ErrorGravities.Warning;
                            // The callback runs on each button click. Removing the message there
                            // re-enters UpdateMessageView, which shows the next message or
                            // advances.
                            this.ShowUserDialog(FacebookAppPrivacyWarningDialogBoxVM.DialogTemplateName,
                                (host) => new FacebookAppPrivacyWarningDialogBoxVM(host),
                                (vm, e) =>
                                {
                                    // if I go to setting, show browser right now
                                    if (e.Button.Action == FacebookAppPrivacyWarningDialogBoxVM.ViewProfileAction)
                                    {
                                        this.IsWebBrowserVisible = true;
                                        this.OnWebBrowserRequest("http://www.facebook.com/settings/?tab=applications");
                                        // Returning without removing keeps this message current,
                                        // so the step stays on it while the user changes settings
                                        // in the browser.
                                        return;
                                    }
                                    
                                    if (vm.DontNotifyMeAgain)
                                    {
                                        // The preference is written only when the user asks not to
                                        // be notified again; in every case except ViewProfileAction
                                        // the message is removed.
                                        pref.IsChecked = true;
                                        this.UpdateMessagePreference(message, pref);
                                    }
                                    // Removal happens for every button except ViewProfileAction,
                                    // whether or not the preference was saved.
                                    this.Messages.Remove(message);
                                }
                            );
                        }
                    }
                    break;

                case MessageTypes.FacebookMandatoryPermissionMissing:
                    {
                        if (!isVisible)
                        {
                            break;
                        }
                        var description = Translator.GetString("AuthenticateErrorFbPermissionMissing_Description");
                        List<FacebookPermissions> permissions = null;
                        var fbUSerInfo = Provider.AuthenticatedUser as FacebookUserInfo;
                        if (fbUSerInfo != null)
                        {
                            // Keeps only permissions that are mandatory and not granted; optional
                            // permissions are dropped whatever their grant state.
                            permissions = fbUSerInfo.Permissions
                                .Where((p) => { return (p.IsMandatory) ? !p.IsGranted : false; })
                                .Select((p) => { return p.Permission; })
                                .ToList();
                            // The names are joined with commas into the description's format
                            // placeholder. When the user is not a FacebookUserInfo, the
                            // description stays unformatted and Data stays null.
                            description = string.Format(description, string.Join(",", permissions));
                        }

                        // Modal error dialog offering Close and Retry; Data carries the missing
                        // permissions as a JSON array for whoever handles the dialog result.
                        var dialog = new InteractiveWorkflowVM.DialogErrorInfo(
                            "FacebookLogin.layout", InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
                        {
                            IsModal = true,
                            Title = Translator.GetString("Name_ErrorMessage"),
                            Description = description,
                            MessageButtons = UserMessageBoxVM.DialogButtons.Close | UserMessageBoxVM.DialogButtons.Retry,
                            Data = (permissions == null) ? null : JsonConvert.SerializeObject(permissions)
                        };
                        // Nothing here removes the message from Messages, so it stays current
                        // after the error is raised.
                        this.OnError(dialog);
                    }
                    break;

                case MessageTypes.TwitterGeoSettings:
                    if (!isVisible)
                    {
                        break;
                    }
                    // The preference object is captured by the dialog callback and updated in
                    // place when the user opts out.
                    var twitterPref = GetMessagePreference(MessageTypes.TwitterGeoSettings);
                    if (twitterPref.IsChecked)
                    {
                        // If the preference is checked, do not display that screen but update the internal state only and continue
                        Messages.Remove(message);
                    }
                    else
                    {
                        this.ActionMessageText = Translator.GetString("MessageGeoSettings");
                        this.ActionMessageType = Core.Enums.ErrorGravities.Warning;
                        this.ShowUserDialog(TwitterPreferencesWarningDialogBoxVM.DialogTemplateName,
                            (host) => new TwitterPreferencesWarningDialogBoxVM(host),
                            (vm, e) =>
                            {
                                if (e.Button.Action == TwitterPreferencesWarningDialogBoxVM.ViewProfileAction)
                                {
                                    // user will update settings manually: open the browser
                                    this.IsWebBrowserVisible = true;
                                    this.OnWebBrowserRequest("https://twitter.com/settings/security");
                                    return;
                                }

                                if (vm.DontNotifyMeAgain)
                                {
                                    // Saving only marks the preference; Remove below still runs,
                                    // so the dialog closes either way.
                                    twitterPref.IsChecked = true;
                                    this.UpdateMessagePreference(message, twitterPref);
                                }
                                // user close when this message box does not appear anymore
                                Messages.Remove(message);
                            }
                        );
                    }
                    break;

                case MessageTypes.FlickrGeoSettings:
                    {
                        if (!isVisible)
                        {
                            break;
                        }
                        // Same flow as the Twitter case, using the Flickr dialog and preference
                        // key.
                        var flickrPref = GetMessagePreference(MessageTypes.FlickrGeoSettings);
                        if (flickrPref.IsChecked)
                        {
                            // If the preference is checked, do not display that screen but update the internal state only and continue
                            Messages.Remove(message);
                        }
                        else
                        {
                            this.ActionMessageText = Translator.GetString("MessageGeoSettings");
                            this.ActionMessageType = Core.Enums.ErrorGravities.Warning;
                            this.ShowUserDialog(FlickrPreferencesWarningDialogBoxVM.DialogTemplateName,
                                (host) => new FlickrPreferencesWarningDialogBoxVM(host),
                                (vm, e) =>
                                {
                                    if (e.Button.Action == FlickrPreferencesWarningDialogBoxVM.ViewProfileAction)
                                    {
                                        this.IsWebBrowserVisible = true;
                                        // The settings page address is built from the Flickr base
                                        // web URI.
                                        this.OnWebBrowserRequest(Flickr.BaseWebUri + "account/geo/privacy/");
                                        return;
                                    }

                                    if (vm.DontNotifyMeAgain)
                                    {
                                        flickrPref.IsChecked = true;
                                        this.UpdateMessagePreference(message, flickrPref);
                                    }
                                    Messages.Remove(message);
                                }
                            );
                        }
                    }
                    break;

                case MessageTypes.Web500pxMandatoryPermissionMissing:
                    // This problem has no dedicated dialog; when shown, it raises the generic
                    // internal-error dialog and is not removed here.
                    if (isVisible)
                    {
                        ShowInternalError();
                    }
                    break;

                default:
                    // Unlike the named cases, the default case raises the internal error whether
                    // the message is being shown or hidden.
                    ShowInternalError();
                    break;
            }
        }

        /// <summary>
        /// Generic modal error with Close and Retry, passed to the workflow through OnError.
        /// </summary>
        private void ShowInternalError()
        {
            var error = new InteractiveWorkflowVM.DialogErrorInfo(
                        "Exit.layout", InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
            {
                IsModal = true,
                Title = Translator.GetString("Name_CooltweakError"),
                Description = Translator.GetString("InternalError"),
                MessageButtons = UserMessageBoxVM.DialogButtons.Close | UserMessageBoxVM.DialogButtons.Retry
            };
            this.OnError(error);
        }

        private void NextStepIfEmpty()
        {
            // Disabling the step before NextStep keeps it from reacting further once all messages
            // are handled; NextStep runs only if this step is the selected one.
            if (Messages.Count == 0)
            {
                // Stop listening events
                IsEnabled = false;
                // if I am the active step, go to the next step
                if (IsSelected)
                {
                    this.NextStep();
                }
            }
        }

        /// <summary>
        /// Shows a hostable dialog and routes its button clicks to onButtonClicked. It returns
        /// silently on missing arguments, when no window can host dialogs, or when the resource is
        /// not a DataTemplate.
        /// </summary>
        private void ShowUserDialog<T>(string dialogTemplateName, Func<IDialogHost, T> vmFactory, Action<T, DialogBoxVM.ButtonClickInfo> onButtonClicked)
            where T : HostableDialogBoxVM
        {
            if (string.IsNullOrEmpty(dialogTemplateName) || vmFactory == null || onButtonClicked == null)
            {
                return;
            }
            try
            {
                DataTemplate templateResource = null;
                IDialogHost host = null;

                // Uses the first open application window that implements IDialogHost.
                foreach (Window win in Application.Current.Windows)
                {
                    host = win as IDialogHost;
                    if (host != null)
                    {
                        break;
                    }
                }
                if (host == null)
                {
                    return;
                }
                else
                {
                    // FindResource throws when the key is missing, which lands in the catch below;
                    // the null check covers a resource that exists but is not a DataTemplate.
                    templateResource = Application.Current.FindResource(dialogTemplateName) as DataTemplate;
                    if (templateResource != null)
                    {
                        var vm = vmFactory(host);
                        // Adapts the event to the typed callback by casting the sender back to the
                        // dialog's own view model type.
                        vm.ButtonClick += (sender, args) =>
                        {
                            onButtonClicked(sender as T, args.Value);
                        };
                        // The browser is hidden before any dialog opens, so only a
                        // ViewProfileAction click shows it again.
                        this.IsWebBrowserVisible = false;
                        host.ShowDialog(templateResource, vm);
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are only traced at low gravity, so a dialog that cannot be shown leaves
                // its message current with nothing on screen.
                ErrorManager.TraceErrorAsync(exc, "Publishing", "ShowFacebookAppPrivacyWarning", ErrorGravities.Low);
            }
        }

        #endregion

        #endregion

        #region Static Methods

        protected override bool PreviousStepInternal()
        {
            // Always allows leaving the step backwards.
            return true;
        }

        protected override bool NextStepInternal()
        {
            // Always allows moving forward; the step advances itself through NextStepIfEmpty.
            return true;
        }

        #region Focus Management

        protected override void OnFocusInternal()
        {
            // Fetch settings
            // If a setting is malfunctioning, add a message to the viewmodel so that the user is noticed
            // For example: fb privacy
            isMessageInitialization = true;
            // Clears the previous run's messages. If one was current it is hidden and
            // NextStepIfEmpty runs, since the flag guards only the branch with no current message.
            Messages.Clear();
            isMessageInitialization = false;
            // Asks the provider which settings need attention; null or empty means nothing to
            // show.
            var settings = Provider.CheckUserSettings();
            if (settings != null && settings.Count > 0)
            {
                foreach (var s in settings)
                {
                    // The first Add makes that message current and shows it; later Adds find the
                    // current one still listed and change nothing on screen.
                    Messages.Add(s);
                }
            }
            // no messages, go to the next step
            NextStepIfEmpty();
        }

        protected override void OnLostFocusInternal()
        {
            // Unresolved messages mean the user may have changed account settings, so the
            // authenticated user info is loaded again.
            if (Messages.Count > 0)
            {
                this.ReloadUserSettings();
            }
            // Emptying the list hides any current message and runs NextStepIfEmpty through the
            // change handler.
            Messages.Clear();
        }

        #endregion

        protected override void OnWorkflowEndInternal()
        {
            // do nothing
        }

        protected override void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results)
        {
            if (results == null)
            {
                return;
            }
            Provider.HandleUserDialogResult(results);
        }

        protected override void OnHostModalContextChangeInternal(bool isModalContext)
        {
            // The embedded browser is hidden while the host is in a modal context and shown again
            // when it leaves it.
            OnChangeBrowserVisibilityRequest(!isModalContext);
        }

        private void ReloadUserSettings()
        {
            UpdateLoadingStatus(true, Translator.GetString("InitializationConfig"));
            // Loads the user info on a background call; LoadUserPreferencesAsync runs off the UI
            // path and OnLoadUserPreferencesAsyncDone receives its results.
            AsyncManager.StartAsync<AsyncManager.AsyncMethodResults<AuthenticatedUserInfo>>(
                LoadUserPreferencesAsync,
                OnLoadUserPreferencesAsyncDone,
                null);
            UpdateLoadingStatus(false, null);
        }

        private AsyncManager.AsyncMethodResults<AuthenticatedUserInfo> LoadUserPreferencesAsync()
        {
            var results = new AsyncManager.AsyncMethodResults<AuthenticatedUserInfo>(null);
            try
            {
                // This method uses the authenticated services provided by a provider to get basic web site user profile.
                var provider = Provider;
                results.Data = provider.GetAuthenticatedUserInfo();
                results.IsSuccess = true;

                // Replacing AuthenticatedUser also changes the key GetMessagePreferenceKey builds,
                // so later preference lookups use the new user's entries.
                Provider.AuthenticatedUser = results.Data;
            }
            catch (Exception exc)
            {
                // Errors are captured in the results instead of thrown, so the completion callback
                // always runs with IsSuccess showing the outcome.
                results.IsSuccess = false;
                results.Error = exc;
            }
            return results;
        }

        private void OnLoadUserPreferencesAsyncDone(AsyncManager.AsyncMethodResults<AuthenticatedUserInfo> results)
        {
            UpdateLoadingStatus(false, null);
        }

        private string GetMessagePreferenceKey(MessageTypes message)
        {
            var provider = Provider;
            // With no provider or no authenticated user, a fixed fallback id is used, so all such
            // lookups share one key per message type.
            string userId = (provider == null || provider.AuthenticatedUser == null) ?
                            "".PadLeft(32, '0') :
                            provider.AuthenticatedUser.Id.GetMD5();
            // Example: the Twitter message for a signed-in user gives
            // "SocialMessageHandler_TwitterGeoSettings_" followed by the GetMD5 value of the user
            // id; "G" formats the enum as its name.
            return "SocialMessageHandler_" + message.ToString("G") + "_" + userId;
        }

        private MessagePreferenceInfo GetMessagePreference(MessageTypes message)
        {
            string key = GetMessagePreferenceKey(message);
            try
            {
                using (SecureString secret = ConfigurationManager.GetUserSecuredEntry(key))
                {
                    string prefJSON = secret.GetValue();
                    if (!string.IsNullOrEmpty(prefJSON))
                    {
                        // Stored JSON is turned back into the preference; an empty entry falls
                        // through to the default.
                        return prefJSON.JSonDeserialize<MessagePreferenceInfo>();
                    }
                }
            }
            catch (CryptographicException)
            {
                // A CryptographicException is treated as an unreadable or missing entry and
                // handled like no stored preference.
                Tracer.Info("Current key does not exist. Fixing this problem....");
                // current key has an issue, no need to serialize the actual error.
            }
            catch (Exception exc)
            {
                var error = new WrappedErrorException("Get Facebook MessagePreferences error", "TODO: Change with a settings error string", exc);
                Tracer.Error("Get Facebook MessagePreferences error", error, false);
            }
            // Default preference has IsChecked false, so any read failure means the message will
            // be shown.
            return new MessagePreferenceInfo();
        }

        /// <summary>
        /// Persisted per user and message type; IsChecked true means the user chose not to be
        /// notified again.
        /// </summary>
        private class MessagePreferenceInfo
        {
            public bool IsChecked
            {
                get;
                set;
            }
        }

        private void UpdateMessagePreference(MessageTypes message, MessagePreferenceInfo pref)
        {
            if (pref == null)
            {
                return;
            }
            // update preferences in secure storage
            string key = GetMessagePreferenceKey(message);
            try
            {
                // Serialized as JSON without metadata and stored as a SecureString under the same
                // key GetMessagePreference reads.
                ConfigurationManager.SetUserSecuredEntry(key, pref.JSonSerialize(JSonSerializeOptions.NoMeta).ToSecureString());
            }
            catch (Exception exc)
            {
                // A failed save is only traced; the message is still removed by the caller, so the
                // choice is lost and the warning can show again later.
                var error = new WrappedErrorException("Update configuration error", "Invalid configuration file", exc);
                Tracer.Error("Update configuration error", error, false);
            }
        }
        #endregion
    }
}
