/*
 * Zooms a camera with the scroll wheel or a two-finger pinch, and pauses while a scroll view is
 * being scrolled. It reads the pinch delta from TouchHelper every frame instead of subscribing to
 * a gesture event. OnEnable resolves the camera and registers two event bus listeners that set and
 * clear the block flag. OnDisable removes them. zoomIn and zoomOut give fixed-step zoom for
 * buttons.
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
    [System.Obsolete("Use ZoomableV3 instead")]
    class ZoomableV2 : MonoBehaviour {

        #region private fields
        private const string SCROLL_WHEEL = "Mouse ScrollWheel";

        private Camera cam;
        #endregion

        #region public fields
        public float minFov = 15f;
        public float maxFov = 110f;
        public float sensitivityZoomMouse = 8f;
        /// <summary>
        /// Multiplies the pinch delta from TouchHelper before it is added to the field of view. A
        /// delta of 50 becomes 4 degrees.
        /// </summary>
        public float sensitivityZoomTouch = 0.08f;
        /// <summary>
        /// Set to true by the scroll-start event and back to false by scroll-end. While it is true,
        /// Update does nothing, so dragging a scroll list does not also zoom.
        /// </summary>
        public bool temporaryBlockedByScrollEvent;
        #endregion

        #region methods
        public static ZoomableV2 instance(bool createIfNull) {
            if (createIfNull) {
                return UserHead.mainCamera.aEx_GetOrAddComponent<ZoomableV2>();
            } else {
                return UserHead.mainCamera.GetComponent<ZoomableV2>();
            }
        }

        private void OnEnable() {
            // On GearVR it returns before resolving the camera or registering the scroll
            // listeners.
            if (VRHelper.isGearVr()) {
                Debug.LogWarning("Zoomable: On GearVR zoom behaviour is not allowed, will disable myself");
                enabled = false;
                return;
            }
            // The camera is resolved on every enable, so Update, zoomIn and zoomOut depend on
            // OnEnable having run.
            cam = getCam();
            EventBus.AddEventListener(this, "ScrollRectV2 scroll start", () => {
                temporaryBlockedByScrollEvent = true;
            });
            EventBus.AddEventListener(this, "ScrollRectV2 scroll end", () => {
                temporaryBlockedByScrollEvent = false;
            });
        }

        private void OnDisable() {
            EventBus.RemoveEventListener(this, "ScrollRectV2 scroll start");
            EventBus.RemoveEventListener(this, "ScrollRectV2 scroll end");
        }

        private Camera getCam() {
            var camera = GetComponent<Camera>();

            if (camera == null) {
                Debug.LogWarning("No camera was found! Will try to use the main camera.");
                camera = Camera.main;
            }
            return camera;
        }

        private void Update() {
            if (temporaryBlockedByScrollEvent) {
                return;
            }
            // Exactly two touches mean pinch. Any other touch count, including none, falls through
            // to the scroll wheel.
            if(Input.touchCount == 2) {
                var deltaPinch = TouchGestures.TouchHelper.getCurrentPinchDelta() * sensitivityZoomTouch;
                cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + deltaPinch, minFov, maxFov);
            } else {
                var mouseDeltaScrollWheel = -1f * Input.GetAxis(SCROLL_WHEEL) * sensitivityZoomMouse;
                // Frames with no wheel movement leave the field of view alone, so any value set
                // elsewhere is not re-clamped.
                if (mouseDeltaScrollWheel != 0) {
                    cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + mouseDeltaScrollWheel, minFov, maxFov);
                }
            }
        }

        public void resetZoom() {
            UserHead.resetVirtualCamFovs();
        }

        public void zoomIn() {
            // zoomIn and zoomOut move by sensitivityZoomMouse, 8 degrees by default, within the
            // same limits as the wheel.
            cam.fieldOfView = Mathf.Clamp(cam.fieldOfView - sensitivityZoomMouse, minFov, maxFov);
        }

        public void zoomOut() {
            cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + sensitivityZoomMouse, minFov, maxFov);
        }
        #endregion
    }
}
