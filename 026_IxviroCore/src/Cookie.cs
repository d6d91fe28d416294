using System;
using System.Web;
using System.Linq;

namespace Ixviro.Core
{
    /// <summary>
    /// Wrapper for HttpCookie
    /// </summary>
    public class Cookie
    {
        /// <summary>
        /// Initializes a new instance of the cookie
        /// </summary>
        /// <param name="name"></param>
        public Cookie(string name)
            : this(null, null, name)
        { 
        }

        /// <summary>
        /// Initializes a new instance of the cookie
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="path"></param>
        /// <param name="name"></param>
        public Cookie(string domain, string path, string name)
        {
            // When the browser reports no cookie support, _cookie stays null; every member then
            // does nothing, reads return null and the conversion to HttpCookie gives null.
            if (HttpContext.Current.Request.Browser.Cookies)
            {
                _cookie = RetrieveOrCreate(name);
                // An empty domain string is still assigned, while an empty path is ignored.
                if (domain != null)
                    _cookie.Domain = domain;

                if (!string.IsNullOrEmpty(path))
                    _cookie.Path = path;
            }
        }

        /// <summary>
        /// Cookie ==> HttpCookie
        /// </summary>
        /// <param name="cookie"></param>
        /// <returns></returns>
        public static implicit operator HttpCookie(Cookie cookie)
        {
            return cookie._cookie;
        }

        private HttpCookie _cookie;



        /// <summary>
        /// Appends the cookie to the response if not already added
        /// </summary>
        protected void EnsureAppennedToResponse()
        {
            // The AllKeys check keeps the cookie from being appended twice and so sent twice in
            // the response.
            if (_cookie != null)
                if (!HttpContext.Current.Response.Cookies.AllKeys.Contains(_cookie.Name))
                    HttpContext.Current.Response.AppendCookie(_cookie);
        }

        /// <summary>
        /// Sets wether cookie is persitant or not.
        /// </summary>
        public bool IsPersistant
        {
            set
            { 
                if (_cookie != null)
                {
                    EnsureAppennedToResponse();
                    // DateTime.MinValue makes it a session cookie that ends with the browser; true
                    // keeps it for one year from now.
                    _cookie.Expires = value ? DateTime.Now.AddYears(1) : DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Gets the value of the cookie, creates it first if not existing
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        protected static HttpCookie RetrieveOrCreate(string name)
        {
            // Response.Cookies is searched through AllKeys because reading its indexer with an
            // unknown name adds a new cookie to the response. A cookie already set in this
            // response wins over the one the request carried.
            var cookie = HttpContext.Current.Response.Cookies.AllKeys.Contains(name) ? HttpContext.Current.Response.Cookies[name] : null;
            if (cookie == null)
            {
                cookie = HttpContext.Current.Request.Cookies[name];
                if (cookie == null)
                    cookie = new HttpCookie(name);
            }
            return cookie;
        }

        /// <summary>
        /// Removes the cookie from the browser
        /// </summary>
        public void Remove()
        {
            if (_cookie != null)
            {
                EnsureAppennedToResponse();
                // Expiring at the current time makes the browser drop the cookie.
                _cookie.Expires = DateTime.Now;
            }
        }

        /// <summary>
        /// Gets the name/value pair of the specified cookie
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string this[string key]
        {
            get
            {
                return (_cookie == null) ? null : _cookie[key];
            }
            set
            {
                if (_cookie != null)
                {
                    EnsureAppennedToResponse();
                    _cookie[key] = value;
                }
            }
        }


        /// <summary>
        /// Removes the specified cookie sent by client
        /// </summary>
        /// <param name="name"></param>
        public static void Remove(string name)
        {
            Cookie.Remove(null, null, name);
        }

        public static void Remove(string domain, string path, string name)
        {
            // The wrapper is built for the name and then expired, so an expiring cookie is sent
            // even when the request had none.
            new Cookie(domain, path, name).Remove();
        }
    }
}
