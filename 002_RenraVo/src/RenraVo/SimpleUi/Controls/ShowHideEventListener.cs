/*
 * Shows or hides its GameObject when the EventBus event eventName is broadcast with a bool (true = show).
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class ShowHideEventListener : MonoBehaviour {
        public string eventName;

        void Start() {
            EventBus.AddEventListener<bool>(this, eventName, show => gameObject.SetActive(show));
        }

        void OnDestroy() {
            EventBus.RemoveAllEventListeners(this);
        }
    }
}
