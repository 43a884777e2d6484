/*
 * Small URL helpers for REST calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
    public static class RestHelper
    {
        public static string escapeString(string s)
        {
            return Uri.EscapeDataString(s ?? "");
        }

        public static bool isAbsoluteUrl(string url)
        {
            Uri uri;
            return url != null && url.Contains("://") && Uri.TryCreate(url, UriKind.Absolute, out uri);
        }

        /// <summary> {a:1, b:"x y"} gives "?a=1&amp;b=x%20y"; no parameters give "". </summary>
        public static string queryParamsToString(Dictionary<string, string> queryParams)
        {
            if (queryParams == null || queryParams.Count == 0) return "";
            return "?" + string.Join("&", queryParams.Select(p => escapeString(p.Key) + "=" + escapeString(p.Value)));
        }
    }
}
