// Stand-in for the maker's Ixviro.Web.Social Google Photos client (not served by any registry):
// the service 010's PicasaRequestLoginVM signs in with and 019's album view model checks names
// with. No network: a user name and password can't be checked here, so the service answers
// "not signed in": no token is ever set on it.
using System.Collections.Generic;
using Ixviro.Web.Social.Google.Client;

namespace Ixviro.Web.Social.Google.Photos
{
    public enum PicasaPrivacies
    {
        None,
        Public,
        Private,
        Protected,
        Link,
        Custom,
        FriendsofFriends,
        WithoutLink,
        Priv
    }

    public class PicasaService
    {
        public PicasaService(string applicationName)
        {
            this.ApplicationName = applicationName;
        }

        public string ApplicationName { get; private set; }

        public string UserName { get; private set; }

        internal string Token { get; private set; }

        public static bool IsValidAlbumName(string name)
        {
            return !string.IsNullOrWhiteSpace(name);
        }

        public void setUserCredentials(string userName, string password)
        {
            this.UserName = userName;
        }

        /// <summary>Runs a query for the signed-in user; throws while not signed in.</summary>
        public IList<string> Query(AlbumQuery query)
        {
            if (string.IsNullOrEmpty(this.Token)) throw new InvalidCredentialsException("Not signed in to Picasa.");
            return new List<string>();
        }
    }
}
