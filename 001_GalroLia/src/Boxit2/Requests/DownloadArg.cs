using UnityEngine;

namespace Boxit2.Requests
{
    public class DownloadArg
    {
        public string path; //So this refers to the remote paths

    }
}
