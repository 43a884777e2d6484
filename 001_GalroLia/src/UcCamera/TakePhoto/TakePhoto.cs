/*
 * Starting point for capturing a photo into a given file, with the route chosen by platform.
 * Android goes to its own routine, iOS opens Reign's camera picker and other platforms show the
 * TakePhotoHud screen. The iOS and fallback routes report through onResult with the screen and
 * either the photo file or null.
 */
using System;
using System.IO;
using Reign;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using ProgressScreen = RenraVo.SimpleUi.Util.ProgressScreen;

namespace UcCamera.TakePhoto
{
    static class TakePhoto
    {
        /// <summary>
        /// Androids min res is: 480 * 640
        /// But this would mean hi res has samller number then low res
        /// </summary>
        const int ANDROID_IMG_SIZE_LARGE = 4096;

        /// <summary>
        /// Androids min res is: 480 * 640
        /// But this would mean hi res has samller number then low res
        /// </summary>
        const int ANDROID_IMG_SIZE_MEDIUM = 2048;

        public static void startCapturePhotoProcess(SimpleUiScreen ui, FileX pathToImg, Action<SimpleUiScreen, FileX> onResult, bool highQuality = true)
        {
            if (SystemHelper.isAndroid())
            {
                startNativeAndroidCapture(ui, pathToImg, highQuality, onResult);
            }
            else if (SystemHelper.isIos())
            {
                startNativeIosCapture(ui, pathToImg, highQuality, onResult);
            }
            else 
            {
                startFallbackCaptureImageUi(ui, pathToImg, highQuality, onResult);
            }
        }

        private static void startNativeAndroidCapture(SimpleUiScreen ui, FileX pathToImg, bool highQuality,
            Action<SimpleUiScreen, FileX> onResult)
        {
        }

        private static void startNativeIosCapture(SimpleUiScreen ui, FileX photoPath,  bool highQuality,
            Action<SimpleUiScreen, FileX> onResult)
        {
            // highQuality selects Reign's High quality, otherwise Medium.
            CameraQuality reignQualit = highQuality ? CameraQuality.High : CameraQuality.Medium;

            StreamManager.LoadCameraPicker(reignQualit, (stream, succeeded) =>
            {
                if (succeeded)
                {
                    // FileMode.Create overwrites any existing file at photoPath with the picked
                    // image.
                    FileStream file = new FileStream(photoPath.getFullPath(), FileMode.Create, FileAccess.Write);
                    stream.aEx_CopyTo(file);
                    file.Close();
                    stream.Close();
                }

                // onResult gets null when the picker did not succeed, so callers must handle a
                // null file.
                onResult(ui, succeeded ? photoPath : null);
            });

        }

        private static void startFallbackCaptureImageUi(SimpleUiScreen ui, FileX file, bool highQuality,
            Action<SimpleUiScreen, FileX> onResult, bool stackOnUiScreenStack = true)
        {
            // TakePhotoHud calls this callback on confirm, possibly with null when no photo was
            // taken. saveAndCloseScreen has already closed the screen at that point. The return
            // value !stackOnUiScreenStack is false by default, which makes TakePhotoHud reset its
            // bottom bars instead of closing itself.
            ui.show(new TakePhotoHud(file, (takenPhoto) =>
            {
                ui.saveAndCloseScreen();
                onResult(ui, takenPhoto);
                return !stackOnUiScreenStack;
            }), false);
        }
    }
}
