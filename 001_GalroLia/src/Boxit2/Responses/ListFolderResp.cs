/*
 * A folder listing as received: a list of Metadata entries plus the cursor and has_more values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Boxit2.Responses
{
    [Serializable]
    public class ListFolderResp
    {
        public List<Metadata> entries;
        public string cursor;
        public bool has_more;
    }
}
