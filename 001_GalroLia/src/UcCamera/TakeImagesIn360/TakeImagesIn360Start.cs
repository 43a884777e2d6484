/*
 * Sets up the take-images-in-360 scene when enabled, also in the editor because of
 * ExecuteInEditMode. It creates the main-thread helper, gyro, rotation fuser, touch rotation, AR
 * background and webcam source, shows TakeImagesIn360HUD and gives the HUD a project and slide
 * built right here. It also hands the HUD its own changeBgDistance. Both the HUD's zoom buttons
 * and a two-finger pinch in Update use it to move the AR background along its local z axis.
 */
using UcInput;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcCamera.TakeImagesIn360
{
    [ExecuteInEditMode]
    public class TakeImagesIn360Start : MonoBehaviour
    {

        public float zMoveSpeed = 0.6f;

        private ARBackground bg;

        #region MonoBehaviour methods


        void OnEnable()
        {
            MainThread.getInstance(); //needed for images, should not when called in awake method of this class, as this is not the first one

            GyroControllerV3.instance(true);
            RotationFuser.instance(true);

            // Touch rotation is enabled only when running in the Unity editor.
            RotationByTouchV2.instance(true).aEx_setEnabled(SystemHelper.isRunningInUnityEditor()); //deactivate if device has gyro
            bg = ARBackground.instance(true);

            WebCamSource source = WebCamSource.instance(true);
            source.aEx_setEnabled(true);

            TakeImagesIn360HUD screen = SimpleUiScreen.showUiScreen<TakeImagesIn360HUD>("MainScreen", true);
            // The HUD's take-image button builds a command from project and currentSlide, so both
            // are filled in right after the screen is shown.
            setupFakeHoloModelForTesting(screen);
            screen.changeBgDistance = changeBgDistance;
        }

        private static void setupFakeHoloModelForTesting(TakeImagesIn360HUD screen)
        {
            screen.project = new UcHoloplayer.DataModel.Project();
            screen.project.projectFileName = "FakePr_TakeImagIn360";
            screen.project._jwSlideContainer = new SlideContainer();

            screen.currentSlide = new Slide(screen.project._jwSlideContainer);
            screen.currentSlide.slideName = "FakeSlide1";
            screen.currentSlide.createdSlideObject = new GameObject("FakeSlide1"); // as a shown slide has; the placed frames go under it
        }

        void Update()
        {
            //react on touch gesture
            if (Input.touchCount == 2)
            {
                // The pinch delta is scaled by zMoveSpeed: a delta of 5 with 0.6 moves the
                // background by 3 units.
                float zAdd = UcInput.TouchGestures.TouchHelper.getCurrentPinchDelta() * zMoveSpeed;
                this.changeBgDistance(zAdd);
            }
        }
        #endregion
        /// <summary>
        /// Relies on bg, which is assigned in OnEnable. A positive value moves the background
        /// further along its local z, a negative one pulls it back.
        /// </summary>
        private void changeBgDistance(float deltaMagnitudeDiff)
        {
            Vector3 localPosition = bg.transform.localPosition;
            localPosition.z += deltaMagnitudeDiff;
            bg.transform.localPosition = localPosition;
        }
    }



}
