/*
 * String and byte helpers.
 */
using System;
using System.Text;

public static class CoreStringExtensions {
    public static bool isNullOrEmpty(this string s) {
        return string.IsNullOrEmpty(s);
    }

    /// <returns>the part after the first occurrence of marker, or s itself if it does not contain it</returns>
    public static string SubstringAfter(this string s, string marker) {
        int i = s.IndexOf(marker, StringComparison.Ordinal);
        return i < 0 ? s : s.Substring(i + marker.Length);
    }

    /// <returns>the part before the first occurrence of marker, or s itself if it does not contain it</returns>
    public static string Substring(this string s, string marker) {
        int i = s.IndexOf(marker, StringComparison.Ordinal);
        return i < 0 ? s : s.Substring(0, i);
    }

    /// <returns>s from startIndex up to the first (or, if not useFirstOccurrence, the last) endMarker, or the rest of s without it</returns>
    public static string Substring(this string s, int startIndex, string endMarker, bool useFirstOccurrence) {
        int i = useFirstOccurrence ? s.IndexOf(endMarker, startIndex, StringComparison.Ordinal) : s.LastIndexOf(endMarker, StringComparison.Ordinal);
        return i < startIndex ? s.Substring(startIndex) : s.Substring(startIndex, i - startIndex);
    }

    /// <returns>how often part occurs in s (not overlapping)</returns>
    public static int CountContains(this string s, string part) {
        if (s.isNullOrEmpty() || part.isNullOrEmpty()) return 0;
        return (s.Length - s.Replace(part, "").Length) / part.Length;
    }

    /// <returns>the first n chars followed by suffix, or s itself if it is not longer than n</returns>
    public static string firstXChars(this string s, int n, string suffix) {
        if (s == null || s.Length <= n) return s;
        return s.Substring(0, n) + suffix;
    }

    /// <returns>lower case hex string of the bytes</returns>
    public static string convertHexBytesToString(this byte[] bytes) {
        var sb = new StringBuilder(bytes.Length * 2);
        foreach (var b in bytes) sb.Append(b.ToString("x2"));
        return sb.ToString();
    }

    public static T loadAsset<T>(this string path) where T : UnityEngine.Object {
        return RenraVo.SimpleUi.Util.IO.loadAsset<T>(path);
    }
}
