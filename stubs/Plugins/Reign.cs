// Stand-in for the Reign plug-in's StreamManager (native camera picker and gallery saving). There is no camera here:
// the picker reports failure. Saving to Pictures writes the file into the user's pictures folder.
using System;
using System.IO;

namespace Reign
{
    public enum CameraQuality { Medium, High }

    public enum FolderLocations { Pictures }

    public static class StreamManager
    {
        public static void LoadCameraPicker(CameraQuality quality, Action<Stream, bool> streamLoadedCallback) {
            streamLoadedCallback(null, false);
        }

        public static void SaveFile(string fileName, Stream stream, FolderLocations folderLocation, Action<bool> streamSavedCallback) {
            bool ok = false;
            try {
                var dir = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(UnityEngine.Application.persistentDataPath, "Pictures");
                Directory.CreateDirectory(dir);
                using (var file = File.Create(Path.Combine(dir, fileName))) stream.CopyTo(file);
                ok = true;
            } catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            } finally {
                stream?.Dispose();
            }
            streamSavedCallback?.Invoke(ok);
        }
    }
}
