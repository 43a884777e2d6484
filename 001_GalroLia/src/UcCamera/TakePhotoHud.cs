/*
 * Full-screen camera UI that shows the live AR background and freezes a frame as a photo. The user
 * can then retake it or confirm it, which writes it as a jpg to a fixed file. It switches between
 * two bottom bars: the take-photo bar with a camera icon, and the cancel/confirm bar that appears
 * once a frame is captured. Its enable hook forces portrait, turns on the AR background and the
 * webcam at a high requested resolution, and changes the frame-rate target. Its disable hook
 * switches both off and restores orientation and frame rate. onPhotoTaken decides whether the
 * screen closes after a confirm.
 */
using System;
using UcCamera.util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;


namespace UcCamera
{
    [System.Obsolete("Use TakePhoto.startCapturePhotoProcess(..) instead")]
    public class TakePhotoHud : UiScreen
    {
        /// <summary>
        /// Cleared in OnEnable when the AR background was already on, so saving a photo leaves the
        /// background on. Once cleared, it stays false for this instance.
        /// </summary>
        private bool disableCameraAfterPhotoAgain = true;
        /// <summary>
        /// Passed to fixPhotoRotation so the captured frame is turned according to the webcam's
        /// rotation angle.
        /// </summary>
        private bool applyDeviceRotationToPhoto = true;
        private Texture2D takenPhoto;
        private FileX file;
        private Func<FileX, bool> onPhotoTaken;
        /// <summary>
        /// Value of Application.targetFrameRate before OnEnable changed it; OnDisable restores it.
        /// </summary>
        private int currentTargetFrameRate;
        private GameObject cancelConfirmBottomBar;
        private GameObject takePhotoBottomBar;

        private Action onCancel;
        /// <summary>
        /// Orientation before OnEnable forced portrait; OnDisable restores it.
        /// </summary>
        private ScreenOrientation screenOrientation;

        public TakePhotoHud(FileX file, Func<FileX, bool> onPhotoTaken, Action onCancel = null)
        {
            this.file = file;
            this.onPhotoTaken = onPhotoTaken;
            this.onCancel = onCancel;
        }



        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            //Upper Bar
            GameObject upperBar = target.aEx_addChild(f.newHorizontalPanel());
            upperBar.aEx_addChild(f.newDefaultBackButton(ui));
            upperBar.aEx_addChild(f.newPlaceholder(0.9f));

            // cancel confirm bottom bar
            cancelConfirmBottomBar = target.aEx_addChild(f.newHorizontalPanel());
            Image bgConfirBar = cancelConfirmBottomBar.aEx_GetOrAddComponent<Image>();
            bgConfirBar.aEx_setColor(new Color(0, 0, 0, 0.4f));
            f.initTransformStretchBottom(cancelConfirmBottomBar);

