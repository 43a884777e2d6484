// Stand-in for mob-sakai's UIEffect component (UI shadow/blur mesh effect); the settings are kept, nothing is drawn.
using UnityEngine;

public class UIEffect : MonoBehaviour
{
    public enum ShadowMode { Shadow, Outline }
    public enum BlurMode { Medium }

    public ShadowMode shadowMode { get; set; }
    public Color shadowColor { get; set; }
    public BlurMode blurMode { get; set; }
    public float shadowBlur { get; set; }
    public Vector2 effectDistance { get; set; }
}
