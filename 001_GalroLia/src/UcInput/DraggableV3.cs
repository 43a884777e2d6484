using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UcInput
{
    /**
     * Moves its object with the pointer (UI elements and objects in screen space). A tap raises onClick, two taps
     * within maxDoubleClickIntervalInS onDoubleClick (if isDoubleClickEnabled), a pointer held for
     * minLongPressDurationInS onLongPressStart and its release onLongPressEnd. With startDragAfterLongpress the
     * object only moves during a long press.
     */
    public class DraggableV3 : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public UnityEvent onClick = new UnityEvent();
        public UnityEvent onDoubleClick = new UnityEvent();
        public UnityEvent onLongPressStart = new UnityEvent();
        public UnityEvent onLongPressEnd = new UnityEvent();
        public bool isDoubleClickEnabled;
        public bool startDragAfterLongpress;
        public float minLongPressDurationInS = 0.5f;
        public float maxDoubleClickIntervalInS = 0.3f;

        private float pressStartTime = -1;
        private float lastClickTime = -1;
        private bool longPressActive;
        private bool dragging;

        void OnEnable()
        {
            this.setupForInputSystemIfNeeded();
        }

        void Update()
        {
            if (pressStartTime >= 0 && !longPressActive && !dragging && Time.time - pressStartTime >= minLongPressDurationInS)
            {
                longPressActive = true;
                onLongPressStart.Invoke();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            pressStartTime = Time.time;
            longPressActive = false;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            pressStartTime = -1;
            if (longPressActive)
            {
                onLongPressEnd.Invoke();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (longPressActive || dragging)
            {
                longPressActive = false;
                return;
            }
            if (isDoubleClickEnabled && lastClickTime >= 0 && Time.time - lastClickTime <= maxDoubleClickIntervalInS)
            {
                lastClickTime = -1;
                onDoubleClick.Invoke();
                return;
            }
            lastClickTime = Time.time;
            onClick.Invoke();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            dragging = !startDragAfterLongpress || longPressActive;
            if (!dragging)
            {
                pressStartTime = -1;
                passToParent(eventData, ExecuteEvents.beginDragHandler);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                transform.position += (Vector3)eventData.delta;
            }
            else
            {
                passToParent(eventData, ExecuteEvents.dragHandler);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!dragging && eventData != null)
            {
                passToParent(eventData, ExecuteEvents.endDragHandler);
            }
            dragging = false;
        }

        /** a drag that doesn't move this object goes to its parents, e.g. to the floorplan behind a waypoint */
        private void passToParent<T>(PointerEventData eventData, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
        {
            if (transform.parent != null)
            {
                ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, handler);
            }
        }
    }
}
