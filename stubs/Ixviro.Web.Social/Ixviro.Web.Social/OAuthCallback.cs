// Stand-in for the maker's Ixviro.Web.Social library (not served by any registry): reads the
// oauth_token and oauth_verifier that a sign-in page's callback address carries.
using System;

namespace Ixviro.Web.Social
{
    internal static class OAuthCallback
    {
        /// <summary>True when the address carries both values.</summary>
        internal static bool TryRead(string url)
        {
            string token = null, verifier = null;
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri)) return false;
            foreach (string part in uri.Query.TrimStart('?').Split('&'))
            {
                int equal = part.IndexOf('=');
                if (equal <= 0) continue;
                string name = part.Substring(0, equal), value = Uri.UnescapeDataString(part.Substring(equal + 1));
                if (name == "oauth_token") token = value;
                else if (name == "oauth_verifier") verifier = value;
            }
            return !string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(verifier);
        }
    }
}
