/*
 * Takes a 360 photo for one slide through the camera connection and handles each outcome.
 * takePhotoOscV3 starts the capture and routes its three callbacks. On success it saves the JPEG
 * into the project folder and refreshes the container. Progress reports feed a single progress
 * entry. Errors lead to a photo-mode warning, a silent cancel, or a reconnect dialog.
 * updateProgress is the one path all of these use to report progress.
 */
using System;
using UcHoloplayer.DataModel;
using GalroLia.Osc;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
    public static class OscApiHelper
    {
        /// <summary>
        /// Percent is truncated to an int, so 37.9 shows as 37. Every call uses the same task key,
        /// so successive calls update one progress entry for the capture.
        /// </summary>
        public static void updateProgress(float percent, bool blockingProgress)
        {
            ProgressScreen.showProgress("OsciApiHelper-takePhotoOscV2", (int)percent, blockingProgress);
        }

        /// <summary>
        /// cancelRequestCmd is passed by reference to takePicture, so anything takePicture assigns
        /// to it is visible to the caller. OnFailedPhoto defaults to null and is only ever invoked
        /// through InvokeIfNotNull.
        /// </summary>
        public static void takePhotoOscV3(SlideContainer slideContainer, Project project, Slide currentSlide, bool blockingProgress, Action OnPhotoTaken, ref Action cancelRequestCmd, Action OnCancel, Action OnPhotoRetake, Action OnFailedPhoto = null)
        {
            // Opens the progress entry at 0 before the capture request is sent.
            OscApiHelper.updateProgress(0, blockingProgress);
            Cam360Manager.getConnection().takePicture(delegate (byte[] jpgBytes)
            {
                // A null image skips saving and OnPhotoTaken but still reaches the 100 update
                // below, so the progress entry is finished either way.
                if (jpgBytes != null)
                {
                    // The image is saved first, then the container status is refreshed, and only
                    // then is OnPhotoTaken called.
                    currentSlide.saveToJpg(jpgBytes, project.getProjectFolder(true));
                    slideContainer.updateStatus(project, null, null);
                    Action onPhotoTaken = OnPhotoTaken;
                    if (onPhotoTaken != null) onPhotoTaken();
                    
                }

                OscApiHelper.updateProgress(100, blockingProgress);
            }, delegate (float progress)
            {
                OscApiHelper.updateProgress(progress, blockingProgress);
            }, delegate (Cam360StatusError error)
            {


                OscApiHelper.updateProgress(100, blockingProgress);
                // A 403 or disabledCommand code gets the video-mode message. The slide is taken
                // off the holo, and the dialog's only button closes it, fires OnFailedPhoto and
                // OnCancel, then destroys the current connection if there is one.
                if (error.code == "403" || error.code == "disabledCommand")
                {

                if (currentSlide.removeSlideFromHolo())
                {
                    slideContainer.updateStatus(project ,null,null);
                }




                    TransparentOverlay.showOverlay((warningDialogUi, tf, v) =>
                    {
                        v.aEx_addChild(tf.newTextCaption("Error: Your 360 camera is currently in video mode. Please change it to photo mode"));
                        v.aEx_addChild(tf.newButton("CANCEL", 0.5f, tf.usedColors.colorAccent, a =>
                        {
                            warningDialogUi.cancelAndCloseScreen();
                            OnFailedPhoto.InvokeIfNotNull();
                            OnCancel.InvokeIfNotNull();
                            if (Cam360Manager.getConnection() != null)
                            {
                                Cam360Manager.destroyInstance(Cam360Manager.getConnection());
                            }
                        }
                        ));
                    });
                }
                else if (error.code == "-2")
                {
                    // Code -2 only calls OnCancel, with no dialog.
                    OnCancel.InvokeIfNotNull();
                }
                else
                {
                    // Any other error is shown as a lost WiFi link. The dialog offers WiFi
                    // settings where supported, plus a cancel button, and starts a forced
                    // reconnect while it is open.
                    TransparentOverlay.showOverlay((warningDialogUi, tf, v) =>
                    {
                        // Sets the button text color to the background color for buttons created
                        // after this line.
                        tf.usedColors.colorButtonText = tf.usedColors.colorBg;
                        if (ShareHelper.isOpenWifiSettingsSupported())
                        {
                            v.aEx_addChild(tf.newButton("OPEN WIFI SETTINGS", -1, tf.usedColors.colorAccent, a =>
                            {
                                ShareHelper.openWifiSettings();
                            }));
                        }

                        v.aEx_addChild(tf.newTextCaption("WiFi connection lost! Trying to reconnect...", -1));
                        v.aEx_addChild(tf.newButton("CANCEL", 0.5f, tf.usedColors.colorAccent, a =>
                        {
                            // Removing the slide may throw. The finally block still disconnects,
                            // closes the dialog and fires OnFailedPhoto.
                            try
                            {
                                if (currentSlide.removeSlideFromHolo())
                                {
                                    slideContainer.updateStatus(project, null, null);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.e(e);
                            }
                            finally
                            {
                                ConnectCamInfoUIV3.disconnectOscApi();
                                warningDialogUi.cancelAndCloseScreen();
                                OnFailedPhoto.InvokeIfNotNull();
                            }
                        }
                        ));
                        // Reconnects using the current connection's type. Once connected, the
                        // dialog closes and OnPhotoRetake lets the caller take the shot again.
                        ConnectCamInfoUIV3.connectOscForceRestart(warningDialogUi, (ui) =>
                        {
                            warningDialogUi.cancelAndCloseScreen();
                        Action onPhotoRetake = OnPhotoRetake;
                        if (onPhotoRetake != null) onPhotoRetake();
                        }
                        , ExtensionsForOscApi.connectionType(Cam360Manager.getConnection()));
                    });
                }
            }, ref cancelRequestCmd);
        }
    }
}
