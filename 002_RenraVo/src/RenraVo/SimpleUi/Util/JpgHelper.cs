/*
 * Converts between JPEG files and images held as byte[][], where each inner array is one row of
 * interleaved RGB bytes, three per pixel. Decoding runs BitMiracle.LibJpeg with ByteArrayLoader,
 * which collects rows as the decoder emits them and hands the finished array to a callback in
 * EndWrite. Encoding feeds rows through RawImageLoader into Jpeg.Compress, either synchronously or
 * inside a Future. Resizing caps the larger dimension at MAX_TEXTURE_GPU_SIZE with a bilinear
 * filter over the byte rows. Rotation round-trips through a Texture2D.
 */
using System;
using System.IO;
using BitMiracle.LibJpeg;
using RenraVo.SimpleUi.android;
using UnityEngine;
using UnityEngine.Events;

namespace RenraVo.SimpleUi.Util
{
    public class JpgHelper
    {
        /// <summary>
        /// Upper bound, in pixels, applied to the larger image dimension before an image is used as
        /// a texture.
        /// </summary>
        public const int MAX_TEXTURE_GPU_SIZE = 4096;

        public JpgHelper()
        {
        }

        /// <summary>
        /// Copies a rectangle; pixel offsets are multiplied by 3 to index RGB bytes. Example:
        /// wStart 2 and width 4 copy bytes 6 to 17 of each of rows hStart to hStart+height-1.
        /// </summary>
        public static byte[][] getImageArea(byte[][] img, int wStart, int hStart, int width, int height)
        {
            var pixelWStart = wStart * 3;
            var pixelAreaOfRow = width * 3;
            var byteImg = new byte[height][];
            for (var i = hStart; i < hStart + height; i++)
            {
                var newRow = new byte[pixelAreaOfRow];
                for (var j = pixelWStart; j < pixelWStart + pixelAreaOfRow; j++) newRow[j - pixelWStart] = img[i][j];
                byteImg[i - hStart] = newRow;
            }

            return byteImg;
        }

        /// <summary>
        /// The Jpeg and stream are disposed inside the completion callback, before callback
        /// receives the rows. The using block then closes the stream a second time.
        /// </summary>
        public static void loadImageFile(FileX jpgFile, Action<byte[][]> callback)
        {
            using (Stream stream = File.Open(jpgFile.path, FileMode.Open, FileAccess.Read))
            {
                var jpegImage = new Jpeg();
                jpegImage.Decompress(stream, new ByteArrayLoader(jpegImage, img =>
                {
                    jpegImage.Dispose();
                    stream.Close();
                    callback(img);
                }));
            }
        }

        /// <summary>
        /// Synchronous write; unlike the async version it does not create the parent folder.
        /// </summary>
        [Obsolete("Use saveImageFileAsync instead")]
        public static bool saveImageFile(FileX targetFile, byte[][] img)
        {
            var output = new MemoryStream();
            var c = new Jpeg();
            c.Compress(new RawImageLoader(img), output);
            File.WriteAllBytes(targetFile.path, output.ToArray());
            output.Close();
            c.Dispose();
            return true;
        }

        /// <summary>
        /// Returns true at once, before anything is written; the folder creation, encoding and
        /// write run as the Future's task. OnSaved gets the target file only after the task
        /// succeeds.
        /// </summary>
        public static bool saveImageFileAsync(FileX targetFile, byte[][] img, UnityAction<FileX> OnSaved = null)
        {
            new Future<FileX>()
                .setTask(() =>
                {
                    targetFile.parentDir.createDirIfNeeded();
                    var output = new MemoryStream();
                    var c = new Jpeg();
                    c.Compress(new RawImageLoader(img), output);
                    File.WriteAllBytes(targetFile.path, output.ToArray());
                    output.Close();
                    c.Dispose();
                    return targetFile;
                }).OnSuccess(f2 =>
                {
                    if (OnSaved != null)
                        OnSaved(f2);
                }).startTask();
            return true;
        }

        [Obsolete("Use saveImageFileAsync instead", true)]
        private static bool saveImageFileV1(FileX targetFile, byte[][] img)
        {
            // Each row becomes a SampleRow of length/3 pixels with 8 bits and 3 components.
            var rows = new SampleRow[img.Length];
            for (var i = 0; i < img.Length; i++)
                rows[i] = new SampleRow(img[i], img[i].Length / 3, 8, 3);
            //save to file
            var image = new JpegImage(rows, Colorspace.RGB);
            using (var outputStream = File.Create(targetFile.path))
            {
                image.WriteJpeg(outputStream);
                outputStream.Close();
            }

            return true;
        }

