using UnityEngine;

namespace BrisaLio.MarkerListeners {
    /// <summary>
    /// Like RawMarkerListenerMono (world position, world rotation, uniform scale), but the transform moves towards the
    /// last detected pose over the next frames instead of jumping; the first detection is applied directly.
    /// </summary>
    public class SmoothMarkerListenerMono : MonoBehaviour, MarkerListener {
        [Tooltip("Share of the remaining way done per second")]
        public float smoothingSpeed = 10f;

        private bool hasPose;
        private Vector3 targetPos;
        private Quaternion targetRot;
        private float targetScale;

        public void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale) {
            targetPos = markerWorldPos;
            targetRot = markerWorldRot;
            targetScale = markerWorldScale;
            if (!hasPose) {
                hasPose = true;
                apply(1f);
            }
        }

        public void Update() {
            if (hasPose) {
                apply(Mathf.Clamp01(smoothingSpeed * Time.deltaTime));
            }
        }

        private void apply(float t) {
            transform.position = Vector3.Lerp(transform.position, targetPos, t);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, t);
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * targetScale, t);
        }
    }
}
