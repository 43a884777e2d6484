using UnityEngine;

namespace UcInput.TouchGestures {

    /// <summary>
    /// Gesture 7: moving two fingers together diagonally moves the object away (upwards) or towards (downwards) the camera
    /// </summary>
    public class DirectionalTwoFingerDragOnZ : ZMoveGesture {
        void Update() {
            if (Input.touchCount == 2) {
                Touch t0 = Input.GetTouch(0);
                Touch t1 = Input.GetTouch(1);
                Vector2 delta = (t0.deltaPosition + t1.deltaPosition) / 2f;
                if (t0.phase == TouchPhase.Moved && t1.phase == TouchPhase.Moved && isDiagonal(delta)) {
                    moveOnZ(Mathf.Sign(delta.y) * delta.magnitude);
                }
            }
        }
    }
}
