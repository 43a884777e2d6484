/*
 * In-memory store of the cookies of the app's HTTP requests, one per name, domain and path. A
 * cookie without a value removes the stored one. ContentsChanged fires after a change when the
 * caller asks for it.
 */
using System.Collections.Generic;
using System.Linq;

namespace HTTP
{
    public class CookieJar
    {
        private static readonly CookieJar instance = new CookieJar();
        private readonly List<Cookie> cookies = new List<Cookie>();

        public event ContentsChangedDelegate ContentsChanged;

        public static CookieJar Instance {
            get { return instance; }
        }

        public bool SetCookie(Cookie cookie, bool notifyListeners = true)
        {
            lock (cookies) {
                cookies.RemoveAll(c => c.name == cookie.name && c.domain == cookie.domain && c.path == cookie.path);
                if (!string.IsNullOrEmpty(cookie.value)) {
                    cookies.Add(cookie);
                }
            }
            if (notifyListeners) {
                ContentsChanged?.Invoke();
            }
            return !string.IsNullOrEmpty(cookie.value);
        }

        public Cookie GetCookie(string name, CookieAccessInfo access)
        {
            lock (cookies) {
                return cookies.FirstOrDefault(c => c.name == name && c.matches(access));
            }
        }

        /// <summary> All cookies that may be sent with a request to the given place. </summary>
        public List<Cookie> GetCookies(CookieAccessInfo access)
        {
            lock (cookies) {
                return cookies.Where(c => c.matches(access)).ToList();
            }
        }

        public List<Cookie> getCookies(string name)
        {
            lock (cookies) {
                return cookies.Where(c => c.name == name).ToList();
            }
        }

        public bool HasCookie(string name)
        {
            lock (cookies) {
                return cookies.Any(c => c.name == name);
            }
        }

        public void ClearCookies(bool notifyListeners = true)
        {
            lock (cookies) {
                cookies.Clear();
            }
            if (notifyListeners) {
                ContentsChanged?.Invoke();
            }
        }
    }
}
