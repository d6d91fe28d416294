/*
 * Holds one user's sign-in and profile values; each property reads and writes its backing field
 * directly, with no checks or copying.
 */
namespace Ixviro.Cooltweak.Configuration.Tools
{
    public class UserAuthData
    {
        private string login;
        private System.Security.SecureString password;
        private string displayName;
        private string photoPath;
        private System.Security.SecureString oauthRefreshToken;

        public string Login
        {
            get => login;
            set => login = value;
        }

        /// <summary>
        /// Callers share the stored SecureString instance, so disposing it elsewhere also affects
        /// this object.
        /// </summary>
        public System.Security.SecureString Password
        {
            get => password;
            set => password = value;
        }

        public string DisplayName
        {
            get => displayName;
            set => displayName = value;
        }

        /// <summary>
        /// Stored in the photoPath field.
        /// </summary>
        public string ProfileImagePath
        {
            get => photoPath;
            set => photoPath = value;
        }

        /// <summary>
        /// Shared by reference, as with Password.
        /// </summary>
        public System.Security.SecureString OAuthRefreshToken
        {
            get => oauthRefreshToken;
            set => oauthRefreshToken = value;
        }
    }

}
