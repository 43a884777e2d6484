/*
 * Keeps one GameObject per name under a persistent master GameObject ("Singletons") and finds or
 * creates singleton components.
 */
using UnityEngine;

public static class Singleton {
    const string MASTER_GO_NAME = "Singletons";
    static GameObject master;

    /// <summary> The parent of all singleton GameObjects; created (and kept across scenes) on first use. </summary>
    public static GameObject getSingletonsMasterGo() {
        if (master == null) {
            master = GameObject.Find(MASTER_GO_NAME);
            if (master == null) {
                master = new GameObject(MASTER_GO_NAME);
                if (Application.isPlaying) Object.DontDestroyOnLoad(master);
            }
        }
        return master;
    }

    /// <summary> The T on the singleton GameObject named like the type, else an existing T anywhere in the scene, else (if createIfNull) a new T on that singleton GameObject. </summary>
    public static T instance<T>(bool createIfNull = true) where T : Component {
        var go = aEx_GetGOSingleton(typeof(T).Name);
        T found = go != null ? go.GetComponent<T>() : null;
        if (found == null) found = Object.FindObjectOfType<T>();
        if (found != null || !createIfNull) return found;
        return aEx_GetOrAddGOSingleton(typeof(T).Name).aEx_GetOrAddComponent<T>();
    }

    public static GameObject aEx_GetOrAddGOSingleton(this string goName) {
        var go = aEx_GetGOSingleton(goName);
        if (go == null) go = getSingletonsMasterGo().aEx_addChild(new GameObject(goName));
        return go;
    }

    public static GameObject GetOrAddGOSingleton(string goName) {
        return aEx_GetOrAddGOSingleton(goName);
    }

    /// <returns>the singleton GameObject with that name or null if there is none</returns>
    public static GameObject aEx_GetGOSingleton(string goName) {
        return getSingletonsMasterGo().aEx_GetChild(goName);
    }

    /// <summary> Replaces the singleton GameObject with that name by a new, empty one. </summary>
    public static GameObject newGOSingleton(this string goName) {
        var old = aEx_GetGOSingleton(goName);
        if (old != null) {
            old.name += " (destroyed)";
            old.aEx_destroy();
        }
        return aEx_GetOrAddGOSingleton(goName);
    }
}
