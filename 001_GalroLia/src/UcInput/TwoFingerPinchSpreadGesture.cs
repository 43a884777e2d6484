using System;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Events;
using RenraVo.SimpleUi.Util;


namespace UcInput {
    /// <summary>
    /// Listens for pinch/spread gesture. May be attached to a camera.
    /// </summary>
    [Obsolete("Use TouchHelper.getCurrentPinchDelta() instead")]
    public class TwoFingerPinchSpreadGesture : MonoBehaviour {

        [Tooltip("Minimal position distance to be classified as pinch or spread gesture")]
        public float minPinchSpreadLength = 5f;

        public UnityEventFloat OnPinchSpread; //invoked on pinch and spread
        public UnityEventFloat OnSpread; //invoked on spread
        public UnityEventFloat OnPinch; //invoked on pinch

        // Store information about touches to be used in next frame
        // Touch last position
        private Vector2 touchLastPos;

        // Touch current position
        private Vector2 touchCurrentPos;

        // Touch position delta
        private float touchPosDelta;

        public static TwoFingerPinchSpreadGesture instance(bool createIfNull) {
            return Singleton.instance<TwoFingerPinchSpreadGesture>(createIfNull);
        }

        private void OnEnable() {
            if (OnPinchSpread == null) {
                OnPinchSpread = new UnityEventFloat();
            }
            if (OnSpread == null) {
                OnSpread = new UnityEventFloat();
            }
            if (OnPinch == null) {
                OnPinch = new UnityEventFloat();
            }
        }

        private void Update() {
            if (Input.touchCount == 2) {
                detectTwoFingerPinchSpreadGesture(Input.GetTouch(0), Input.GetTouch(1));
            }
        }

        /// <summary>
        /// Detect a two finger pinch/spread gesture
        /// </summary>
        /// <param name="t1">Touch 0</param>
        /// <param name="t2">Touch 1</param>
        public void detectTwoFingerPinchSpreadGesture(Touch t1, Touch t2) {
            if (t1.phase == TouchPhase.Moved && t2.phase == TouchPhase.Moved) {

                // Store current and last touch position and find position delta
                touchCurrentPos = t1.position - t2.position;
                touchLastPos = (t1.position - t1.deltaPosition) - (t2.position - t2.deltaPosition);
                touchPosDelta = touchCurrentPos.magnitude - touchLastPos.magnitude;

                // Determine min pinch/spread length
                if (Mathf.Abs(touchPosDelta) > minPinchSpreadLength) {
                    OnPinchSpread?.Invoke(touchPosDelta);

                    // here, this class "knows" 2 cases: spread and pinch
                    if (touchPosDelta > 0) {
                        OnSpread.InvokeIfNotNull(touchPosDelta);
                    } else {
                        OnPinch.Invoke(touchPosDelta);
                    }
                }
            }
        }
    }
}
