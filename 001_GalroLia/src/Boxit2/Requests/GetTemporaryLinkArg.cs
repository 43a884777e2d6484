/*
 * Request argument holding only the path to get a temporary link for.
 */
using UnityEngine;

namespace Boxit2.Requests
{
    public class GetTemporaryLinkArg
    {
        public string path;

    }
}
