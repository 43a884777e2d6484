/*
 * Base of popups and side menus built from a view (prefab): createUi loads the prefab named in the
 * constructor below the target and hands its links to setupUiLinks. show() opens the overlay in its
 * own screen (default "MenuOverlayV2") above the current one; subclasses close it with
 * ui.cancelAndCloseScreen().
 */
using UnityEngine;

namespace RenraVo.SimpleUi.UI {
    public abstract class MenuOverlayV2 : UiScreen {
        protected readonly string prefabName;

        protected MenuOverlayV2(string prefabName) {
            this.prefabName = prefabName;
        }

        public abstract void setupUiLinks(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map);

        public virtual void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            target.aEx_GetParent().aEx_allowUiInteraction();
            UiInjectionLinkMap map = f.loadUiFromPrefab(target, prefabName);
            setupUiLinks(ui, f, target, map);
        }

        public static T show<T>(T overlay, string screenName = "MenuOverlayV2") where T : MenuOverlayV2 {
            if (MainThread.isReady && !MainThread.isMainThread) {
                MainThread.InvokeAsync(() => show(overlay, screenName));
                return overlay;
            }
            var screen = SimpleUiScreen.getOrAddScreen(screenName);
            screen.killAppOnLastScreenClosed = false;
            screen.show(overlay);
            return overlay;
        }
    }
}
