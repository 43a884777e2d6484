/*
 * Zooms a camera with the mouse scroll wheel and with two-finger pinch. The static instance makes
 * sure the pinch gesture singleton exists, then gets or adds this component on the main user
 * camera. OnEnable subscribes touchZoom to the gesture's pinch/spread event, and OnDisable removes
 * that listener again. Update handles the scroll wheel each frame, while pinch changes arrive only
 * through the event. Both change the field of view, or the orthographic size for orthographic
 * cameras, within fixed limits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using RenraVo.SimpleUi.Util;
using UcCamera;

namespace UcInput {

    /// <summary>
    /// Implements zoom in/out for the camera plus pinch/spread gesture for mobile.
    /// This are the used bindings:
    /// -> Zoom in/out: Mouse scrollwheel
    /// </summary>
    [System.Obsolete("use ZoomableV2 instead", true)]
    class Zoomable : MonoBehaviour {

        #region private fields
        /// <summary>
        /// Name of the input axis used for the scroll wheel.
        /// </summary>
        private const string SCROLL_WHEEL = "Mouse ScrollWheel";

        private Camera cam;
        private TwoFingerPinchSpreadGesture pinchSpreadGesture;
        #endregion

        #region public fields
        /// <summary>
        /// Limits for the field of view, in degrees. Every scroll and perspective pinch result is
        /// clamped into the range 15 to 110.
        /// </summary>
        public float minFov = 15f;
        public float maxFov = 110f;
        public float sensitivityZoomMouse = 8f;
        /// <summary>
        /// Scale from pinch pixel delta to zoom. A spread of 10 pixels times 0.5 lowers the field
        /// of view by 5 degrees.
        /// </summary>
        public float sensitivityZoomTouch = 0.5f;
        #endregion

        #region methods
        public static Zoomable instance(bool createIfNull) {
            // Called before this component is fetched, so the gesture singleton exists whenever a
            // Zoomable is created.
            TwoFingerPinchSpreadGesture.instance(createIfNull);
            if (createIfNull) {
                return UserHead.mainCamera.aEx_GetOrAddComponent<Zoomable>();
            } else {
                return UserHead.mainCamera.GetComponent<Zoomable>();
            }
        }

        private void OnEnable() {
            // On GearVR the component turns itself off and returns before it subscribes to the
            // pinch event.
            if (VRHelper.isGearVr()) {
                Debug.LogWarning("Zoomable: On GearVR zoom behaviour is not allowed, will disable myself");
                enabled = false;
                return;
            }
            setTwoFingerPinchSpreadRef(TwoFingerPinchSpreadGesture.instance(createIfNull: true));
        }

        private void OnDisable() {
            if (pinchSpreadGesture != null) {
                pinchSpreadGesture.OnPinchSpread.RemoveListener(touchZoom);
            }
            // Also clears anything this object has on the event bus, beyond the pinch listener
            // removed above.
            EventBus.RemoveAllEventListeners(this);
        }

        private void Start() {
            cam = GetComponent<Camera>();
            
            // The camera is taken from this GameObject and falls back to Camera.main, so the
            // component also works when placed elsewhere.
            if (cam == null) {
                Debug.LogWarning("No camera was found! Will try to use the main camera.");
                cam = Camera.main;
            }
        }

        private void Update() {
            var fov = cam.fieldOfView;
            // The axis is negated, so scrolling up lowers the field of view and zooms in. An axis
            // value of 0.1 times 8 takes 0.8 degrees off before clamping.
            fov += -1f * Input.GetAxis(SCROLL_WHEEL) * sensitivityZoomMouse;
            cam.fieldOfView = Mathf.Clamp(fov, minFov, maxFov);
        }

        private void setTwoFingerPinchSpreadRef(TwoFingerPinchSpreadGesture scriptRef) {
            // Set up pinch/spread gesture reference and add listener
            pinchSpreadGesture = scriptRef;
            pinchSpreadGesture.OnPinchSpread.AddListener(touchZoom);
        }

        private void touchZoom(float deltaMagnitudeDiff) {
            if (cam.orthographic) {
                // Negated so a spread, which gives a positive delta, shrinks the view and zooms
                // in.
                cam.orthographicSize += -deltaMagnitudeDiff * sensitivityZoomTouch;

                // Make sure the orthographic size never drops below zero
                cam.orthographicSize = Mathf.Max(cam.orthographicSize, 0.1f);
            } else {
                cam.fieldOfView += -deltaMagnitudeDiff * sensitivityZoomTouch;

                // Make sure fov stays within the range, as per defined
                cam.fieldOfView = Mathf.Clamp(cam.fieldOfView, minFov, maxFov);
            }
        }

        public void resetZoom() {
            // Resets through UserHead instead of restoring minFov or maxFov here.
            UserHead.resetVirtualCamFovs();
        }
        #endregion
    }
}
