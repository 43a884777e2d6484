/*
 * Produces a device orientation each frame and passes it to OnRotation, which by default feeds a
 * RotationFuser on the same object or else sets this transform's rotation. With
 * useCompassFreeFusion off it uses the gyroscope's own attitude. With it on, it runs rotation rate
 * and acceleration through a ComplementaryFilter, extrapolates with a PosePredictor and can
 * correct yaw toward true north using a smoothed median of compass differences. Both paths apply
 * filterToWorldQ and end with the same axis conversion and optional flips. OnEnable must run
 * first, because it creates the filter, the predictor and the sensor references that Update uses.
 */
namespace UcInput{
    using UnityEngine;
    using UnityEngine.Events;
    using System;
    using RenraVo.SimpleUi.Util;

    public class GyroControllerV3 : MonoBehaviour {
	    public UnityAction<Quaternion> OnRotation;
	    public bool useCompassFreeFusion;

	    public bool useUnbiasedGyro = true;
	    public bool useCompassMedianFuser = true;
	    public float northCorrectionSpeed = 0.2f;
	    [Range(0, 1)]
	    public float kFilter = 0.98f;
	    public float predictionTimeInSec = 0.04f;

	    public bool flipXAxis;
	    public bool flipYAxis;
	    public bool flipZAxis;

	    Quaternion filterToWorldQ = Quaternion.Euler(-90, 0, 0);

	    private Compass compass;
	    private Gyroscope gyro;
	    
	    ComplementaryFilter compFilter;
	    PosePredictor posePredictor;

	    /// <summary>
	    /// Recent yaw differences to true north; the correction follows their median, which damps
	    /// single noisy compass readings.
	    /// </summary>
	    FixedSizedQueue<float> diffsToNorth = new FixedSizedQueue<float>(200);
	    float targetMedianNorthDiff;
	    /// <summary>
	    /// -1 marks that no correction exists yet; the first call snaps to the median instead of
	    /// easing from -1.
	    /// </summary>
	    float currentNorthDiff = -1;

	    public static GyroControllerV3 instance(bool createIfNull){
	        if (!createIfNull) {
                return UcCamera.UserHead.gameObject.GetComponent<GyroControllerV3>();
            }
	        return UcCamera.UserHead.gameObject.aEx_GetOrAddComponent<GyroControllerV3>();
	    }

	    void OnEnable() {
	        if (VRHelper.IsExternalMainCam) {
                // In the editor the component stays active and only logs, so the gyro path can
                // still run there.
                if (!SystemHelper.isRunningInUnityEditor()) {
                    Debug.LogWarning("externalVrInputEnabled, no need to use GyroControllerV3, will disable it", gameObject);
                    enabled = false;
                    return;
                }

                Debug.LogError("In production would now disable " + this, gameObject);
            }

	        if (!SystemHelper.isRunningInUnityEditor() && !SystemInfo.supportsGyroscope) {
                Debug.LogError("The device does not support a gyroscope");
                enabled = false;
                return;
            }

            if (SystemHelper.isRunningInUnityEditor() && !SystemInfo.supportsGyroscope) {
                Debug.LogWarning("simulated gyro not yet ready, if using the 'Unity Remote' restart the scene");
            }

            compass = Input.compass;
	        // Starts location services, which Unity's compass needs for trueHeading.
	        Input.location.Start ();
            gyro = Input.gyro;
	        gyro.enabled = true;
	        
	        compFilter = new ComplementaryFilter(kFilter);
	        posePredictor = new PosePredictor(predictionTimeInSec);

            // Only filled when nothing is subscribed yet, so disabling and re-enabling does not
            // add a second default handler.
            if (OnRotation == null) {
                RotationFuser rotationFusion = GetComponent<RotationFuser>();
                if (rotationFusion != null) {
                    OnRotation += rotationFusion.OnGyroRotationUpdate;
                } else {
                    OnRotation += (rot) => { this.transform.rotation = rot; };
                    Debug.LogWarning("Found NO rotation fusion component, will pass rotation values directly to the tranform");
                }
            }
        }

	    void OnDisable() {
	        if (gyro != null) {
	            // Turns the gyroscope off while disabled; OnEnable turns it back on.
	            gyro.enabled = false;
	        }
	    }

