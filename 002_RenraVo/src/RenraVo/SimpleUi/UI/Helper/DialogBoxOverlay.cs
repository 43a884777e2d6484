using System;
using Ookii.Dialogs;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI.Helper {
  [Obsolete("Use DialogBoxOverlayV2 instead!")]
  public class DialogBoxOverlay {
    public static Action showOverlay (Action<SimpleUiScreen, SimpleUiFactory, GameObject> fillOverlay, 
                                              string primaryActionText = null, Action onPrimaryActionCallback = null,
                                              string cancelText = "Cancel", Action onCancelCallback = null,
                                              int sortOrder = 2, GameObject goToAttachUiTo = null) {
      if (MainThread.isMainThread) {
        return showOverlayOnMainThread(fillOverlay, primaryActionText, onPrimaryActionCallback, cancelText, onCancelCallback, sortOrder, goToAttachUiTo);
      } else {
        MainThread.InvokeAsync(() => {
          showOverlayOnMainThread(fillOverlay, primaryActionText, onPrimaryActionCallback, cancelText, onCancelCallback, sortOrder, goToAttachUiTo);
        });
        return null;
      }
    }
    public static Action showOverlay (Action<SimpleUiScreen, SimpleUiFactory, GameObject> fillOverlay, string primaryActionText, Action onPrimaryActionCallback, string cancelText, Action onCancelCallback, GameObject goToAttachTo) {
      return showOverlay(fillOverlay, primaryActionText, onPrimaryActionCallback, cancelText, onCancelCallback, 2, goToAttachTo);
    }

    static Action showOverlayOnMainThread (Action<SimpleUiScreen, SimpleUiFactory, GameObject> fillOverlay, 
                                              string primaryActionText, Action onPrimaryActionCallback,
                                              string cancelText, Action onCancelCallback,
                                              int sortOrder, GameObject goToAttachUiTo) {
      Singleton.aEx_GetGOSingleton("DialogBoxOverlay").aEx_destroy(immediately: false);
      GameObject go = Singleton.aEx_GetOrAddGOSingleton("DialogBoxOverlay");
      if (goToAttachUiTo != null) {
        go.aEx_RemoveComponent<WorldSpaceUiPlacer>();
        go.aEx_GetOrAddComponent<WorldSpaceUiPlacer>().targetToFollow = goToAttachUiTo;
      }

      SimpleUiScreen uiScreen = go.aEx_GetOrAddComponent<SimpleUiScreen>();
      uiScreen.aEx_setEnabled(true);
      uiScreen.show ("DialogBoxOverlay", (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) => {
        target.aEx_GetParent().GetComponent<CanvasGroup>().blocksRaycasts = true;
        target.aEx_GetParent().GetComponent<Canvas>().sortingOrder = sortOrder;

        GameObject dialog = f.newDefaultDialogBox(target, 8, 16);
        if (goToAttachUiTo != null) {
          target.GetComponent<Image>().aEx_RemoveFromParent();
        }

        fillOverlay.Invoke(ui, f, dialog);

        if (!primaryActionText.isNullOrEmpty() && !cancelText.isNullOrEmpty()) {
          dialog.aEx_addChild(f.newCancelOkButtonsV2(ui, 
                                        primaryActionText.ToUpper(), onPrimaryActionCallback, 
                                        cancelText.ToUpper(), onCancelCallback));
        } else if (!primaryActionText.isNullOrEmpty()) {
          dialog.aEx_addChild(f.newCloseButton(ui, primaryActionText, onPrimaryActionCallback));
        }
      });

      if (goToAttachUiTo != null) {
        uiScreen.getCurrentUi().aEx_GetOrAddComponent<FadeInViaAlpha>();
      }

      return () => { uiScreen.saveAndCloseScreen(); };
    }
  }
}
