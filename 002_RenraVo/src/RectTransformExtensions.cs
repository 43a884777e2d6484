/*
 * RectTransform setup: anchor presets, offsets, sizes and positions (all chainable).
 */
using System;
using RenraVo.SimpleUi.UI;
using UnityEngine;

public static class RectTransformExtensions {
    /// <summary> Sets pivot and anchors and resets position and size delta (so stretched axes fill the parent). </summary>
    public static RectTransform aEx_init(this RectTransform rt, float pivotX, float pivotY, float aMinX = 0, float aMinY = 0, float aMaxX = 1, float aMaxY = 1) {
        rt.pivot = new Vector2(pivotX, pivotY);
        rt.anchorMin = new Vector2(aMinX, aMinY);
        rt.anchorMax = new Vector2(aMaxX, aMaxY);
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = Vector2.zero;
        return rt;
    }

    public static RectTransform init(this RectTransform rt, float pivotX, float pivotY, float aMinX = 0, float aMinY = 0, float aMaxX = 1, float aMaxY = 1) {
        return rt.aEx_init(pivotX, pivotY, aMinX, aMinY, aMaxX, aMaxY);
    }

    /// <summary> Fills the parent. </summary>
    public static RectTransform aEx_initStretchStretch(this RectTransform rt) {
        return rt.aEx_init(0.5f, 0.5f, 0, 0, 1, 1);
    }

    /// <summary> Fills the parent and also resets scale and rotation. </summary>
    public static RectTransform aEx_initStretchStretchV2(this RectTransform rt) {
        rt.localScale = Vector3.one;
        rt.localRotation = Quaternion.identity;
        return rt.aEx_initStretchStretch();
    }

    /// <summary> Full width band at the top edge (height via SetHeight). </summary>
    public static RectTransform aEx_initStretchTop(this RectTransform rt) {
        return rt.aEx_init(0.5f, 1, 0, 1, 1, 1);
    }

    /// <summary> Full width band at the bottom edge. </summary>
    public static RectTransform aEx_initStretchBottom(this RectTransform rt) {
        return rt.aEx_init(0.5f, 0, 0, 0, 1, 0);
    }

    /// <summary> Full width band in the vertical middle. </summary>
    public static RectTransform aEx_initStretchMiddle(this RectTransform rt) {
        return rt.aEx_init(0.5f, 0.5f, 0, 0.5f, 1, 0.5f);
    }

    /// <summary> Distances of the edges to the anchors (positive = inwards). </summary>
    public static RectTransform aEx_setLeftRightTopBottom(this RectTransform rt, float left, float right, float top, float bottom) {
        rt.offsetMin = new Vector2(left, bottom);
        rt.offsetMax = new Vector2(-right, -top);
        return rt;
    }

    public static RectTransform aEx_setLeftRightTopBottom(this RectTransform rt, float all) {
        return rt.aEx_setLeftRightTopBottom(all, all, all, all);
    }

    public static RectTransform aEx_setPosXPosY(this RectTransform rt, float x, float y) {
        rt.anchoredPosition = new Vector2(x, y);
        return rt;
    }

    public static RectTransform aEx_setHeightPosYWidthPosX(this RectTransform rt, float height, float posY, float width, float posX) {
        rt.sizeDelta = new Vector2(width, height);
        rt.anchoredPosition = new Vector2(posX, posY);
        return rt;
    }

    public static RectTransform aEx_setScale(this RectTransform rt, float s) {
        return rt.aEx_setScale(s, s, s);
    }

    public static RectTransform aEx_setScale(this RectTransform rt, float x, float y, float z) {
        rt.localScale = new Vector3(x, y, z);
        return rt;
    }

    public static float GetWidth(this RectTransform rt) { return rt.rect.width; }

    public static float GetHeight(this RectTransform rt) { return rt.rect.height; }

    public static Vector2 GetSize(this RectTransform rt) { return rt.rect.size; }

    public static RectTransform SetWidth(this RectTransform rt, float width) {
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        return rt;
    }

    public static RectTransform SetHeight(this RectTransform rt, float height) {
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        return rt;
    }

    public static RectTransform SetSize(this RectTransform rt, Vector2 size) {
        return rt.SetWidth(size.x).SetHeight(size.y);
    }

    public static void setOnRectTransformDimensionsChangeListener(this RectTransform rt, Action onChange) {
        rt.gameObject.aEx_GetOrAddComponent<RectTransformDimensionsChangeListener>().onRectTransformDimensionsChange = onChange;
    }

    /// <returns>the anchored position that moves the rect just out of the screen over its nearest screen edge</returns>
    public static Vector3 calcFadeDirection(this RectTransform rt) {
        Vector3 pos = rt.position;
        Vector2 size = rt.rect.size;
        float left = pos.x, right = Screen.width - pos.x, bottom = pos.y, top = Screen.height - pos.y;
        float nearest = Mathf.Min(Mathf.Min(left, right), Mathf.Min(bottom, top));
        Vector3 move;
        if (nearest == bottom) move = Vector3.down * (bottom + size.y);
        else if (nearest == top) move = Vector3.up * (top + size.y);
        else if (nearest == left) move = Vector3.left * (left + size.x);
        else move = Vector3.right * (right + size.x);
        return rt.anchoredPosition3D + move;
    }
}
