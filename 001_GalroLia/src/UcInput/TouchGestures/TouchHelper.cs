using UnityEngine;

namespace UcInput.TouchGestures {
    public static class TouchHelper {

        /// <summary>
        /// Pinch amount of this frame in pixels: positive when the two fingers move together, negative when they spread, 0 without two touches
        /// </summary>
        public static float getCurrentPinchDelta() {
            if (Input.touchCount != 2) {
                return 0;
            }
            Touch t0 = Input.GetTouch(0);
            Touch t1 = Input.GetTouch(1);
            float previousDistance = ((t0.position - t0.deltaPosition) - (t1.position - t1.deltaPosition)).magnitude;
            float currentDistance = (t0.position - t1.position).magnitude;
            return previousDistance - currentDistance;
        }
    }
}
