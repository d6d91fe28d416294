/*
 * Hosts a login form whose DataContext is a WebRequestLoginVM, keeping the PasswordBox and the
 * view model's Password in sync in both directions by code, since PasswordBox.Password is not a
 * bindable property. Clicking validate, or pressing Return in a text box, builds UserAuthData from
 * the login and password and hands it to the view model. View model events are hooked only when it
 * is assigned through the ViewModel property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Core;

namespace Ixviro.Cooltweak.UI.Controls.Login
{
    /// <summary>
    /// Interaction logic for WebRequestLogin.xaml
    /// </summary>
    public partial class WebRequestLogin : UserControl
    {
        private bool IsPasswordUpdating;

        /// <summary>
        /// <see cref="DataContext"/> 
        ///  instance of this user control as <see cref="WebRequestLoginVM"/>
        /// </summary>
        public WebRequestLoginVM ViewModel
        {
            get { return DataContext as WebRequestLoginVM; }
            set
            {
                // Detach from the previous view model first so an old instance does not keep
                // driving this control and handlers are not attached twice.
                if (ViewModel != null)
                {
                    ViewModel.StartRequest -= ViewModel_StartRequest;
                    ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }
                DataContext = value;
                if (ViewModel != null)
                {
                    ViewModel.StartRequest += ViewModel_StartRequest;
                    ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                }

            }
        }
        public WebRequestLogin()
        {
            InitializeComponent();
        }

        private void ViewModel_StartRequest(object sender, EventArgs e)
        {
            ViewModel.OnSavedAccountAvailabilityChange(true);
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The inequality check stops an echo: typing sets ViewModel.Password, which raises
            // PropertyChanged, and rewriting the box then would reset it.
            if (e.PropertyName == "Password" && PwBox.Password != ViewModel.Password)
            {
                PwBox.Password = ViewModel.Password;
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = (sender as PasswordBox).Password;
        }

        private void ButValidate_Click(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.IsValidateButtonEnabled)
                return;

            UserAuthData c = new UserAuthData()
            {
                Login = ViewModel.Login,
                Password = ViewModel.Password.ToSecureString()
            };
            // Clears any earlier message before the new attempt.
            ViewModel.Message = null;
            ViewModel.AuthenticateWithCredential(c, null);
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && ViewModel.IsValidateButtonEnabled)
            {
                // The click handler repeats the enabled check, so this path is guarded twice.
                ButValidate_Click(sender, e);
            }
        }


    }
}