        [Obsolete("Use saveImageFileAsync instead", true)]
        private static bool saveImageFileV2(FileX targetFile, byte[][] img)
        {
            // Encodes once through LibJpeg, decodes into a texture, then re-encodes with Unity's
            // EncodeToJPG.
            var output = new MemoryStream();
            var c = new Jpeg();
            c.Compress(new RawImageLoader(img), output);
            var ImageBytes = output.ToArray();
            var tex = new Texture2D(1, 1);
            tex.LoadImage(ImageBytes);
            byte[] bytes = tex.EncodeToJPG();
            File.WriteAllBytes(targetFile.path, bytes);
            output.Close();
            c.Dispose();
            tex.destroy();
            return true;
        }

        /// <summary>
        /// Goes through an in-memory JPEG, so the texture holds the lossy re-encoded pixels.
        /// LoadImage resizes the 1x1 placeholder.
        /// </summary>
        public static Texture2D GetTexture2DFromImg(byte[][] img)
        {
            var output = new MemoryStream();
            var c = new Jpeg();
            c.Compress(new RawImageLoader(img), output);
            var ImageBytes = output.ToArray();
            var tex = new Texture2D(1, 1);
            tex.LoadImage(ImageBytes);
            output.Close();
            c.Dispose();
            return tex;
        }


        public static void getResizedImageTextureGPU(FileX sourceImg, FileX destImg, Action<FileX> onResizedImg)
        {
            loadImageFile(sourceImg,
                imageRAW => { getResizedImageTextureGPU(sourceImg, destImg, imageRAW, onResizedImg); });
        }

        /// <summary>
        /// Here width is the row count and height is row length / 3. If the larger exceeds 4096, it
        /// is clamped to 4096 and the other is divided by the ratio. Example: width 8192, height
        /// 4096 gives ratio 2 and resizeImage(img, 2048, 4096). The result is written to destImg.
        /// Otherwise sourceImg itself is reported and nothing is written.
        /// </summary>
        private static void getResizedImageTextureGPU(FileX sourceImg, FileX destImg, byte[][] imageRAW,
            Action<FileX> onResized)
        {
            var width = imageRAW.Length;
            var height = imageRAW[0].Length / 3;
            if (Mathf.Max(width, height) > MAX_TEXTURE_GPU_SIZE)
            {
                var ratio = height > width ? height / (float) width : width / (float) height;
                var resizedImg = resizeImage(imageRAW, height > width ? MAX_TEXTURE_GPU_SIZE : (int) (MAX_TEXTURE_GPU_SIZE / ratio),
                    width > height ? MAX_TEXTURE_GPU_SIZE : (int) (MAX_TEXTURE_GPU_SIZE / ratio));

                saveImageFileAsync(destImg, resizedImg, resizedImg2 => { onResized.InvokeIfNotNull(resizedImg2); });
            }
            else
            {
                onResized.InvokeIfNotNull(sourceImg);
            }
        }

        /// <summary>
        /// Both intermediate textures are destroyed after the JPEG bytes are written.
        /// </summary>
        public static void RotateImage(byte[][] image, FileX targetImg)
        {
            var source = GetTexture2DFromImg(image);
            var rotated = RotateTexture(source);
            byte[] bytes = rotated.EncodeToJPG();
            File.WriteAllBytes(targetImg.path, bytes);
            source.destroy();
            rotated.destroy();
        }

        public static Texture2D RotateTexture(Texture2D image)
        {
            // Width and height swap. No mip chain is created, so only level 0 is copied.
            var rotatedTexture = new Texture2D(image.height, image.width, image.format, false);
            Color32[] pix1 = image.GetPixels32(0);
            pix1 = RotateTextureGrid(pix1, image.width, image.height);
            rotatedTexture.SetPixels32(pix1);
            rotatedTexture.Apply();
            return rotatedTexture;
        }

        /// <summary>
        /// Source pixel (j, i) lands at column i of row wid-1-j in an output hi pixels wide.
        /// Example: with wid 3 and hi 2, pixel (0,0) goes to index 4.
        /// </summary>
        public static Color32[] RotateTextureGrid(Color32[] tex, int wid, int hi)
        {
            var output = new Color32[wid * hi];
            for (var i = 0; i < hi; i++)
            for (var j = 0; j < wid; j++)
                output[i + (wid - 1 - j) * hi] = tex[j + i * wid];
            return output;
        }

        public static byte[][] resizeImage(byte[][] img, int width, int height)
        {
            var origHeight = img.Length;
            var origWidth = img[0].Length;
            var ret = resizeBilinearRGB(img, width, height);
            return ret;
        }

