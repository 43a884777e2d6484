/*
 * When enabled, this component gets or creates the shared MainScreen object, ensures it has a
 * SimpleUiScreen, and shows a WifiClientConnectionTest view on it.
 */
using UnityEngine;
using UnityEngine.Networking;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;

namespace Assets.Scripts.GalroLia.OscApi {
  public class WifiClientModeTest : MonoBehaviour {
    void OnEnable() {
      getMainScreen().show(new WifiClientConnectionTest(), false);
    }

    public static SimpleUiScreen getMainScreen() {
      var go = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
      var comp = go.aEx_GetOrAddComponent<SimpleUiScreen>();
      return comp;
    }
  }
}
