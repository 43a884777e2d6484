/*
 * Request argument holding only the path to get a copy reference for.
 */
using UnityEngine;

namespace Boxit2.Requests
{
    public class GetCopyReferenceArg
    {
        public string path;

    }
}