        /// <summary>
        /// Each factor maps an output coordinate to a fractional source coordinate, using
        /// (size-1)/newSize so the sample plus one neighbour stays within the source. x steps
        /// through output bytes by 3. posIncrement rounds x2 down to the start of its RGB triple.
        /// Example: xFactor 0.5 and x 9 give 4.5, so x2 is 4, xDiff 0.5, posIncrement -1. That
        /// blends bytes 3-5 and 6-8 of rows y2 and y2+1. Each channel is weighted by (1-xDiff),
        /// xDiff, (1-yDiff) and yDiff.
        /// </summary>
        private static byte[][] resizeBilinearRGB(byte[][] rgb, int newW, int newH)
        {
            var output = new byte[newH][];
            var w2 = rgb[0].Length / 3;
            var h2 = rgb.Length;
            var xFactor = (float) (w2 - 1) / newW;
            var yFactor = (float) (h2 - 1) / newH;

            for (var y = 0; y < newH; y++)
            {
                output[y] = new byte[newW * 3];
                for (var x = 0; x < newW * 3 - 2; x += 3)
                {
                    int x2 = (int) (xFactor * x);
                    var y2 = (int) (yFactor * y);
                    var xDiff = xFactor * x - x2;
                    var yDiff = yFactor * y - y2;
                    var boolValue = x2 % 3;
                    var posIncrement = 0;
                    if (boolValue == 0)
                        posIncrement = 0;
                    else if (boolValue == 1)
                        posIncrement = -1;
                    else if (boolValue == 2)
                        posIncrement = -2;


                    var c1 = rgb[y2][x2 + posIncrement] * (1 - xDiff) * (1 - yDiff)
                             + rgb[y2][x2 + 3 + posIncrement] * (xDiff) * (1 - yDiff)
                             + rgb[y2 + 1][x2 + posIncrement] * yDiff * (1 - xDiff)
                             + rgb[y2 + 1][x2 + 3 + posIncrement] * (xDiff * yDiff);
                    output[y][x] = (byte) c1;
                    var c2 = rgb[y2][x2 + 2 + posIncrement] * (1 - xDiff) * (1 - yDiff)
                             + rgb[y2][x2 + 5 + posIncrement] * (xDiff) * (1 - yDiff)
                             + rgb[y2 + 1][x2 + 2 + posIncrement] * yDiff * (1 - xDiff)
                             + rgb[y2 + 1][x2 + 5 + posIncrement] * (xDiff * yDiff);
                    output[y][x + 2] = (byte) c2;
                    double c3 = rgb[y2][x2 + 1 + posIncrement] * (1 - xDiff) * (1 - yDiff)
                                + rgb[y2][x2 + 4 + posIncrement] * (xDiff) * (1 - yDiff)
                                + rgb[y2 + 1][x2 + 1 + posIncrement] * yDiff * (1 - xDiff)
                                + rgb[y2 + 1][x2 + 4 + posIncrement] * (xDiff * yDiff);
                    output[y][x + 1] = (byte) c3;
                }
            }

            return output;
        }

        /// <summary>
        /// Uses the same clamping as getResizedImageTextureGPU. Returns null when no dimension
        /// exceeds the limit, so callers must then keep imageRAW.
        /// </summary>
        internal static byte[][] GetResizeByteArray(FileX pickedFile, byte[][] imageRAW)
        {
            byte[][] resizedimageRAW = null;
            var width = imageRAW.Length;
            var height = imageRAW[0].Length / 3;
            if (Mathf.Max(width, height) > MAX_TEXTURE_GPU_SIZE)
            {
                var ratio = height > width ? height / (float) width : width / (float) height;
                resizedimageRAW = resizeImage(imageRAW, height > width ? MAX_TEXTURE_GPU_SIZE : (int) (MAX_TEXTURE_GPU_SIZE / ratio),
                    width > height ? MAX_TEXTURE_GPU_SIZE : (int) (MAX_TEXTURE_GPU_SIZE / ratio));
            }

            return resizedimageRAW;
        }
    }


    /// <summary>
    /// Decoder sink that keeps every emitted row in order. pos is never reset, so each instance
    /// serves a single decode.
    /// </summary>
    internal class ByteArrayLoader : IDecompressDestination
    {
        private readonly Jpeg jpg;
        private byte[][] img;
        private readonly Action<byte[][]> onResult;
        private int pos;

        public ByteArrayLoader(Jpeg jpeg, Action<byte[][]> onResult)
        {
            jpg = jpeg;
            this.onResult = onResult;
        }

        public void SetImageAttributes(LoadedImageAttributes parameters)
        {
        }

        /// <summary>
        /// Returning null means the decoder writes no stream and delivers pixels only through
        /// ProcessPixelsRow.
        /// </summary>
        public Stream Output
        {
            get { return null; }
        }

