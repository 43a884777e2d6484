/*
 * Makes sure an EventSystem with input module exists, finds what a screen point would click
 * (UI first, then 3D colliders seen by the main camera) and can click there like a pointer:
 * down, up and click events on the object that handles clicks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RenraVo.SimpleUi.Util
{
    public class InputHelper
    {
        public InputHelper() { }

        public static EventSystem getOrAddEventSystem()
        {
            var eventSystem = EventSystem.current != null ? EventSystem.current : Object.FindObjectOfType<EventSystem>();
            if (eventSystem == null) {
                var go = new GameObject("EventSystem");
                eventSystem = go.AddComponent<EventSystem>();
                go.AddComponent<StandaloneInputModule>();
            }
            return eventSystem;
        }

        /// <summary> The object that would handle a click at the screen position, or null. </summary>
        public GameObject getClickableObjectAt(Vector2 screenPos)
        {
            var hit = raycast(screenPos);
            return hit == null ? null : ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
        }

        public void simulateClick(int x, int y)
        {
            simulateClick(new Vector2(x, y));
        }

        public void simulateClick(Vector2 screenPos)
        {
            var hit = raycast(screenPos);
            if (hit == null) return;
            var eventData = new PointerEventData(getOrAddEventSystem()) { position = screenPos, pressPosition = screenPos };
            var downHandler = ExecuteEvents.GetEventHandler<IPointerDownHandler>(hit);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
            eventData.pointerEnter = clickHandler != null ? clickHandler : hit;
            eventData.pointerPress = clickHandler;
            if (downHandler != null) ExecuteEvents.Execute(downHandler, eventData, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(hit, eventData, ExecuteEvents.pointerUpHandler);
            if (clickHandler != null) ExecuteEvents.Execute(clickHandler, eventData, ExecuteEvents.pointerClickHandler);
        }

        private GameObject raycast(Vector2 screenPos)
        {
            var eventSystem = getOrAddEventSystem();
            var results = new List<RaycastResult>();
            eventSystem.RaycastAll(new PointerEventData(eventSystem) { position = screenPos }, results);
            if (results.Count > 0) return results[0].gameObject;
            var cam = Camera.main;
            RaycastHit physicsHit;
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(screenPos), out physicsHit)) {
                return physicsHit.collider.gameObject;
            }
            return null;
        }
    }
}
