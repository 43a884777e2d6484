/*
 * Android-like toast: a short message at the bottom of the screen in its own (click-through) screen
 * "Toast" that disappears after durationInSec; a new toast replaces the shown one. Callable from any
 * thread. Also reachable as bare Toast and SimpleUi.UI.Toast (forwarders below).
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI {
    public static class Toast {
        public const string SCREEN_NAME = "Toast";

        public static void show(string text, float durationInSec) {
            show(text, 16, durationInSec);
        }

        public static void show(string text, int fontSize = 16, float durationInSec = 1.5f) {
            if (MainThread.isReady && !MainThread.isMainThread) {
                MainThread.InvokeAsync(() => show(text, fontSize, durationInSec));
                return;
            }
            Log.d("Toast: " + text);
            var screen = SimpleUiScreen.getOrAddScreen(SCREEN_NAME);
            screen.killAppOnLastScreenClosed = false;
            screen.show(SCREEN_NAME, (ui, f, target) => {
                target.aEx_GetParent().GetComponent<Canvas>().sortingOrder = ScreenOrderConsts.toastOrder;
                var panel = target.aEx_addChild(f.newHorizontalPanel(f.defaultPadding * 2, 0));
                f.initTransformStretchBottom(panel).aEx_setPosXPosY(0, f.defaultElementHeight * 2);
                panel.aEx_GetOrAddComponent<Image>().color = new Color(0.2f, 0.2f, 0.2f, 0.9f);
                var label = panel.aEx_addChild(f.newText(text)).GetComponent<Text>();
                label.fontSize = fontSize;
                label.resizeTextMaxSize = fontSize;
                label.alignment = TextAnchor.MiddleCenter;
                label.color = Color.white;
            }, true);
            GameObject toastUi = screen.getCurrentUi();
            toastUi.execOnNextFrame(() => {
                if (screen != null && screen.getCurrentUi() == toastUi) screen.cancelAndCloseScreen();
            }, 1, 0f, durationInSec);
        }
    }
}

namespace SimpleUi.UI {
    public static class Toast {
        public static void show(string text, float durationInSec) { RenraVo.SimpleUi.UI.Toast.show(text, durationInSec); }
        public static void show(string text, int fontSize = 16, float durationInSec = 1.5f) { RenraVo.SimpleUi.UI.Toast.show(text, fontSize, durationInSec); }
    }
}

public static class Toast {
    public static void show(string text, float durationInSec) { RenraVo.SimpleUi.UI.Toast.show(text, durationInSec); }
    public static void show(string text, int fontSize = 16, float durationInSec = 1.5f) { RenraVo.SimpleUi.UI.Toast.show(text, fontSize, durationInSec); }
}
