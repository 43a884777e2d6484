/*
 * Lets a GameObject be dragged with the pointer in world space, keeping it at the screen depth
 * where the drag began. DragableObjectBase holds the drag math: onBeginDrag records that depth,
 * the offset between object and pointer and any locked coordinates, onDrag moves the object from
 * those values, and onEndDrag broadcasts an event and runs a callback. Two subclasses drive these
 * three calls, one from the EventSystem drag interfaces and one from Unity's OnMouse messages,
 * gated by an enable flag and by scroll events on the EventBus.
 */
using System;

namespace UcInput {
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    [Obsolete("will be integrated in DraggableV3")]
    public class DragableObjectBase : MonoBehaviour {
        /// <summary>
        /// When set, the drag keeps the distance from the camera measured at drag start, so the
        /// object moves on a sphere instead of a plane.
        /// </summary>
        public bool keepDistToCam;
        public UnityAction onDragEndAction;

        private Vector3 screenPos;
        private Vector3 dist;
        private Vector3 fixedCoordinates;
        private float distToCam;
        public Camera camera;
        private Vector3 lastPos;

        private float x;
        private float y;
        public bool allowXdrag = true;
        public bool allowYdrag = true;
        private bool allowZdrag = true;

        /// <summary>
        /// Largest pointer movement in pixels between accepted drag frames; larger jumps are
        /// ignored.
        /// </summary>
        public float maxDragDelta = 500f;

        public void onBeginDrag() {
	        if (Input.touchCount > 1) {
                return;
            }

	        if (camera == null) {
                return;
            }
	  
	        EventBus.Broadcast("drag event started");

	        lastPos = Input.mousePosition;
	        screenPos = camera.WorldToScreenPoint(transform.position);
	        // Offset from the pointer's world point at the object's depth to the object, added
	        // back each frame so the object's pivot does not jump to the pointer.
	        dist = transform.position - camera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z));

	        if (keepDistToCam) {
                distToCam = (transform.position - camera.transform.position).magnitude;
            }
	        else {
                if(!allowXdrag || !allowYdrag || !allowZdrag){
                    // Captures the current value of each locked axis; unlocked axes get 0, and
                    // onDrag never reads them.
                    fixedCoordinates = new Vector3(!allowXdrag ? transform.position.x : 0, !allowYdrag ? transform.position.y : 0, !allowZdrag ? transform.position.z : 0);
                }
            }
        }

    public void onDrag() {
	        if (Input.touchCount > 1){
                return;
            }

	        if (camera == null) {
                return;
            }

	        // lastPos only advances on accepted frames, so after a jump from (100,100) to
	        // (700,100), 600 pixels, every frame is skipped until the pointer comes back within
	        // 500 pixels of (100,100).
	        if ((lastPos - Input.mousePosition).magnitude <= maxDragDelta) {
                lastPos = Input.mousePosition;

                Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z);
                Vector3 curPosition = camera.ScreenToWorldPoint(curScreenPoint) + dist;

                if (keepDistToCam) {
                    // Projects the new point onto the sphere of radius distToCam around the
                    // camera.
                    transform.position = camera.transform.position + (curPosition - camera.transform.position).normalized * distToCam;
                }
                else {
                    if (!allowXdrag || !allowYdrag || !allowZdrag){
                        curPosition = new Vector3(!allowXdrag ? fixedCoordinates.x : curPosition.x, !allowYdrag ? fixedCoordinates.y : curPosition.y, !allowZdrag ? fixedCoordinates.z : curPosition.z);
                    }
                    transform.position = curPosition;
                }
            }
	    }

        public void onEndDrag() {
	        // There is no touch-count or camera check here, so this runs for every end callback
	        // received.
	        EventBus.Broadcast("drag event ended");

            if (onDragEndAction != null){
                onDragEndAction();
            }
        }
    }

    [Obsolete("use DraggableV3 instead")]
    public class DragableObjectNewEventSystem : DragableObjectBase, IBeginDragHandler, IDragHandler, IEndDragHandler {
	    public void OnEnable() {
	        // Passes the drag camera; the OnMouse-based variant makes the same call without it.
	        GameObjectExtensions.setupForInputSystemIfNeeded(this, false, camera);
        }

        public void OnBeginDrag(PointerEventData eventData) {
            onBeginDrag();
        }

        public void OnDrag(PointerEventData eventData) {
            onDrag();
        }

        public void OnEndDrag(PointerEventData eventData) {
            onEndDrag();
        }
    }

    [Obsolete("use DraggableV3 instead")]
    public class DragableObjectOldEventSystem : DragableObjectBase {
        /// <summary>
        /// Set by OnEnable and cleared by OnDisable; the OnMouse handlers do nothing while it is
        /// false.
        /// </summary>
        private bool isEnabled;
        void OnEnable() {
	        isEnabled = true;

	        GameObjectExtensions.setupForInputSystemIfNeeded(this, false);

	        setupEventListeners();
        }

        void setupEventListeners() {
	        // Removal comes before adding so repeated OnEnable calls replace the handlers instead
	        // of registering them again; scroll start and end then call aEx_setEnabled with false
	        // and true.
	        EventBus.RemoveEventListener(gameObject, "ScrollRectV2 scroll start");
	        EventBus.RemoveEventListener(gameObject, "ScrollRectV2 scroll end");
	        EventBus.AddEventListener(gameObject, "ScrollRectV2 scroll start", () => { this.aEx_setEnabled(false); });
	        EventBus.AddEventListener(gameObject, "ScrollRectV2 scroll end", () => { this.aEx_setEnabled(true); });
        }

        void OnDisable() {
            isEnabled = false;
        }

        void OnMouseDown() {
	        if (isEnabled) {
                onBeginDrag();
            }
        }

        void OnMouseDrag() {
            if (isEnabled) {
                onDrag();
            }
        }

        void OnMouseUp() {
            if (isEnabled) {
                onEndDrag();
            }
        }
    }
}
