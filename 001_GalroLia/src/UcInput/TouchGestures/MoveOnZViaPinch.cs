using UnityEngine;

namespace UcInput.TouchGestures {

    /// <summary>
    /// Gesture 2: pinching moves the object away from the camera, spreading brings it closer
    /// </summary>
    public class MoveOnZViaPinch : ZMoveGesture {
        void Update() {
            if (Input.touchCount == 2) {
                moveOnZ(TouchHelper.getCurrentPinchDelta());
            }
        }
    }
}
