/*
 * Pointer handler for UI or 3D objects: onClick for a short tap, onLongPressStart once the pointer was
 * held for minLongPressDurationInS, onLongPressEnd when such a long press is released.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace RenraVo.SimpleUi.Commands {
    public class PointerEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
        public float minLongPressDurationInS = 0.5f;
        public UnityEvent onClick = new UnityEvent();
        public UnityEvent onLongPressStart = new UnityEvent();
        public UnityEvent onLongPressEnd = new UnityEvent();

        float pressStartTime = -1;
        bool longPressActive;

        void OnEnable() {
            this.setupForInputSystemIfNeeded();
        }

        public void OnPointerDown(PointerEventData eventData) {
            pressStartTime = Time.time;
            longPressActive = false;
        }

        void Update() {
            if (pressStartTime >= 0 && !longPressActive && Time.time - pressStartTime >= minLongPressDurationInS) {
                longPressActive = true;
                onLongPressStart.Invoke();
            }
        }

        public void OnPointerUp(PointerEventData eventData) {
            pressStartTime = -1;
            if (longPressActive) onLongPressEnd.Invoke();
        }

        public void OnPointerClick(PointerEventData eventData) {
            if (longPressActive) {
                longPressActive = false;
                return;
            }
            onClick.Invoke();
        }
    }
}
