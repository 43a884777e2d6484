/*
 * Helpers on UnityWebRequest, its response headers and URIs: send with timeout and callbacks
 * (SendV2), JSON bodies, header maps, session id, file name and MD5 from response headers, and
 * query parameters of a URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Networking;
using RenraVo.SimpleUi.Util;

public static class UnityWebRequestExtensions
{
    public static UnityWebResponse SendV2(this UnityWebRequest r, int timeout = -1)
    {
        return new UnityWebResponse(r, timeout);
    }

    public static void setJsonBody(this UnityWebRequest r, string json)
    {
        r.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json ?? ""));
        r.SetRequestHeader("Content-Type", "application/json");
    }

    public static void SetRequestHeaders(this UnityWebRequest r, Dictionary<string, string> headers)
    {
        if (headers == null) return;
        foreach (var h in headers) {
            r.SetRequestHeader(h.Key, h.Value);
        }
    }

    public static Dictionary<string, string> getResponseHeaders(this UnityWebRequest r)
    {
        return new Headers(r.GetResponseHeaders());
    }

    /// <summary>
    /// The MD5 the server reports for uploaded content, as hex string like FileX.getMd5HashString:
    /// from "x-goog-hash: md5=(base64)" or else from a plain 32-digit ETag. Null if neither is there.
    /// </summary>
    public static string getMD5HashV2(this UnityWebRequest r)
    {
        var headers = r.getResponseHeaders();
        string googHash;
        if (headers.TryGetValue("x-goog-hash", out googHash)) {
            foreach (var part in googHash.Split(',')) {
                var p = part.Trim();
                if (p.StartsWith("md5=")) {
                    return Convert.FromBase64String(p.Substring(4)).convertHexBytesToString();
                }
            }
        }
        string etag;
        if (headers.TryGetValue("ETag", out etag)) {
            etag = etag.Trim('"', ' ');
            if (etag.Length == 32) return Convert.FromHexString(etag).convertHexBytesToString();
        }
        return null;
    }

    /// <summary> "JSESSIONID=(value)" from the Set-Cookie header, or null. </summary>
    public static string getJsessionId(this Dictionary<string, string> headers)
    {
        foreach (var h in headers) {
            if (!h.Key.Equals("Set-Cookie", StringComparison.OrdinalIgnoreCase) || h.Value == null) continue;
            int start = h.Value.IndexOf("JSESSIONID=", StringComparison.Ordinal);
            if (start < 0) continue;
            int end = h.Value.IndexOfAny(new[] { ';', ',' }, start);
            return end < 0 ? h.Value.Substring(start) : h.Value.Substring(start, end - start);
        }
        return null;
    }

    /// <summary> The file name of Content-Disposition (attachment; filename="a.jpg"), or null. </summary>
    public static string getFileNameOnServer(this Dictionary<string, string> headers)
    {
        var disposition = headers.FirstOrDefault(h => h.Key.Equals("Content-Disposition", StringComparison.OrdinalIgnoreCase)).Value;
        if (disposition == null) return null;
        foreach (var part in disposition.Split(';')) {
            var p = part.Trim();
            if (p.StartsWith("filename=", StringComparison.OrdinalIgnoreCase)) {
                return p.Substring(9).Trim('"');
            }
        }
        return null;
    }

    public static Dictionary<string, string> getQueryParams(this Uri uri, bool lowerCaseKeys = false)
    {
        var result = new Dictionary<string, string>();
        foreach (var pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)) {
            int eq = pair.IndexOf('=');
            var key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
            var value = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            result[lowerCaseKeys ? key.ToLowerInvariant() : key] = value;
        }
        return result;
    }
}
