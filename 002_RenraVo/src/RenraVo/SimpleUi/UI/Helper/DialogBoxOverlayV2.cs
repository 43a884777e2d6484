using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.Helper {
  public class DialogBoxOverlayV2 : UiScreen {
    public const string STYLE_MATERIAL_DIALOG1 = "MaterialDialog1";
    public const string STYLE_MATERIAL_DIALOG2 = "MaterialDialog2";
    public const string STYLE_MATERIAL_DIALOG3 = "MaterialDialog3";
    public const string STYLE_ERROR_DIALOG1 = "ErrorDialog1";
    public const string STYLE_ERROR_DIALOG2 = "ErrorDialog2";
    public const string STYLE_INPUT_DIALOG1 = "InputDialog1";

    public string dialogStyle  = STYLE_MATERIAL_DIALOG3;
    public string dialogTitle;
    public string dialogText;
    public Action<SimpleUiScreen, SimpleUiFactory, UiInjectionLinkMap> onCreateUi;

    public string primaryActionBtnText;
    public Action onPrimaryAction;

    public string secondaryActionBtnText;
    public Action onSecondaryAction;
    public bool showSecondaryActionButton = true;

    public DialogBoxOverlayV2(string title, string text, string primaryActionBtnText, Action onPrimaryAction) {
      this.dialogTitle = title;
      this.dialogText = text;
      this.primaryActionBtnText = primaryActionBtnText;
      this.onPrimaryAction = onPrimaryAction;
    }

    public static DialogBoxOverlayV2 show(string title, string text, string callToActionBtnText, Action onConfirm, string dialogStyle=null) {
      DialogBoxOverlayV2 ui = new DialogBoxOverlayV2(title, text, callToActionBtnText, onConfirm);
      if (dialogStyle != null) {
        ui.dialogStyle = dialogStyle;
      }
      MainThread.InvokeAsync(() => {
        MainThread.getInstance().execOnNextFrame(() => {
          SimpleUiScreen screen = SimpleUiScreen.getOrAddScreen("DialogBoxOverlayV2");
          screen.show(ui, false);
        });
      });
      return ui;
    }

    public static DialogBoxOverlayV2 showWithTwoOptions(string title, string text, 
                  string primaryActionBtnText, Action onPrimaryAction, 
                  string secondaryActionBtnText, Action onSecondaryAction,
                  string dialogStyle=null
                  ) {
      DialogBoxOverlayV2 ui = show(title, text, primaryActionBtnText, onPrimaryAction, dialogStyle);
      ui.secondaryActionBtnText = secondaryActionBtnText;
      ui.onSecondaryAction = onSecondaryAction;
      return ui;
    }

    //older parameter names
    public static DialogBoxOverlayV2 show(string titleText, string bodyText, string buttonText, Action submitCallback) { return show(titleText, bodyText, buttonText, submitCallback, null); }
    public static DialogBoxOverlayV2 showWithTwoOptions(string message1, string message2, string posBtn1, Action pos1Callback, string posBtn2, Action pos2Callback) { return showWithTwoOptions(message1, message2, posBtn1, pos1Callback, posBtn2, pos2Callback, null); }

    public static DialogBoxOverlayV2 showError(string title, string text, string callToActionBtnText, Action onConfirm) {
      return show(title, text, callToActionBtnText, onConfirm, STYLE_ERROR_DIALOG2);
    }

    public static DialogBoxOverlayV2 showInfo(string title, string text, string callToActionBtnText, Action onConfirm) {
      var ui = show(title, text, callToActionBtnText, onConfirm);
      ui.showSecondaryActionButton = false;
      return ui;
    }

    public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
      GameObject prefab = target.aEx_addChild(IO.loadPrefab(dialogStyle));
      UiInjectionLinkMap map = prefab.createUiInjectionLinkMap();

      map.setupText("DialogTitle", dialogTitle);
      map.setupText("DialogText", dialogText);
      onCreateUi?.Invoke(ui, f, map);

      if (showSecondaryActionButton) {
        map.setupButton("CancelButton", (do_not_care)  => {
          if (ui.cancelAndCloseScreen()) {
            onSecondaryAction?.Invoke();
          }
        });
        if (!secondaryActionBtnText.isNullOrEmpty()) {
          map.setupText("CancelText", secondaryActionBtnText);
        }
      } else {
        map.getGameObject("CancelButton").aEx_SetActive(false);
      }

      map.setupButton("ConfirmButton", (do_not_care)  => {
        if (ui.saveAndCloseScreen()) {
          onPrimaryAction?.Invoke();
        }
      });
      map.setupText("CallToActionText", primaryActionBtnText);

    }
  }
}
