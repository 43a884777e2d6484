/*
 * Arguments pairing a copy reference string with the destination path to save it at.
 */
using UnityEngine;

namespace Boxit2.Requests
{
    public class SaveCopyReferenceArg
    {
        public string copy_reference;
        public string path;

    }
}
