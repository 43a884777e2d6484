/*
 * Android-like density helpers: 1 dp = Screen.dpi / 160 pixels (dpi unknown = 160).
 */
using UnityEngine;
using UnityEngine.UI;

public static class DisplayMetricsExtensions {
    const float DEFAULT_DPI = 160f;

    /// <returns>pixels per dp</returns>
    public static float GetScale() {
        float dpi = Screen.dpi;
        return dpi > 0 ? dpi / DEFAULT_DPI : 1f;
    }

    public static float PixelToDp(this float px) {
        return px / GetScale();
    }

    /// <returns>the shorter screen side in dp (e.g. about 360 on phones, 600 and more on tablets)</returns>
    public static float calculateRefResolutionBasedOnScreenSizeAndDpi() {
        return ((float) Mathf.Min(Screen.width, Screen.height)).PixelToDp();
    }

    /// <summary> Sets up the canvas' CanvasScaler so that one UI unit is one dp times uiScaleFactor. </summary>
    /// <returns>false if there is no canvas or no screen size yet</returns>
    public static bool initCanvasScalerBasedOnScreenSizeAndDpi(this Canvas canvas, float uiScaleFactor) {
        if (canvas == null || Screen.width <= 0 || Screen.height <= 0 || uiScaleFactor <= 0) return false;
        var scaler = canvas.gameObject.aEx_GetOrAddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        scaler.matchWidthOrHeight = 0.5f;
        scaler.referenceResolution = new Vector2(((float) Screen.width).PixelToDp(), ((float) Screen.height).PixelToDp()) / uiScaleFactor;
        return true;
    }
}
