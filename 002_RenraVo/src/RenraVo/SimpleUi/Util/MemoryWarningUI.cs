/*
 * Warns the user (once per app run) with a dialog when the free storage of the data folder or the
 * memory available to the app runs low.
 */
using System;
using System.IO;
using RenraVo.SimpleUi.UI.Helper;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    public static class MemoryWarningUI {
        const long MIN_FREE_DISK_BYTES = 500L * 1024 * 1024;
        const long MIN_FREE_MEMORY_BYTES = 200L * 1024 * 1024;
        static bool warningShown;

        public static void showMemoryWarningIfNeeded() {
            if (warningShown) return;
            string problem = null;
            try {
                var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath)));
                if (drive.AvailableFreeSpace < MIN_FREE_DISK_BYTES) problem = "Your device is running out of storage (" + drive.AvailableFreeSpace / (1024 * 1024) + " MB left).";
            } catch (Exception e) {
                Log.e(e);
            }
            long freeMemory = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes - GC.GetTotalMemory(false);
            if (problem == null && freeMemory < MIN_FREE_MEMORY_BYTES) problem = "Your device is running low on memory.";
            if (problem == null) return;
            warningShown = true;
            DialogBoxOverlayV2.showInfo("Low memory", problem + " Please free some space, otherwise the app might not work correctly.", "OK", null);
        }
    }
}
