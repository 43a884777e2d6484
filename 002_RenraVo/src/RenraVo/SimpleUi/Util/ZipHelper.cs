/*
 * Zip and unzip with DotNetZip. unzipAsync extracts on a worker thread and calls back on the main
 * thread with the finished future (its result is the target folder).
 */
using System;
using Ionic.Zip;

namespace RenraVo.SimpleUi.Util
{
    public static class ZipHelper
    {
        public static void unzip(FileX zip, FileX targetFolder)
        {
            targetFolder.createDir();
            using (var archive = ZipFile.Read(zip.path)) {
                archive.ExtractAll(targetFolder.path, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        public static Future<FileX> unzipAsync(FileX zip, FileX targetFolder, FutureCallback<FileX> onDone)
        {
            var future = new Future<FileX>().setTask(() => {
                unzip(zip, targetFolder);
                return targetFolder;
            });
            if (onDone != null) {
                future.OnComplete(onDone);
            }
            future.startTask(-1, true);
            return future;
        }

        /// <summary> Zips the content of folder (not the folder itself); onProgress gets 0..1. True if the zip was written. </summary>
        public static bool zipFolder(FileX folder, FileX targetZip, CompressionMethod method, Action<float> onProgress = null)
        {
            try {
                targetZip.parentDir.createDir();
                using (var archive = new ZipFile()) {
                    archive.CompressionMethod = method;
                    archive.AddDirectory(folder.path, "");
                    if (onProgress != null) {
                        archive.SaveProgress += (sender, e) => {
                            if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry && e.EntriesTotal > 0) {
                                onProgress((float)e.EntriesSaved / e.EntriesTotal);
                            }
                        };
                    }
                    archive.Save(targetZip.path);
                }
                return targetZip.exists;
            } catch (Exception e) {
                Log.e("Could not zip " + folder + " into " + targetZip, e);
                return false;
            }
        }
    }
}
