/*
 * Billboard: turns its object towards the camera (cam, or Camera.main) every frame.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class LookAtCam : MonoBehaviour {
        public Camera cam;

        void LateUpdate() {
            var c = cam != null ? cam : Camera.main;
            if (c == null) return;
            transform.rotation = Quaternion.LookRotation(transform.position - c.transform.position);
        }
    }
}
