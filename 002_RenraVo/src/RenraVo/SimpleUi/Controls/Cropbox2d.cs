/*
 * A crop rectangle on the screen with two corner handles (lower left, upper right) that the user
 * drags; the area between the handles is the part of the screen to capture.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace RenraVo.SimpleUi.Controls {
    public class Cropbox2d : MonoBehaviour {
        RectTransform handle1, handle2;

        void Awake() {
            handle1 = newHandle("Handle1");
            handle2 = newHandle("Handle2");
        }

        RectTransform newHandle(string name) {
            var go = gameObject.aEx_GetOrAddChild(name);
            var rt = go.aEx_GetOrAddComponent<RectTransform>();
            go.aEx_GetOrAddComponent<UnityEngine.UI.Image>();
            var trigger = go.aEx_GetOrAddComponent<EventTrigger>();
            var entry = new EventTrigger.Entry { eventID = EventTriggerType.Drag };
            entry.callback.AddListener(e => rt.position = ((PointerEventData) e).position);
            trigger.triggers.Add(entry);
            return rt;
        }

        /// <summary> Places the handles with the given size around the box's centre (the screen's centre) moved by offset. </summary>
        public void setSizeOffset(Vector2 size, Vector3 offset) {
            if (handle1 == null) Awake();
            var center = new Vector3(Screen.width / 2f, Screen.height / 2f, 0) + offset;
            handle1.position = center - new Vector3(size.x / 2, size.y / 2, 0);
            handle2.position = center + new Vector3(size.x / 2, size.y / 2, 0);
        }

        public Vector3 getHandle1Position() { return handle1.position; }
        public Vector3 getHandle2Position() { return handle2.position; }
    }
}
