/*
 * A bar at the bottom of the screen in its own screen "SnackBar" (a new one replaces the shown one).
 * setupMenuOverlayFadeoutLogic returns the action that closes it and, if asked, closes it on the
 * first tap outside its panel.
 */
using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI.Helper {
    public static class SnackBar {
        public const string SCREEN_NAME = "SnackBar";

        public static void show(Action<SimpleUiScreen, SimpleUiFactory, GameObject> fill) {
            if (MainThread.isReady && !MainThread.isMainThread) {
                MainThread.InvokeAsync(() => show(fill));
                return;
            }
            var screen = SimpleUiScreen.getOrAddScreen(SCREEN_NAME);
            screen.killAppOnLastScreenClosed = false;
            screen.show(SCREEN_NAME, (ui, f, target) => {
                target.aEx_GetParent().aEx_allowUiInteraction();
                target.aEx_GetParent().GetComponent<Canvas>().sortingOrder = ScreenOrderConsts.snackbarOrder;
                fill(ui, f, target);
            }, true);
        }

        public static Action setupMenuOverlayFadeoutLogic(GameObject panel, SimpleUiScreen ui, bool fadeOutOnFirstUserInteraction) {
            GameObject shownUi = ui.getCurrentUi();
            Action close = () => {
                if (ui != null && shownUi != null && ui.getCurrentUi() == shownUi) ui.cancelAndCloseScreen();
            };
            GameObject background = panel.aEx_GetParent();
            if (fadeOutOnFirstUserInteraction && background != null) {
                background.aEx_GetOrAddComponent<Image>().color = Color.clear;
                ui.uiFactory.setOnClick(background, _ => close(), false);
            }
            return close;
        }

        /// <param name="onIconClicked">returns true if the snackbar shall close</param>
        /// <param name="showDelayMs">the bar appears after this delay</param>
        public static void showDefaultSnackbar(string text, string iconPath, Func<bool> onIconClicked, bool fadeOutOnFirstUserInteraction = true, int showDelayMs = 0) {
            MainThread.getInstance().execAfterXSec(showDelayMs / 1000f, () => show((ui, f, target) => {
                var bar = target.aEx_addChild(f.newHorizontalPanel(f.defaultPadding * 2, f.defaultSpacing, TextAnchor.MiddleLeft));
                f.initTransformStretchBottom(bar);
                bar.aEx_GetOrAddComponent<Image>().color = f.usedColors.colorPrimary;
                Action close = setupMenuOverlayFadeoutLogic(bar, ui, fadeOutOnFirstUserInteraction);
                bar.aEx_addChild(f.newText(text, 1 - f.defaultRelativeIconWidth));
                bar.aEx_addChild(f.newIcon(iconPath, _ => {
                    if (onIconClicked == null || onIconClicked()) close();
                }));
            }));
        }
    }
}
