/*
 * SliceInterfaceNative backed by the Android image plugin (same plugin package as
 * AndroidPdfToJpgConverter). It writes "<prefix>_<dimX>_<x>-<y>.jpg" slices into the folder and
 * returns {width, height, max slicing level}. Elsewhere it returns null, which makes callers use
 * their managed slicing.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Util
{
    public class AndroidAlgoImageLoader : SliceInterfaceNative
    {
        private const string PLUGIN_CLASS = "com.simpleui.plugins.android.images.AndroidAlgoImageLoader";

        public AndroidAlgoImageLoader() { }

        public int[] sliceJpg(FileX imageFile, FileX folderPath, string prefixSlice, int quality = 90)
        {
            if (!SystemHelper.isAndroid()) {
                return null;
            }
            bool workerThread = !MainThread.isMainThread;
            if (workerThread) AndroidJNI.AttachCurrentThread();
            try {
                using (var plugin = new AndroidJavaClass(PLUGIN_CLASS)) {
                    return plugin.CallStatic<int[]>("sliceJpg", imageFile.path, folderPath.path, prefixSlice, quality);
                }
            } finally {
                if (workerThread) AndroidJNI.DetachCurrentThread();
            }
        }
    }
}
