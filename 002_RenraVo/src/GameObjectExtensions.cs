/*
 * GameObject extension methods that callers also reach as GameObjectExtensions.xyz(..).
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.EventSystems;

public static class GameObjectExtensions {
    /// <returns>go (null-safe)</returns>
    public static GameObject aEx_SetActive(this GameObject go, bool active) {
        if (go == null) return null;
        go.SetActive(active);
        return go;
    }

    public static void aEx_destroyAllChildren(this GameObject go, bool immediately = false) {
        for (int i = go.transform.childCount - 1; i >= 0; i--) {
            go.transform.GetChild(i).gameObject.aEx_destroy(immediately);
        }
    }

    public static void aEx_setEnabledIfFound<T>(this GameObject go, bool enabled) where T : Behaviour {
        go.GetComponent<T>().aEx_setEnabled(enabled);
    }

    /// <summary>
    /// Makes pointer events reach m: an EventSystem must exist, and for objects outside of a UI the
    /// camera needs a PhysicsRaycaster and the object a collider (twice as big if forceBiggerHitbox).
    /// </summary>
    public static void setupForInputSystemIfNeeded(this MonoBehaviour m, bool forceBiggerHitbox = false, Camera cam = null) {
        InputHelper.getOrAddEventSystem();
        if (m.GetComponent<RectTransform>() != null) return;
        if (cam == null) cam = Camera.main;
        if (cam != null) cam.gameObject.aEx_GetOrAddComponent<PhysicsRaycaster>();
        if (m.GetComponent<Collider>() == null) {
            var box = m.gameObject.AddComponent<BoxCollider>();
            if (forceBiggerHitbox) box.size *= 2;
        }
    }
}
