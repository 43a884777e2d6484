using System;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Events;


namespace UcInput {
    /// <summary>
    /// Listens for two finger rotate gesture.
    /// </summary>
    public class TwoFingerRotateGesture : MonoBehaviour {

        [Tooltip("Minimal angle to be classified as rotate gesture"), Range(0.01f, 179.99f)]
        public float minRotateAngle = 0.05f;

        public UnityEventFloat OnRotate; //invoked on clockwise/counter-clockwise rotation
        public UnityEventFloat OnRotateClockwise; //invoked on clockwise rotation
        public UnityEventFloat OnRotateCounterClockwise; //invoked on counter-clockwise rotation

        // Store information about touches to be used in next frame
        // Touch last position
        private Vector2 touchLastPos;

        // Touch current position
        private Vector2 touchCurrentPos;

        // Angle created between the fingers
        private float angle;

        public static TwoFingerRotateGesture instance(bool createIfNull) {
            return Singleton.instance<TwoFingerRotateGesture>(createIfNull);
        }

        private void OnEnable() {
            if (OnRotate == null) {
                OnRotate = new UnityEventFloat();
            }
            if (OnRotateClockwise == null) {
                OnRotateClockwise = new UnityEventFloat();
            }
            if (OnRotateCounterClockwise == null) {
                OnRotateCounterClockwise = new UnityEventFloat();
            }
        }

        private void Update() {
            if (Input.touchCount == 2) {
                detectTwoFingerRotateGesture(Input.GetTouch(0), Input.GetTouch(1));
            }
        }

        /// <summary>
        /// Detect a two finger rotate gesture
        /// </summary>
        /// <param name="t1">Touch 0</param>
        /// <param name="t2">Touch 1</param>
        public void detectTwoFingerRotateGesture(Touch t1, Touch t2) {
            if (t1.phase == TouchPhase.Moved && t2.phase == TouchPhase.Moved) {
                // Store current and last touch position and find relative angle
                touchCurrentPos = t1.position - t2.position;
                touchLastPos = (t1.position - t1.deltaPosition) - (t2.position - t2.deltaPosition);
                angle = Vector2.Angle(touchLastPos, touchCurrentPos);

                if (angle > minRotateAngle) {
                    OnRotate?.Invoke(angle);

                    // here, this class "knows" 2 cases: clockwise and counterclockwise
                    if (Vector3.Cross(touchCurrentPos, touchLastPos).z > 0) {
                        OnRotateClockwise?.Invoke(angle);
                    } else {
                        OnRotateCounterClockwise?.Invoke(angle);
                    }
                }
            }
        }
    }
}
