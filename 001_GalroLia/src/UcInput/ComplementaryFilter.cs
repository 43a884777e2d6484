/*
 * Fuses gyroscope rate samples with accelerometer readings into one device orientation quaternion.
 * Callers push accelerometer samples with addAccelMeasurement and gyro samples with
 * addGyroMeasurement. Only the gyro call advances the filter, through run_, and only when its
 * timestamp step is in range, so run_ uses whichever accelerometer value was stored last. The
 * first accepted step seeds the orientation from gravity alone. Each later step integrates the
 * gyro rate and then pulls the result part-way toward the accelerometer's gravity direction,
 * weighted by kFilter; getOrientation reads the latest fused quaternion.
 */
using System;

namespace UcInput{
    using UnityEngine;
    using RenraVo.SimpleUi.Util;

    public class ComplementaryFilter {
	    /// <summary>
	    /// Bounds in seconds for the gap between consecutive gyro timestamps; a gap at or below the
	    /// minimum or above the maximum skips the update.
	    /// </summary>
	    public float MIN_TIMESTEP = 0.001f;
	    public float MAX_TIMESTEP = 1.0f;

	    /// <summary>
	    /// Weight kept on the gyro-integrated orientation; the slerp toward the accelerometer
	    /// correction uses 1 - kFilter, so 0.98 moves 2% of the way on each step.
	    /// </summary>
	    private float kFilter;

	    private Pair<Vector3, float> currentAccelMeasurement;
	    private Pair<Vector3, float> currentGyroMeasurement;
	    private Pair<Vector3, float> previousGyroMeasurement;
	    private Quaternion filterQ;
	    private Quaternion previousFilterQ;
	    private Quaternion accelQ;
	    private bool isOrientationInitialized;

	    private Vector3 estimatedGravity;
	    private Vector3 measuredGravity;

	    private Quaternion gyroIntegralQ;

	    public ComplementaryFilter(float kFilter){
            this.kFilter = kFilter;
            currentAccelMeasurement = new Pair<Vector3, float>(new Vector3(), 0.0f);
            currentGyroMeasurement = new Pair<Vector3, float>(new Vector3(), 0.0f);
            previousGyroMeasurement = new Pair<Vector3, float>(new Vector3(), 0.0f);
            filterQ = new Quaternion();
            previousFilterQ = new Quaternion();
            accelQ = new Quaternion();
            isOrientationInitialized = false;

            estimatedGravity = new Vector3();
            measuredGravity = new Vector3();

            gyroIntegralQ = new Quaternion();
	    }

	    public void addAccelMeasurement(Vector3 vector, float timestampS){
            currentAccelMeasurement = new Pair<Vector3, float>(vector, timestampS);
	    }

	    public void addGyroMeasurement(Vector3 vector, float timestampS){
            currentGyroMeasurement = new Pair<Vector3, float>(vector, timestampS);

            // previousGyroMeasurement starts at time 0, so a first sample stamped later than
            // MAX_TIMESTEP is rejected; it is still stored below, so the next sample measures its
            // step from it.
            float deltaT = timestampS - previousGyroMeasurement.second;
            if (isTimestampDeltaValid(deltaT)) {
                run_();
            }
            previousGyroMeasurement = currentGyroMeasurement;
	    }

	    private void run_() {
            // Initialization only stores the gravity-derived pose in previousFilterQ; filterQ, and
            // so getOrientation, keeps its constructed value until the next accepted step.
            if (!isOrientationInitialized) {
                accelQ = accelToQuaternion_(currentAccelMeasurement.first);
                previousFilterQ = new Quaternion(accelQ.x, accelQ.y, accelQ.z, accelQ.w);
                isOrientationInitialized = true;
                return;
            }

            float deltaT = currentGyroMeasurement.second - previousGyroMeasurement.second;
            Quaternion deltaQ = gyroToQuaternionDelta_(currentGyroMeasurement.first, deltaT);
            gyroIntegralQ = gyroIntegralQ * deltaQ;
            filterQ = previousFilterQ * deltaQ;

            // Rotates the reference down axis (0,0,-1) into the device frame using the current
            // estimate, so it can be compared with the normalized accelerometer vector.
            Quaternion invFilterQ = Quaternion.Inverse(filterQ);
            estimatedGravity = new Vector3(0.0f, 0.0f, -1.0f);
            estimatedGravity = invFilterQ * estimatedGravity;
            estimatedGravity.Normalize();

            measuredGravity = currentAccelMeasurement.first;
            measuredGravity.Normalize();

            Quaternion deltaQAccel = Quaternion.FromToRotation(estimatedGravity, measuredGravity);
            // The rotation from estimated to measured gravity is inverted and applied on the
            // right, turning the estimate by the error seen in device coordinates.
            deltaQAccel = Quaternion.Inverse(deltaQAccel);
            Quaternion correctedQ = filterQ * deltaQAccel;

            filterQ = Quaternion.Slerp(filterQ, correctedQ, 1.0f - kFilter);

            // Copy used as the base for the next step's gyro delta.
            previousFilterQ = new Quaternion(filterQ.x, filterQ.y, filterQ.z, filterQ.w);
        }
	    public Quaternion getOrientation(){
            return filterQ;
        }

        private Quaternion accelToQuaternion_(Vector3 accel) {
            Vector3 normAccel = accel.normalized;
            // Rotation taking (0,0,-1) onto measured gravity, inverted so it maps device
            // coordinates back to the reference frame, the same direction run_ assumes when it
            // applies invFilterQ.
            Quaternion accelQ = Quaternion.FromToRotation(new Vector3(0.0f, 0.0f, -1.0f), normAccel);
            return Quaternion.Inverse(accelQ);
        }

        private Quaternion gyroToQuaternionDelta_(Vector3 gyro, float dt) {
            // Work in radians). Value of 1 becomes 57.29578 degrees, which is what we want here.
            Vector3 normValues = gyro.normalized;
            // The angle is rate magnitude times step, converted to degrees for AngleAxis; 2 rad/s
            // over 0.01 s gives 0.02 rad, about 1.15 degrees, about the normalized rate axis. A
            // zero rate gives a zero angle.
            return Quaternion.AngleAxis(gyro.magnitude * dt * Mathf.Rad2Deg, normValues);

        }

        private bool isTimestampDeltaValid(float timestampDelta) {
            if (timestampDelta <= MIN_TIMESTEP) {
                return false;
            }
            if (timestampDelta > MAX_TIMESTEP) {
                return false;
            }
            return true;
        }

    }
}
