/*
 * View models for remembered login accounts. SavedAccountVM exposes a login with a shortened
 * display form and a translated tooltip, and builds a one-entry action menu each time MenuActions
 * is read. SavedAccountActionVM carries the login together with the chosen action, so the code
 * handling a menu choice knows which account it applies to. Two accounts are equal when their
 * logins match.
 */
using Ixviro.Wpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ixviro.Cooltweak.Editor.ViewModels
{
    public class SavedAccountVM : BaseVM, IEquatable<SavedAccountVM>
    {
        protected string login;
        public string Login
        {
            get
            {
                return login;
            }
            set
            {
                // The display and tooltip texts are derived from the login, so they are notified
                // with it.
                login = value;
                OnPropertyChanged("Login");
                OnPropertyChanged("DisplayLogin");
                OnPropertyChanged("TooltipDisplayLogin");
            }
        }

        public string DisplayLogin
        {
            get
            {
                // Null becomes empty. A login longer than 20 characters keeps its first 20 plus
                // "...", so a 25-character login shows as 23 characters, while one of exactly 20
                // is unchanged.
                string login = Login ?? "";
                if (login.Length > 20)
                {
                    login = login.Substring(0, 20) + "...";
                }
                return login;
            }
        }

        public string TooltipDisplayLogin
        {
            get
            {
                // The translated text is a format string, and Login fills its {0} placeholder.
                return string.Format(Translator.GetString("WebLoginWindow_Login"), Login);
            }
        }

        public IList<SavedAccountActionVM> MenuActions
        {
            get
            {
                // A new list is built on each read, and it copies the login as it is at that
                // moment.
                return new List<SavedAccountActionVM>
                {
                    new SavedAccountActionVM
                    {
                        Login = Login,
                        Action = SavedAccountActionVM.AccountEntryActions.DeleteItem
                    }
                };
            }
        }

        private bool isEnabled;
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        

        public bool Equals(SavedAccountVM other)
        {
            // Logins are compared with string ==, which is ordinal and case-sensitive; GetHashCode
            // hashes the same login.
            return other != null && other.Login == Login;
        }

        public override int GetHashCode()
        {
            return (Login ?? "").GetHashCode();
        }
    }

    public class SavedAccountActionVM : BaseVM
    {
        public string Login { get; set; }

        public string ActionLabel
        {
            get
            {
                // Translator.GetString is given the enum value itself as the lookup.
                return Translator.GetString(Action);
            }
        }

        public AccountEntryActions Action { get; set; }

        public enum AccountEntryActions
        {
            None,
            DeleteItem
        }
    }
}
