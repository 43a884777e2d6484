/*
 * Turns raw pointer events into a tap. OnPointerDown records the time and position, and
 * OnPointerClick calls onClick only when a single touch ends on this object, its duration lies
 * between minClickDurInSec and maxClickDurInSec, and the pointer moved at most maxClickPosDelta
 * dp.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Commands
{
	public class OnClickCommand : MonoBehaviour, IPointerClickHandler, IPointerDownHandler {
		public UnityAction<PointerEventData> onClick;
		public float maxClickDurInSec = 0.2f;
		public float maxClickPosDelta = 3.0f;
		public bool triggerInStereoMode = true;
		public bool forceBiggerHitbox;
		public float minClickDurInSec;
		float clickDownTime = -1;
		Vector2 pointerDownPos;

		public void OnEnable(){
			this.setupForInputSystemIfNeeded(forceBiggerHitbox);
		}

		public void OnPointerDown(PointerEventData eventData){
			// Only the first down after a reset, or after a press too long to be a tap, starts the timer.
			if(clickDownTime < 0 || Time.time - clickDownTime > maxClickDurInSec)
				clickDownTime = Time.time;
			pointerDownPos = eventData.position;
		}

		public void OnPointerClick(PointerEventData eventData){
			var timeDelta = Time.time-clickDownTime;
			// The timer is reset before any check, so a rejected click still lets the next press
			// start fresh.
			clickDownTime = -1;
			if(onClick != null){
				if(Input.touchCount > 1)
					return;
				if(eventData.pointerEnter != gameObject)
					return;
				// With the defaults of 0 and 0.2 s, a press held for 0.25 s is ignored.
				if(timeDelta < minClickDurInSec || timeDelta > maxClickDurInSec)
					return;
				var diff = Vector2.Distance(pointerDownPos, eventData.position);
				// The distance is converted from pixels to dp, so the 3.0 limit means roughly the
				// same physical distance on any screen density.
				diff = diff.PixelToDp();
				if(diff > maxClickPosDelta)
					return;
				onClick(eventData);
			}
		}
	}
}
