/*
 * Recognises file types by their first bytes (magic numbers) instead of the file name.
 */
using System.IO;
using System.Linq;

namespace RenraVo.SimpleUi.Util
{
    public static class MimeFileTypeHelper
    {
        private static readonly byte[][] imageSignatures = {
            new byte[] { 0xFF, 0xD8, 0xFF },                  // jpg
            new byte[] { 0x89, 0x50, 0x4E, 0x47 },            // png
            new byte[] { 0x47, 0x49, 0x46, 0x38 },            // gif
            new byte[] { 0x42, 0x4D },                        // bmp
            new byte[] { 0x49, 0x49, 0x2A, 0x00 },            // tif (little endian)
            new byte[] { 0x4D, 0x4D, 0x00, 0x2A }             // tif (big endian)
        };

        /// <summary> Reads the first bytes of the stream (from its current position). </summary>
        public static bool IsImage(Stream s)
        {
            var head = new byte[12];
            int read = s.Read(head, 0, head.Length);
            bool isWebp = read >= 12 && head[0] == 'R' && head[1] == 'I' && head[2] == 'F' && head[3] == 'F'
                          && head[8] == 'W' && head[9] == 'E' && head[10] == 'B' && head[11] == 'P';
            return isWebp || imageSignatures.Any(sig => read >= sig.Length && sig.SequenceEqual(head.Take(sig.Length)));
        }
    }
}
