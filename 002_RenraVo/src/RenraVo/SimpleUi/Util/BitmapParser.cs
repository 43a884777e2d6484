/*
 * Reads a 24-bit BMP from a file stream into a Unity texture. The 14-byte file header and 40-byte
 * info header are read field by field, and pixel rows are then read one at a time from the
 * pixel-data offset in the file header. Files with another bit depth, a non-positive size or a side above the device's texture
 * limit are logged and yield null.
 */
using System.IO;
using UnityEngine;
using System;

namespace RenraVo.SimpleUi.Util
{
    public class BitmapParser
    {
        internal static Texture2D readBmpFile(FileX file)
        {
            using (Stream stream = file.getFileStream())
            {
                // Shared scratch buffer. Two-byte fields fill only its first two bytes, which are
                // the bytes ToUInt16 reads.
                byte[] block = new byte[4];
                BITMAPFILEHEADER structure;

                // 2 
                {
                    stream.Read(block, 0, 2);
                    structure.bfType = BitConverter.ToUInt16(block, 0);
                    // 4 
                    stream.Read(block, 0, 4);
                    structure.bfSize = BitConverter.ToUInt32(block, 0);
                    // 2 
                    stream.Read(block, 0, 2);
                    structure.bfReserved1 = BitConverter.ToUInt16(block, 0);
                    // 2 
                    stream.Read(block, 0, 2);
                    structure.bfReserved2 = BitConverter.ToUInt16(block, 0);
                    // 4 
                    stream.Read(block, 0, 4);
                    structure.bfOffBits = BitConverter.ToUInt32(block, 0);
                }
                BITMAPINFOHEADER bmiHeader;
                {
                    stream.Read(block, 0, 4);
                    bmiHeader.biSize = BitConverter.ToUInt32(block, 0);

                    stream.Read(block, 0, 4);
                    bmiHeader.biWidth = BitConverter.ToInt32(block, 0);

                    stream.Read(block, 0, 4);
                    bmiHeader.biHeight = BitConverter.ToInt32(block, 0);

                    stream.Read(block, 0, 2);
                    bmiHeader.biPlanes = BitConverter.ToUInt16(block, 0);

                    stream.Read(block, 0, 2);
                    bmiHeader.biBitCount = BitConverter.ToUInt16(block, 0);

                    stream.Read(block, 0, 4);
                    bmiHeader.biCompression = BitConverter.ToUInt32(block, 0);

                    stream.Read(block, 0, 4);
                    bmiHeader.biSizeImage = BitConverter.ToUInt32(block, 0);

                    stream.Read(block, 0, 4);
                    bmiHeader.biXPelsPerMeter = BitConverter.ToInt32(block, 0);

                    stream.Read(block, 0, 4);
                    bmiHeader.biYPelsPerMeter = BitConverter.ToInt32(block, 0);

                    stream.Read(block, 0, 4);
                    bmiHeader.biClrUsed = BitConverter.ToUInt32(block, 0);

                    stream.Read(block, 0, 4);
                    bmiHeader.biClrImportant = BitConverter.ToUInt32(block, 0);
                }

                if (bmiHeader.biBitCount != 24)
                {
                    Log.e(bmiHeader.biBitCount + "bit bmps are not supported");
                    return null;
                }

                int maxTextureSize = SystemInfo.maxTextureSize;
                // A negative height, which BMP uses for top-down rows, is rejected too, so only
                // bottom-up images load.
                if (bmiHeader.biWidth <= 0 || bmiHeader.biHeight <= 0
                    || bmiHeader.biWidth > maxTextureSize || bmiHeader.biHeight > maxTextureSize)
                {
                    Log.e(bmiHeader.biWidth + "x" + bmiHeader.biHeight + " bmps are not supported");
                    return null;
                }

                Texture2D tex = new Texture2D(bmiHeader.biWidth, bmiHeader.biHeight);

                // Rows are padded to a multiple of four bytes. For example, a width of 5 gives 15
                // bytes, rounded up to 16, and the padding byte is read but never used.
                int rowSize = (bmiHeader.biWidth * bmiHeader.biBitCount / 8);
                if (rowSize % 4 != 0)
                    rowSize = (rowSize / 4 + 1) * 4;

                byte[] eightRow = new byte[rowSize];
                // Skip anything between the 54 header bytes read so far and the pixel data.
                long skip = (long)structure.bfOffBits - 54;
                while (skip > 0)
                {
                    int n = stream.Read(eightRow, 0, (int)Math.Min(skip, rowSize));
                    if (n <= 0)
                        break;
                    skip -= n;
                }
                // BMP stores the bottom row first and texture row 0 is the bottom, so rows map
                // straight through without flipping.
                for (int y = 0; y < bmiHeader.biHeight; y++)
                {
                    stream.Read(eightRow, 0, rowSize);

                    for (int x = 0; x < bmiHeader.biWidth; x++)
                    {
                        byte r = eightRow[x * 3];
                        byte g = eightRow[x * 3 + 1];
                        byte b = eightRow[x * 3 + 2];

                        // Pixel bytes are stored blue, green, red, so the value named r is really
                        // blue. Passing the three values in reverse order puts each channel in its
                        // correct place.
                        Color color = new Color32(b, g, r, 255);
                        tex.SetPixel(x, y, color);
                    }
                }
                // Uploads the SetPixel changes to the GPU; without this call the texture keeps its
                // initial contents.
                tex.Apply();

                return tex;
            }
        }
    }

}
