/*
 * Screen metrics with a fallback: Screen.dpi is 0 where the platform does not report it.
 */
using UnityEngine;

public static class ScreenV2 {
    public const float DEFAULT_DPI = 160;

    public static float dpi { get { return Screen.dpi > 0 ? Screen.dpi : DEFAULT_DPI; } }
    public static int width { get { return Screen.width; } }
    public static int height { get { return Screen.height; } }
}
