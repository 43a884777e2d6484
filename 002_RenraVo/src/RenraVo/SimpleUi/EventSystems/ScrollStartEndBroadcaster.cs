/*
 * Broadcasts "ScrollRectV2 scroll start" on the first scroll (mouse wheel) event over this object and
 * "ScrollRectV2 scroll end" once no scroll event came for scrollEndDelayInSec.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.EventSystems {
    public class ScrollStartEndBroadcaster : MonoBehaviour, IScrollHandler {
        public float scrollEndDelayInSec = 0.3f;
        float lastScrollTime = -1;

        public void OnScroll(PointerEventData eventData) {
            if (lastScrollTime < 0) EventBus.Broadcast(ScrollRectV2.EVENT_SCROLL_START);
            lastScrollTime = Time.time;
        }

        void Update() {
            if (lastScrollTime >= 0 && Time.time - lastScrollTime > scrollEndDelayInSec) endScroll();
        }

        void OnDisable() {
            if (lastScrollTime >= 0) endScroll();
        }

        void endScroll() {
            lastScrollTime = -1;
            EventBus.Broadcast(ScrollRectV2.EVENT_SCROLL_END);
        }
    }
}
