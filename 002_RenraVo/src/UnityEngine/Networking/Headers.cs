/*
 * HTTP headers of a response, looked up without regard to the case of the name.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class Headers : Dictionary<string, string>
    {
        public Headers() : base(StringComparer.OrdinalIgnoreCase) { }

        public Headers(IDictionary<string, string> headers) : base(StringComparer.OrdinalIgnoreCase)
        {
            if (headers == null) return;
            foreach (var h in headers) {
                this[h.Key] = h.Value;
            }
        }
    }
}
