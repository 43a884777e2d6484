/*
 * Splits the camera this component sits on into a side-by-side stereo pair. While enabled, the own
 * camera renders the left half of the screen and a generated right camera renders the right half,
 * shifted along world x by distance. Enabling creates the right camera and keeps the screen awake.
 * Disabling destroys the right camera and restores the full-screen rect and the previous sleep
 * timeout. Each frame only the field of view is synced from left to right.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.XR;

namespace UcCamera
{
    [RequireComponent(typeof(Camera))]
    public class StereoView : MonoBehaviour
    {
        [Tooltip("Distance between the two stereo cameras")]
        public float distance;

        [Tooltip("Create the second camera as child object (will be created at the same hierarchy level otherwise)")]
        public bool child = true;

        Camera leftCamera;
        Camera rightCamera;
        private int oldSleedTimeout;

        /// <summary>
        /// With createIfNull false this returns null when the main camera has no StereoView; with
        /// true it adds one, which runs OnEnable if the camera object is active.
        /// </summary>
        public static StereoView instance(bool createIfNull) {
            if (!createIfNull) {
                return UserHead.mainCamera.GetComponent<StereoView>();
            }
            return UserHead.mainCamera.aEx_GetOrAddComponent<StereoView>();
        }

        void OnEnable()
        {   
            // Setting enabled to false here runs OnDisable, and rightCamera is still unassigned at
            // that point, so OnDisable's null check skips the cleanup.
            if (VRHelper.IsExternalMainCam) {
                Debug.LogError("externalVrInputEnabled, no need to use StereoView, will disable it");
                enabled = false;
                return;
            }


            leftCamera = GetComponent<Camera>();

            //create right camera
            GameObject rightCamGO = new GameObject("StereoCamRight");
            rightCamera = rightCamGO.AddComponent<Camera>();
            rightCamGO.transform.parent = child ? this.transform : this.transform.parent;

            // set camera rects
            leftCamera.rect = new Rect(0f, 0f, 0.5f, 1f);
            // CopyFrom also puts the right camera's transform on the left camera's, so the x
            // offset below starts from the left camera's world position. The rect is set again
            // afterwards because CopyFrom copied the left-half rect.
            rightCamera.CopyFrom(leftCamera);
            rightCamera.rect = new Rect(0.5f, 0f, 0.5f, 1f);

            // set camera position
            rightCamera.transform.position = new Vector3(rightCamera.transform.position.x + distance, rightCamera.transform.position.y, rightCamera.transform.position.z);

            // The previous timeout is kept so that OnDisable can restore it.
            oldSleedTimeout =  SystemHelper.setScreenToNeverSleep();
        }

        void OnDisable()
        {
            if (rightCamera == null) {
                return;
            }
            Destroy(rightCamera.gameObject);
            leftCamera.rect = new Rect(0f, 0f, 1f, 1f);
            Screen.sleepTimeout = oldSleedTimeout;
        }

        public void Update()
        {
            if (leftCamera.fieldOfView != rightCamera.fieldOfView) {
                rightCamera.fieldOfView = leftCamera.fieldOfView;
            }
        }

        public Camera getRightCamera() {
            return rightCamera;
        }
    }
}
