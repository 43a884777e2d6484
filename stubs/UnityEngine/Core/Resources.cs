// Stand-in for UnityEngine.Resources and TextAsset. Views (prefabs) are JSON files under <app folder>/Resources:
// "a/b/Name" is Resources/a/b/Name.json = {"name":..,"active":true,"components":[{"type":"T", member: value..}],"children":[..]}.
// A loaded prefab is a template outside the scene (no Awake/OnEnable) until Instantiate'd. Art is not shipped:
// Sprite/Texture/Font/Material/AudioClip loads return blank placeholders named after the path. A ScriptableObject
// asset is a new instance, with the fields of path.json (JsonUtility) when that file exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };

        public static string folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        internal static void clearCache() { cache.Clear(); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type) {
            string key = type.FullName + ":" + path;
            if (cache.TryGetValue(key, out var hit) && hit != null) return hit;
            var result = load(path, type);
            if (result != null) cache[key] = result;
            return result;
        }

        static Object load(string path, Type type) {
            string file = Path.Combine(folder, path);
            if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type)) {
                if (File.Exists(file + ".json")) {
                    var go = PrefabLoader.load(JObject.Parse(File.ReadAllText(file + ".json")), Path.GetFileName(path));
                    return type.IsInstanceOfType(go) ? go : go.GetComponent(type);
                }
                if (type != typeof(Object)) return null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) {
                var so = ScriptableObject.CreateInstance(type);
                if (File.Exists(file + ".json")) JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), so);
                so.name = Path.GetFileName(path);
                return so;
            }
            if (type.IsAssignableFrom(typeof(TextAsset))) {
                var f = textExtensions.Select(e => file + e).FirstOrDefault(File.Exists);
                if (f != null) return new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(path) };
                if (type == typeof(TextAsset)) return null;
            }
            return type == typeof(Object) ? null : placeholder(type, Path.GetFileName(path));
        }

        static Object placeholder(Type type, string name) {
            Object o;
            if (type == typeof(Texture2D) || type == typeof(Texture)) o = whiteTexture();
            else if (type == typeof(Sprite)) {
                var tex = whiteTexture();
                tex.name = name;
                o = Sprite.Create(tex, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f), 100f);
            } else if (typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
            else {
                try { o = (Object)Activator.CreateInstance(type, true); } catch (MissingMethodException) { return null; }
            }
            o.name = name;
            return o;
        }

        static Texture2D whiteTexture() {
            var tex = new Texture2D(2, 2);
            var white = new Color32(255, 255, 255, 255);
            tex.SetPixels32(new[] { white, white, white, white });
            tex.Apply();
            return tex;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type type) {
            var dir = Path.Combine(folder, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir).Select(f => Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/'))
                .Distinct().Select(p => Load(p, type)).Where(o => o != null && type.IsInstanceOfType(o)).ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets() {
            var op = new AsyncOperation();
            op.setDone();
            return op;
        }

        public static Object GetBuiltinResource(Type type, string path) { return placeholder(type, Path.GetFileNameWithoutExtension(path)); }

        // Scene objects (active or not) and loaded assets.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfTypeAll(Type type) {
            var all = new List<Object>();
            foreach (var go in GameObject.sceneObjects()) { all.Add(go); all.AddRange(go.live()); }
            foreach (var asset in cache.Values.Where(a => a != null)) {
                if (asset is GameObject g)
                    foreach (var t in g.GetComponentsInChildren<Transform>(true)) { all.Add(t.gameObject); all.AddRange(t.gameObject.live()); }
                else all.Add(asset);
            }
            return all.Where(type.IsInstanceOfType).Distinct().ToArray();
        }

        // A full type name, or a unique simple name, among all loaded assemblies.
        internal static Type findType(string name) {
            lock (types) {
                if (types.TryGetValue(name, out var t)) return t;
                var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => {
                    try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
                }).ToList();
                t = all.FirstOrDefault(x => x.FullName == name);
                if (t == null) {
                    var simple = all.Where(x => x.Name == name).ToList();
                    if (simple.Count > 1) simple = simple.Where(x => typeof(Object).IsAssignableFrom(x)).ToList();
                    t = simple.Count == 1 ? simple[0] : null;
                }
                if (t != null) types[name] = t;
                return t;
            }
        }
    }
}
