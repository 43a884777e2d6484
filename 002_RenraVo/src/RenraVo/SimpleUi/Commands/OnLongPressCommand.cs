/*
 * Detects a long press. A pointer down stores the start time and position, and while the timer
 * runs, Update checks each frame using the mouse position. Once longPressDuration has passed,
 * longPressEvents fires if there is a single touch and the pointer stayed within
 * maxClickPosDeltaInDp. Leaving the object, or another object coming under the finger, cancels the
 * timer. Every pointer up fires longPressEndedEvents.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Commands
{
    [System.Obsolete("Use PointerEventTrigger instead")]
    public class OnLongPressCommand : MonoBehaviour, 
	IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IDragHandler
    {
		public bool forceBiggerHitbox;
		public UnityActionV2 longPressEvents = new UnityActionV2();
		public UnityActionV2 longPressEndedEvents = new UnityActionV2();
        public float longPressDuration = 0.5f;
        public float maxClickPosDeltaInDp = 20.0f;

		public void OnEnable(){
			this.setupForInputSystemIfNeeded(forceBiggerHitbox);
		}

        float dragStartTime = -1;
        Vector2 dragStartPos;
        public void OnPointerDown(PointerEventData eventData)
        {
            // A value of -1 means idle, so only a down that comes after a reset starts the timer.
            if (dragStartTime < 0)
                dragStartTime = Time.time;
            dragStartPos = eventData.position;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (dragStartTime > 0)
                checkForLongClick(eventData.position, eventData.pointerEnter);
        }

        void Update()
        {
            // This poll passes no object, so only the time and distance checks apply here.
            if (dragStartTime > 0)
                checkForLongClick(Input.mousePosition, null);
        }

        void checkForLongClick(Vector2 pos, GameObject objUnderFinger)
        {
			
			if(objUnderFinger != null && objUnderFinger != gameObject){
				resetLongPressTimer();
			}else{
	            if (Time.time - dragStartTime > longPressDuration)
	            {
	                // The timer is cleared before the touch and distance checks, so a press fires
	                // at most once. For example, with the defaults, a press held 0.6 s that moved
	                // 25 dp is dropped without firing.
	                resetLongPressTimer();
					if(Input.touchCount > 1)
						return;
					var dist = Vector2.Distance(dragStartPos, pos).PixelToDp();
					if(dist > maxClickPosDeltaInDp)
						return;
					longPressEvents.InvokeIfNotNull();
	            }
			}
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            resetLongPressTimer();
        }

        void resetLongPressTimer()
        {
            dragStartTime = -1;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
			// This fires whether or not a long press was reported, and it clears the
			// timer.
			resetLongPressTimer();
			longPressEndedEvents.InvokeIfNotNull();
		}
    }
}
