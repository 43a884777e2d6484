/*
 * Zooms a camera with the wheel or a two-finger pinch, but only when the input falls inside the
 * camera's viewport on screen. It also pauses while a scroll view is scrolling. OnEnable resolves
 * the camera unless one was assigned, copies its viewport rect, and registers the block and
 * unblock listeners. Update checks each touch or the mouse position against that rect before
 * changing the field of view. zoomIn and zoomOut give fixed-step zoom for buttons.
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
    class ZoomableV3 : MonoBehaviour {

        #region private fields
        private const string SCROLL_WHEEL = "Mouse ScrollWheel";

        #endregion

        #region public fields
        /// <summary>
        /// Can be assigned in the inspector. When it is left empty, OnEnable fills it from this
        /// GameObject or from Camera.main.
        /// </summary>
        public Camera cam;
        public float minFov = 15f;
        public float maxFov = 110f;
        /// <summary>
        /// Scale for both the scroll wheel and the zoomIn/zoomOut step. With 40, one zoomIn call
        /// takes 40 degrees off before clamping to 15–110.
        /// </summary>
        public float sensitivityZoomMouse = 40f;
        public float sensitivityZoomTouch = 0.08f;
        public bool temporaryBlockedByScrollEvent;
        /// <summary>
        /// Viewport rect in 0-to-1 screen units, copied from cam.rect on each enable. Later changes
        /// to the camera's rect are only picked up after the component is disabled and enabled
        /// again.
        /// </summary>
        public Rect targetRectTransform;
        #endregion

        #region methods
        public static ZoomableV3 instance(bool createIfNull) {
            if (createIfNull) {
                return UserHead.mainCamera.aEx_GetOrAddComponent<ZoomableV3>();
            } else {
                return UserHead.mainCamera.GetComponent<ZoomableV3>();
            }
        }

        private void OnEnable() {
            if (VRHelper.isGearVr()) {
                Debug.LogWarning("Zoomable: On GearVR zoom behaviour is not allowed, will disable myself");
                enabled = false;
                return;
            }
            // A camera set in the inspector is kept, so the component can zoom a camera other than
            // its own.
            if(cam ==  null) {
                cam = getCam();
            }
            targetRectTransform = cam.rect;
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

        /// <summary>
        /// Converts the normalized rect to pixels and tests the point. For example, rect (0.5, 0,
        /// 0.5, 1) on a 1920×1080 screen becomes x 960–1920 and y 0–1080, so a touch at (1000, 500)
        /// is inside.
        /// </summary>
        private bool isPointInRT(Vector2 point, Rect rt) {
            //target rect uses 0 to 1 coords, hence it needs to extrapolated to real pixels
            var x = rt.x * Screen.width;
            var y = rt.y * Screen.height;
            var width = rt.width * Screen.width;
            var height = rt.height * Screen.height;
            var rect = new Rect(x, y, width, height);
            return rect.Contains(point);
        }

        private void Update() {
            if (temporaryBlockedByScrollEvent) {
                return;
            }

            if (Input.touchCount == 2) {
                var touch0 = Input.touches[0].position;
                var touch1 = Input.touches[1].position;
                // Both fingers must lie in the viewport. A pinch with one finger outside it is
                // ignored entirely.
                if (isPointInRT(touch0, targetRectTransform) && isPointInRT(touch1, targetRectTransform)) {
                    var deltaPinch = TouchGestures.TouchHelper.getCurrentPinchDelta() * sensitivityZoomTouch;
                    cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + deltaPinch, minFov, maxFov);
                }
            } else {
                // The mouse position is tested even on touch devices whenever there are not
                // exactly two touches.
                var mouseCoordinates = Input.mousePosition;
                if (isPointInRT(mouseCoordinates, targetRectTransform)) {
                    var mouseDeltaScrollWheel = -1f * Input.GetAxis(SCROLL_WHEEL) * sensitivityZoomMouse;
                    // Frames with no wheel movement leave the field of view alone.
                    if (mouseDeltaScrollWheel != 0) {
                        cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + mouseDeltaScrollWheel, minFov, maxFov);
                    }
                }
            }
        }

        public void resetZoom() {
            // Resets through UserHead instead of restoring minFov or maxFov here.
            UserHead.resetVirtualCamFovs();
        }

        public void zoomIn() {
            cam.fieldOfView = Mathf.Clamp(cam.fieldOfView - sensitivityZoomMouse, minFov, maxFov);
        }

        public void zoomOut() {
            cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + sensitivityZoomMouse, minFov, maxFov);
        }
        #endregion
    }
}
