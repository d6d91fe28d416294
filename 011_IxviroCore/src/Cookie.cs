using System;
using System.Linq;
using System.Web;

namespace Ixviro.Core
{
	/// <summary>
	/// Encapsulates a Cookie as a core element, appending it to the current
	/// response as soon as it is changed.
	/// </summary>
	public class Cookie
	{
		// CTORS

		/// <summary>
		/// Constructs a new instance for the given name, with the default domain and path.
		/// </summary>
		public Cookie(string name) : this(null, null, name) { }

		/// <summary>
		/// Constructs a new instance, fetching - or creating - the Cookie
		/// from HttpContext based on name, if the browser supports cookies
		/// </summary>
		public Cookie(string domain, string path, string name)
		{
			// Browsers without cookie support leave the backing cookie null, and every member
			// below then does nothing or returns null.
			if (HttpContext.Current.Request.Browser.Cookies)
			{
				cookie = RetrieveOrCreate(name);
				// Only a non-null domain is applied, while path must also be non-empty, so an
				// empty string domain is still set.
				if (domain != null)
				{
					cookie.Domain = domain;
				}
				if (!string.IsNullOrEmpty(path))
				{
					cookie.Path = path;
				}
			}
		}


		// Backing cookie

		private HttpCookie cookie;

		// Conversion

		public static implicit operator HttpCookie(Cookie cookie)
		{
			// Returns null when the browser does not support cookies, and throws if the Cookie
			// itself is null.
			return cookie.cookie;
		}
		
		// Internals

		/// <summary>
		/// Appends the backing instance unless already done so
		/// </summary>
		protected void EnsureAppennedToResponse()
		{
			// Checking the response by name stops the same cookie being appended twice when
			// several setters run in one request.
			if (cookie != null
				&& !HttpContext.Current.Response.Cookies.AllKeys.Contains(cookie.Name)
				)
			{
				HttpContext.Current.Response.AppendCookie(cookie);
			}
		}

		/// <summary>
		/// Sets whether the Cookie is Persistant
		/// </summary>
		public bool IsPersistant
		{
			set
			{
				if (cookie != null)
				{
					EnsureAppennedToResponse();

					// False sets MinValue, which leaves the cookie as a session cookie ending when
					// the browser closes; true keeps it for one year.
					cookie.Expires = value ? DateTime.Now.AddYears(1) : DateTime.MinValue;
				}
			}
		}

		/// <summary>
		/// Retrieves an already existant Cookie, or creates a new with the given parameters
		/// </summary>
		/// <param name="name">Name of Cookie</param>
		/// <returns>Existant instance or a new Cookie instance</returns>
		protected static HttpCookie RetrieveOrCreate(string name)
		{
			// The response is checked before the request so a cookie already changed in this
			// request is reused rather than the older value sent by the browser.
			HttpCookie handle = HttpContext.Current.Response.Cookies.AllKeys.Contains(name)
				? HttpContext.Current.Response.Cookies[name]
				: null;

			if (handle == null)
			{				
				handle = HttpContext.Current.Request.Cookies[name];
			}

			if (handle == null)
			{
				handle = new HttpCookie(name);
			}

			return handle;
		}

		/// <summary>
		/// Expires the Cookie immediately
		/// </summary>
		public void Remove()
		{
			if (cookie != null)
			{
				EnsureAppennedToResponse();

				// Expiring at the current time asks the browser to drop the cookie; the domain and
				// path must match the stored cookie for this to work.
				cookie.Expires = DateTime.Now;
			}
		}

		/// <summary>
		/// The given property, None condition checked
		/// </summary>
		/// <param name="key">Key of data item</param>
		public string this[string key]
		{
			get
			{
				return cookie != null ? cookie[key] : null;
			}
			set
			{
				if (cookie != null)
				{
					EnsureAppennedToResponse();

					cookie[key] = value;
				}
			}
		}
		
		// Helpers

		/// <summary>
		/// Removes the cookie with the given name
		/// See `Remove` overload instance method for difference between these methods.
		/// </summary>
		public static void Remove(string name)
		{
			Cookie.Remove(null, null, name);
		}
		/// <summary>
		/// Removes the cookie with the specified name, path and domain, expiring it immediately
		/// </summary>
		/// <param name="domain">The specified domain</param>
		/// <param name="path">The specified path</param>
		/// <param name="name">The specified name</param>
		public static void Remove(string domain, string path, string name)
		{
			new Cookie(domain, path, name).Remove();
		}

	}
}
