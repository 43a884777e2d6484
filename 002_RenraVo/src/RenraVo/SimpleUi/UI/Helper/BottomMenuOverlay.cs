using System;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI.Helper {
  [Obsolete("Use MenuOverlayV2 instead")]
  public class BottomMenuOverlay {
    public static void showOverlay(Action<SimpleUiScreen, SimpleUiFactory, UnityEngine.GameObject, Action> fillOverlay, bool fadeOutOnFirstUserInteraction=true) {
      SnackBar.show((SimpleUiScreen ui, SimpleUiFactory f, UnityEngine.GameObject target) => {
        AnimationHelper.fadeInFromTransparent (target);
        var panel = target.aEx_addChild(f.newVerticalPanel(f.defaultSpacing, f.defaultPadding));
        Action overlayCloseAction = SnackBar.setupMenuOverlayFadeoutLogic(panel, ui, fadeOutOnFirstUserInteraction);
        f.initTransformStretchBottom(panel);
        panel.aEx_GetOrAddComponent<Image>().aEx_setColor(f.usedColors.colorTransparent);
        fillOverlay.Invoke(ui, f, panel, overlayCloseAction);
      });
    }
  }
}
