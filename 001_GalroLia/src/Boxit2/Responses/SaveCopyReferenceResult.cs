/*
 * Result of saving a copy reference: just the new entry's Metadata, with ToString pretty-printing
 * it as JSON and renaming "tag" to ".tag".
 */
using System;
using UnityEngine;

namespace Boxit2.Responses
{
    public class SaveCopyReferenceResult
    {
        public Metadata metadata;
        public override string ToString()
        {
            return JsonUtility.ToJson(this, true).Replace("\"tag\":", "\".tag\":");

        }
    }
}
