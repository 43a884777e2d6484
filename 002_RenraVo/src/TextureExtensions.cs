/*
 * Textures and sprites: conversion, saving, rescaling and loading images (thumbnail first) into UI Images.
 */
using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

public static class TextureExtensions {
    const int THUMBNAIL_SIZE = 256;

    public static Sprite toSprite(this Texture2D t) {
        return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
    }

    public static void saveToJpg(this Texture2D t, FileX target) {
        IO.saveToFile(target, t.EncodeToJPG()); // the folder is made if missing
    }

    /// <returns>the same texture, scaled to width x height</returns>
    public static Texture2D rescaleTexture2D(this Texture2D t, int width, int height) {
        return IO.rescaleTexture2D(t, width, height);
    }

    public static Texture2D toTexture2D(this WebCamTexture w) {
        var t = new Texture2D(w.width, w.height);
        t.SetPixels(w.GetPixels());
        t.Apply();
        return t;
    }

    /// <summary> Shows a small (at most 256 px) version of the image file in img. </summary>
    public static void loadImageThumbnail(this Image img, FileX file, bool preserveAspect) {
        var t = IO.loadTextureFromFile(file, true);
        if (t == null) return;
        float factor = (float) THUMBNAIL_SIZE / Mathf.Max(t.width, t.height);
        if (factor < 1) t = t.rescaleTexture2D(Mathf.Max(1, (int) (t.width * factor)), Mathf.Max(1, (int) (t.height * factor)));
        img.sprite = t.toSprite();
        img.preserveAspect = preserveAspect;
    }

    /// <summary>
    /// Loads the image file into img: if showThumbnailFirst, a thumbnail at once (then onThumbnailLoaded),
    /// and on the next frame the full resolution (then onFullImageLoaded).
    /// </summary>
    public static void loadImageFullProgressive(this Image img, FileX file, Action<Sprite> onFullImageLoaded, bool showThumbnailFirst = false, Action<Sprite> onThumbnailLoaded = null) {
        if (showThumbnailFirst) {
            img.loadImageThumbnail(file, img.preserveAspect);
            onThumbnailLoaded.InvokeIfNotNull(img.sprite);
        }
        img.execOnNextFrame(() => {
            var sprite = IO.loadSpriteFromFile(file);
            if (sprite == null) return;
            img.sprite = sprite;
            onFullImageLoaded.InvokeIfNotNull(sprite);
        });
    }
}
