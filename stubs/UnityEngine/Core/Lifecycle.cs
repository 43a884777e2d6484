// Stand-in for Unity's message dispatch: finds Awake/OnEnable/Start/Update/... by reflection (private or public,
// inherited too) and calls them as Unity does on AddComponent, activation, enabled changes and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnTransformParentChanged, OnTransformChildrenChanged }
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, MethodInfo[]> cache = new Dictionary<Type, MethodInfo[]>();

        static MethodInfo find(Type type, string name, int args) {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType) {
                var m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
                if (m != null) return m;
            }
            return null;
        }

        static MethodInfo get(Type type, Msg msg) {
            if (!cache.TryGetValue(type, out var ms)) {
                ms = Enum.GetNames(typeof(Msg)).Select(n => find(type, n, 0)).ToArray();
                cache[type] = ms;
            }
            return ms[(int)msg];
        }

        static object run(object target, MethodInfo m, object[] args) {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void send(MonoBehaviour mb, Msg msg) {
            var m = get(mb.GetType(), msg);
            if (m == null) return;
            var r = run(mb, m, null);
            if (msg == Msg.Start && r is IEnumerator routine) mb.StartCoroutine(routine);
        }

        internal static void call(Object target, string name) {
            var m = find(target.GetType(), name, 0);
            if (m != null) run(target, m, null);
        }

        internal static object callByName(MonoBehaviour mb, string name, object value) {
            var m = value != null ? find(mb.GetType(), name, 1) : null;
            if (m != null) return run(mb, m, new[] { value });
            m = find(mb.GetType(), name, 0) ?? find(mb.GetType(), name, 1);
            if (m == null) { Debug.LogError("Method " + name + " not found on " + mb.GetType().Name); return null; }
            return run(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
        }

        internal static bool sendMessage(MonoBehaviour mb, string name, object value) {
            var m = (value != null ? find(mb.GetType(), name, 1) : null) ?? find(mb.GetType(), name, 0) ?? find(mb.GetType(), name, 1);
            if (m == null) return false;
            run(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
            return true;
        }

        internal static void added(Component c) {
            if (c is MonoBehaviour mb && !c.go.isAsset) {
                Engine.register(mb);
                if (c.go.activeInHierarchy) awaken(mb);
            }
        }

        static void awaken(MonoBehaviour mb) {
            if (!mb.awoken) { mb.awoken = true; send(mb, Msg.Awake); }
            if (mb.enabledFlag && !mb.enableCalled && !mb.destroyed && mb.go.activeInHierarchy) {
                mb.enableCalled = true;
                send(mb, Msg.OnEnable);
            }
        }

        internal static void enabledChanged(Behaviour b) {
            if (!(b is MonoBehaviour mb) || mb.destroyed || mb.go == null || !mb.go.activeInHierarchy) return;
            if (mb.enabledFlag) awaken(mb);
            else if (mb.enableCalled) { mb.enableCalled = false; send(mb, Msg.OnDisable); }
        }

        // Called after a change of activeSelf or of parent; `was` is activeInHierarchy before the change.
        internal static void activeChanged(GameObject go, bool was) {
            if (go.activeInHierarchy == was) return;
            if (was) deactivate(go); else activate(go);
        }

        static void activate(GameObject go) {
            foreach (var mb in go.GetComponents<MonoBehaviour>()) if (go.activeInHierarchy) awaken(mb);
            foreach (var child in go.transform.children.ToArray()) if (go.activeInHierarchy) activate(child.gameObject);
        }

        internal static void deactivate(GameObject go) {
            foreach (var mb in go.GetComponents<MonoBehaviour>()) {
                if (mb.enableCalled) { mb.enableCalled = false; send(mb, Msg.OnDisable); }
                Engine.stopCoroutines(mb);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) deactivate(child.gameObject);
        }

        internal static void hierarchyChanged(Transform t, Transform oldParent) {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (var mb in t.GetComponentsInChildren<MonoBehaviour>()) send(mb, Msg.OnTransformParentChanged);
            if (oldParent != null) childrenChanged(oldParent);
            if (t.parent != null) childrenChanged(t.parent);
        }

        internal static void childrenChanged(Transform t) {
            if (t.gameObject.activeInHierarchy)
                foreach (var mb in t.GetComponents<MonoBehaviour>()) send(mb, Msg.OnTransformChildrenChanged);
        }
    }
}
