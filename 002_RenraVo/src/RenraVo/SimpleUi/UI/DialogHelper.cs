using System;
using UnityEngine;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.Helper;

namespace RenraVo.SimpleUi.UI {
  
  [Obsolete("Use DialogBoxOverlay instead")]
  public static class DialogHelper {

    public static void showQuestion(string title, string text, Action okClickedCallback,
                                    string cancelButtonText = "Cancel", string closeButtonText = "Ok", GameObject parentGO = null,
                                    bool blockUserInput = true, Action cancelClickedCallback = null, GameObject goToAttachUiTo = null) {
      var dialogUi = new DialogBoxUi(title, text, okClickedCallback, DialogBoxUi.DialogType.question, cancelButtonText, closeButtonText, blockUserInput, cancelClickedCallback);
      createGameObjectAndShowUi(dialogUi, parentGO, goToAttachUiTo);
    }

    public static void showInfo(string title, string text, string closeButtonText = "Close", 
                                GameObject parentGO = null, bool blockUserInput = true,
                                Action closeClickedCallback = null, GameObject goToAttachUiTo = null) {
      var dialogUi = new DialogBoxUi(title, text, null, DialogBoxUi.DialogType.info, closeButtonText, string.Empty, blockUserInput, closeClickedCallback);
      createGameObjectAndShowUi(dialogUi, parentGO, goToAttachUiTo);
    }

    public static void showWarning(string title, string text, string closeButtonText = "Close", 
                                    GameObject parentGO = null, bool blockUserInput = true,
                                    Action closeClickedCallback = null, GameObject goToAttachUiTo = null) {
      var dialogUi = new DialogBoxUi(title, text, null, DialogBoxUi.DialogType.warning, closeButtonText, string.Empty, blockUserInput, closeClickedCallback);
      createGameObjectAndShowUi(dialogUi, parentGO, goToAttachUiTo);
    }

    public static void showError(string title, string text, string closeButtonText = "Close", 
                                GameObject parentGO = null, bool blockUserInput = true,
                                Action closeClickedCallback = null, GameObject goToAttachUiTo = null) {
      var dialogUi = new DialogBoxUi(title, text, null, DialogBoxUi.DialogType.error, closeButtonText, string.Empty, blockUserInput, closeClickedCallback);
      createGameObjectAndShowUi(dialogUi, parentGO, goToAttachUiTo);
    }

    static void createGameObjectAndShowUi(DialogBoxUi dialogUi,
                                           GameObject parentGO = null, GameObject goToAttachUiTo = null) {
      GameObject go;
      if (parentGO != null) {
        go = parentGO.aEx_GetOrAddChild("UiDialog");
      } else {
        go = Singleton.aEx_GetOrAddGOSingleton("UiDialog");
      }

      showDialogInWorldSpace(dialogUi, go, goToAttachUiTo);
    }

    static void showDialogInWorldSpace(DialogBoxUi dialogUi, 
                                       GameObject dialogGO,
                                       GameObject goToAttachUiTo) {

      // removes previous other UIs, in case they were drawn in world space:
      dialogGO.aEx_RemoveComponent<WorldSpaceUiPlacer>();
      dialogGO.aEx_RemoveComponent<SimpleUiScreen>();

      if (goToAttachUiTo != null) {
        dialogUi.borderSizeInPx = 3;
        dialogGO.aEx_GetOrAddComponent<WorldSpaceUiPlacer>().targetToFollow = goToAttachUiTo;
      }

      SimpleUiScreen uiScreen = dialogGO.aEx_GetOrAddComponent<SimpleUiScreen>();
      uiScreen.show(dialogUi);

      uiScreen.getCurrentUi().aEx_GetOrAddComponent<FadeInViaAlpha>();
    }
  }

  class DialogBoxUi : UiScreen
  {
    internal enum DialogType {error, warning, info, question}

    internal string msg;
    internal string title;
    internal string cancelLable;
    internal string okLable;
    internal Action cancelCallback;
    internal Action okCallback;
    internal DialogType type;
    internal bool blockUserInput;
    public int borderSizeInPx = 50;

    public DialogBoxUi(string title, string text, Action okClickedCallback, DialogType type,
                       string cancelButtonText = "Cancel", string closeButtonText = "Ok",
                       bool blockUserInput = true, Action cancelClickedCallback = null) {
      msg = text;
      this.title = title;
      cancelCallback = cancelClickedCallback;
      okCallback = okClickedCallback;
      cancelLable = cancelButtonText;
      okLable = closeButtonText;
      this.blockUserInput = blockUserInput;
      this.type = type;
    }

    public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
      string iconname;
      Color boarderColor = f.usedColors.colorPrimary;
      switch (type) {
        case DialogType.error:
          iconname = "RenraVo/SimpleUi/Icons/white/ic_warning";
          boarderColor = Color.red;
          break;
        case DialogType.warning:
          boarderColor = Color.red;
          iconname = "RenraVo/SimpleUi/Icons/white/ic_warning";
          break;
        default:
          iconname = "RenraVo/SimpleUi/Icons/white/info44";
          break;
      }

      GameObject dialog = f.newDefaultDialogBox(target, Color.clear, borderSizeInPx);
      if (blockUserInput) {
        target.aEx_GetParent().GetComponent<CanvasGroup>().blocksRaycasts = true;
      }
      dialog.aEx_GetOrAddComponent<UnityEngine.UI.Image>().color = boarderColor;

      GameObject panel = dialog.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
      float imageWidth = f.defaultRelativeIconWidth;
      panel.aEx_addChild(f.newImage(iconname, imageWidth, null, 40f));
      panel.aEx_addChild(f.newTextCaption(title+ ": " + msg, -1, TextAnchor.MiddleLeft, 1f-imageWidth));

      if (okCallback != null) {
        dialog.aEx_addChild(f.newCancelOkButtons(ui, cancelLable, okLable, okCallback, cancelCallback));
      } else {
        dialog.aEx_addChild(f.newCloseButton(ui, cancelLable, cancelCallback));
      }
    }
  }
}
