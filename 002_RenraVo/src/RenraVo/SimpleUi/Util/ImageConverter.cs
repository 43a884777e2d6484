/*
 * Re-encodes an image Unity can load (png, jpg) as JPG next to it (same name, .jpg) and calls
 * back with the JPG, or with null when it could not be read. Runs on the main thread (Texture2D).
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Util
{
    public static class ImageConverter
    {
        public static void convertToJpg(FileX image, Action<FileX> onJpgReady)
        {
            FileX jpg = image.parentDir.getChild(image.GetFileNameWithoutExtension() + ".jpg", false);
            var tex = new Texture2D(2, 2);
            try {
                var bytes = image.readAllBytes();
                if (bytes == null || !tex.LoadImage(bytes)) {
                    Log.e("Could not read image " + image);
                    onJpgReady(null);
                    return;
                }
                FileX.WriteAllBytes(jpg.path, tex.EncodeToJPG());
            } finally {
                UnityEngine.Object.Destroy(tex);
            }
            onJpgReady(jpg);
        }
    }
}
