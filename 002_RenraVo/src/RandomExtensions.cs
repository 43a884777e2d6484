/*
 * Random values beyond System.Random's own.
 */
using System;
using System.Linq;

public static class RandomExtensions {
    const string ID_CHARS = "abcdefghijklmnopqrstuvwxyz0123456789";

    public static bool NextBool(this Random r) {
        return r.Next(2) == 1;
    }

    /// <returns>a random id of lower case letters and digits</returns>
    public static string NextId(this Random r, int length) {
        return new string(Enumerable.Range(0, length).Select(_ => ID_CHARS[r.Next(ID_CHARS.Length)]).ToArray());
    }
}
