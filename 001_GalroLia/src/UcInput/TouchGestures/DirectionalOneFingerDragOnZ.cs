using UnityEngine;

namespace UcInput.TouchGestures {

    /// <summary>
    /// Gesture 6: a diagonal one finger drag moves the object away (upwards) or towards (downwards) the camera;
    /// straight drags stay X/Y drags
    /// </summary>
    public class DirectionalOneFingerDragOnZ : ZMoveGesture {
        private bool onZ;

        void Update() {
            if (Input.touchCount != 1) {
                return;
            }
            Touch t = Input.GetTouch(0);
            if (t.phase == TouchPhase.Began || t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
                onZ = false;
                setXYDragEnabled(true);
            } else if (t.phase == TouchPhase.Moved) {
                if (!onZ && isDiagonal(t.deltaPosition)) {
                    onZ = true;
                    setXYDragEnabled(false);
                }
                if (onZ) {
                    moveOnZ(Mathf.Sign(t.deltaPosition.y) * t.deltaPosition.magnitude);
                }
            }
        }
    }
}
