// Stand-in for UnityEngine.JsonUtility on Newtonsoft.Json, with Unity's rules: public fields and [SerializeField]
// private fields of serializable types, no properties, no dictionaries; null strings are written as "" and null lists as [].
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
                var list = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false)
                            && !f.IsInitOnly && !typeof(Object).IsAssignableFrom(f.FieldType) && Cloner.copyable(f.FieldType)));
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                var type = ((FieldInfo)member).FieldType;
                if (type == typeof(string) || typeof(IList).IsAssignableFrom(type)) p.ValueProvider = new NullAsEmpty(p.ValueProvider, type);
                return p;
            }

            protected override JsonContract CreateContract(Type objectType) {
                var c = base.CreateContract(objectType);
                if (c is JsonObjectContract oc && objectType.GetConstructor(Type.EmptyTypes) == null && !objectType.IsValueType)
                    oc.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                return c;
            }
        }

        class NullAsEmpty : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;
            public NullAsEmpty(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) { inner.SetValue(target, value); }
            public object GetValue(object target) {
                var v = inner.GetValue(target);
                if (v != null) return v;
                if (type == typeof(string)) return "";
                return type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type);
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MaxDepth = 10
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint) {
            if (obj == null) return "";
            var sw = new StringWriter();
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                JsonSerializer.Create(settings).Serialize(w, obj);
            return sw.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type) {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return JsonConvert.DeserializeObject(json, type, settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) {
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }
    }
}
