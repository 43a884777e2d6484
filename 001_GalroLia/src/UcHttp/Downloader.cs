using System;
using RenraVo.SimpleUi.Util;
using UnityEngine.Networking;

namespace UcHttp
{
    /**
     * Downloads a url into a local file (HTTP GET). The callback runs on the main thread and gets the file,
     * or null if the download failed, took longer than maxTimeInMinutes or received nothing for idleTimeoutInSeconds.
     * The "IfNeeded" variants don't download when the file already exists.
     */
    public class Downloader
    {
        public void downloadAndStoreFileAsync(string url, FileX target, Action<FileX> onDone)
        {
            download(url, target, onDone, 3, 60);
        }

        public void downloadToFileIfNeededAsync(string url, FileX target, Action<FileX> onDone, int maxTimeInMinutes = 3, int idleTimeoutInSeconds = 60)
        {
            if (target.isNotNullAndExists())
            {
                MainThread.InvokeAsync(() => onDone.InvokeIfNotNull(target));
                return;
            }
            download(url, target, onDone, maxTimeInMinutes, idleTimeoutInSeconds);
        }

        public void downloadToFolderIfNeededAsync(string url, FileX folder, string fileName, Action<FileX> onDone)
        {
            downloadToFileIfNeededAsync(url, folder.getChild(fileName, false), onDone);
        }

        public static void downloadFileAsync(string url, FileX target, bool neverDownloadIfExists, Action<FileX> onDone)
        {
            if (neverDownloadIfExists)
            {
                new Downloader().downloadToFileIfNeededAsync(url, target, onDone);
            }
            else
            {
                new Downloader().downloadAndStoreFileAsync(url, target, onDone);
            }
        }

        private void download(string url, FileX target, Action<FileX> onDone, int maxTimeInMinutes, int idleTimeoutInSeconds)
        {
            var request = UnityWebRequest.Get(url);
            ulong lastBytes = 0;
            DateTime lastChange = DateTime.UtcNow;
            var response = request.SendV2(maxTimeInMinutes * 60 * 1000).onSuccess<byte[]>(bytes =>
            {
                target.parentDir.createDirIfNeeded();
                FileX.WriteAllBytes(target.path, bytes);
                onDone.InvokeIfNotNull(target);
            }).setOnError(e =>
            {
                Log.e("download of " + url + " failed: " + e.Message);
                onDone.InvokeIfNotNull(null);
            });
            response.onProgress = progress =>
            {
                if (request.downloadedBytes != lastBytes)
                {
                    lastBytes = request.downloadedBytes;
                    lastChange = DateTime.UtcNow;
                }
                else if ((DateTime.UtcNow - lastChange).TotalSeconds > idleTimeoutInSeconds)
                {
                    request.Abort();
                }
            };
        }
    }
}