            cancelConfirmBottomBar.aEx_addChild(f.newPlaceholder(0.3f));
            // Retake: drops the captured texture, restarts the webcam and shows the take-photo bar
            // again.
            cancelConfirmBottomBar.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/25364", a =>
            {
                  //enable working cam again
                if (takenPhoto != null)
                {
                    GameObject.Destroy(takenPhoto);
                    takenPhoto = null;
                }
                WebCamSource.instance(true).aEx_setEnabled(true);
                reenableTakeNewPhotoUi();
            }));

            cancelConfirmBottomBar.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/25179", a =>
            {
                // Writes takenPhoto as a jpg and destroys the texture. When no photo was captured,
                // onPhotoTaken receives null.
                FileX takenPhotoFile = savePhotoToFile(takenPhoto);

                // A true result closes this screen. False keeps it open with the take-photo bar
                // back for another shot.
                if (onPhotoTaken(takenPhotoFile))
                {
                    ui.cancelAndCloseScreen(); //user not closed the screen
                }
                else
                {
                    reenableTakeNewPhotoUi();
                }
            }));

            cancelConfirmBottomBar.aEx_addChild(f.newPlaceholder(0.3f));

            // Starts hidden, so only the take-photo bar shows until a frame is captured.
            cancelConfirmBottomBar.SetActive(false);

            // take photo bottom bar
            takePhotoBottomBar = target.aEx_addChild(f.newHorizontalPanel());
            Image bgTakePhotoBar = takePhotoBottomBar.aEx_GetOrAddComponent<Image>();
            bgTakePhotoBar.aEx_setColor(new Color(0, 0, 0, 0.4f));
            f.initTransformStretchBottom(takePhotoBottomBar);
            takePhotoBottomBar.aEx_addChild(f.newPlaceholder(0.4f));
            GameObject bottomBar = takePhotoBottomBar.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/camera", a =>
              {
                  // A press while the webcam is off only restarts it. A press while it runs
                  // captures the current background frame.
                  if (!WebCamSource.instance(true).aEx_isEnabled())
                  {
                      //enable working cam again
                      WebCamSource.instance(true).aEx_setEnabled(true);
                  }
                  else
                  {
                      updateProgress(0);
                      // The capture runs in a later update, after the progress screen has been
                      // shown at 0.
                      MonoCommandFactory.execOnNextUpdate(target, () =>
                      {
                          updateProgress(50);
                          takenPhoto = TakePhotoHelper.toTexture2d(ARBackground.instance(true).getBackgroundTexture());
                          takenPhoto = TakePhotoHelper.fixPhotoRotation(takenPhoto, applyDeviceRotationToPhoto);

                          // Switching the webcam off and swapping the bars puts the screen into
                          // the retake/confirm state.
                          WebCamSource.instance(true).aEx_setEnabled(false);
                          takePhotoBottomBar.SetActive(false);
                          cancelConfirmBottomBar.SetActive(true);
                          updateProgress(100);
                      }, 1);
                  }
              
              }));
            takePhotoBottomBar.aEx_addChild(f.newPlaceholder(0.4f));

            // This class is not a MonoBehaviour, so its OnEnable and OnDisable are plain methods
            // handed to a LifecycleListener on target.
            target.aEx_GetOrAddComponent<LifecycleListener>().setup(OnEnable, OnDisable);
            // Back/cancel runs the optional onCancel and always returns true.
            target.aEx_GetOrAddComponent<OnCancelListener>().onCancel = () =>
            {
                onCancel.InvokeIfNotNull();
                return true;
            };

        }

        private void reenableTakeNewPhotoUi()
        {
            cancelConfirmBottomBar.aEx_SetActive(false);
            takePhotoBottomBar.aEx_SetActive(true); //camera is this one and show again so we can take a new photo
        }

        /// <summary>
        /// percent is truncated to int. Every step (0, 50, 100) uses the same progress id,
        /// takeFloorplanPhoto.
        /// </summary>
        private static void updateProgress(float percent)
        {
            //show screen to feed it with update events
            ProgressScreen.showProgress("takeFloorplanPhoto", (int)percent, true, "Taking photo");
        }

        private void OnEnable()
        {
            screenOrientation = Screen.orientation;
            Screen.orientation = ScreenOrientation.Portrait;

            // Records whether the background was already on before this screen opened.
            if (ARBackground.instance(false).aEx_isEnabled())
            {
                disableCameraAfterPhotoAgain = false;
            }

            ARBackground.instance(true).aEx_setEnabled(true);
            ARBackground.instance(false).fillBackgroundMode = ARBackground.Mode.SHOW_COMPLETE_TEXTURE;

            WebCamSource wcs = WebCamSource.instance(true);
            // Requests 3840×2160 frames from the webcam before enabling it.
            wcs.setRequestedFrameSize(3840, 2160);
            wcs.aEx_setEnabled(true);

            currentTargetFrameRate = Application.targetFrameRate;
            Application.targetFrameRate = -1; //full fps for cam
        }

        private void OnDisable()
        {
            WebCamSource.instance(false).aEx_setEnabled(false);
            ARBackground.instance(false).aEx_setEnabled(false);

            Application.targetFrameRate = currentTargetFrameRate;
            Screen.orientation = screenOrientation;
        }

        /// <summary>
        /// Returns null without writing when photo is null. Otherwise it overwrites file with JPG
        /// bytes and destroys the texture, so the caller must not use photo afterwards.
        /// </summary>
        private FileX savePhotoToFile(Texture2D photo)
        {
            if (photo == null)
            {
                return null;
            }

            System.IO.File.WriteAllBytes(file.getFullPath(), photo.EncodeToJPG());
            GameObject.Destroy(photo);

            if (disableCameraAfterPhotoAgain)
            {
                ARBackground.instance(false).aEx_setEnabled(false);
            }

            return file;
        }
    }

}
