using UnityEngine;
using UnityEngine.EventSystems;

namespace UcInput
{
    /**
     * Rotates targetCamera while the pointer is dragged over this object (e.g. a touch area of a split screen):
     * a vertical drag pitches, a horizontal one yaws. The pitch stays between straight down and straight up.
     */
    public class RotationByTouchV3 : MonoBehaviour, IDragHandler
    {
        public Camera targetCamera;
        public float rotateSensitivity = 0.15f;

        void OnEnable()
        {
            this.setupForInputSystemIfNeeded();
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (targetCamera == null)
            {
                return;
            }
            Vector3 euler = targetCamera.transform.localRotation.eulerAngles;
            float pitch = Mathf.Clamp(Mathf.DeltaAngle(0, euler.x) + eventData.delta.y * rotateSensitivity, -89f, 89f);
            targetCamera.transform.localRotation = Quaternion.Euler(pitch, euler.y - eventData.delta.x * rotateSensitivity, 0);
        }
    }
}
