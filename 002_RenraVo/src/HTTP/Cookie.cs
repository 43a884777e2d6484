/*
 * One cookie parsed from Set-Cookie syntax, e.g. "JSESSIONID=abc; path=/; domain=.host; Secure;
 * HttpOnly". A missing path reads as "/"; HttpOnly makes it not script-accessible.
 */
using System;

namespace HTTP
{
    public class Cookie
    {
        public string name;
        public string value;
        public string domain;
        public string path = "/";
        public bool secure;
        public bool scriptAccessible = true;

        public Cookie(string cookieString)
        {
            var parts = cookieString.Split(';');
            var nameValue = parts[0].Trim();
            int eq = nameValue.IndexOf('=');
            name = eq < 0 ? nameValue : nameValue.Substring(0, eq).Trim();
            value = eq < 0 ? "" : nameValue.Substring(eq + 1).Trim();
            for (int i = 1; i < parts.Length; i++) {
                var attr = parts[i].Trim();
                int aeq = attr.IndexOf('=');
                var attrName = (aeq < 0 ? attr : attr.Substring(0, aeq)).Trim().ToLowerInvariant();
                var attrValue = aeq < 0 ? "" : attr.Substring(aeq + 1).Trim();
                if (attrName == "domain") domain = attrValue;
                else if (attrName == "path" && attrValue.Length > 0) path = attrValue;
                else if (attrName == "secure") secure = true;
                else if (attrName == "httponly") scriptAccessible = false;
            }
        }

        /// <summary> Same matching rules as browsers: domain suffix, path prefix, secure only over https. </summary>
        public bool matches(CookieAccessInfo access)
        {
            if (secure && !access.secure) return false;
            if (!scriptAccessible && access.scriptAccessible) return false;
            if (domain != null && access.domain != null) {
                var d = domain.TrimStart('.').ToLowerInvariant();
                var host = access.domain.TrimStart('.').ToLowerInvariant();
                if (host != d && !host.EndsWith("." + d)) return false;
            }
            return access.path == null || access.path.StartsWith(path, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return name + "=" + value;
        }
    }
}
