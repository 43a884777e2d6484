/*
 * Zooms its object by scaling it: each zoomIn/zoomOut multiplies the scale by zoomFactor or divides it,
 * never below minZoom.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class ZoomableViaScale : MonoBehaviour {
        public float minZoom = 0.1f;
        public float zoomFactor = 1.5f;

        public void zoomIn() { setZoom(transform.localScale.x * zoomFactor); }

        public void zoomOut() { setZoom(transform.localScale.x / zoomFactor); }

        void setZoom(float zoom) {
            zoom = Mathf.Max(minZoom, zoom);
            transform.localScale = new Vector3(zoom, zoom, transform.localScale.z);
        }
    }
}
