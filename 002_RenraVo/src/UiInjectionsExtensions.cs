/*
 * Builds the UiInjectionLinkMap of a view.
 */
using RenraVo.SimpleUi.UI;
using UnityEngine;

public static class UiInjectionsExtensions {
    /// <summary>
    /// Collects all UiInjectionLinks below root (also inactive ones) by injection name and broadcasts
    /// "newUiLinkMapInjected"(map, root) on the EventBus.
    /// </summary>
    public static UiInjectionLinkMap createUiInjectionLinkMap(this GameObject root) {
        var map = new UiInjectionLinkMap();
        foreach (var link in root.GetComponentsInChildren<UiInjectionLink>(true)) {
            if (link.injectionName.isNullOrEmpty()) continue;
            if (map.ContainsKey(link.injectionName)) {
                Log.e("Duplicate UiInjectionLink " + link.injectionName + " in " + root.aEx_getPathInScene(), link.gameObject);
                continue;
            }
            map.Add(link.injectionName, link);
        }
        EventBus.Broadcast("newUiLinkMapInjected", map, root);
        return map;
    }
}
