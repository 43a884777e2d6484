using UnityEngine;

namespace UcInput.TouchGestures {

    /// <summary>
    /// Gesture 5: a one finger drag moves the object only along the chosen axis (X/Y/Z buttons, see ModelController)
    /// </summary>
    public class OneFingerDragOnXYZ : MonoBehaviour {
        public float unitsPerPixel = 0.01f;
        public Vector3 axis = Vector3.right;

        void Update() {
            if (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Moved) {
                Vector2 delta = Input.GetTouch(0).deltaPosition;
                float pixels = axis == Vector3.right ? delta.x : delta.y;
                transform.position += axis * pixels * unitsPerPixel;
            }
        }
    }
}
