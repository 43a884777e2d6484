using UnityEngine;

namespace UcInput.TouchGestures {

    /// <summary>
    /// Gesture 4: dragging one finger up/down moves the object away/towards the camera; with secondFingerMustBePresent
    /// only while a second finger is held still
    /// </summary>
    public class OneFingerDragOnZ : ZMoveGesture {
        public bool secondFingerMustBePresent;

        void Update() {
            if (Input.touchCount == 2) {
                Touch t0 = Input.GetTouch(0);
                Touch t1 = Input.GetTouch(1);
                if (t0.phase == TouchPhase.Moved && t1.phase != TouchPhase.Moved) {
                    moveOnZ(t0.deltaPosition.y);
                } else if (t1.phase == TouchPhase.Moved && t0.phase != TouchPhase.Moved) {
                    moveOnZ(t1.deltaPosition.y);
                }
            } else if (Input.touchCount == 1 && !secondFingerMustBePresent && Input.GetTouch(0).phase == TouchPhase.Moved) {
                moveOnZ(Input.GetTouch(0).deltaPosition.y);
            }
        }
    }
}
