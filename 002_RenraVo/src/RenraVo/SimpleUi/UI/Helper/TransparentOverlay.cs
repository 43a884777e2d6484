/*
 * Shows content on a dark, see-through layer above all other screens, in its own screen
 * "TransparentOverlay" (a new overlay replaces the shown one). The fill callback gets a vertical panel
 * centered on the screen. With longClickCloses a tap on the overlay closes it, but only once it was
 * shown for artificialLongClickTimeMs; blockUserInput keeps clicks from reaching the screens below.
 */
using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI.Helper {
    public static class TransparentOverlay {
        public const string SCREEN_NAME = "TransparentOverlay";

        public static void showOverlay(Action<SimpleUiScreen, SimpleUiFactory, GameObject> fillOverlay, bool longClickCloses = true, bool blockUserInput = true, int artificialLongClickTimeMs = 0) {
            if (MainThread.isReady && !MainThread.isMainThread) {
                MainThread.InvokeAsync(() => showOverlay(fillOverlay, longClickCloses, blockUserInput, artificialLongClickTimeMs));
                return;
            }
            var screen = SimpleUiScreen.getOrAddScreen(SCREEN_NAME);
            screen.killAppOnLastScreenClosed = false;
            screen.show(SCREEN_NAME, (ui, f, target) => {
                target.aEx_GetParent().aEx_allowUiInteraction(blockUserInput || longClickCloses);
                target.aEx_GetParent().GetComponent<Canvas>().sortingOrder = ScreenOrderConsts.transparentOverlayOrder;
                target.aEx_GetOrAddComponent<Image>().color = new Color(0, 0, 0, 0.8f);
                var panel = target.aEx_addChild(f.newVerticalPanel(f.defaultSpacing, f.defaultPadding * 2));
                f.initTransformStretchMiddle(panel);
                fillOverlay(ui, f, panel);
                if (longClickCloses) {
                    float shownAt = Time.unscaledTime;
                    f.setOnClick(target, _ => {
                        if ((Time.unscaledTime - shownAt) * 1000 >= artificialLongClickTimeMs) ui.cancelAndCloseScreen();
                    }, false);
                }
            }, true);
        }
    }
}

namespace SimpleUi.UI.Helper {
    public static class TransparentOverlay {
        public static void showOverlay(Action<RenraVo.SimpleUi.SimpleUiScreen, RenraVo.SimpleUi.SimpleUiFactory, UnityEngine.GameObject> fillOverlay, bool longClickCloses = true, bool blockUserInput = true, int artificialLongClickTimeMs = 0) {
            RenraVo.SimpleUi.UI.Helper.TransparentOverlay.showOverlay(fillOverlay, longClickCloses, blockUserInput, artificialLongClickTimeMs);
        }
    }
}
