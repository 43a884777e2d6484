/*
 * Holds the access-related properties of a cookie: domain, path, a secure flag and whether scripts
 * may read it. The constructors set these directly or copy them from a Cookie.
 */
using HTTP;

namespace HTTP {
	/// <summary>Describes access-relevant informations of a Cookie.</summary>
	public class CookieAccessInfo {

		public string domain;
		public string path;
		public bool secure;
		/// <summary>
		/// Defaults to true, and secure to false, unless a constructor sets them.
		/// </summary>
		public bool scriptAccessible = true;

		public CookieAccessInfo(string domain, string path) {
			this.domain = domain;
			this.path = path;
		}
		public CookieAccessInfo(string domain, string path, bool secure) {
			this.domain = domain;
			this.path = path;
			this.secure = secure;
		}
		public CookieAccessInfo(string domain, string path, bool secure, bool scriptAccessible) {
			this.domain = domain;
			this.path = path;
			this.secure = secure;
			this.scriptAccessible = scriptAccessible;
		}

		public CookieAccessInfo(Cookie cookie) {
			this.domain = cookie.domain;
			this.path = cookie.path;
			this.secure = cookie.secure;
			this.scriptAccessible= cookie.scriptAccessible;
		}
	}

}
