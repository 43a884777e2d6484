// Stand-in for UnityEngine.Object: name, Unity's "destroyed equals null", Instantiate (hierarchy clone), Destroy, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int instanceId = System.Threading.Interlocked.Increment(ref nextId);
        string objName;
        internal bool destroyed;
        internal bool destroyPending;

        public virtual string name { get { return objName; } set { objName = value; } }

        internal Object shallowCopy() {
            var o = (Object)MemberwiseClone();
            o.instanceId = System.Threading.Interlocked.Increment(ref nextId);
            o.destroyPending = false;
            return o;
        }

        public override int GetHashCode() { return instanceId; }

        public override bool Equals(object other) {
            if (other == null) return isDead(this);
            var o = other as Object;
            return o != null && (ReferenceEquals(this, o) || isDead(this) && isDead(o));
        }

        public override string ToString() { return (name ?? "") + " (" + GetType().FullName + ")"; }

        static bool isDead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b) {
            bool an = isDead(a), bn = isDead(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !isDead(o); }

        public static Object Instantiate(Object original) { return Cloner.instantiate(original, null, false); }
        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) {
            return Cloner.instantiate(original, parent, instantiateInWorldSpace);
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { Engine.scheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { Engine.destroyNow(obj); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Engine.destroyNow(obj); }
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        // Like Unity: only objects of the scene that are active (components also enabled).
        public static Object[] FindObjectsOfType(Type type) {
            var list = new List<Object>();
            foreach (var go in GameObject.sceneObjects()) {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) list.Add(go);
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c) && !(c is Behaviour b && !b.enabled)) list.Add(c);
            }
            return list.ToArray();
        }
    }

}
