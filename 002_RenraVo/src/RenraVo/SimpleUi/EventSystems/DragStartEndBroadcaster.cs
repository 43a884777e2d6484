/*
 * Broadcasts "ScrollRectV2 scroll start" / "ScrollRectV2 scroll end" on the EventBus when the user
 * begins / ends dragging this object (e.g. a scroll view or its scrollbar handle), so that other
 * drag/zoom handlers can pause meanwhile.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.EventSystems {
    public class DragStartEndBroadcaster : MonoBehaviour, IBeginDragHandler, IEndDragHandler {
        public void OnBeginDrag(PointerEventData eventData) {
            EventBus.Broadcast(ScrollRectV2.EVENT_SCROLL_START);
        }

        public void OnEndDrag(PointerEventData eventData) {
            EventBus.Broadcast(ScrollRectV2.EVENT_SCROLL_END);
        }
    }
}
