// Stand-in for zxing.unity's non-generic ZXing.BarcodeReader (Decode from Unity Color32 pixels), built on ZXing.Net.
using UnityEngine;

namespace ZXing
{
    public class BarcodeReader : BarcodeReaderGeneric
    {
        // Unity pixel arrays start at the bottom row; rows are flipped so that the image is read top-down.
        public Result Decode(Color32[] rawColor32, int width, int height) {
            if (rawColor32 == null || rawColor32.Length < width * height) return null;
            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++) {
                int src = (height - 1 - y) * width, dst = y * width * 4;
                for (int x = 0; x < width; x++) {
                    var c = rawColor32[src + x];
                    rgba[dst++] = c.r; rgba[dst++] = c.g; rgba[dst++] = c.b; rgba[dst++] = c.a;
                }
            }
            return Decode(new RGBLuminanceSource(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
        }
    }
}
