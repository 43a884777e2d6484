/*
 * Colour helpers: hex strings ("#ac0d20", "6BB5D8", "#676767FF") to colours, a contrast check
 * by relative luminance and contrasting / complementary variants of a colour.
 */
using System.Globalization;
using UnityEngine;

public static class ColorUtil
{
    /// <summary> RRGGBB or RRGGBBAA, with or without '#'; an unreadable string gives magenta. </summary>
    public static Color HexToColor(this string hex)
    {
        hex = (hex ?? "").Trim().TrimStart('#');
        uint v;
        if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) {
            Log.e("Not a hex color: '" + hex + "'");
            return Color.magenta;
        }
        if (hex.Length == 6) {
            v = (v << 8) | 0xFF;
        }
        return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
    }

    private static float luminance(Color c)
    {
        return 0.2126f * linear(c.r) + 0.7152f * linear(c.g) + 0.0722f * linear(c.b);
    }

    private static float linear(float channel)
    {
        return channel <= 0.03928f ? channel / 12.92f : Mathf.Pow((channel + 0.055f) / 1.055f, 2.4f);
    }

    /// <summary> True if the contrast ratio of the two colours is at least 3:1 (WCAG, large text). </summary>
    public static bool hasGoodContrastTo(Color a, Color b)
    {
        float la = luminance(a), lb = luminance(b);
        return (Mathf.Max(la, lb) + 0.05f) / (Mathf.Min(la, lb) + 0.05f) >= 3f;
    }

    /// <summary> Black for light colours, white for dark ones, keeping the alpha. </summary>
    public static Color getContrastVersionForColor(Color c)
    {
        Color result = luminance(c) > 0.179f ? Color.black : Color.white;
        result.a = c.a;
        return result;
    }

    public static Color32 getComplementaryColor32(Color32 c)
    {
        return new Color32((byte)(255 - c.r), (byte)(255 - c.g), (byte)(255 - c.b), c.a);
    }
}
