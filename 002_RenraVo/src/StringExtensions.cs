/*
 * Hashes of strings.
 */
using System.Security.Cryptography;
using System.Text;

public static class StringExtensions {
    /// <returns>the SHA1 hash of the UTF-8 bytes as lower case hex</returns>
    public static string aEx_GetSHA1Hash(this string s) {
        using (var sha1 = SHA1.Create()) {
            return sha1.ComputeHash(Encoding.UTF8.GetBytes(s)).convertHexBytesToString();
        }
    }

    public static string GetSHA1Hash(this string s) {
        return s.aEx_GetSHA1Hash();
    }
}
