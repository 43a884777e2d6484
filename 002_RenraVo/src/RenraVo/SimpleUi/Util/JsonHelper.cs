/*
 * Hands out the JSON reader and writer with the project's default settings, and turns parsed
 * JSON values of unknown shape into plain dictionaries and arrays.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenraVo.SimpleUi.Util
{
    public static class JsonHelper
    {
        private static JsonSerializerSettings newDefaultSettings()
        {
            return new JsonSerializerSettings {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
        }

        public static JSONReader newDefaultReader()
        {
            return new JSONReader(newDefaultSettings());
        }

        public static JSONWriter newDefaultWriter()
        {
            return new JSONWriter(newDefaultSettings());
        }

        /// <summary>
        /// A JSON object becomes a Dictionary&lt;string, object&gt;, an array of objects a
        /// Dictionary&lt;string, object&gt;[], any other array an object[] and a JSON value its
        /// plain .NET value. Nested values are converted the same way; anything else is returned
        /// as it is.
        /// </summary>
        public static object convertToGenericDictionaryOrArray(object jsonValue)
        {
            var obj = jsonValue as JObject;
            if (obj != null) {
                return obj.Properties().ToDictionary(p => p.Name, p => convertToGenericDictionaryOrArray(p.Value));
            }
            var array = jsonValue as JArray;
            if (array != null) {
                var items = array.Select(convertToGenericDictionaryOrArray).ToArray();
                if (items.All(i => i is Dictionary<string, object>)) {
                    return items.Cast<Dictionary<string, object>>().ToArray();
                }
                return items;
            }
            var value = jsonValue as JValue;
            if (value != null) {
                return value.Value;
            }
            return jsonValue;
        }
    }
}
