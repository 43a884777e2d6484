/*
 * Side menu overlay from the VelvatroSidebarV1 prefab that navigates through the main screen given
 * to its constructor. Settings, help and projects each show a new screen on mainUiScreen and then
 * close the overlay via ui. Login and logout call UserManager and, when done, swap which of the
 * two buttons is visible. Button visibility and the user name and mail texts are taken from
 * loggedInUser once, at setup time.
 */
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using GalroLia.JWUi;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Helper;
using RenraVo.SimpleUi.UI;
using UnityEngine;
using UnityEngine.UI;

namespace GalroLia.UI
{
  public class VelvatroSideBar : MenuOverlayV2
  {
    private SimpleUiScreen mainUiScreen;
    /// <summary>
    /// When true, settings and help close the current main screen before showing their screen. The
    /// projects button ignores this flag.
    /// </summary>
    private bool closeMainScreen;

    public VelvatroSideBar(SimpleUiScreen mainUiScreen, bool closeMainScreen = false) : base("VelvatroSidebarV1")
    {
      this.mainUiScreen = mainUiScreen;
      this.closeMainScreen = closeMainScreen;
    }

    public override void setupUiLinks(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map)
    {
      map.setupButton("BtnSettings", (a) =>
      {
        if (closeMainScreen)
        {
          mainUiScreen.cancelAndCloseScreen();
        }
        mainUiScreen.show(JWSettingsScreenV2.newSettingsUiScreen());
        ui.cancelAndCloseScreen();
      });

      // Both are declared before either handler so that each handler can toggle both buttons.
      // loginBtn is assigned later in this method, before any click can run the logout handler.
      Button logoutBtn = null;
      Button loginBtn = null;

      logoutBtn = map.setupButton("BtnLogout", (a) =>
      {
        UserManager.Instance.logoutV2(onLoggedOut =>
        {
          logoutBtn.gameObject.aEx_SetActive(false);
          loginBtn.gameObject.aEx_SetActive(true);
          ui.cancelAndCloseScreen();
        });
      });

      // Only one of the two buttons is shown at a time: logout when a user is logged in, login
      // otherwise.
      logoutBtn.gameObject.aEx_SetActive(UserManager.Instance.loggedInUser != null);

      loginBtn = map.setupButton("BtnLogin", (a) =>
      {
        UserManager.Instance.getLoggedInUser(mainUiScreen, user =>
        {
          logoutBtn.gameObject.aEx_SetActive(true);
          loginBtn.gameObject.aEx_SetActive(false);

          ui.cancelAndCloseScreen();

        });
      });

      loginBtn.gameObject.aEx_SetActive(UserManager.Instance.loggedInUser == null);

      map.setupButton("BtnProjects", (a) =>
      {
        // Unlike settings and help, the projects button clears the main screen's history before
        // showing the project list.
        mainUiScreen.clearHistory();
        mainUiScreen.show(new VelvatroProjectListV3());
        ui.cancelAndCloseScreen();
      });

      // Both texts fall back to "not logged in" when no user is set. The login and logout handlers
      // do not refresh them.
      map.setupText("Text-UserName", UserManager.Instance.loggedInUser == null ? "not logged in" : UserManager.Instance.loggedInUser.name);
      map.setupText("Text-UserEmail", UserManager.Instance.loggedInUser == null ? "not logged in" : UserManager.Instance.loggedInUser.mailAddress);


      map.setupButton("BtnHelp", (a) =>
      {
        if (closeMainScreen)
        {
          mainUiScreen.cancelAndCloseScreen();
        }
        mainUiScreen.show(new VelvatroHelpFeedbackUI());
        ui.cancelAndCloseScreen();
      });
    }
  }
}
