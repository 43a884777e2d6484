/*
 * Forwards the event system's submit and cancel events to a SimpleUiScreen on the same GameObject;
 * if there is no such component, the events are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;

namespace RenraVo.SimpleUi {  
	class SubmitAndCancelHandler : EventTrigger {

		public override void OnSubmit(BaseEventData data) {
			SimpleUiScreen screenMngr = gameObject.GetComponent<SimpleUiScreen>();
			if (screenMngr != null) screenMngr.onSubmitEventByUser();
		}

		public override void OnCancel(BaseEventData data) {
			SimpleUiScreen screenMngr = gameObject.GetComponent<SimpleUiScreen>();
			if (screenMngr != null) screenMngr.onCancelEventByUser();
		}

	}
}
