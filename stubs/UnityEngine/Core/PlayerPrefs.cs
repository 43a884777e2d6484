// Stand-in for UnityEngine.PlayerPrefs: kept in PlayerPrefs.json in Application.persistentDataPath, written on each change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, string> strings = new Dictionary<string, string>();
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
        }

        static Store store;
        static string loadedFrom;

        static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store prefs {
            get {
                var f = file;
                if (store == null || loadedFrom != f) {
                    store = File.Exists(f) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(f)) ?? new Store() : new Store();
                    loadedFrom = f;
                }
                return store;
            }
        }

        internal static void reload() { store = null; }

        public static void Save() { File.WriteAllText(file, JsonConvert.SerializeObject(prefs, Formatting.Indented)); }

        static void remove(string key) { var p = prefs; p.strings.Remove(key); p.ints.Remove(key); p.floats.Remove(key); }

        public static void SetString(string key, string value) { remove(key); prefs.strings[key] = value; Save(); }
        public static void SetInt(string key, int value) { remove(key); prefs.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { remove(key); prefs.floats[key] = value; Save(); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return prefs.strings.TryGetValue(key, out var v) ? v : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return prefs.ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return prefs.floats.TryGetValue(key, out var v) ? v : defaultValue; }
        public static bool HasKey(string key) { var p = prefs; return p.strings.ContainsKey(key) || p.ints.ContainsKey(key) || p.floats.ContainsKey(key); }
        public static void DeleteKey(string key) { remove(key); Save(); }
    }
}
