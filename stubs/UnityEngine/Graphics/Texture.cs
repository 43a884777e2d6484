// Stand-in for UnityEngine.Texture and Texture2D: a real CPU pixel buffer (Color32, row 0 = bottom row as in Unity);
// the formats only decide the raw byte layout.
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public TextureWrapMode wrapMode { get; set; }
        public virtual int mipmapCount { get { return 1; } }
    }

    public class Texture2D : Texture
    {
        internal Color32[] pixels;
        bool mipChain;

        public TextureFormat format { get; private set; }
        public bool isReadable { get; internal set; } = true;
        public override int mipmapCount { get { return mipChain ? (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) + 1 : 1; } }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative");
            format = textureFormat;
            this.mipChain = mipChain;
            setSize(width, height);
        }

        internal void setSize(int w, int h) { m_Width = w; m_Height = h; pixels = new Color32[w * h]; }
        internal void setFormat(TextureFormat f) { format = f; }

        int wrap(int v, int size) {
            if (wrapMode == TextureWrapMode.Clamp || size <= 0) return Math.Max(0, Math.Min(size - 1, v));
            v %= size;
            return v < 0 ? v + size : v;
        }

        public Color GetPixel(int x, int y) { return pixels[wrap(y, m_Height) * m_Width + wrap(x, m_Width)]; }
        public void SetPixel(int x, int y, Color color) {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }
        public Color[] GetPixels(int miplevel) { return GetPixels(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
            checkBlock(x, y, blockWidth, blockHeight);
            var res = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) res[j * blockWidth + i] = pixels[(y + j) * m_Width + x + i];
            return res;
        }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) { return GetPixels(x, y, blockWidth, blockHeight); }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public Color32[] GetPixels32(int miplevel) { return GetPixels32(); }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
            checkBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) { SetPixels(x, y, blockWidth, blockHeight, colors); }

        public void SetPixels32(Color32[] colors) { SetPixels32(0, 0, m_Width, m_Height, colors); }
        public void SetPixels32(Color32[] colors, int miplevel) { SetPixels32(colors); }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors) {
            checkBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++) Array.Copy(colors, j * blockWidth, pixels, (y + j) * m_Width + x, blockWidth);
        }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel) { SetPixels32(x, y, blockWidth, blockHeight, colors); }

        void checkBlock(int x, int y, int w, int h) {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + w + " > " + m_Width + " or " + y + " + " + h + " > " + m_Height + ")");
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }

        public bool Resize(int width, int height) { setSize(width, height); return true; }
        public bool Reinitialize(int width, int height) { setSize(width, height); return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) {
            this.format = format; mipChain = hasMipMap; setSize(width, height); return true;
        }

        // Nothing is ever rendered here, so the screen / render target holds no pixels: the texture keeps its content.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        public byte[] GetRawTextureData() {
            int bpp = bytesPerPixel(format), n = pixels.Length;
            var res = new byte[n * bpp];
            for (int i = 0; i < n; i++) {
                Color32 c = pixels[i];
                int o = i * bpp;
                switch (format) {
                    case TextureFormat.Alpha8: res[o] = c.a; break;
                    case TextureFormat.RGB24: res[o] = c.r; res[o + 1] = c.g; res[o + 2] = c.b; break;
                    case TextureFormat.ARGB32: res[o] = c.a; res[o + 1] = c.r; res[o + 2] = c.g; res[o + 3] = c.b; break;
                    case TextureFormat.BGRA32: res[o] = c.b; res[o + 1] = c.g; res[o + 2] = c.r; res[o + 3] = c.a; break;
                    case TextureFormat.RGB565:
                        int v = (c.r >> 3) << 11 | (c.g >> 2) << 5 | c.b >> 3;
                        res[o] = (byte)v; res[o + 1] = (byte)(v >> 8); break;
                    default: res[o] = c.r; res[o + 1] = c.g; res[o + 2] = c.b; res[o + 3] = c.a; break;
                }
            }
            return res;
        }

        public void LoadRawTextureData(byte[] data) {
            int bpp = bytesPerPixel(format), n = pixels.Length;
            if (data == null || data.Length < n * bpp) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < n; i++) {
                int o = i * bpp;
                switch (format) {
                    case TextureFormat.Alpha8: pixels[i] = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.RGB24: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.ARGB32: pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    case TextureFormat.RGB565:
                        int v = data[o] | data[o + 1] << 8;
                        pixels[i] = new Color32((byte)((v >> 11 & 31) * 255 / 31), (byte)((v >> 5 & 63) * 255 / 63), (byte)((v & 31) * 255 / 31), 255); break;
                    default: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
            }
        }

        static int bytesPerPixel(TextureFormat f) {
            switch (f) {
                case TextureFormat.Alpha8: return 1;
                case TextureFormat.RGB565: return 2;
                case TextureFormat.RGB24: return 3;
                default: return 4;
            }
        }
    }
}
