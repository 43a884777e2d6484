/*
 * Test screen for the "no internet" dialog: a button checks the connection and shows the error
 * dialog when there is none (or a toast when there is).
 */
using JalmeRia;
using RenraVo.SimpleUi.UI.Helper;
using UnityEngine;

namespace RenraVo.SimpleUi.Helper {
    public class TestDialogBoxNoInetUI : UiScreen {
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            GameObject content = f.newDefaultVerticalScreen(ui, target, "No internet dialog test");
            content.aEx_addChild(f.newButton("Check internet", _ => showDialogIfNoInternet()));
        }

        static void showDialogIfNoInternet() {
            InternetConnectionHelper.hasInternet(hasInet => {
                if (hasInet) {
                    UI.Toast.show("Internet is available");
                } else {
                    DialogBoxOverlayV2.showError("No internet", "Please check your internet connection and try again.", "Retry", showDialogIfNoInternet);
                }
            });
        }
    }
}
