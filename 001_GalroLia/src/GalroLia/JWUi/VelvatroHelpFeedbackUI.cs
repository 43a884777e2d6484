/*
 * Builds a help and feedback screen by adding its prefab under the target and wiring three
 * buttons. One opens the sidebar overlay, and two open a mail to the support address with
 * different subjects.
 */
using UcHoloplayer.UI;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace GalroLia.JWUi
{
  public class VelvatroHelpFeedbackUI : UiScreen
  {
    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
      var window = target.aEx_addChild(IO.loadPrefab("VelvatroHelpFeedbackUI", false));
      var map = window.createUiInjectionLinkMap();

      // The sidebar is created with closeMainScreen set to true, so its settings and help buttons
      // close this screen first.
      map.setupButton("SidebarButton", (a) => { MenuOverlayV2.show<VelvatroSideBar>(new VelvatroSideBar(ui, true)); });

      map.setupButton("SendFeedbackButton", (a) => { ShareHelper.sendMail(UcHoloplayer.Constants.supportEmail, "Feedback via JobWalk App"); });

      map.setupButton("ReportAProblemButton", (a) => { ShareHelper.sendMail(UcHoloplayer.Constants.supportEmail, "Bug Report via JobWalk App"); });
    }
  }
}
