/*
 * Two obsolete components that read the device gyroscope attitude each frame, convert it to
 * Unity's frame and hand the result to a listener. Both attach to UcCamera.UserHead through their
 * static instance accessors. At setup they send the output either to a RotationFuser on the same
 * object or straight to the user head's rotation, and they turn on Input.gyro at the configured
 * interval. GyroController uses a plain UnityAction, premultiplies the head rotation captured at
 * setup and turns itself off when the gyroscope is missing or an external VR camera is active.
 * GyroControllerV2 uses a UnityEventQuaternion, broadcasts lifecycle events on the EventBus and
 * only warns instead of disabling.
 */
using System;

namespace UcInput{
    using UnityEngine;
    using UnityEngine.Events;
    using RenraVo.SimpleUi.Util;

    /// <summary>
    /// The true argument makes any use of this type a compile error, not just a warning.
    /// </summary>
    [Obsolete("Use GyroControllerV3 instead",true)]
    public class GyroController : MonoBehaviour {
	    public UnityAction<Quaternion> OnRotation;
	    public bool flipXAxis;
	    public bool flipYAxis;
	    public bool flipZAxis;

	    private bool gyroEnabled = false;

	    public float gyroUpdateInterval = 0.001f;

	    private Quaternion baseOrientation = Quaternion.Euler(90, 0, 0);
	    private Quaternion gyroBase = Quaternion.identity;
	    private Quaternion targetObjectRotation = Quaternion.identity;
	    private Quaternion referenceRotation = Quaternion.identity;

	    public static GyroController instance(bool createIfNull) {
	        if (!createIfNull) {
                // Without createIfNull this returns whatever GetComponent finds, which can be
                // null.
                return UcCamera.UserHead.gameObject.GetComponent<GyroController>();
            }
            return UcCamera.UserHead.gameObject.aEx_GetOrAddComponent<GyroController>();
	    }

	    void OnEnable() {
	        if (VRHelper.IsExternalMainCam) {
                Debug.LogWarning("externalVrInputEnabled, no need to use GyroControllerV3, will disable it");
                enabled = false;
                return;
            }
	    }

        void Start() {
            setupGyro();
        }

	    private void setupGyro() {
	        if (!SystemInfo.supportsGyroscope || VRHelper.IsExternalMainCam) {
                Debug.LogWarning("The current system does not support Gyroscope input, if using the 'Unity Remote' on Desktop restart the scene once");
	            enabled = false;
                return;
            }

	        var rotationFusion = GetComponent<RotationFuser>();
	        if (rotationFusion == null) {
                var targetTransform = UcCamera.UserHead.transform;
                // The lambda captures the head transform resolved at setup and writes the rotation
                // to it directly.
                OnRotation += (rot) => { targetTransform.rotation = rot; };
                Debug.LogWarning("Found NO rotation fusion component, will pass rotation values directly to the cameras tranform");
            }
	        else {
                OnRotation += rotationFusion.OnGyroRotationUpdate;
            }

            Input.gyro.enabled = true;
            Input.gyro.updateInterval = gyroUpdateInterval;
            // Head rotation at setup; each output is this rotation times the converted gyro
            // attitude, so gyro motion is applied on top of the starting pose.
            targetObjectRotation = UcCamera.UserHead.transform.rotation;
            // With gyroBase at identity this equals Inverse(Euler(90,0,0)), a -90 degree turn
            // about X applied before the attitude.
            referenceRotation = Quaternion.Inverse(baseOrientation) * Quaternion.Inverse(gyroBase);
            gyroEnabled = true;
        }

        private void OnDisable() {
        }

	    private void Update() {
	        if(gyroEnabled && OnRotation != null) {
                // Runs every frame once setup has succeeded and something is subscribed.
                OnRotation(targetObjectRotation * ConvertRotation(referenceRotation * Input.gyro.attitude, flipXAxis, flipYAxis, flipZAxis));
            }
	    }

