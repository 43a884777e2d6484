using UnityEngine;

namespace UcInput.TouchGestures {

    /// <summary>
    /// Gesture 3: holding the finger still for a moment switches the drag from X/Y to forward/back (up/down moves)
    /// </summary>
    public class LongPressOnFingerSwitcher : ZMoveGesture {
        public float longPressDuration = 0.8f;
        public float maxMoveWhilePressing = 10f;

        private float pressStart;
        private float movedWhilePressing;
        private bool onZ;

        void Update() {
            if (Input.touchCount != 1) {
                return;
            }
            Touch t = Input.GetTouch(0);
            switch (t.phase) {
                case TouchPhase.Began:
                    pressStart = Time.time;
                    movedWhilePressing = 0;
                    break;
                case TouchPhase.Stationary:
                case TouchPhase.Moved:
                    if (onZ) {
                        moveOnZ(t.deltaPosition.y);
                    } else {
                        movedWhilePressing += t.deltaPosition.magnitude;
                        if (movedWhilePressing <= maxMoveWhilePressing && Time.time - pressStart >= longPressDuration) {
                            onZ = true;
                            setXYDragEnabled(false);
                        }
                    }
                    break;
                default:
                    onZ = false;
                    setXYDragEnabled(true);
                    break;
            }
        }
    }
}
