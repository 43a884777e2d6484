/*
 * Tracks the yaw offset between the device compass and the gyro controller on the same object.
 * Once a first nonzero heading is captured, it samples every compassUpdateRateInSec seconds. It
 * keeps the last 40 compass-minus-gyro differences in a ring buffer and reports their median
 * through OnCompassSamplingUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UcInput
{
    [System.Obsolete("Use GyroControllerV3 instead")]
    public class CompassController : MonoBehaviour
    {
        public event UnityEngine.Events.UnityAction<float> OnCompassSamplingUpdate;
        public float                                       compassUpdateRateInSec = 1;
        List<float>                                        orientationDeltas;
        int                                                ptr;
        /// <summary>
        /// Ring buffer capacity; ptr wraps modulo this value.
        /// </summary>
        int                                                n = 40;
        public float                                       initialCompassHeading;
        float                                              ma;
        float                                              mb;
        private PosePredictingGyroController               gyro;
        private Coroutine                                  samplingRoutine;
        private bool                                       samplingStarted;

        /// <summary>
        /// Restarts sampling only when it had been started and OnDisable stopped it; the captured
        /// initial heading is kept.
        /// </summary>
        void OnEnable()
        {
            gyro = GetComponent<PosePredictingGyroController>();
            if (samplingStarted && samplingRoutine == null)
            {
                samplingRoutine = StartCoroutine(InitCompassAndSample());
            }
        }

        void Start()
        {
            orientationDeltas = new List<float>();
            Input.compass.enabled = true;

            // The compass is enabled here, and sampling starts on the next update through
            // initCompass.
            MonoCommandFactory.execOnNextUpdate(gameObject, initCompass);
        }

        void OnDisable()
        {
            if (samplingRoutine != null)
            {
                StopCoroutine(samplingRoutine);
                samplingRoutine = null;
            }
        }

        void initCompass()
        {
            samplingStarted = true;
            samplingRoutine = StartCoroutine(InitCompassAndSample());
        }

        /// <summary>
        /// A heading of exactly 0 is treated as not yet available, so the loop waits frame by frame
        /// until the compass reports any other value.
        /// </summary>
        private IEnumerator InitCompassAndSample()
        {
            while (initialCompassHeading==0f)
            {
                initialCompassHeading= Input.compass.magneticHeading;
                if (initialCompassHeading==0f)
                {
                    yield return null;
                }
            }

            yield return CompassSampling();
        }

        /// <summary>
        /// Wraps once toward the 0 to 360 range: -30 becomes 330 and 370 becomes 10, while values
        /// just above 359.9 drop slightly below zero, e.g. 359.95 becomes -0.05.
        /// </summary>
        float posAngle(float angle)
        {
            if (angle < 0)
            {
                return 360 + angle;
            }
            else if (angle > 359.9f)
            {
                return angle - 360;
            }
            else
            {
                return angle;
            }
        }

        IEnumerator CompassSampling()
        {
            while (true)
            {
                // new value is difference from original offset
                float compassDelta = posAngle(Input.compass.magneticHeading - initialCompassHeading);

                // While filling, ptr equals Count, so appends and slot indices agree; once full,
                // the oldest entry at ptr is overwritten. The difference from the gyro yaw is not
                // wrapped, so entries range from -360 to 360.
                if (orientationDeltas.Count < n)
                {
                    orientationDeltas.Add(compassDelta - gyro.getCurrentOrientation().eulerAngles.y);
                }
                else
                {
                    orientationDeltas[ptr] = compassDelta - gyro.getCurrentOrientation().eulerAngles.y;
                }

                ptr++;
                ptr %= n;

                // Only ma is passed on to listeners.
                orientationDeltas.getMedian(out ma, out mb);

                OnCompassSamplingUpdate?.Invoke(ma);

                yield return new WaitForSeconds(compassUpdateRateInSec);
            }
        }
    }
}
