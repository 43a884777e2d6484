// Stand-in for UnityEngine.ImageConversion: JPEG/PNG decode (StbImageSharp) and encode (StbImageWriteSharp) of Texture2D,
// flipping rows because Unity keeps row 0 at the bottom while image files start at the top.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) {
            bool png = data != null && data.Length > 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            bool jpg = data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
            ImageResult img = null;
            if (png || jpg) {
                try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); } catch (Exception) { img = null; }
            }
            if (img == null) {
                // Unity leaves an 8x8 placeholder when the data is no JPEG/PNG
                tex.setSize(8, 8);
                for (int i = 0; i < tex.pixels.Length; i++) tex.pixels[i] = new Color32(255, 0, 255, 255);
                return false;
            }
            int w = img.Width, h = img.Height;
            tex.setFormat(jpg ? TextureFormat.RGB24 : TextureFormat.ARGB32);
            tex.setSize(w, h);
            byte[] d = img.Data;
            for (int y = 0; y < h; y++) {
                int src = (h - 1 - y) * w * 4, dst = y * w;
                for (int x = 0; x < w; x++, src += 4) tex.pixels[dst + x] = new Color32(d[src], d[src + 1], d[src + 2], d[src + 3]);
            }
            if (markNonReadable) tex.isReadable = false;
            return true;
        }

        public static byte[] EncodeToJPG(this Texture2D tex) { return EncodeToJPG(tex, 75); }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality) {
            return encode(tex, false, (data, w, h, comps, s) => new ImageWriter().WriteJpg(data, w, h, comps, s, Math.Max(1, Math.Min(100, quality))));
        }

        static byte[] encode(Texture2D tex, bool alpha, Action<byte[], int, int, StbImageWriteSharp.ColorComponents, Stream> write) {
            int w = tex.width, h = tex.height, bpp = alpha ? 4 : 3;
            if (w == 0 || h == 0) return new byte[0];
            var data = new byte[w * h * bpp];
            for (int y = 0; y < h; y++) {
                int src = (h - 1 - y) * w, dst = y * w * bpp;
                for (int x = 0; x < w; x++, dst += bpp) {
                    Color32 c = tex.pixels[src + x];
                    data[dst] = c.r; data[dst + 1] = c.g; data[dst + 2] = c.b;
                    if (alpha) data[dst + 3] = c.a;
                }
            }
            using (var ms = new MemoryStream()) {
                write(data, w, h, alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, ms);
                return ms.ToArray();
            }
        }
    }
}
