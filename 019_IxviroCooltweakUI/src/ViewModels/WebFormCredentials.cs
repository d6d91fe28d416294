/*
 * A serializable login and password whose equality and hash code use only Login, so credentials
 * with different passwords compare equal.
 */
using System;

namespace Ixviro.Cooltweak.UI.ViewModels
{
    [Serializable]
    public class WebFormCredentials : IEquatable<WebFormCredentials>
    {
        public string Login { get; set; }

        public string Password { get; set; }

        public bool Equals(WebFormCredentials other)
        {
            return other != null &&
                Login == other.Login;
        }

        public override int GetHashCode()
        {
            return (Login ?? "").GetHashCode();
        }
    }
}
