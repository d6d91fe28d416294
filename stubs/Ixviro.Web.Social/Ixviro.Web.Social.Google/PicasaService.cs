// Stand-in for the maker's Ixviro.Web.Social Google Photos client (not served by any registry):
// the service 019's PicasaRequestLoginVM signs in with and 019's album view model checks names
// with. No network: a user name and password can't be checked here, so the service answers
// "not signed in".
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
        }

        public static bool IsValidAlbumName(string name)
        {
            return !string.IsNullOrWhiteSpace(name);
        }

        public void setUserCredentials(string userName, string password)
        {
        }

        /// <summary>Runs a query for the signed-in user: none is, so it throws.</summary>
        public IList<string> Query(AlbumQuery query)
        {
            throw new InvalidCredentialsException("Not signed in to Picasa.");
        }
    }
}