        private Quaternion ConvertRotation(Quaternion q, bool flipXAxis, bool flipYAxis, bool flipZAxis) {
	        if (flipXAxis || flipYAxis || flipZAxis) {
	            // (x, y, -z, -w) is the negation of (-x, -y, z, w), and q and -q describe the same
	            // rotation, so this negates the X and Y parts of the rotation axis: the same
	            // rotation seen in a frame with a mirrored Z axis.
	            Vector3 fixedRotation = new Quaternion(q.x, q.y, -q.z, -q.w).eulerAngles;
                // Negating the selected Euler angles reverses rotation on that axis; angles (10,
                // 20, 30) with flipYAxis give Euler(10, -20, 30). eulerAngles lies in 0..360, so
                // 350 becomes -350, the same as 10.
                return Quaternion.Euler(flipXAxis ? -fixedRotation.x : fixedRotation.x, flipYAxis ? -fixedRotation.y : fixedRotation.y, flipZAxis ? -fixedRotation.z : fixedRotation.z);
	        }
	        return new Quaternion(q.x, q.y, -q.z, -q.w);
        }
    }

    [Obsolete("Use GyroControllerV3 instead", true)]
    public class GyroControllerV2 : MonoBehaviour {
	    public UnityEventQuaternion OnRotation;
	    public bool flipXAxis;
	    public bool flipYAxis;
	    public bool flipZAxis;

	    private bool gyroEnabled = false;

	    [Tooltip("How often the values of the gyroscope should be updated (in seconds)")]
	    public float gyroUpdateInterval = 0.001f;

	    private Quaternion baseOrientation = Quaternion.Euler(-90, 0, 0);

	    public static GyroControllerV2 instance(bool createIfNull) {
	        if (!createIfNull) {
                return UcCamera.UserHead.gameObject.GetComponent<GyroControllerV2>();
            }
            return UcCamera.UserHead.gameObject.aEx_GetOrAddComponent<GyroControllerV2>();
	    }

	    void OnEnable() {
	        EventBus.Broadcast("gyro controller enabled");
	    }

        void OnDisable() {
	        EventBus.Broadcast("gyro controller disabled");
	    }

        void Start() {
            // Created here when none was assigned, so setupGyro can add listeners to it.
            if (OnRotation == null) {
                OnRotation = new UnityEventQuaternion();
            }

            setupGyro();

	        EventBus.Broadcast("gyro controller started", this);
        }

	    void Update() {
	        if (gyroEnabled && OnRotation != null) {
	            // Unlike GyroController, this multiplies Euler(-90,0,0) on the left and includes
	            // no starting head rotation.
	            OnRotation.Invoke(fix(baseOrientation * Input.gyro.attitude, flipXAxis, flipYAxis, flipZAxis));
	        }
	    }

	    void setupGyro() {
	        // Off the main camera this only warns and adds no listener, yet the gyroscope is still
	        // enabled below.
	        if (transform.gameObject != Camera.main.gameObject){
                Debug.LogWarning("The GyroController component is not attached to the main camera, is this intended?");
	        } else{
	            var rotationFusion = GetComponent<RotationFuser>();
                if (rotationFusion == null) {
                    Transform targetTransform = UcCamera.UserHead.transform;
                    OnRotation.AddListener((rot) => { targetTransform.rotation = rot; });
                    Debug.LogWarning("Found NO rotation fusion component, will pass rotation values directly to the camera's transform");
                } else {
                    OnRotation.AddListener(rotationFusion.OnGyroRotationUpdate);
                }
	        }
	        if (SystemInfo.supportsGyroscope && !VRHelper.IsExternalMainCam){
                Input.gyro.enabled = true;
                Input.gyro.updateInterval = gyroUpdateInterval;
                gyroEnabled = true;
	        }
	        else {
                Debug.LogWarning("The current system does not support Gyroscope input, if using the 'Unity Remote' on Desktop restart the scene once");
	        }
        }

        /// <summary>
        /// The same conversion as GyroController.ConvertRotation.
        /// </summary>
        private Quaternion fix( Quaternion q, bool flipXAxis, bool flipYAxis, bool flipZAxis) {
	        if (flipXAxis || flipYAxis || flipZAxis) {
	            Vector3 fixedRotation = new Quaternion(q.x, q.y, -q.z, -q.w).eulerAngles;
                return Quaternion.Euler(flipXAxis ? -fixedRotation.x : fixedRotation.x, flipYAxis ? -fixedRotation.y : fixedRotation.y, flipZAxis ? -fixedRotation.z : fixedRotation.z);
	        }
	        return new Quaternion(q.x, q.y, -q.z, -q.w);
        }
    }
}
