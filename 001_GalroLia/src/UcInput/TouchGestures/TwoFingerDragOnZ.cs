using UnityEngine;

namespace UcInput.TouchGestures {

    /// <summary>
    /// Gesture 1: dragging up/down with two fingers moves the object away/towards the camera
    /// </summary>
    public class TwoFingerDragOnZ : ZMoveGesture {
        void Update() {
            if (Input.touchCount == 2) {
                Touch t0 = Input.GetTouch(0);
                Touch t1 = Input.GetTouch(1);
                if (t0.phase == TouchPhase.Moved && t1.phase == TouchPhase.Moved) {
                    moveOnZ((t0.deltaPosition.y + t1.deltaPosition.y) / 2f);
                }
            }
        }
    }
}
