// Stand-in for the maker's Ixviro.Web.Social Google client (not served by any registry): the
// album query and the sign-in error that 019's PicasaRequestLoginVM uses.
using System;

namespace Ixviro.Web.Social.Google.Client
{
    public static class PicasaQuery
    {
        public static string CreatePicasaUri(string userName)
        {
            return "https://picasaweb.google.com/data/feed/api/user/" + Uri.EscapeDataString(userName ?? "");
        }
    }

    public class AlbumQuery
    {
        public AlbumQuery(string uri)
        {
        }
    }

    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message)
            : base(message)
        {
        }
    }
}
