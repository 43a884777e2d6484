using UnityEngine;

public class TextureToByteArray : MonoBehaviour
{

    // these three are used to reduce garbage colletion
    private static Color32[] oldImageBuffer;
    private static byte[] oldBytes;
    private static Texture2D oldImage;
    
    static void resetBuffers(WebCamTexture texture)
    {
        if (oldImage == null)
        {
            oldImage = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
        }

        if (oldImage.width != texture.width || oldImage.height != texture.height)
        {
            oldImage.Resize(texture.width, texture.height);
        }

        if (oldImageBuffer == null || oldImageBuffer.Length != oldImage.width * oldImage.height)
        {
            oldImageBuffer = new Color32[oldImage.width * oldImage.height];
        }
        if (oldBytes == null || oldBytes.Length != oldImageBuffer.Length)
        {
            oldBytes = new byte[oldImageBuffer.Length * 3];
        }
    }



    static void resetBuffersForImage(Texture2D image)
    {
        if (oldImageBuffer == null || oldImageBuffer.Length != image.width * image.height)
            oldImageBuffer = new Color32[image.width * image.height];
        if (oldBytes == null || oldBytes.Length != oldImageBuffer.Length)
            oldBytes = new byte[oldImageBuffer.Length];
    }

    [System.Obsolete("use getByteArrayGrayscale(WebCamTexture cameraTexture, Color32[] buffer) instead", true)]
    public static byte[] getByteArrayGrayscale(WebCamTexture cameraTexture, int version = 1)
    {
        if (version == 2)
        {
            resetBuffers(cameraTexture);

            // asn optimization when working with textures and CPU time 
            cameraTexture.GetPixels32(oldImageBuffer); // using already existing buffer

            for (long i = 0; i < oldImageBuffer.Length; i++)
            {
                double gray = 0.21 * oldImageBuffer[i].r + 0.72 * oldImageBuffer[i].g +
                              0.07 * oldImageBuffer[i].b;
                oldBytes[i] = (byte) gray;
            }
            return oldBytes;
        }

        Color[] colors = cameraTexture.GetPixels();
        byte[] bytesFromPixels = new byte[colors.LongLength];
        for (long i = 0; i < colors.LongLength; i++)
        {
            double gray = 0.21 * colors[i].r + 0.72 * colors[i].g + 0.07 * colors[i].b;
            int value = (int) (gray * 255);
            bytesFromPixels[i] = (byte) value;
        }
        return bytesFromPixels;
    }

    /// <summary>
    /// Converts the texture of the image to a grayscale byte[] array, as used in FFLYCode
    /// </summary>
    /// <param name="texture">The image to convert and store values from</param>
    [System.Obsolete("Use getByteArrayGrayscale(Texture2D texture, Color32[] colors, byte[] result) instead")]
    public static byte[] getByteArrayGrayscale(Texture2D texture, int version = 1)
    {
        if (version == 2)
        {
            resetBuffersForImage(texture);

            return getByteArrayGrayscale(texture, oldBytes);
        }

        Color[] colors = texture.GetPixels();
        byte[] bytesFromPixels = new byte[colors.LongLength];
        for (long i = 0; i < colors.LongLength; i++)
        {
            double gray = 0.21 * colors[i].r + 0.72 * colors[i].g + 0.07 * colors[i].b;
            int value = (int) (gray * 255);
            bytesFromPixels[i] = (byte) value;
        }
        return bytesFromPixels;
    }

    /// <summary>
    /// Converts the texture of the image/> to a grayscale byte[] array, as used in FFLYCode
    /// </summary>
    /// <param name="source">The image to convert and store values from</param>
    /// <param name="target">The buffer to write results into, if needed clear version will be created and returned</param>
    /// <returns>The parameter target if capacities where sufficiant, else a new buffer</returns>
	public static byte[] getByteArrayGrayscale(Texture2D source, byte[] target)
    {
        Color32[] colors = source.GetPixels32();
        // ensure target is big enough
        if (target == null || target.Length != colors.Length)
        {
            Debug.LogWarning("getByteArrayGrayscale: target.Length needs to be the same size as source.GetPixels32().Length (=" + colors.Length + ")");
            target = new byte[colors.Length];
        }

        for (long i = 0; i < colors.Length; i++)
        {
            double gray = 0.21 * colors[i].r + 0.72 * colors[i].g + 0.07 * colors[i].b;
            target[i] = (byte) gray;
        }

        return target;
    }


