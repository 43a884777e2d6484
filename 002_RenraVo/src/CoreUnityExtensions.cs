/*
 * Extension methods on GameObjects and components: hierarchy, components, destroying, layers,
 * per-GameObject user values, and running actions on later frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RenraVo.SimpleUi.Commands;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class CoreUnityExtensions {

    // ---------------- hierarchy ----------------

    /// <returns>the child</returns>
    public static GameObject aEx_addChild(this GameObject parent, GameObject child, bool worldPositionStays = false, bool insertAsFirstChild = false) {
        if (child == null) {
            Log.e("aEx_addChild: passed child was null", parent);
            return null;
        }
        child.transform.SetParent(parent.transform, worldPositionStays);
        if (insertAsFirstChild) child.transform.SetAsFirstSibling();
        return child;
    }

    public static GameObject addChild(this GameObject parent, GameObject child) {
        return parent.aEx_addChild(child);
    }

    public static void aEx_SetParent(this GameObject go, GameObject parent) {
        go.transform.SetParent(parent == null ? null : parent.transform, false);
    }

    /// <returns>the parent GameObject or null</returns>
    public static GameObject aEx_GetParent(this GameObject go) {
        var parent = go.transform.parent;
        return parent == null ? null : parent.gameObject;
    }

    /// <returns>the first direct child with that name or null</returns>
    public static GameObject aEx_GetChild(this GameObject go, string name) {
        if (go == null) return null;
        foreach (Transform child in go.transform) {
            if (child.name == name) return child.gameObject;
        }
        return null;
    }

    public static GameObject aEx_GetChild(this GameObject go, int index) {
        return go.transform.GetChild(index).gameObject;
    }

    public static GameObject aEx_GetOrAddChild(this GameObject go, string name) {
        return go.aEx_GetChild(name) ?? go.aEx_addChild(new GameObject(name));
    }

    public static int aEx_GetChildCount(this GameObject go) {
        return go == null ? 0 : go.transform.childCount;
    }

    public static void ForEachChild(this Transform t, Action<GameObject> action) {
        foreach (Transform child in t) action(child.gameObject);
    }

    public static void ForEachChild(this GameObject go, Action<GameObject> action) {
        go.transform.ForEachChild(action);
    }

    /// <returns>"Root/Child/..." </returns>
    public static string aEx_getPathInScene(this GameObject go) {
        if (go == null) return "null";
        string path = go.name;
        for (var t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
        return path;
    }

    public static bool aEx_isActiveInHierarchy(this GameObject go) {
        return go != null && go.activeInHierarchy;
    }

    public static void aEx_setLayerInChildren(this GameObject go, int layer) {
        foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
    }

    // ---------------- components ----------------

    public static T aEx_GetOrAddComponent<T>(this GameObject go) where T : Component {
        T c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }

    public static T GetOrAddComponent<T>(this GameObject go) where T : Component {
        return go.aEx_GetOrAddComponent<T>();
    }

    public static T getOrAddComponent<T>(this GameObject go) where T : Component {
        return go.aEx_GetOrAddComponent<T>();
    }

    /// <summary> Searches go and then its parents. </summary>
    public static T aEx_getComponentInParents<T>(this GameObject go) {
        for (var t = go.transform; t != null; t = t.parent) {
            T c = t.GetComponent<T>();
            if (c != null && !(c is Object o && o == null)) return c;
        }
        return default(T);
    }

    /// <returns>the T of the first GameObject named childName below go (also inactive ones)</returns>
    public static T aEx_getComponentInChildX<T>(this GameObject go, string childName) {
        var child = go.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == childName);
        return child == null ? default(T) : child.GetComponent<T>();
    }

    public static void aEx_RemoveComponent<T>(this GameObject go, bool immediately = false) where T : Component {
        destroy(go.GetComponent<T>(), immediately);
    }

    public static void aEx_RemoveComponents<T>(this GameObject go, bool immediately) where T : Component {
        foreach (var c in go.GetComponents<T>()) destroy(c, immediately);
    }

    /// <summary> Destroys the component itself. </summary>
    public static void aEx_RemoveFromParent(this Component c, bool immediately = false) {
        destroy(c, immediately);
    }

    public static bool aEx_setEnabled(this Behaviour b, bool enabled) {
        if (b == null) return false;
        b.enabled = enabled;
        return true;
    }

    public static bool aEx_isEnabled(this Behaviour b) {
        return b != null && b.isActiveAndEnabled;
    }

    // ---------------- destroying ----------------

    /// <summary> The object leaves its parent at once (Destroy only ends it with the frame), so the parent's child count is
    /// right at once, as callers that destroy a list's items and then count the rest expect. </summary>
    /// <returns>false if there was nothing to destroy</returns>
    public static bool aEx_destroy(this GameObject go, bool immediately = false) {
        if (go != null && !immediately) go.transform.SetParent(null, false);
        return destroy(go, immediately);
    }

    public static bool aEx_destroy(this GameObject go, bool immediate, int unused = 0) {
        return destroy(go, immediate);
    }

    public static bool aEx_destroyGameObject(this Component c, bool immediately = false) {
        return c != null && destroy(c.gameObject, immediately);
    }

    public static bool destroy(this Object o) {
        return destroy(o, false);
    }

    static bool destroy(Object o, bool immediately) {
        if (o == null) return false;
        if (immediately) Object.DestroyImmediate(o);
        else Object.Destroy(o);
        return true;
    }

    /// <summary> Destroys the texture behind the sprite of the GameObject's Image or SpriteRenderer. </summary>
    public static void aEx_DestroySpriteTexture(this GameObject go) {
        var image = go.GetComponent<Image>();
        var spriteRenderer = go.GetComponent<SpriteRenderer>();
        Sprite sprite = image != null ? image.sprite : spriteRenderer != null ? spriteRenderer.sprite : null;
        if (sprite != null) destroy(sprite.texture);
    }

    // ---------------- looks ----------------

    public static void aEx_setColor(this GameObject go, Color c) {
        var graphic = go.GetComponent<Graphic>();
        if (graphic != null) graphic.color = c;
        else {
            var r = go.GetComponent<Renderer>();
            if (r != null) r.material.color = c;
        }
    }

    public static void aEx_setShader(this GameObject go, string shaderName) {
        go.GetComponent<Renderer>().aEx_setShader(shaderName);
    }

    public static void aEx_setShader(this Renderer r, string shaderName) {
        r.material.shader = Shader.Find(shaderName);
    }

    /// <summary> Gives the GameObject's Image a material with that shader (e.g. "UI/DefaultToTop"). </summary>
    public static void aEx_setImageShader(this GameObject go, string shaderName) {
        go.GetComponent<Image>().material = new Material(Shader.Find(shaderName));
    }

    /// <returns>the bounds of all renderers below go, or an empty bounds at its position</returns>
    public static Bounds aEx_getBounds(this GameObject go, bool includeInactive) {
        var renderers = go.GetComponentsInChildren<Renderer>(includeInactive);
        if (renderers.Length == 0) return new Bounds(go.transform.position, Vector3.zero);
        Bounds b = renderers[0].bounds;
        foreach (var r in renderers) b.Encapsulate(r.bounds);
        return b;
    }

    public static void aEx_allowUiInteraction(this GameObject go, bool allow = true) {
        var canvasGroup = go.aEx_GetOrAddComponent<CanvasGroup>();
        canvasGroup.interactable = allow;
        canvasGroup.blocksRaycasts = allow;
        canvasGroup.ignoreParentGroups = allow; // an allowing group re-enables what a blocking canvas above it disabled
    }

    // ---------------- user values ----------------

    static readonly ConditionalWeakTable<GameObject, Dictionary<string, object>> userValues = new ConditionalWeakTable<GameObject, Dictionary<string, object>>();

    public static void aEx_setUserValue(this GameObject go, string key, object value) {
        userValues.GetOrCreateValue(go)[key] = value;
    }

    /// <returns>the value stored under key or default(T)</returns>
    public static T aEx_getUserValue<T>(this GameObject go, string key) {
        Dictionary<string, object> values;
        object value;
        if (userValues.TryGetValue(go, out values) && values.TryGetValue(key, out value) && value is T) return (T) value;
        return default(T);
    }

    // ---------------- later frames ----------------

    /// <summary>
    /// Runs the action on a later frame (after delayInSec, skipping one more frame), then again every
    /// time seconds until it ran iterations times (-1 = forever). Stops with the GameObject.
    /// </summary>
    public static void execOnNextFrame(this GameObject go, Action action, int iterations = 1, float time = 0f, float delayInSec = 0f) {
        var cmd = go.AddComponent<PrivateMonoCommand>();
        cmd.setCommand(action, iterations, time > 0 ? 1f / time : float.PositiveInfinity, delayInSec);
    }

    public static void execOnNextFrame(this Component c, Action action, int iterations = 1, float time = 0f, float delayInSec = 0f) {
        c.gameObject.execOnNextFrame(action, iterations, time, delayInSec);
    }

    public static void execAfterXSec(this MonoBehaviour m, float seconds, Action action) {
        m.gameObject.execOnNextFrame(action, 1, 0f, seconds);
    }

    public static void aEx_execOnNextUpdate(this GameObject go, Action action) {
        go.execOnNextFrame(action);
    }

    public static T inject<T>(this MonoBehaviour m) where T : Component {
        return IoC.injectComp<T>(m);
    }

    // ---------------- values ----------------

    public static Vector3 setTo(this Vector3 v, float value) {
        return new Vector3(value, value, value);
    }

    public static Vector3 addTo(this Vector3 v, float delta) {
        return new Vector3(v.x + delta, v.y + delta, v.z + delta);
    }

    public static float getMax(this Vector3 v) {
        return Mathf.Max(v.x, Mathf.Max(v.y, v.z));
    }

    public static Color withAlpha(this Color c, float alpha) {
        return new Color(c.r, c.g, c.b, alpha);
    }
}
