/*
 * Arguments for a thumbnail request: the file path plus enum values for format and size.
 */
using UnityEngine;

namespace Boxit2.Requests
{
    public class ThumbnailArg
    {
        public string path;
        public ThumbnailFormatEnum format;
        public ThumbnailSizeEnum size;
    }
}
