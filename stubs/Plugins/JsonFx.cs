// Stand-in for JsonFx 2.x (JsonFx.Json reader/writer, JsonIgnore, resolver strategy, reader/writer settings), built on
// Newtonsoft.Json. Read(string) gives Dictionary<string, object> for objects, object[] for arrays, and int, long,
// double, bool, string or null for values; Write(object) serialises, leaving out members marked [JsonFx.Json.JsonIgnore].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Serialization
{
    public interface IResolverStrategy { }

    public class DataReaderSettings
    {
        public DataReaderSettings(IResolverStrategy resolverStrategy) { }
    }

    public class DataWriterSettings
    {
        public DataWriterSettings(IResolverStrategy resolverStrategy) { }
    }
}

namespace JsonFx.Json.Resolvers
{
    public class JsonResolverStrategy : JsonFx.Serialization.IResolverStrategy { }
}

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class JsonIgnoreAttribute : Attribute { }

    public class JsonReader
    {
        public JsonReader(JsonFx.Serialization.DataReaderSettings settings) { }

        public object Read(string input) {
            var reader = new JsonTextReader(new System.IO.StringReader(input)) { DateParseHandling = DateParseHandling.None };
            return toPlain(JToken.ReadFrom(reader));
        }

        static object toPlain(JToken t) {
            switch (t.Type) {
                case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(p => p.Name, p => toPlain(p.Value));
                case JTokenType.Array: return t.Select(toPlain).ToArray();
                case JTokenType.Integer:
                    var v = ((JValue)t).Value;
                    if (v is long l) return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                    return v;
                case JTokenType.Null: case JTokenType.Undefined: return null;
                default: return ((JValue)t).Value;
            }
        }
    }

    public class JsonWriter
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new IgnoreResolver() };

        public JsonWriter(JsonFx.Serialization.DataWriterSettings settings) { }

        public string Write(object data) { return JsonConvert.SerializeObject(data, settings); }

        class IgnoreResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
                var p = base.CreateProperty(member, memberSerialization);
                if (member.IsDefined(typeof(JsonIgnoreAttribute), true)) p.Ignored = true;
                return p;
            }
        }
    }
}
