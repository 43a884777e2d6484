/*
 * Blend modes of the Standard shader (as in its material inspector).
 */
public enum RenderingMode { Opaque, Cutout, Fade, Transparent }
