// Stand-in for the maker's Ixviro.Web.Social Facebook client (not served by any registry): the
// version names, sign-in result, upload data and errors that 019's Facebook provider uses.
using System;
using System.Net;

namespace Ixviro.Web.Social.Facebook
{
    public enum ApiVersions
    {
        V2_12
    }

    /// <summary>The outcome of a sign-in, read from the address the sign-in page ends on.</summary>
    public class FacebookOAuthResult
    {
        public bool IsSuccess { get; private set; }
        public string AccessToken { get; private set; }

        /// <summary>
        /// Reads "access_token" (success) or "error" (failure) from the address's fragment or
        /// query; false when it holds neither.
        /// </summary>
        public static bool TryParse(string url, out FacebookOAuthResult result)
        {
            result = null;
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri)) return false;
            string accessToken = null, error = null;
            foreach (string part in (uri.Fragment.TrimStart('#') + "&" + uri.Query.TrimStart('?')).Split('&'))
            {
                int equal = part.IndexOf('=');
                if (equal <= 0) continue;
                string name = part.Substring(0, equal), value = Uri.UnescapeDataString(part.Substring(equal + 1));
                if (name == "access_token") accessToken = value;
                else if (name == "error") error = value;
            }
            if (string.IsNullOrEmpty(accessToken) && error == null) return false;
            result = new FacebookOAuthResult { IsSuccess = !string.IsNullOrEmpty(accessToken), AccessToken = accessToken };
            return true;
        }
    }

    public class FacebookFileUploadData
    {
        public FacebookFileUploadData(string filePath)
        {
            this.FilePath = filePath;
        }

        public string FilePath { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsPublished { get; set; }
        public bool IsVisibleInNewsFeed { get; set; }
        public FacebookPrivacies? Privacy { get; set; }
    }

    public class FacebookFileUploadInfo : FileUploadInfo
    {
    }

    /// <summary>An error answer of the API, with its type (e.g. "OAuthException", "ValidationFailed").</summary>
    public class FacebookApiException : Exception
    {
        public FacebookApiException(string errorType, string message)
            : base(message)
        {
            this.ErrorType = errorType;
        }

        public string ErrorType { get; private set; }
    }

    /// <summary>A failed web request, with the web exception under it.</summary>
    public class WebExceptionWrapper : Exception
    {
        public WebExceptionWrapper(WebException actualWebException)
            : base(actualWebException == null ? null : actualWebException.Message, actualWebException)
        {
            this.ActualWebException = actualWebException;
        }

        public WebException ActualWebException { get; private set; }
    }
}
