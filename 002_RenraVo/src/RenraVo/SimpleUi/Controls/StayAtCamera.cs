/*
 * Keeps its object at the offset (position and rotation relative to the main camera) it had when it
 * started, so it moves along with the camera.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class StayAtCamera : MonoBehaviour {
        Vector3 localPos;
        Quaternion localRot;
        bool hasOffset;

        void LateUpdate() {
            var cam = Camera.main;
            if (cam == null) return;
            var ct = cam.transform;
            if (!hasOffset) {
                localPos = ct.InverseTransformPoint(transform.position);
                localRot = Quaternion.Inverse(ct.rotation) * transform.rotation;
                hasOffset = true;
            }
            transform.position = ct.TransformPoint(localPos);
            transform.rotation = ct.rotation * localRot;
        }
    }
}
