// Stand-in for Unity's Instantiate: clones a GameObject hierarchy with its components. Fields are copied the way Unity
// serializes them (public or [SerializeField]; stand-in types of this assembly: all fields), references to objects
// inside the clone are remapped, [Serializable] classes and lists are copied, other references are left as constructed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Type[] coreTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(ScriptableObject), typeof(GameObject) };

        internal static Object instantiate(Object original, Transform parent, bool worldSpace) {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null) {
                Object copy;
                if (original is ScriptableObject) {
                    copy = (Object)Activator.CreateInstance(original.GetType(), true);
                    copyFields(original, copy, new Dictionary<Object, Object>());
                } else copy = original.shallowCopy();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { Lifecycle.call(copy, "Awake"); Lifecycle.call(copy, "OnEnable"); }
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = cloneTree(go, map);
            foreach (var pair in map) copyFields(pair.Key, pair.Value, map);
            var t = root.transform;
            root.name = go.name + "(Clone)";
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            if (parent == null || worldSpace) { t.position = go.transform.position; t.rotation = go.transform.rotation; }
            foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true)) Engine.register(mb);
            Lifecycle.activeChanged(root, false);
            if (parent != null) Lifecycle.childrenChanged(parent);
            return map[original];
        }

        static GameObject cloneTree(GameObject src, Dictionary<Object, Object> map) {
            var dst = new GameObject(src.name, false) { layer = src.layer, tag = src.tag };
            dst.setActiveFlag(src.activeSelf);
            map[src] = dst;
            var st = src.transform;
            var dt = st is RectTransform ? Transform.replaceWithRect(dst) : dst.transform;
            map[st] = dt;
            dt.localPos = st.localPos; dt.localRot = st.localRot; dt.localScl = st.localScl;
            if (st is RectTransform sr && dt is RectTransform dr) {
                dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot;
                dr.sizeDelta = sr.sizeDelta; dr.anchoredPosition = sr.anchoredPosition;
            }
            foreach (var c in src.live().Skip(1)) {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                dst.attach(copy);
                map[c] = copy;
            }
            foreach (var child in st.children) {
                var ct = cloneTree(child.gameObject, map).transform;
                ct.parentT = dt;
                dt.children.Add(ct);
            }
            return dst;
        }

        internal static void copyFields(object src, object dst, IDictionary<Object, Object> map, int depth = 0) {
            for (var t = src.GetType(); t != null && t != typeof(object) && !coreTypes.Contains(t); t = t.BaseType) {
                bool all = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(Flags)) {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!all && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (copyValue(f.GetValue(src), f.FieldType, map, depth, out var v)) f.SetValue(dst, v);
                }
            }
        }

        internal static bool copyable(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && copyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return copyable(t.GetGenericArguments()[0]);
            return t.IsClass && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        static bool copyValue(object v, Type declared, IDictionary<Object, Object> map, int depth, out object result) {
            result = v;
            if (!copyable(declared) || depth > 10) return false;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
            if (v is Array a) {
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) if (copyValue(a.GetValue(i), na.GetType().GetElementType(), map, depth + 1, out var e)) na.SetValue(e, i);
                result = na;
                return true;
            }
            if (v is IList list) {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                var et = v.GetType().GetGenericArguments()[0];
                foreach (var item in list) nl.Add(copyValue(item, et, map, depth + 1, out var e) ? e : null);
                result = nl;
                return true;
            }
            var type = v.GetType();
            var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            copyFields(v, copy, map, depth + 1);
            result = copy;
            return true;
        }
    }
}
