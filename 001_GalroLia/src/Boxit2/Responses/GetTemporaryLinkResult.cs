/*
 * Result of a temporary-link request: the entry's Metadata and the link string, with ToString
 * pretty-printing it as JSON.
 */
using System;
using UnityEngine;

namespace Boxit2.Responses
{
    public class GetTemporaryLinkResult
    {
        public Metadata metadata;

        public string link;
        public override string ToString()
        {
            return JsonUtility.ToJson(this, true).Replace("\"tag\":", "\".tag\":");

        }
    }
}
