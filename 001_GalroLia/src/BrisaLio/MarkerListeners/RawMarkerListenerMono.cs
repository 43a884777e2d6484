/*
 * Writes each detected pose straight onto this object's transform with no smoothing. Position is
 * set in world space, the rotation is also set in world space, and the scale is applied
 * uniformly on all three axes.
 */
using UnityEngine;

namespace BrisaLio.MarkerListeners {
    /// <summary>
    /// Applies the markerPos to the specified transform.
    /// </summary>
    public class RawMarkerListenerMono : MonoBehaviour, MarkerListener {
        public void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale) {
            transform.position = markerWorldPos;
            transform.rotation = markerWorldRot;
            var newScale = transform.localScale;
            newScale.x = markerWorldScale;
            newScale.y = markerWorldScale;
            newScale.z = markerWorldScale;
            transform.localScale = newScale;
        }
    }
}
