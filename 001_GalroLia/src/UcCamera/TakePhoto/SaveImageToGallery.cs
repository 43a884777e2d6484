/*
 * Saves an image file into the device's Pictures location through Reign's StreamManager and
 * reports success through onFinished. Android, iOS and every other platform all end in the same
 * Reign call. Other platforms also log an error first.
 */
using Reign;
using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcCamera.TakePhoto
{
    static class SaveImageToGallery
    {
        public static void saveImageToGallery(FileX pathToImg, Action<bool> onFinished)
        {
            if (SystemHelper.isAndroid())
            {
                saveImageToGalleryAndroidNative(pathToImg, onFinished);
            }
            else if (SystemHelper.isIos())
            {
                saveImageToGalleryIosNative(pathToImg, onFinished);
            }
            else
            {
                Log.e("Only tested on Android and iOS");
                saveViaReignLibrary(pathToImg, onFinished);
            }
        }

        private static void saveImageToGalleryIosNative(FileX pathToImg, Action<bool> onFinished)
        {
            saveViaReignLibrary(pathToImg, onFinished);
        }

        private static void saveImageToGalleryAndroidNative(FileX pathToImg, Action<bool> onFinished)
        {
            saveViaReignLibrary(pathToImg, onFinished);
        }

        private static void saveViaReignLibrary(FileX pathToImg, Action<bool> onFinished)
        {
            // Hands Reign the file name and an open stream of the file; onFinished gets Reign's
            // success flag unchanged.
            StreamManager.SaveFile(pathToImg.getFileName(), pathToImg.getFileStream(),
                FolderLocations.Pictures, (bool success) =>
                {
                    onFinished(success);
                });
        }


    }
}
