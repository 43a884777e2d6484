/*
 * Test screen for a 360 camera in Wi-Fi client mode: enter the camera's address, user (camera id) and password,
 * then run the single checks of CameraWiFiClientConnection and read each result in the status line.
 */
using System;
using UcHoloplayer;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.GalroLia.OscApi {
  public class WifiClientConnectionTest : UiScreen {
    string ip = CameraWiFiClientConnection.defaultIpAddr, user = "", password = "";
    Text status;

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
      var panel = f.newDefaultVerticalContainer(target);
      panel.aEx_addChild(f.newActionbar(ui, "Camera WiFi client mode test"));
      panel.aEx_addChild(f.newInputFieldV2("IP", 1, ip, v => { ip = v; return true; }));
      panel.aEx_addChild(f.newInputFieldV2("User", 1, user, v => { user = v; return true; }));
      panel.aEx_addChild(f.newInputFieldV2("Password", 1, password, v => { password = v; return true; }));
      status = panel.aEx_addChild(f.newText("")).GetComponent<Text>();
      panel.aEx_addChild(f.newButton("Check password", _ => connection().checkPassword(ok => show("password ok: " + ok))));
      panel.aEx_addChild(f.newButton("Plugin installed?", _ => connection().isPluginInstalled(ok => show("plugin installed: " + ok), showErr)));
      panel.aEx_addChild(f.newButton("Configured?", _ => connection().isConfigured(r => show("configured: " + r.isConfigured), showErr)));
      panel.aEx_addChild(f.newButton("Valid for livestream?", _ => connection().isValidForLivestream(ok => show("valid for livestream: " + ok), showErr)));
    }

    CameraWiFiClientConnection connection() {
      var c = CameraWiFiClientConnection.instance(true);
      c.init(user, password, ip, Constants.jobwatcherPackageName);
      return c;
    }

    void show(string s) { status.text = s; }

    void showErr(Exception e) { show("error: " + e.Message); }
  }
}
