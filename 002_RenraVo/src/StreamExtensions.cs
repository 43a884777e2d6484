/*
 * Stream helpers.
 */
using System.IO;

public static class StreamExtensions {
    public static void aEx_CopyTo(this Stream src, Stream dst) {
        src.CopyTo(dst);
    }
}
