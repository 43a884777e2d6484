/*
 * Upload arguments: target path, mode string, autorename and mute flags, and client-modified time
 * as text.
 */
using UnityEngine;

namespace Boxit2.Requests
{
    public class UploadArg
    {
        public string path;
        public string mode;
        public bool autorename;
        public string client_modified;
        public bool mute;

    }
}
