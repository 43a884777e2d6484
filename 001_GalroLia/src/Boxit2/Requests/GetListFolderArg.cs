/*
 * Arguments for listing a folder: its path, a recursive flag, and flags choosing extra entry
 * details.
 */
using UnityEngine;

namespace Boxit2.Requests
{
    public class GetListFolderArg
    {
        public string path;
        public bool recursive;
        public bool include_media_info;
        public bool include_deleted;
        public bool include_has_explicit_shared_members;
    }
}
