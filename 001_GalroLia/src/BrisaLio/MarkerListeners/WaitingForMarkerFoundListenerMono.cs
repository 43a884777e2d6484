/*
 * Until the first detection, keeps this object floating two units in front of the main camera
 * every frame as a placeholder. The first detection fires markerFoundFirstTimeCallback, forwards
 * the pose to redirectChild and disables the component, which stops Update and prevents the
 * callback from firing again. Later detections are still forwarded.
 */
using System;
using UnityEngine;

namespace BrisaLio.MarkerListeners {
    /// <summary>
    /// displays the content so user knows where to search
    /// </summary>
    class WaitingForMarkerFoundListenerMono : MonoBehaviour, MarkerListener {

        public MarkerListener redirectChild;
        public Action markerFoundFirstTimeCallback;

        private Transform camTransform;

        public void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale) {
            // Unity's overloaded equality reports a destroyed component as null even though the
            // tracker still holds a delegate to it.
            if (this == null) {
                Debug.LogError(
                    "Marker tracker still active and informing listener which was destroyed (did you forget to disable the marker tracker?)");
                return;
            }
            // enabled is false after the first detection, so this branch runs at most once per
            // enable.
            if (enabled && markerFoundFirstTimeCallback != null) {
                markerFoundFirstTimeCallback();
            }

            redirectChild.onMarkerFound(markerWorldPos, markerWorldRot, markerWorldScale);
            enabled = false;
        }

        public void OnEnable() {
            // Camera.main must exist when the component is enabled, or Update fails on a null
            // transform.
            camTransform = Camera.main.transform;
        }

        public void Update() {
            var camPos = camTransform.position;
            transform.position = camPos + camTransform.forward.normalized * 2;
            transform.LookAt(camPos);
            transform.Rotate(314, 0, 190);
        }
    }
}
