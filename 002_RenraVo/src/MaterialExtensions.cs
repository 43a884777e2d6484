/*
 * Material helpers: Standard shader rendering mode and alpha.
 */
using UnityEngine;
using UnityEngine.Rendering;

public static class MaterialExtensions {
    /// <summary> Switches a Standard shader material like its inspector does (blend, z-write, keywords, queue). </summary>
    public static void setRenderingMode(this Material m, RenderingMode mode) {
        bool blended = mode == RenderingMode.Fade || mode == RenderingMode.Transparent;
        m.SetFloat("_Mode", (float) mode);
        m.SetInt("_SrcBlend", (int) (mode == RenderingMode.Fade ? BlendMode.SrcAlpha : BlendMode.One));
        m.SetInt("_DstBlend", (int) (blended ? BlendMode.OneMinusSrcAlpha : BlendMode.Zero));
        m.SetInt("_ZWrite", blended ? 0 : 1);
        setKeyword(m, "_ALPHATEST_ON", mode == RenderingMode.Cutout);
        setKeyword(m, "_ALPHABLEND_ON", mode == RenderingMode.Fade);
        setKeyword(m, "_ALPHAPREMULTIPLY_ON", mode == RenderingMode.Transparent);
        m.renderQueue = mode == RenderingMode.Opaque ? -1 : mode == RenderingMode.Cutout ? (int) RenderQueue.AlphaTest : (int) RenderQueue.Transparent;
    }

    static void setKeyword(Material m, string keyword, bool on) {
        if (on) m.EnableKeyword(keyword);
        else m.DisableKeyword(keyword);
    }

    public static void SetAlpha(this Material m, float alpha) {
        var c = m.color;
        c.a = alpha;
        m.color = c;
    }
}
