/*
 * Null-safe helpers on FileX.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Util
{
    public static class FileXExtensions
    {
        public static bool isNotNullAndExists(this FileX f)
        {
            return f != null && f.exists;
        }

        /// <summary> True when nothing is left at the path afterwards (also for null or a missing file). </summary>
        public static bool aEx_delete(this FileX f, bool forceDelete = false)
        {
            if (!f.isNotNullAndExists()) return true;
            return f.delete(forceDelete);
        }

        public static FileX getAsZipFileIfPossible(this FileX f)
        {
            return ZipFileX.getAsZipFileIfPossible(f);
        }

        public static T loadAsset<T>(this FileX f) where T : Object
        {
            return IO.loadAsset<T>(f);
        }

        public static Future<FileX> unzipAsync(this FileX zip, FileX targetFolder, FutureCallback<FileX> onDone)
        {
            return ZipHelper.unzipAsync(zip, targetFolder, onDone);
        }
    }
}
