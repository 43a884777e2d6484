/*
 * Keeps a (world-space) UI next to a 3D object: each frame it moves to the target's position, offset
 * towards the camera by targetPadding (in world units / 100), and faces the camera.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class WorldSpaceUiPlacer : MonoBehaviour {
        public GameObject targetToFollow;
        public float targetPadding = 10;

        void LateUpdate() {
            if (targetToFollow == null) return;
            var cam = Camera.main;
            Vector3 pos = targetToFollow.transform.position;
            if (cam != null) {
                Vector3 toCam = (cam.transform.position - pos).normalized;
                pos += toCam * (targetPadding / 100f);
                transform.rotation = Quaternion.LookRotation(pos - cam.transform.position);
            }
            transform.position = pos;
        }
    }
}
