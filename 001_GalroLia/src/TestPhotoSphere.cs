/*
 * On enable, gets or creates the MainScreen singleton and adds a TestPhotoSphereUI component to
 * it. TestPhotoSphereUI is a UiScreen whose createUi shows a ConnectCamInfoUIV3 screen built with
 * null.
 */
using GalroLia.UI;
using SimpleUi.UI;
using UcSimpleUi;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UcSimpleUi.UI;
using GalroLia;

public class MainTestPhotoSphere : MonoBehaviour {

	void OnEnable () {
    var screen = getMainScreen();
    screen.gameObject.aEx_GetOrAddComponent<TestPhotoSphereUI>();

  }

  public static SimpleUiScreen getMainScreen()
  {
    var mainScreen = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
    return mainScreen.aEx_GetOrAddComponent<SimpleUiScreen>();
  }
}

public class TestPhotoSphereUI : MonoBehaviour, UiScreen
{
  public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
  {
    ui.show(new ConnectCamInfoUIV3(null));
  }
}
