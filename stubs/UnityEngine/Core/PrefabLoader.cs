// Stand-in for Unity's prefab deserialization: builds a template GameObject tree (outside the scene) from a view's JSON.
// Component entries set fields/properties by name; a string given for a UnityEngine.Object member is a path: inside
// the prefab ("child/grandchild") for GameObjects and components, else a Resources path for assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class PrefabLoader
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static GameObject load(JObject json, string defaultName) {
            var fixups = new List<Action<GameObject>>();
            var root = build(json, defaultName, fixups);
            foreach (var fix in fixups) fix(root);
            return root;
        }

        static GameObject build(JObject j, string defaultName, List<Action<GameObject>> fixups) {
            var go = new GameObject((string)j["name"] ?? defaultName, true);
            go.setActiveFlag((bool?)j["active"] ?? true);
            var used = new HashSet<Component>();
            foreach (JObject entry in (j["components"] as JArray ?? new JArray())) {
                var typeName = (string)entry["type"];
                var type = typeName == null ? null : Resources.findType(typeName);
                if (type == null || !typeof(Component).IsAssignableFrom(type)) {
                    Debug.LogError("Prefab " + go.name + ": unknown component type " + typeName);
                    continue;
                }
                var c = type == typeof(Transform) ? go.transform
                    : go.live().FirstOrDefault(x => x.GetType() == type && !used.Contains(x)) ?? go.AddComponent(type);
                if (c == null) continue;
                used.Add(c);
                foreach (var prop in entry.Properties().Where(p => p.Name != "type")) setMember(c, prop.Name, prop.Value, fixups);
            }
            foreach (JObject child in (j["children"] as JArray ?? new JArray())) {
                var ct = build(child, "GameObject", fixups).transform;
                ct.parentT = go.transform;
                go.transform.children.Add(ct);
            }
            return go;
        }

        static void setMember(object target, string name, JToken value, List<Action<GameObject>> fixups) {
            var t = target.GetType();
            MemberInfo m = null;
            for (var x = t; x != null && m == null; x = x.BaseType)
                m = (MemberInfo)x.GetField(name, Flags | BindingFlags.DeclaredOnly) ?? x.GetProperty(name, Flags | BindingFlags.DeclaredOnly);
            var f = m as FieldInfo;
            var p = m as PropertyInfo;
            if (f == null && (p == null || !p.CanWrite)) { Debug.LogError("Prefab: " + t.Name + " has no member " + name); return; }
            var type = f != null ? f.FieldType : p.PropertyType;
            Action<object> set = v => { if (f != null) f.SetValue(target, v); else p.SetValue(target, v); };
            try {
                var elem = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                if (typeof(Object).IsAssignableFrom(type) && value.Type == JTokenType.String)
                    fixups.Add(root => set(resolve(root, (string)value, type)));
                else if (elem != null && typeof(Object).IsAssignableFrom(elem) && value is JArray arr)
                    fixups.Add(root => {
                        var items = arr.Select(v => resolve(root, (string)v, elem)).ToList();
                        var list = (IList)Activator.CreateInstance(type.IsArray ? typeof(List<>).MakeGenericType(elem) : type);
                        foreach (var i in items) list.Add(i);
                        if (type.IsArray) { var a = Array.CreateInstance(elem, list.Count); list.CopyTo(a, 0); set(a); } else set(list);
                    });
                else set(value.ToObject(type));
            } catch (Exception e) {
                Debug.LogError("Prefab: cannot set " + t.Name + "." + name + ": " + e.Message);
            }
        }

        static Object resolve(GameObject root, string path, Type type) {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
                var tr = path == "" || path == "." ? root.transform : root.transform.Find(path)
                    ?? root.GetComponentsInChildren<Transform>(true).FirstOrDefault(x => x.name == path);
                if (tr == null) return null;
                return type == typeof(GameObject) ? tr.gameObject : (Object)tr.gameObject.GetComponent(type);
            }
            return Resources.Load(path, type);
        }
    }
}
