/*
 * Rescales a world object each frame so that it keeps about sizeOnScreen (fraction of the screen
 * height) on screen, never growing beyond maxScaleFactor times its first scale.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class LockToScreenSize : MonoBehaviour {
        public float sizeOnScreen = 0.05f;
        public float maxScaleFactor = 1;
        float firstScale = -1;

        public void setFirstScale(float scale) {
            firstScale = scale;
            resize();
        }

        void Update() { resize(); }

        public void resize() {
            var cam = Camera.main;
            if (cam == null) return;
            if (firstScale < 0) firstScale = transform.localScale.x;
            float dist = Vector3.Distance(cam.transform.position, transform.position);
            float worldHeight = cam.orthographic ? cam.orthographicSize * 2 : 2 * dist * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float newScale = Mathf.Min(worldHeight * sizeOnScreen, firstScale * maxScaleFactor);
            transform.localScale = new Vector3(newScale, newScale, newScale);
        }
    }
}