        public void BeginWrite()
        {
            {
                // The row array is sized from the decompressor's output height, read once the
                // decoder starts writing.
                var height = jpg.ClassicDecompressor.Output_height;
                var width = jpg.ClassicDecompressor.Output_width;
                img = new byte[height][];
            }
        }


        /// <summary>
        /// Stores the row array the decoder passes, without copying, at the next index.
        /// </summary>
        public void ProcessPixelsRow(byte[] row)
        {
            img[pos] = row;
            pos++;
        }

        public static byte[] combineChannelsToSingleInt(byte[] row)
        {
            var combinedByte = new byte[row.Length / 3];
            for (var i = 0; i < combinedByte.Length; i++)
            {
                var colorChannel = row[i] << 16 & 16711680 | row[i + 1] << 8 & 65280 | row[i + 2];
                combinedByte[i] = (byte) colorChannel;
            }

            return combinedByte;
        }

        public void EndWrite()
        {
            // Fires the callback given to the constructor with all collected rows.
            onResult(img);
        }


        [Obsolete("Only for documentation", true)]
        public static int[] resizeBilinearARGB(int[] argb, int w, int h, int w2, int h2)
        {
            var output = new int[w2 * h2];
            int a, b, c, d, x, y, index;
            var xRatio = (float) (w - 1) / w2;
            var yRatio = (float) (h - 1) / h2;
            float x_diff, y_diff, blue, red, green;
            var offset = 0;
            for (var i = 0; i < h2; i++)
            for (var j = 0; j < w2; j++)
            {
                x = (int) (xRatio * j);
                y = (int) (yRatio * i);
                x_diff = xRatio * j - x;
                y_diff = yRatio * i - y;
                index = y * w + x;
                a = argb[index];
                b = argb[index + 1];
                c = argb[index + w];
                d = argb[index + w + 1];

                // blue element
                // Yb = Ab(1-w)(1-h) + Bb(w)(1-h) + Cb(h)(1-w) + Db(wh)
                blue = (a & 0xff) * (1 - x_diff) * (1 - y_diff) + (b & 0xff) * x_diff * (1 - y_diff) +
                       (c & 0xff) * y_diff * (1 - x_diff) + (d & 0xff) * (x_diff * y_diff);

                // green element
                // Yg = Ag(1-w)(1-h) + Bg(w)(1-h) + Cg(h)(1-w) + Dg(wh)
                green = (a >> 8 & 0xff) * (1 - x_diff) * (1 - y_diff) + (b >> 8 & 0xff) * x_diff * (1 - y_diff) +
                        (c >> 8 & 0xff) * y_diff * (1 - x_diff) + (d >> 8 & 0xff) * (x_diff * y_diff);

                // red element
                // Yr = Ar(1-w)(1-h) + Br(w)(1-h) + Cr(h)(1-w) + Dr(wh)
                red = (a >> 16 & 0xff) * (1 - x_diff) * (1 - y_diff) + (b >> 16 & 0xff) * x_diff * (1 - y_diff) +
                      (c >> 16 & 0xff) * y_diff * (1 - x_diff) + (d >> 16 & 0xff) * (x_diff * y_diff);

                output[offset++] =
                    (int) (0xffu << 24 | // hard coded alpha chanel we loose it anyways since we dont use it in the background images
                           (int) red << 16 & 0xff0000 | // red 
                           (int) green << 8 & 0xff00 | // green
                           (int) blue & 0xff); // blue
            }

            return output;
        }

        /// <summary>
        /// Compares only a.Length elements, so b must be at least as long as a.
        /// </summary>
        private static bool equal(byte[] a, byte[] b)
        {
            for (var i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }
    }


    /// <summary>
    /// Feeds img to the encoder one row at a time.
    /// </summary>
    internal class RawImageLoader : IRawImage
    {
        private byte[][] m_img;
        /// <summary>
        /// Stays at -1 until BeginRead; each GetPixelRow returns the current row and advances.
        /// </summary>
        private int m_currentRow = -1;

        internal RawImageLoader(byte[][] img)
        {
            m_img = img;
        }

        public int Width
        {
            // The pixel count is derived from the first row's byte length, assuming three bytes
            // per pixel.
            get { return m_img[0].Length / 3; }
        }

        public int Height
        {
            get { return m_img.Length; }
        }

        public Colorspace Colorspace
        {
            get { return Colorspace.RGB; }
        }

        public int ComponentsPerPixel
        {
            get { return 3; }
        }

        public void BeginRead()
        {
            m_currentRow = 0;
        }

        public byte[] GetPixelRow()
        {
            return m_img[m_currentRow++];
        }

        public void EndRead()
        {
        }
    }
}