	    void Update() {
	        if(OnRotation == null){
                return;
	        }

	        if (useCompassFreeFusion) {
                Vector3 gyroVector = (useUnbiasedGyro) ? gyro.rotationRateUnbiased : gyro.rotationRate;
                Vector3 accVector = Input.acceleration;
                float timestamp = Time.realtimeSinceStartup;
                
                // The filter updates inside addGyroMeasurement, so the acceleration added next is
                // first used on the following frame.
                compFilter.addGyroMeasurement(gyroVector, timestamp);
                compFilter.addAccelMeasurement(accVector, timestamp);

                // The prediction starts from the filtered orientation and the current rate;
                // filterToWorldQ, a -90 degree turn about X, is then applied on the left.
                Quaternion rotQuat = filterToWorldQ * posePredictor.getPrediction(compFilter.getOrientation(), gyroVector, timestamp);

                if (useCompassMedianFuser) {
                    rotQuat = fixNorthDirection(rotQuat);
                }

                processQuaternion(rotQuat);
            }
	        else{
                processQuaternion(filterToWorldQ * gyro.attitude);
            }
	    }

        private Quaternion fixNorthDirection(Quaternion rotQuat) {
            if (!compass.enabled) {
                compass.enabled = true;
            }

            // 360 minus the heading lies in (0, 360]; in portrait it shifts by 180 when pitch is
            // below 180, and a value over 360 wraps back.
            float trueNorthAndScreenDiff = -compass.trueHeading + 360f;
	        Vector3 eulerAngles = rotQuat.eulerAngles;
	        if (Screen.orientation.Equals(ScreenOrientation.Portrait) || Screen.orientation.Equals(ScreenOrientation.PortraitUpsideDown)) {
                if(eulerAngles.x < 180){
                    trueNorthAndScreenDiff+=180;
                }
            }

	        if(trueNorthAndScreenDiff > 360){
                trueNorthAndScreenDiff -= 360;
            }

	        // Heading 90 gives 270; in landscape with yaw 30 the difference is 240, while in
	        // portrait with pitch 10 the 270 becomes 450, wraps to 90, and gives 60. Negative
	        // results gain 360, and the modulo keeps the value in [0, 360).
	        float diffToNorth = trueNorthAndScreenDiff - eulerAngles.y;
	        if (diffToNorth < 0) {
                diffToNorth += 360;
            }

	        diffToNorth = diffToNorth % 360;

	        diffsToNorth.Enqueue(diffToNorth);

	        targetMedianNorthDiff = diffsToNorth.ToArray().getMedian();

	        if (currentNorthDiff == -1){
                currentNorthDiff = targetMedianNorthDiff;
            }
            // t is deltaTime times northCorrectionSpeed, so at 60 frames per second and 0.2 each
            // frame moves about 0.33% of the remaining angle, the short way round.
            currentNorthDiff = Mathf.LerpAngle(currentNorthDiff, targetMedianNorthDiff, Time.deltaTime * northCorrectionSpeed);

            // Applied as a world-space yaw about Y, on the left of the orientation.
            rotQuat = Quaternion.Euler(0, currentNorthDiff,0) * rotQuat;
	        return rotQuat;
        }

        private void processQuaternion(Quaternion rotQuat) {
            rotQuat = fixRotation(rotQuat, flipXAxis, flipYAxis, flipZAxis);
            OnRotation(rotQuat);
        }

	    static private Quaternion fixRotation(Quaternion rotQuat, bool flipXAxis, bool flipYAxis, bool flipZAxis) {
	        if (flipXAxis || flipYAxis || flipZAxis) {
	            Vector3 fixedRotation = new Quaternion(rotQuat.x, rotQuat.y, -rotQuat.z, -rotQuat.w).eulerAngles;
                return Quaternion.Euler(flipXAxis ? -fixedRotation.x : fixedRotation.x, flipYAxis ? -fixedRotation.y : fixedRotation.y, flipZAxis ? -fixedRotation.z : fixedRotation.z);
	        }
	        // The unflipped conversion: negating z and w gives the same rotation as negating x and
	        // y, the rotation seen in a frame with a mirrored Z axis.
	        rotQuat.z = -rotQuat.z;
	        rotQuat.w = -rotQuat.w;
	        return rotQuat;
        }
    }
}
