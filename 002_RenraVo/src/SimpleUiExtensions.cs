/*
 * SimpleUi extension methods: screen names, tags without Unity's tag manager, canvas order and
 * UI controls (buttons, toggles, layout groups).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class SimpleUiExtensions {
    /// <returns>the name given to a UiModifier, else the screen's type name</returns>
    public static string getScreenName(this UiScreen s) {
        var modifier = s as UiModifier;
        if (modifier != null && modifier.screenName != null) return modifier.screenName;
        return s.GetType().Name;
    }

    static readonly Dictionary<string, List<GameObject>> smartTags = new Dictionary<string, List<GameObject>>();

    /// <summary> Tags the GameObject without the need to declare the tag in Unity's tag manager. </summary>
    public static void aEx_setTagSmart(this GameObject go, string tag) {
        foreach (var tagged in smartTags.Values) tagged.Remove(go);
        if (!smartTags.ContainsKey(tag)) smartTags[tag] = new List<GameObject>();
        smartTags[tag].Add(go);
    }

    /// <returns>the active GameObjects tagged with aEx_setTagSmart</returns>
    public static GameObject[] aEx_FindGameObjectsWithTagSmart(string tag) {
        List<GameObject> tagged;
        if (!smartTags.TryGetValue(tag, out tagged)) return new GameObject[0];
        tagged.RemoveAll(go => go == null);
        return tagged.Where(go => go.activeInHierarchy).ToArray();
    }

    /// <returns>true if no other active canvas is drawn above this one</returns>
    public static bool isOnTopOfAllOtherCanvas(this Canvas c) {
        if (c == null) return false;
        return UnityEngine.Object.FindObjectsOfType<Canvas>().All(other => other == c || !other.isActiveAndEnabled || other.sortingOrder <= c.sortingOrder);
    }

    /// <summary> Replaces the button's click listeners by onClick, called with the button's GameObject. </summary>
    public static void setOnClickAction(this Button b, UnityAction<GameObject> onClick) {
        b.onClick.RemoveAllListeners();
        b.onClick.AddListener(() => onClick(b.gameObject));
    }

    /// <summary> Calls onChange on each change; if it returns false the toggle is switched back. </summary>
    public static void setOnValueChangedAction(this Toggle t, Func<bool, bool> onChange) {
        if (onChange == null) return;
        bool reverting = false;
        t.onValueChanged.AddListener(isOn => {
            if (reverting) return;
            if (!onChange(isOn)) {
                reverting = true;
                t.isOn = !isOn;
                reverting = false;
            }
        });
    }

    public static void setTransitionColors(this Selectable s, Color normal, Color selected) {
        var colors = s.colors;
        colors.normalColor = normal;
        colors.highlightedColor = selected;
        colors.pressedColor = selected;
        colors.selectedColor = selected;
        s.colors = colors;
    }

    public static void setPadding(this LayoutGroup lg, int padding) {
        lg.padding = new RectOffset(padding, padding, padding, padding);
    }

    public static void aEx_setImageSprite(this Image img, string spritePath) {
        img.sprite = spritePath.loadAsset<Sprite>();
    }

    public static void aEx_setColor(this Graphic g, Color c) {
        g.color = c;
    }

    public static void aEx_setColorAlpha(this Graphic g, float alpha) {
        var c = g.color;
        c.a = alpha;
        g.color = c;
    }

    /// <returns>a copy of the component on target</returns>
    public static T CopyCloneInto<T>(this T source, GameObject target) where T : Component {
        return RenraVo.SimpleUi.Util.CopyCloneHelper.cloneComponent(target, source);
    }
}
