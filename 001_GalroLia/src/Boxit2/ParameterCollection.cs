/*
 * Gathers request headers and form fields in two dictionaries, keeping the first value given for
 * each name. ToForm copies only the fields into a Unity WWWForm, never the headers, and ToString
 * prints both for debugging.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Boxit2
{
    public class ParameterCollection
    {
        public Dictionary<string, string> headers = new Dictionary<string, string>();
        public Dictionary<string, string> fields = new Dictionary<string, string>();

        /// <summary>
        /// For the debugger
        /// </summary>
        public override string ToString()
        {
            string s = string.Empty;

            int i = 0;
            foreach (var pair in this.headers)
            {
                // Each pair is followed by "&" except the last of its dictionary; with headers a=1
                // and b=2 and no fields the result is "&header a=1&header b=2".
                s += string.Format("header {0}={1}", pair.Key, pair.Value) + (i == (this.headers.Count - 1) ? string.Empty : "&");
                i++;
            }
            i = 0;
            foreach (var pair in this.fields)
            {
                s += string.Format("field {0}={1}", pair.Key, pair.Value) + (i == (this.fields.Count - 1) ? string.Empty : "&");
                i++;
            }
            if (!string.IsNullOrEmpty(s))
            {
                // The leading "&" is added only when something was written, so an empty collection
                // prints as an empty string.
                s = string.Format("&{0}", s);
            }

            return s;

        }
        public void AddHeader(string name, string value)
        {
            // A repeated name is ignored rather than overwriting, so the first value stays.
            if (!this.headers.ContainsKey(name))
            {
                this.headers.Add(name, value);
            }
        }

        public void AddField(string name, string value)
        {
            if (!this.fields.ContainsKey(name))
            {
                this.fields.Add(name, value);
            }
        }

        public WWWForm ToForm()
        {
            WWWForm form = new WWWForm();
            // An empty or null field set still gets one placeholder pair, so the form always has
            // at least one field.
            if (this.fields == null || this.fields.Count == 0)
            {
                form.AddField("FakeKey", "FakeData");
            }
            else
            {

                foreach (KeyValuePair<string, string> pair in this.fields)
                {
                    form.AddField(pair.Key, pair.Value);
                }
            }

            return form;
        }


    }
}
