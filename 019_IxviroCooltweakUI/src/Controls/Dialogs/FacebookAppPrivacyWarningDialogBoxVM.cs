/*
 * Shows a warning dialog that ends through a user choice. The view binds UserChoiceCommand with an
 * action string, and the command wraps that string in a transient DialogButtonVM. OnButtonClick
 * then raises ButtonClick, raises Closed and asks the host to close the dialog, in that order.
 * HostableDialogBoxVM rejects a null host, so DialogHost is set whenever OnButtonClick runs.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    public class FacebookAppPrivacyWarningDialogBoxVM : HostableDialogBoxVM
    {
        #region Action-related definitions

        public const string ViewProfileAction = "ViewProfile";
        public const string IgnoreWarningAction = "IgnoreWarning";

        #endregion Action-related definitions

        #region Public Properties
        public const string DialogTemplateName = "DialogBoxTemplate_FacebookAppPrivacyWarning";

        public System.Windows.Input.ICommand UserChoiceCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// This class only stores and announces this value and never reads it back.
        /// </summary>
        protected bool dontNotifyMeAgain;
        public bool DontNotifyMeAgain
        {
            get
            {
                return dontNotifyMeAgain;
            }
            set
            {
                dontNotifyMeAgain = value;
                OnPropertyChanged("DontNotifyMeAgain");
            }
        }

        public string ViewProfileLabel
        {
            get
            {
                // Built on every read by filling the translated template with the translated
                // service name, and no change notification is raised for it.
                return string.Format(Translator.GetString("ViewProfileLabel"), Translator.GetString(OnlineServices.FacebookGraphApi));
            }
        }

        #endregion Public Properties

        #region Constructors

        public FacebookAppPrivacyWarningDialogBoxVM(IDialogHost host)
            : base(host)
        {
            Title = Translator.GetString("FacesharingNotFoundDialogHeader");
            // Replaces the base default width of 470.
            Width = 510;
            UserChoiceCommand = new Ixviro.Wpf.RelayCommand(UserChoiceCommandExecute);
        }

        #endregion Constructors

        #region Behaviour overrides

        public override void OnButtonClick(DialogBoxVM.DialogButtonVM button)
        {
            // Subscribers receive the button and Data before Closed fires and before the host
            // removes the dialog.
            base.OnButtonClick(button);
            OnClosed();
            DialogHost.CloseDialog();
        }

        #endregion Behaviour overrides

        private void UserChoiceCommandExecute(object action)
        {
            // Convert.ToString turns a null parameter into an empty Action, and this button is
            // never added to Buttons.
            var info = new DialogBoxVM.DialogButtonVM() { Action = Convert.ToString(action) };
            OnButtonClick(info);
        }
    }
}
