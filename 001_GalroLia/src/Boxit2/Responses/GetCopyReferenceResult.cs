/*
 * Result of a copy-reference request: the entry's Metadata, the reference string and its expiry as
 * text; ToString pretty-prints it as JSON.
 */
using System;
using UnityEngine;

namespace Boxit2.Responses
{
    public class GetCopyReferenceResult
    {
        public Metadata metadata;
        public string copy_reference;
        public string expires;

        public override string ToString()
        {
            // Renames the serialized "tag" key to ".tag", matching Metadata's own ToString.
            return JsonUtility.ToJson(this, true).Replace("\"tag\":", "\".tag\":");

        }
    }
}
