/*
 * Request argument holding only the path of the entry to delete.
 */
using UnityEngine;

namespace Boxit2.Requests
{
    public class DeleteArg
    {
        public string path;

    }
}