    /// <summary>
    /// Converts the texture of the image/> to a JPG byte[] array with quality 75
    /// </summary>
    public static byte[] getByteArrayJPEG(Texture2D texture)
    {
        return texture.EncodeToJPG();
    }

    /// <summary>
    /// Converts the texture from the camera to a JPG byte[] array with quality 75
    /// </summary>
    [System.Obsolete("use getByteArrayRGB(WebCamTexture texture) instead", true)]
    public static byte[] getByteArrayJPEG(WebCamTexture texture)
    {
        resetBuffers(texture);
        texture.GetPixels32(oldImageBuffer);

        // set the color on the texture 
        oldImage.SetPixels32(oldImageBuffer);

        // encode it to bytes
        byte[] JPG = oldImage.EncodeToJPG();

        return JPG;
    }
	
	/// <summary>
    /// Converts the texture from the camera to a grayscale byte[] array, as used in FFLYCode
    /// </summary>
	public static void getByteArrayGrayscale(WebCamTexture cameraTexture, Color32[] buffer, byte[] target)
    {

        cameraTexture.GetPixels32(buffer);
        for (long i = 0; i < buffer.Length; i++)
        {
            double gray = 0.21 * buffer[i].r + 0.72 * buffer[i].g + 0.07 * buffer[i].b;
            target[i] = (byte) gray;
        }

    }




    /// <summary>
    /// Converts the texture to a byte[] array with RGB values
    /// </summary>
    public static byte[] getByteArrayRGB(Texture2D source)
    {
        Color32[] colors = source.GetPixels32();
        byte[] bytesFromPixels = new byte[colors.Length * 3];

        for (long i = 0; i < colors.Length; i++)
        {
            long iMul3 = 3 * i;
            bytesFromPixels[iMul3] = colors[i].r;
            bytesFromPixels[iMul3 + 1] = colors[i].g;
            bytesFromPixels[iMul3 + 2] = colors[i].b;
        }

        return bytesFromPixels;
    }

    /// <summary>
    /// Converts the texture of the webcam to a RGB byte[] array
    /// target array needs to be big enough.
    /// buffer is used for temporary data
    /// </summary>
    public static void getByteArrayRGB(WebCamTexture cameraTexture, Color32[] buffer, byte[] target)
    {
        cameraTexture.GetPixels32(buffer);

        for (long i = 0; i < buffer.Length; i++)
        {
            long iMul3 = 3 * i;
            target[iMul3] = buffer[i].r;
            target[iMul3 + 1] = buffer[i].g;
            target[iMul3 + 2] = buffer[i].b;
        }
    }


    [System.Obsolete("Use getByteArrayRGB instead", true)]
    public static void getByteArrayBGR(WebCamTexture cameraTexture, Color32[] buffer, byte[] target)
    {
        cameraTexture.GetPixels32(buffer);

        for (long i = 0; i < buffer.Length; i++)
        {
            long iMul3 = 3 * i;
            target[iMul3] = buffer[i].b;
            target[iMul3 + 1] = buffer[i].g;
            target[iMul3 + 2] = buffer[i].r;
        }
    }

    /// <summary>
    /// Converts the texture of the webcam to a byte[] array with BGR values.
    /// This is used in many openCV apps.
    /// </summary>
    /// <param name="texture">The image to convert and store values from </param>
    [System.Obsolete("Use getByteArrayRGB instead", true)]
    public static byte[] getByteArrayBGR(WebCamTexture texture)
    {
        resetBuffers(texture);

        texture.GetPixels32(oldImageBuffer);

        for (long i = 0; i < oldImageBuffer.Length; i++)
        {
            long iMul3 = 3 * i;
            oldBytes[iMul3] = oldImageBuffer[i].b;
            oldBytes[iMul3 + 1] = oldImageBuffer[i].g;
            oldBytes[iMul3 + 2] = oldImageBuffer[i].r;
        }

        return oldBytes;
    }
}
