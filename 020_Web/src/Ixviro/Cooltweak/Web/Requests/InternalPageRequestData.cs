/*
 * Carries one internal page request: a URL, an optional body as raw bytes, and extra header text.
 * Nothing is checked, and each value stays null until it is set.
 */
namespace Ixviro.Cooltweak.Web.Requests
{
    public class InternalPageRequestData
    {
        string _url;
        byte[] _postData;
        string _additionnalHeaders;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public byte[] PostData
        {
            get { return _postData; }
            set { _postData = value; }
        }

        public string AdditionnalHeaders
        {
            get { return _additionnalHeaders; }
            set { _additionnalHeaders = value; }
        }
    }
}
