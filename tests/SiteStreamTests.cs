// The site stream: a Theta V in Wi-Fi client mode found by mDNS (the camera stand-in's answer on loopback), its
// password checked by HTTP digest, its JobWatch plug-in configured; and the how-to screen when no camera answers.
using System.Linq;
using GalroLia;
using GalroLia.Algorithms;
using RenraVo.SimpleUi;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

public class SiteStreamTests : CameraTest
{
    // The camera program in-process, with the discovery's mDNS address sent to the port its answerer took.
    Microsoft.AspNetCore.Builder.WebApplication siteCamera(params string[] args) {
        var s = camera(args);
        HostMap.Set(HostMap.DefaultSpec.Replace("http://localhost:5080", serverUrl) + "\n224.0.0.251:5353=udp://127.0.0.1:" + s.Configuration["mdns-port"]);
        return s;
    }

    static bool discovered;

    static void startDiscovery(Project p, SlideContainer sc) {
        var ui = SimpleUiScreen.getOrAddScreen("MainScreen");
        var wp = AlgoFloorplanManager.createNewSlideObj(sc.getFloorplanSlides().First(), sc);
        discovered = false;
        // as the HUD's site-stream button does
        AlgoFloorplanManagerHud.startSiteStreamDiscovery(ui, ui.gameObject, () => {
            discovered = true;
        });
    }

    [Fact]
    public void discovery_findsTheThetaOnTheLan_wrongPasswordAskedAgain() {
        using (siteCamera("--camera-password", "secret42")) {
            var p = newProject(out var sc);
            startDiscovery(p, sc);
            Assert.True(until(() => shown("Cameras Found"), 15));
            click("THETAYL00112233");
            Assert.True(until(() => find("Prefab_CameraPasswordUI") != null, 20)); // the serial's digits are not its password now
            find("cameraPassword").GetComponent<InputField>().text = "secret42";
            find("cameraPassword").GetComponent<InputField>().onEndEdit.Invoke("secret42");
            click("Button:Connect");
            Assert.True(until(() => discovered, 10));
            Assert.NotNull(CameraWiFiClientConnection.instance(false));
        }
    }

    [Fact]
    public void siteStream_discoveredCameraGetsThePluginConfiguredForTheWaypoint() {
        using (siteCamera("--user", "ann@site.example:secret1:Ann Builder")) {
            var p = newProject(out var sc);
            var ui = SimpleUiScreen.getOrAddScreen("MainScreen");
            var wp = AlgoFloorplanManager.createNewSlideObj(sc.getFloorplanSlides().First(), sc);
            // as the HUD's (hidden) site-stream button does
            AlgoFloorplanManagerHud.startSiteStreamDiscovery(ui, ui.gameObject, () => {
                if (CameraWiFiClientConnection.instance(false) != null) AlgoSiteStream.setupSiteStream(ui, p, wp);
            });
            Assert.True(until(() => shown("Cameras Found"), 15));
            click("THETAYL00112233"); // the plug-in is not running yet: the camera's password is checked
            Assert.True(until(() => find("email-inputField") != null, 30));
            Assert.True(logIn("ann@site.example", "secret1")); // the stream's session comes from the user's
            Assert.True(until(() => shown("Set a password for the live stream of this scene:"), 20));
            var field = UnityEngine.Object.FindObjectsOfType<InputField>().Last();
            field.text = "walk2026";
            field.onEndEdit.Invoke("walk2026");
            click("Ok");
            Assert.True(until(() => find("Prefab_SiteStreamCameraConnected") != null, 30));
            Assert.True(wp.livestream.isConfigured);
            var settings = cameraGet("/camera-control/settings");
            Assert.Contains("\"plugin\":\"running\"", settings); // started by the app
            Assert.Contains("\"projectRoomId\":\"" + wp.sId + "\"", settings);
            Assert.Contains("\"projectPassword\":\"walk2026\"", settings);
            Assert.Matches("\"JSESSIONID\":\"[0-9A-F]{32}\"", settings);
        }
    }

    [Fact]
    public void discovery_noCameraAnswers_showsTheHowTo() {
        using (siteCamera("--camera-power", "off")) {
            var p = newProject(out var sc);
            startDiscovery(p, sc);
            Assert.True(until(() => toasts.Contains("no camera found!"), 15));
            Assert.True(until(() => find("Prefab_SiteStreamInfo") != null, 5));
        }
    }
}
