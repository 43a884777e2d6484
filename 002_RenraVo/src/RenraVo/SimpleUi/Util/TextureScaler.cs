/*
 * Resizes a readable Texture2D in place with bilinear filtering.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Util
{
    public static class TextureScaler
    {
        public static void scale(Texture2D tex, int width, int height)
        {
            if (tex.width == width && tex.height == height) return;
            Color[] source = tex.GetPixels();
            int srcW = tex.width, srcH = tex.height;
            var target = new Color[width * height];
            for (int y = 0; y < height; y++) {
                float v = height > 1 ? (float)y / (height - 1) : 0f;
                for (int x = 0; x < width; x++) {
                    float u = width > 1 ? (float)x / (width - 1) : 0f;
                    target[y * width + x] = bilinear(source, srcW, srcH, u, v);
                }
            }
            tex.Reinitialize(width, height);
            tex.SetPixels(target);
            tex.Apply();
        }

        private static Color bilinear(Color[] src, int w, int h, float u, float v)
        {
            float fx = u * (w - 1), fy = v * (h - 1);
            int x0 = (int)fx, y0 = (int)fy;
            int x1 = Mathf.Min(x0 + 1, w - 1), y1 = Mathf.Min(y0 + 1, h - 1);
            float tx = fx - x0, ty = fy - y0;
            Color bottom = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], tx);
            Color top = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], tx);
            return Color.Lerp(bottom, top, ty);
        }
    }
}
