/*
 * Request argument holding only the path of the folder to create.
 */
using UnityEngine;

namespace Boxit2.Requests
{
    public class CreateFolderArg
    {
        public string path;

    }
}
