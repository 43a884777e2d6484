/*
 * Arguments for moving or copying an entry, as a source and destination path.
 */
using UnityEngine;

namespace Boxit2.Requests
{
    public class RelocationArg
    {
        public string from_path;
        public string to_path;

    }
}
