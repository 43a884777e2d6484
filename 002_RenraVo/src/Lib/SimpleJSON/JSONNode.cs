/*
 * Base of all JSON nodes (object, array, value, lazy placeholder). The defaults describe a node
 * without children; Parse reads JSON text into a tree of JSONClass, JSONArray and JSONData.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lib.SimpleJSON
{
    public abstract class JSONNode
    {
        public virtual JSONNode this[string aKey] {
            get { return null; }
            set { }
        }

        public virtual JSONNode this[int aIndex] {
            get { return null; }
            set { }
        }

        public virtual int Count {
            get { return 0; }
        }

        public virtual void Add(string aKey, JSONNode aItem) { }

        public virtual JSONNode Remove(string aKey) { return null; }

        public virtual JSONNode Remove(int aIndex) { return null; }

        public virtual JSONNode Remove(JSONNode aNode) { return aNode; }

        public virtual IEnumerable<JSONNode> Children {
            get { return Enumerable.Empty<JSONNode>(); }
        }

        public virtual string ToString(string aPrefix)
        {
            return ToString();
        }

        public virtual string ToJSON(int prefix)
        {
            return ToString();
        }

        public virtual void Serialize(BinaryWriter aWriter) { }

        public static string Escape(string aText)
        {
            var sb = new StringBuilder();
            foreach (char c in aText) {
                switch (c) {
                    case '\\': sb.Append("\\\\"); break;
                    case '\"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        public static JSONNode Parse(string aJSON)
        {
            using (var reader = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None }) {
                return fromToken(JToken.ReadFrom(reader));
            }
        }

        private static JSONNode fromToken(JToken token)
        {
            if (token is JObject) {
                var node = new JSONClass();
                foreach (var p in ((JObject)token).Properties()) {
                    node.Add(p.Name, fromToken(p.Value));
                }
                return node;
            }
            if (token is JArray) {
                var node = new JSONArray();
                foreach (var item in (JArray)token) {
                    node.Add(null, fromToken(item));
                }
                return node;
            }
            var value = (JValue)token;
            if (value.Type == JTokenType.String) {
                return new JSONData((string)value.Value);
            }
            return new JSONData(value.ToString(Formatting.None), false);
        }
    }
}
