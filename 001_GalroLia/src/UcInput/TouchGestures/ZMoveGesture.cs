using UnityEngine;

namespace UcInput.TouchGestures {

    /// <summary>
    /// Base of the gestures that move their object forward/back (away from / towards the camera); the drag on X/Y is done by DragableObjectNewEventSystem.
    /// </summary>
    public abstract class ZMoveGesture : MonoBehaviour {
        public float unitsPerPixel = 0.01f;

        protected void moveOnZ(float pixels) {
            Camera cam = Camera.main;
            Vector3 forward = cam != null ? cam.transform.forward : Vector3.forward;
            transform.position += forward * pixels * unitsPerPixel;
        }

        protected void setXYDragEnabled(bool dragEnabled) {
            var drag = GetComponent<DragableObjectNewEventSystem>();
            if (drag != null) {
                drag.enabled = dragEnabled;
            }
        }

        /// <summary>
        /// true when the move goes up-right/down-left or up-left/down-right (between 25 and 65 degrees to the x axis)
        /// </summary>
        protected static bool isDiagonal(Vector2 delta) {
            if (delta.sqrMagnitude < 1f) {
                return false;
            }
            float angle = Mathf.Atan2(Mathf.Abs(delta.y), Mathf.Abs(delta.x)) * Mathf.Rad2Deg;
            return angle > 25f && angle < 65f;
        }
    }
}
