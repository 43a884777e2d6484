// Stand-in for UnityEngine.GameObject: component registry, hierarchy via Transform, active state firing the lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        bool activeFlag = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false) {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset) {
            this.name = name;
            isAsset = asset;
            attach(new Transform());
            if (!asset) scene.Add(this);
        }

        internal static List<GameObject> sceneObjects() { scene.RemoveAll(g => g.destroyed); return scene.ToList(); }
        internal static void forget(GameObject go) { scene.Remove(go); }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return activeFlag; } }
        public bool activeInHierarchy {
            get { return !isAsset && !destroyed && activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value) {
            if (activeFlag == value) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            Lifecycle.activeChanged(this, was);
        }

        internal void setActiveFlag(bool value) { activeFlag = value; }

        internal void attach(Component c) {
            c.go = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type) {
            if (type == typeof(Transform)) return null;
            if (type == typeof(RectTransform)) {
                if (transform is RectTransform rt) return rt;
                return Transform.replaceWithRect(this);
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && t != type && GetComponent(t) == null) AddComponent(t);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null) return null;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            attach(c);
            Lifecycle.added(c);
            return c;
        }

        internal IEnumerable<Component> live() { return components.Where(c => !c.destroyed); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return live().FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponents<T>() { return live().OfType<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return live().Where(type.IsInstanceOfType).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) {
            return (Component)GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
            var list = new List<Component>();
            collect(this, type, includeInactive, list);
            return list.ToArray();
        }

        static void collect(GameObject go, Type type, bool includeInactive, List<Component> list) {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents(type));
            foreach (var child in go.transform.children.ToArray()) collect(child.gameObject, type, includeInactive, list);
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type) { return GetComponentsInParent(type, false).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive) {
            var list = new List<Component>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents(type));
            return list.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            bool found = false;
            foreach (var mb in GetComponents<MonoBehaviour>()) found |= Lifecycle.sendMessage(mb, methodName, value);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // Searches the live scene: a plain name anywhere among active objects, or a path "a/b/c" from a root.
        public static GameObject Find(string name) {
            if (name == null) return null;
            var roots = sceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy);
            if (name.Contains("/")) {
                var p = name.TrimStart('/');
                int i = p.IndexOf('/');
                foreach (var r in roots.Where(r => r.name == p.Substring(0, i))) {
                    var t = r.transform.Find(p.Substring(i + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return sceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject CreatePrimitive(PrimitiveType type) {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent(type == PrimitiveType.Sphere ? typeof(SphereCollider) : type == PrimitiveType.Cube ? typeof(BoxCollider) : typeof(MeshCollider));
            return go;
        }
    }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
