/*
 * Detects a change of the screen (window) size and then calls OnScreenChanged and broadcasts
 * "EventWindowResize" (canvas scalers listen to it).
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class WindowsResizeScreenListener : MonoBehaviour {
        public Action OnScreenChanged;
        int lastWidth, lastHeight;

        void OnEnable() {
            lastWidth = Screen.width;
            lastHeight = Screen.height;
        }

        void Update() {
            if (Screen.width == lastWidth && Screen.height == lastHeight) return;
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            OnScreenChanged.InvokeIfNotNull();
            EventBus.Broadcast("EventWindowResize");
        }
    }
}
